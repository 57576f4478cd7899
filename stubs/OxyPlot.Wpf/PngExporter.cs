// Stand-in for the OxyPlot.Wpf library: PngExporter, which writes a plot to a PNG file. The plot
// is drawn by OxyPlot.SkiaSharp's PNG exporter and laid over the background colour.
using System.IO;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Exports a plot model to a PNG image.
    /// </summary>
    public class PngExporter
    {
        /// <summary>
        /// Gets or sets the image width in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the image height in pixels.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the colour behind the plot (the plot's own background is drawn over it).
        /// </summary>
        public OxyColor Background { get; set; }

        /// <summary>
        /// Writes the model as a PNG file, replacing any file of that name.
        /// </summary>
        public void ExportToFile(IPlotModel model, string fileName)
        {
            using var plotPng = new MemoryStream();
            new OxyPlot.SkiaSharp.PngExporter { Width = Width, Height = Height }.Export(model, plotPng);
            plotPng.Position = 0;

            using SKBitmap plot = SKBitmap.Decode(plotPng);
            using var image = new SKBitmap(Width, Height);
            using (var canvas = new SKCanvas(image))
            {
                canvas.Clear(Background.ToSKColor());
                canvas.DrawBitmap(plot, 0, 0);
            }
            using FileStream file = File.Create(fileName);
            image.Encode(file, SKEncodedImageFormat.Png, 100);
        }
    }
}
