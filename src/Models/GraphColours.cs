using OxyPlot;

namespace SoldaNex.Models
{
    /// <summary>
    /// Colours and line styles for the traces of the full-trace plot.
    /// </summary>
    public static class GraphColours
    {
        private static readonly OxyColor[] colours =
        {
            OxyColors.Yellow,
            OxyColors.Cyan,
            OxyColors.Magenta,
            OxyColors.LimeGreen,
            OxyColors.Orange,
            OxyColors.DodgerBlue,
            OxyColors.Red,
            OxyColors.Chocolate,
            OxyColors.Violet,
            OxyColors.Gold
        };

        private static readonly LineStyle[] lineStyles =
        {
            LineStyle.Solid,
            LineStyle.Dash,
            LineStyle.Dot,
            LineStyle.DashDot
        };

        /// <summary>
        /// Gets the colour and line style of the series with the given index. Each colour is used
        /// once per line style, so the first 40 series all differ; after that they repeat.
        /// </summary>
        /// <param name="index">The index of the series.</param>
        /// <returns>GraphSeriesSettings.</returns>
        public static GraphSeriesSettings GetSeriesColour(int index)
        {
            return new GraphSeriesSettings(colours[index % colours.Length], lineStyles[index / colours.Length % lineStyles.Length]);
        }
    }
}
