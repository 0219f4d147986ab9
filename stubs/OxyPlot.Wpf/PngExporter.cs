// Stands in for OxyPlot.Wpf's PngExporter: hands the export on to OxyPlot.SkiaSharp's PngExporter.
namespace OxyPlot.Wpf
{
    public class PngExporter : OxyPlot.SkiaSharp.PngExporter
    {
    }
}
