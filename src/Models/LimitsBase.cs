using System;

namespace SoldaNex.Models
{
    /// <summary>
    /// Base of the limits classes: each gives its ranges, and the coerce methods clamp a value
    /// into them.
    /// </summary>
    public abstract class LimitsBase : ILimits
    {
        public abstract double MinFrequency { get; }
        public abstract double MaxFrequency { get; }
        public abstract double MinLevel { get; }
        public abstract double MaxLevel { get; }
        public abstract double MinLevelShift { get; }
        public abstract double MaxLevelShift { get; }
        public abstract int MinPoints { get; }
        public abstract int MaxPoints { get; }

        /// <summary>
        /// Returns the frequency brought back inside MinFrequency to MaxFrequency.
        /// </summary>
        public double FrequencyCoerce(double value)
        {
            return Math.Max(MinFrequency, Math.Min(MaxFrequency, value));
        }

        /// <summary>
        /// Returns the level brought back inside MinLevel to MaxLevel.
        /// </summary>
        public double LevelCoerce(double value)
        {
            return Math.Max(MinLevel, Math.Min(MaxLevel, value));
        }
    }
}
