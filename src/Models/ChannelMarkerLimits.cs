/*
 * Fixed bounds for channel markers: imported frequencies must fall between 1 and 6000, and each
 * Frequency built for a marker carries the same range.
 */
namespace SoldaNex.Models
{
    public class ChannelMarkerLimits : LimitsBase
    {
        public ChannelMarkerLimits() : base()
        {
        }
    
        public override double MinFrequency => 1; 
        public override double MaxFrequency => 6000;
        public override double MinLevel => -120;
        public override double MaxLevel => 120;
        public override double MinLevelShift => -100;
        public override double MaxLevelShift => 100;
        public override int MinPoints => 1;
        /// <summary>
        /// Loading stops once 49 markers are held, so later lines in the file are ignored.
        /// </summary>
        public override int MaxPoints => 49;
    
    }
}
