/*
 * Carries a chart's axis bounds, set once in the constructor and read-only afterwards; each bound
 * is nullable, so any of them may be left unset.
 */
namespace SoldaNex.ViewModels
{
    public class ChartLimits
    {
        /// <summary>
        /// The arguments come in min-then-max order for each axis, and nothing checks that a
        /// minimum is below its maximum.
        /// </summary>
        public ChartLimits(
            double? xMin,
            double? xMax,
            double? yMin,
            double? yMax)
        {
            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;
        }

        public double? XMax
        {
            get;
            private set;
        }
        
        public double? XMin
        {
            get;
            private set;
        }
        
        public double? YMax
        {
            get;
            private set;
        }
        
        public double? YMin
        {
            get;
            private set;
        }
    }
}
