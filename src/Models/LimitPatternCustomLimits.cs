namespace SoldaNex.Models
{
    /// <summary>
    /// Limits given by the caller, for limit patterns built from a trace or scan.
    /// </summary>
    public class LimitPatternCustomLimits : LimitsBase
    {
        /// <summary>
        /// Readonly, so these ranges cannot change once the instance is built.
        /// </summary>
        private readonly double minFrequency;
        private readonly double maxFrequency;
        private readonly double minLevel;
        private readonly double maxLevel;
        private readonly double minLevelShift;
        private readonly double maxLevelShift;
        private readonly int minPoints;
        private readonly int maxPoints;

        /// <summary>
        /// Every value is stored exactly as passed. A min above its max is kept too, and the coerce
        /// methods in LimitsBase then return that min for any input.
        /// </summary>
        public LimitPatternCustomLimits(double minFrequency, double maxFrequency, double minLevel, double maxLevel, double minLevelShift, double maxLevelShift, int minPoints, int maxPoints) : base()
        {
            this.minFrequency = minFrequency;
            this.maxFrequency = maxFrequency;
            this.minLevel = minLevel;
            this.maxLevel = maxLevel;
            this.minLevelShift = minLevelShift;
            this.maxLevelShift = maxLevelShift;
            this.minPoints = minPoints;
            this.maxPoints = maxPoints;
        }

        public override double MinFrequency => minFrequency;
        public override double MaxFrequency => maxFrequency;
        public override double MinLevel => minLevel;
        public override double MaxLevel => maxLevel;
        public override double MinLevelShift => minLevelShift;
        public override double MaxLevelShift => maxLevelShift;
        public override int MinPoints => minPoints;
        public override int MaxPoints => maxPoints;
    }
}
