using System.IO;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using Xunit;

namespace VelneZo.Tests.Charts
{
    public class ChartTests
    {
        [Fact]
        public void LogCheckboxTurnsAxisLogarithmicOnce()
        {
            var axis = new ChartAxis { Type = ChartAxis.AxisType.X, Title = "Freq", Unit = "Hz" };
            int changed = 0;
            axis.AxisChanged += (s, e) => changed++;
            Assert.IsType<LinearAxis>(axis.Get());
            axis.IsLog = true;
            axis.IsLog = true;
            Assert.Equal(1, changed);
            var log = Assert.IsType<LogarithmicAxis>(axis.Get());
            Assert.Equal((AxisPosition.Bottom, "Hz"), (log.Position, log.Unit));
            Assert.Equal(AxisPosition.Left, new ChartAxis { Type = ChartAxis.AxisType.Y }.Get().Position);
        }

        [Fact]
        public void ChartExportsToPngImage()
        {
            var view = new ChartView { Title = "Magnitude", AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y } };
            var model = new PlotModel { Title = view.Title };
            model.Axes.Add(view.AxisY.Get());
            model.Axes.Add(view.AxisX.Get());
            var series = new LineSeries();
            series.Points.AddRange(new[] { new DataPoint(20, -30), new DataPoint(2000, -10), new DataPoint(2e6, -45) });
            model.Series.Add(series);
            string path = Path.Combine(Path.GetTempPath(), "velnezo-chart.png");
            using (var file = File.Create(path))
                new OxyPlot.Wpf.PngExporter().Export(model, file);
            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            using var bitmap = SKBitmap.Decode(png);
            Assert.True(bitmap.Width > 0 && bitmap.Height > 0);
        }
    }
}
