namespace SoldaNex.Models;

/// <summary>
/// Resolution bandwidth codes of a 2702/1302 settings file.
/// </summary>
public enum RBWValues
{
    Hz39,
    kHz1,
    kHz3
}
