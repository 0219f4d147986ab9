/*
 * Holds chart settings and a list of series. It renders them by copying every series, its style
 * and its points into the SkiaSharpUtils chart types, then returns that chart's base64 image
 * string. Callers fill series through the Series list before drawing, and may call SetAutoColor
 * first to replace each series color from a fixed palette. FormatValue rounds numbers for labels
 * according to their magnitude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using cl = System.Drawing.Color;
using SkiaSharpUtils.Drawing;
using SkiaSharp;

namespace netExtensionLib.Charting
{
    public class SChart
    {
        /// <summary>
        /// Series has no setter but returns this live list, so callers add and remove series
        /// directly.
        /// </summary>
        private readonly List<SChartSeries> _series = new List<SChartSeries>();
        public List<SChartSeries> Series
        {
            get
            {
                return _series;
            }
        }

        private int _fontSize = 12;
        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
            }
        }

        static readonly Color[] colors = new Color[] { cl.Red, cl.Green, cl.Blue, cl.Tomato, cl.DodgerBlue, cl.Violet, cl.Orange, };

        /// <summary>
        /// Assigns palette colors in series order and wraps after the seventh, so an eighth series
        /// gets Red again; any color set earlier is overwritten.
        /// </summary>
        public void SetAutoColor()
        {
            int i = 0;
            foreach (var serie in _series)
            {
                serie.Color = colors[i];
                i++;
                if (i >= colors.Length) i = 0;
            }
        }

        /// <summary>
        /// Scans every point of every series; with no points the outputs stay at their starting
        /// values, min at double.MaxValue and max at double.MinValue.
        /// </summary>
        private static void GetMinMax(System.Collections.Generic.IEnumerable<SChartSeries> series, out double minX, out double maxX, out double minY, out double maxY)
        {
            minX = double.MaxValue;
            maxX = double.MinValue;
            minY = double.MaxValue;
            maxY = double.MinValue;

            foreach (var item in series.SelectMany(s => s.Points))
            {
                minX = Math.Min(minX, item.X);
                maxX = Math.Max(maxX, item.X);
                minY = Math.Min(minY, item.Y);
                maxY = Math.Max(maxY, item.Y);
            }
        }

        /// <summary>
        /// Fewer decimals are kept as magnitude grows: 123.456 gives '123', 12.345 gives '12.3' and
        /// 0.05 gives '0.05', while values no larger than 0.001 keep six decimals. ToString uses
        /// the current culture's separator.
        /// </summary>
        public string FormatValue(double value)
        {
            var d = Math.Abs(value);

            if (d > 100)
                return Math.Round(value).ToString();

            if (d > 10)
                return Math.Round(value, 1).ToString();

            if (d > 1)
                return Math.Round(value, 2).ToString();

            if (d > .1)
                return Math.Round(value, 2).ToString();

            if (d > .01)
                return Math.Round(value, 3).ToString();

            if (d > .001)
                return Math.Round(value, 4).ToString();

            return Math.Round(value, 6).ToString();
        }

        /// <summary>
        /// Rendering always goes through SkiaSharp; bx and by are passed on unchanged.
        /// </summary>
        public string DrawAsBase64String(int bx, int by)
        {
            return DrawAsBase64StringSKIA(bx, by);
        }

        public string DrawAsBase64StringSKIA(int bx, int by)
        {
            SkiaSharpUtils.SChart chart = new SkiaSharpUtils.SChart
            {
                FontSize = FontSize,
                LegendVisible = LegendVisible
            };
            foreach (var serie in Series)
            {
                // A null Fill leaves the SkiaSharp fill null; otherwise all four ARGB channels,
                // alpha included, are copied.
                SKColor? backColor = null;//No fill by default
                if(serie.Fill!=null)//set colors
                {
                    backColor = new SKColor(serie.Fill.Value.R, serie.Fill.Value.G, serie.Fill.Value.B, serie.Fill.Value.A);
                }
                SkiaSharpUtils.SChartSeries scserie = new SkiaSharpUtils.SChartSeries
                {
                    AxisKey = serie.AxisKey,
                    AxisOffset = serie.AxisOffset,
                    Color = new SKColor(serie.Color.R, serie.Color.G, serie.Color.B, serie.Color.A),
                    Fill = backColor,
                    MaxY = serie.MaxY,
                    MinY = serie.MinY,
                    StaticRange = serie.StaticRange,
                    StepChange = serie.StepChange,
                    Thickness = serie.Thickness,
                    Title = serie.Title
            };
                chart.Series.Add(scserie);
                // Each point is copied by its X and Y values only, so STimePoint series arrive
                // with tick counts on X.
                foreach (var sp in serie.Points)//fill points
                {
                    scserie.Points.Add(new SkiaSharpUtils.SDoublePoint(sp.X,sp.Y));
                }
            }
            return chart.DrawAsBase64String(bx, by);
        }

        public bool LegendVisible
        {
            get { return _legendVisible; }
            set { _legendVisible = value; }
        }
        private bool _legendVisible;

        /// <summary>
        /// Inserts a corner before each point after the first, holding the previous Y: (0,1),(2,3)
        /// becomes (0,1),(2,1),(2,3), so the line draws as steps.
        /// </summary>
        private System.Collections.Generic.List<System.Drawing.PointF> SetStepChange(System.Collections.Generic.List<System.Drawing.PointF> points)
        {
            var pp = new System.Collections.Generic.List<System.Drawing.PointF>();
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                {
                    pp.Add(new System.Drawing.PointF(points[i].X, points[i - 1].Y));
                }

                pp.Add(points[i]);
            }
            return pp;
        }

        /// <summary>
        /// A span under seven days gives the date and short time; longer spans give the short date
        /// alone.
        /// </summary>
        private static string GetText(System.TimeSpan span, System.DateTime time)
        {
            if (span.TotalDays < 7)
            {
                return string.Format("{0} {1}", time.ToShortDateString(), time.ToShortTimeString());
            }

            return time.ToShortDateString();
        }
    }
}
