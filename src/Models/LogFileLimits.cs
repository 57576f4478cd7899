namespace SoldaNex.Models
{
    /// <summary>
    /// Limits for the values read from a log file header; wide enough for any value an
    /// instrument writes (the span of a zero-span log is 0).
    /// </summary>
    public class LogFileLimits : LimitsBase
    {
        public LogFileLimits() : base()
        {
        }

        public override double MinFrequency => 0;
        public override double MaxFrequency => 100000;
        public override double MinLevel => -1000;
        public override double MaxLevel => 1000;
        public override double MinLevelShift => -1000;
        public override double MaxLevelShift => 1000;
        public override int MinPoints => 0;
        public override int MaxPoints => int.MaxValue;
    }
}
