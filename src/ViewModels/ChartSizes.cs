/*
 * Carries a chart's width and height, fixed by the constructor; zero or negative values are not
 * rejected.
 */
namespace SoldaNex.ViewModels
{
    public class ChartSizes
    {
        public ChartSizes(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width
        {
            get;
            private set;
        }
        
        public double Height
        {
            get;
            private set;
        }
    }
}
