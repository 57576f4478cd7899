/*
 * Fixed bounds for compensation tables: frequencies from 1 to 6000 are checked on import, and
 * levels from -120 to 120 on every load.
 */
namespace SoldaNex.Models
{
    public class CompensationTableLimits : LimitsBase
    {
        public CompensationTableLimits() : base()
        {
        }
    
        public override double MinFrequency => 1; 
        public override double MaxFrequency => 6000;
        public override double MinLevel => -120;
        public override double MaxLevel => 120;
        public override double MinLevelShift => -100;
        public override double MaxLevelShift => 100;
        public override int MinPoints => 2;
        /// <summary>
        /// Loading breaks after 49 points, so any further lines are dropped without error.
        /// </summary>
        public override int MaxPoints => 49;
    }
}
