namespace SoldaNex.Models;

/// <summary>
/// Resolution bandwidth codes of a 2703/1303 settings file.
/// </summary>
public enum CinterionRBW
{
    Hz39,
    kHz3
}
