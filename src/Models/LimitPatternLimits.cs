namespace SoldaNex.Models
{
    /// <summary>
    /// Limits of limit patterns; the same figures as compensation tables.
    /// </summary>
    public class LimitPatternLimits : LimitsBase
    {
        public LimitPatternLimits() : base()
        {
        }

        public override double MinFrequency => 1;
        public override double MaxFrequency => 6000;
        public override double MinLevel => -120;
        public override double MaxLevel => 120;
        public override double MinLevelShift => -100;
        public override double MaxLevelShift => 100;
        public override int MinPoints => 2;
        public override int MaxPoints => 49;
    }
}
