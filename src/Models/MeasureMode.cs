namespace SoldaNex.Models;

/// <summary>
/// Measurement mode of a 2703/1303 settings file.
/// </summary>
public enum MeasureMode
{
    Channel
}
