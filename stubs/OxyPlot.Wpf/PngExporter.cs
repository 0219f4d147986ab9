// Stands in for OxyPlot.Wpf's PngExporter: hands the export on to OxyPlot.SkiaSharp's PngExporter, at a default size.
namespace OxyPlot.Wpf
{
    public class PngExporter : OxyPlot.SkiaSharp.PngExporter
    {
        public PngExporter()
        {
            Width = 700;
            Height = 400;
        }
    }
}
