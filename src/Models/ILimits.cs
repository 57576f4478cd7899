namespace SoldaNex.Models;

/// <summary>
/// Exposes minimum and maximum bounds for frequency, level, level shift and point count, with
/// methods that coerce a frequency or level value.
/// </summary>
public interface ILimits
{
    #region Public Properties

    double MinFrequency { get; }
    double MaxFrequency { get; }
    double MinLevel { get; }
    double MaxLevel { get; }
    double MinLevelShift { get; }
    double MaxLevelShift { get; }

    int MaxPoints { get; }
    int MinPoints { get; }

    #endregion Public Properties

    #region Public Methods

    double FrequencyCoerce(double value);

    double LevelCoerce(double value);

    #endregion Public Methods
}
