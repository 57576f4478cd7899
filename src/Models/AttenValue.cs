namespace SoldaNex.Models;

/// <summary>
/// Attenuator codes of a 2702/1302 settings file; 0 is the -20 dB attenuator.
/// </summary>
public enum AttenValue
{
    Atten20 = 0,
    Atten0
}
