// Stand-in for the OxyPlot.Wpf library: SvgExporter under the name the program uses. OxyPlot's
// own SvgExporter does the work (Width, Height, Export(model, stream)).
namespace OxyPlot.Wpf
{
    /// <summary>
    /// Exports a plot model to SVG.
    /// </summary>
    public class SvgExporter : OxyPlot.SvgExporter
    {
    }
}
