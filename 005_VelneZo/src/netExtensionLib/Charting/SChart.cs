/*
 * Describes a line chart and renders it through SkiaSharpUtils as a Base64 string. Callers fill
 * Series and set the font size and legend visibility; rendering copies each series' settings and
 * points into the SkiaSharpUtils model, converting System.Drawing colours to SKColor one channel
 * at a time. SetAutoColor assigns colours from a fixed palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SkiaSharpUtils;
using SkiaSharp;

namespace netExtensionLib.Charting
{
    public class SChart
    {
        /// <summary>
        /// Seven colours; series after the seventh start the palette over.
        /// </summary>
        private static readonly Color[] colors = new Color[] { Color.Red, Color.Green, Color.Blue, Color.Tomato, Color.DodgerBlue, Color.Violet, Color.Orange };
        private readonly List<SChartSeries> _series = new List<SChartSeries>();

        private int _fontSize = 12;
        private bool _legendVisible;
        public List<SChartSeries> Series { get { return _series; } }
        public int FontSize { get { return _fontSize; } set { _fontSize = value; } }

        /// <summary>
        /// Example: nine series get Red through Orange, then Red and Green again.
        /// </summary>
        public void SetAutoColor() 
        {
            int i = 0;  
            foreach (var series in _series) 
            {
                series.Color = colors[i];
              i++;
                if (i >= colors.Length)
                    i = 0;
            }
        }

        /// <summary>
        /// With no points the outputs keep their starting extremes, so the minimum stays above the
        /// maximum.
        /// </summary>
        static void GetMinMax(IEnumerable<SChartSeries> series, out double minX, out double maxX, out double minY, out double maxY)
        {
            minX = double.MaxValue;
            maxX = double.MinValue;
            minY = double.MaxValue;
            maxY = double.MinValue;
            foreach (var point in series.SelectMany(s => s.Points))
            {
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }
        }
                   
        /// <summary>
        /// Fewer decimals for larger magnitudes: 123.4 gives 123, 12.34 gives 12.3, 0.05678 gives
        /// 0.057. Thresholds are exclusive, so exactly 100 takes the one-decimal branch, and the 1
        /// and 0.1 bands both keep two decimals.
        /// </summary>
        public string FormatValue(double value)
        {
            var v = Math.Abs(value);
            if (v > 100)
                return Math.Round(value).ToString();
            if (v > 10)
                return Math.Round(value, 1).ToString();
            if (v > 1)
                return Math.Round(value, 2).ToString();
            if (v > 0.1)
                return Math.Round(value, 2).ToString();
            if (v > 0.01)
                return Math.Round(value, 3).ToString();
            if (v > 0.001)
                return Math.Round(value, 4).ToString();
            return Math.Round(value, 6).ToString();
        }

        public string DrawAsBase64String(int bx, int by) 
        {
            return DrawAsBase64StringSKIA(bx, by);
        }

        public string DrawAsBase64StringSKIA(int bx, int by)
        {
            var chart = new SkiaSharpUtils.SChart
            {
                FontSize = FontSize,
                LegendVisible = LegendVisible
            };

            foreach (var series in Series) 
            {
                // Fill stays null unless the series sets one, so a missing fill reaches the
                // renderer as null.
                SKColor? fill = null;
                
                if (series.Fill.HasValue)
                    fill = new SKColor(series.Fill.Value.R, series.Fill.Value.G, series.Fill.Value.B, series.Fill.Value.A);

                var chartSeries = new SkiaSharpUtils.SChartSeries()
                {
                    AxisKey = series.AxisKey,
                    AxisOffset = series.AxisOffset,
                    Color = new SKColor(series.Color.R, series.Color.G, series.Color.B, series.Color.A),
                    Fill = fill,
                    MaxY = series.MaxY,
                    MinY = series.MinY,
                    StaticRange = series.StaticRange,
                    StepChange = series.StepChange,
                    Thickness = series.Thickness,
                    Title = series.Title
                }; 
                
                chart.Series.Add(chartSeries);

                // Points are copied as plain X/Y doubles, so an STimePoint arrives as its tick
                // count on X.
                foreach (var point in series.Points)
                    chartSeries.Points.Add(new SkiaSharpUtils.SDoublePoint(point.X, point.Y));
            }
            return chart.DrawAsBase64String(bx, by);
        }

        public bool LegendVisible { get { return _legendVisible; } set { _legendVisible = value; } }

        /// <summary>
        /// Inserts a corner before each point after the first, at the new X with the previous Y,
        /// giving stairs. Example: (0,1),(2,3) becomes (0,1),(2,1),(2,3); n points give 2n-1.
        /// </summary>
        List<PointF> SetStepChange(List<PointF> points)
        {
            List<PointF> changed = new List<PointF>();
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                    changed.Add(new PointF(points[i].X, points[i - 1].Y));

                changed.Add(points[i]);
            }
            return changed;
        }
        /// <summary>
        /// Spans under seven days show date and time, longer ones only the date, both in the
        /// current culture's short formats.
        /// </summary>
        static string GetText(TimeSpan span, DateTime time)
        {
            if (span.TotalDays < 7)
                return string.Format("{0} {1}", time.ToShortDateString(), time.ToShortTimeString());
            return time.ToShortDateString();
        }
    }
}
