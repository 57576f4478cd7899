namespace SoldaNex.Models;

/// <summary>
/// Measurement type of a 2703/1303 settings file.
/// </summary>
public enum MeasureType
{
    Power
}
