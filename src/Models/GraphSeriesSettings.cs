using OxyPlot;

namespace SoldaNex.Models
{
    /// <summary>
    /// Colour and line style of one plotted series.
    /// </summary>
    public class GraphSeriesSettings
    {
        /// <summary>Initializes a new instance of the <see cref="GraphSeriesSettings"/> class.</summary>
        /// <param name="colour">The colour.</param>
        /// <param name="lineStyle">The line style.</param>
        public GraphSeriesSettings(OxyColor colour, LineStyle lineStyle)
        {
            Colour = colour;
            LineStyle = lineStyle;
        }

        /// <summary>
        /// Gets the colour.
        /// </summary>
        public OxyColor Colour { get; }

        /// <summary>
        /// Gets the line style.
        /// </summary>
        public LineStyle LineStyle { get; }
    }
}
