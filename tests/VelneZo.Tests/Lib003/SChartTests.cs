/*
 * Checks SChart's SkiaSharp rendering: PNG output with an automatic Y range, a series too short to
 * draw, and the ellipse colour swatch helper.
 */
using System;
using SkiaSharp;
using SkiaSharpUtils;
using Xunit;

namespace VelneZo.Tests.Lib003
{
    public class SChartTests
    {
        [Fact]
        public void DrawsChartAsPngWithRoundedAxis()
        {
            var chart = new SChart();
            var series = new SChartSeries();
            var t0 = new DateTime(2024, 1, 1);
            for (int i = 0; i < 10; i++)
                series.Points.Add(new STimePoint(t0.AddHours(i), i * 200 / 9.0));
            chart.Series.Add(series);
            chart.SetAutoColor();
            var png = Convert.FromBase64String(chart.DrawAsBase64String(300, 200));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            // In a PNG, bytes 16–19 hold the image width as a big-endian integer, here 330 for a
            // requested width of 300.
            Assert.Equal(330, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            // Data from 0 to 200 yields an axis from 0 to 250, rounded out past the maximum.
            Assert.Equal((0d, 250d), (series.MinY, series.MaxY));

            var dip = new SChartSeries();
            dip.Points.Add(new SDoublePoint(0, 10));
            dip.Points.Add(new SDoublePoint(0.01, 0));
            // Both points of a drop from 10 to 0 within 0.01 on X survive scaling.
            Assert.Equal(2, dip.Scale(0, 10, 0, 10, 100, 100, 0, 0).Count);
        }

        [Fact]
        public void SeriesWithOnePointIsSkippedAndTheChartStaysBlank()
        {
            var chart = new SChart();
            var series = new SChartSeries();
            series.Points.Add(new SDoublePoint(1, 1));
            chart.Series.Add(series);
            using var bitmap = chart.Draw(100, 100);
            // With its only series skipped, the centre pixel keeps the white background.
            Assert.Equal(SKColors.White, bitmap.GetPixel(50, 50));
        }

        [Fact]
        public void ColourSwatchIsAnEllipseOnWhite()
        {
            using var swatch = SKBitmap.Decode(SKToGdi.RenderEllipse(SKColors.Red, 20));
            // The corner lies outside the ellipse and stays white; the centre of the 20-pixel
            // swatch is red.
            Assert.Equal((SKColors.White, SKColors.Red), (swatch.GetPixel(0, 0), swatch.GetPixel(10, 10)));
        }
    }
}
