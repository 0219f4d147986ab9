/*
 * Renders series of time-stamped points into a line chart bitmap, with one y label column per axis
 * key and date labels along x. Draw first groups the series that have at least two points by
 * AxisKey. For each group it derives a rounded y range and writes it, with the label column width,
 * into each series. Later loops read those values back, so the grouping pass must run before
 * scaling and labelling. X values are read as DateTime ticks and share one range across all
 * series, and the caller owns the returned bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SkiaSharp;

namespace SkiaSharpUtils
{
    public class SChart
    {
        private bool _legendVisible;

        public List<SChartSeries> Series
        {
            get { return _series; }
        }

        private readonly List<SChartSeries> _series = new List<SChartSeries>();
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

        /// <summary>
        /// Assigns palette colors in series order, wrapping after the seventh, so the eighth series
        /// gets red again.
        /// </summary>
        public void SetAutoColor()
        {
            var colorIndex = 0;

            foreach (var item in _series)
            {
                item.Color = colors[colorIndex];

                colorIndex++;

                if (colorIndex >= colors.Length)
                    colorIndex = 0;
            }
        }

        /// <summary>
        /// Scans every point of the given series; an empty input leaves min at double.MaxValue and
        /// max at double.MinValue. Draw only passes GroupBy groups, and each of those holds a
        /// series with two or more points.
        /// </summary>
        private static void GetMinMax(IEnumerable<SChartSeries> series, out double minX, out double maxX, out double minY,
            out double maxY)
        {
            minX = double.MaxValue;
            maxX = double.MinValue;
            minY = double.MaxValue;
            maxY = double.MinValue;

            foreach (var v in series.SelectMany(s => s.Points))
            {
                minX = Math.Min(minX, v.X);
                maxX = Math.Max(maxX, v.X);

                minY = Math.Min(minY, v.Y);
                maxY = Math.Max(maxY, v.Y);
            }

        }

        /// <summary>
        /// Picks the number of decimals from the magnitude so labels stay short: 1234.56 gives
        /// 1235, 12.345 gives 12.3 and 0.0456 gives 0.046. The text follows the current culture.
        /// </summary>
        public string FormatValue(double value)
        {
            var abs = Math.Abs(value);

            if (abs > 100)
                return Math.Round(value).ToString();

            if (abs > 10)
                return Math.Round(value, 1).ToString();

            if (abs > 1)
                return Math.Round(value, 2).ToString();

            if (abs > 0.1)
                return Math.Round(value, 2).ToString();

            if (abs > 0.01)
                return Math.Round(value, 3).ToString();

            if (abs > 0.001)
                return Math.Round(value, 4).ToString();

            return Math.Round(value, 6).ToString();
        }

        /// <summary>
        /// Renders at the given size, encodes the result as PNG and returns it as base64; the
        /// bitmap is disposed once it is encoded.
        /// </summary>
        public string DrawAsBase64String(int bx, int by)
        {
            using (var bitmap = Draw(bx, by))
                return Convert.ToBase64String(bitmap.SavePngToArray());
        }

        /// <summary>
        /// Palette cycled by SetAutoColor.
        /// </summary>
        private static readonly SKColor[] colors = new[]
        {
            SKColors.Red,
            SKColors.Green,
            SKColors.Blue,
            SKColors.Tomato,
            SKColors.DodgerBlue,
            SKColors.Violet,
            SKColors.Orange
        };

        public bool LegendVisible
        {
            get { return _legendVisible; }
            set { _legendVisible = value; }
        }

        /// <summary>
        /// bx and by cover the plot plus its label space, and the bitmap adds a margin of 1.7 times
        /// the font size, times 1.5 on the width. With FontSize 12, a 600 by 400 request yields a
        /// 630 by 420 bitmap.
        /// </summary>
        public SKBitmap Draw(int bx, int by)
        {
            var step = FontSize * 1.7;

            var bitmap = new SKBitmap(bx + (int)(step * 1.5), by + (int)step);

            using (var paint = new SKPaint { TextSize = _fontSize })
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.FillRectangle(SKColors.White, new Rectangle(0, 0, bitmap.Width, bitmap.Height));

                var penStyle = SKColors.Gray;

                var minX = double.MaxValue;
                var maxX = double.MinValue;

                var axisOffset = 0d;
                var maxHeight = 0d;

                var axisCount = 0;

                // Series with fewer than two points are left out, so they set no range and get no
                // label column.
                foreach (var group in _series.Where(s => s.Points.Count > 1).GroupBy(s => s.AxisKey))
                {
                    axisCount++;

                    double minPoint;
                    double maxPoint;
                    double minY;
                    double maxY;

                    GetMinMax(group, out minPoint, out maxPoint, out minY, out maxY);

                    minX = Math.Min(minX, minPoint);
                    maxX = Math.Max(maxX, maxPoint);

                    // Pads the top by 7.5% of the span. A negative minimum is padded the same way,
                    // a StaticRange lowers a non-negative minimum by that fraction of itself, and
                    // any other positive minimum becomes zero. For Y from 10 to 110, maxY becomes
                    // 117.5 and minY becomes 0.
                    var additional = Math.Abs(maxY - minY) * 0.075;

                    maxY += additional;

                    if (minY < 0)
                        minY -= additional;
                    else if (group.Any(a => a.StaticRange.HasValue))
                    {
                        // When several series carry a StaticRange, the largest one is used; a minY
                        // of 80 with 0.1 becomes 72.
                        var value = group.Where(a => a.StaticRange.HasValue).Max(a => a.StaticRange.Value);
                        minY -= minY * value;
                    }
                    else if (minY > 0)
                    {
                        minY = 0;
                    }

                    // Spans over 5 are rounded to whole units so the stepping below works on
                    // integers; in the example, 117.5 rounds to 118.
                    if (Math.Abs(maxY - minY) > 5)
                    {
                        maxY = Math.Round(maxY);
                        minY = Math.Round(minY);
                    }

                    // Raises maxY one unit at a time, at most 100 times, until the span is a
                    // multiple of 50, or of 10 for smaller maxima. This gives a round top value. A
                    // span of 215 becomes 250.
                    var absMaxY = Math.Abs(maxY);

                    if (absMaxY >= 50)
                        for (var i = 0; i < 100; i++)
                        {
                            if (Math.Round(Math.Abs(maxY - minY)) % 50 == 0)
                                break;

                            maxY++;
                        }
                    else if (absMaxY >= 10)
                    {
                        for (var i = 0; i < 100; i++)
                        {
                            if (Math.Round(Math.Abs(maxY - minY)) % 10 == 0)
                                break;

                            maxY++;
                        }
                    }


                    var maxXWidth = 0f;
                    var maxXHeight = 0f;

                    // Measures the labels at one to eight ninths of the range to find the widest
                    // and tallest. These set this axis's column width and the label row height.
                    for (var i = 1d; i < 9; i++)
                    {
                        var size = new SKRect();

                        paint.MeasureText(FormatValue(i.Scale(0, 9, minY, maxY)), ref size);

                        maxXHeight = Math.Max(maxXHeight, size.Height);
                        maxXWidth = Math.Max(maxXWidth, size.Width);
                    }

                    // Stores the range and column width on each series, because the drawing and
                    // labelling passes below read them back from there.
                    foreach (var series in group)
                    {
                        series.MinY = minY;
                        series.MaxY = maxY;
                        series.AxisOffset = maxXWidth;
                    }

                    // Label columns sit side by side, so their widths add up; the row height keeps
                    // the value from the last group.
                    axisOffset += maxXWidth;
                    maxHeight = maxXHeight;
                }

                // With no series of two or more points there is no range, so the chart stays
                // blank.
                if (axisCount == 0)
                    return bitmap;

                // X values are read as DateTime ticks.
                var minDate = new DateTime((long)minX);
                var maxDate = new DateTime((long)maxX);

                // Spans over a week are widened by a day on each side and cut to midnight, so the
                // labels fall on whole dates; shorter spans keep their exact ends.
                if ((maxDate - minDate).TotalDays > 7)
                {
                    minDate = new DateTime((long)minX).Subtract(TimeSpan.FromDays(1));
                    maxDate = new DateTime((long)maxX).Add(TimeSpan.FromDays(1));

                    minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day);
                    maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day);
                }

                minX = minDate.Ticks;
                maxX = maxDate.Ticks;

                // Adds a 10% gap between the label columns and the plot; two 40-pixel columns give
                // an offset of 88.
                axisOffset += axisOffset * 0.1d;

                var axisSize = new SKSize((float)axisOffset, (float)maxHeight);

                var ax = (int)axisSize.Width;
                var ay = (int)axisSize.Height;

                // The plot is what remains of bx and by after the y label columns and one label
                // height.
                var width = bx - ax;
                var height = by - ay;

                // Draws the eight inner grid lines each way at ninths of the plot; the border
                // rectangle drawn later supplies the outer edges.
                for (var i = 1d; i < 9; i++)
                {
                    var x = (float)i.Scale(0, 9, 0, width) + ax;

                    canvas.DrawLine(penStyle, x, 1, x, height, 1);

                    x = (float)i.Scale(0, 9, 0, height);

                    canvas.DrawLine(penStyle, ax, x, width + (float)ax, x, 1);
                }

                foreach (var series in _series)
                {
                    // Each series uses its own axis range and the shared x range. A series left
                    // out of grouping has at most one point, so it yields fewer than two points
                    // here and is not drawn.
                    var points = series.Scale(minX, maxX, series.MinY, series.MaxY, width, height, ax, ay);

                    if (points.Count >= 2)
                    {
                        // Runs before the fill so that the filled area follows the steps.
                        if (series.StepChange)
                            points = SetStepChange(points);

                        if (series.Fill != null)
                        {
                            // Copies the line before the two bottom corners are added. The polygon
                            // then reaches down to the bottom edge, while the outline drawn over
                            // it follows only the data.
                            var cp = points.ToArray();

                            points.Insert(0, new SKPoint(cp[0].X, height));
                            points.Add(new SKPoint(cp[cp.Length - 1].X, height));

                            canvas.FillPolygon(series.TFill, points.ToArray());
                            canvas.DrawLines(series.Color, cp, (float)series.Thickness);
                        }
                        else
                        {
                            canvas.DrawLines(series.Color, points.ToArray(), (float)series.Thickness);
                        }
                    }
                }

                // The border closes the grid, and the white strip from the bottom edge down covers
                // whatever was drawn below the plot before the x labels go there.
                canvas.DrawRectangle(penStyle, new Rectangle(ax, 1, width, height - 2));
                canvas.FillRectangle(SKColors.White, new Rectangle(0, height, bitmap.Width, ay * 2));

                var aw = 0d;

                // Repeats the grouping of the first pass. GroupBy yields keys in order of first
                // appearance, so each label column lines up with the width measured for it.
                foreach (var group in _series.Where(s => s.Points.Count > 1).GroupBy(s => s.AxisKey))
                {
                    var series = group.FirstOrDefault();

                    if (series != null)
                    {
                        var textBrush = SKColors.DarkBlue;

                        // Labels take the series color only when the legend is on and there are
                        // several axes, which lets each column be matched to its line.
                        if (_legendVisible && axisCount > 1)
                            textBrush = series.Color;

                        // Nine labels run from the axis minimum up to eight ninths of the range.
                        for (var i = 0d; i < 9; i++)
                        {
                            // Label positions step by ninths of the height, and the values step by
                            // ninths of the range, so each label matches its grid line.
                            var y = height - (float)i.Scale(0, 9, 0, height) - axisSize.Height / 2;
                            var value = i.Scale(0, 9, series.MinY, series.MaxY);

                            DrawText(canvas, (float)aw, y, FormatValue(value), textBrush);
                        }

                        // Moves right by this axis's measured column width.
                        aw += series.AxisOffset;
                    }
                }

                var minTime = new DateTime((long)minX);
                var maxTime = new DateTime((long)maxX);
                var span = maxTime - minTime;

                // A zero span, as when every point shares one time, draws no x labels.
                if (span.TotalSeconds > 0)
                {
                    // Nine date labels are spread evenly across the plot, with their baseline 15
                    // pixels below it.
                    for (var v = 0d; v < 9; v++)
                    {
                        var x = (float)v.Scale(0, 9, ax, ax + width);
                        var time = GetText(span, new DateTime((long)v.Scale(0, 9, minTime.Ticks, maxTime.Ticks)));

                        DrawText(canvas, x, height + 15, time, SKColors.DarkBlue);
                    }
                }

                return bitmap;
            }
        }

        /// <summary>
        /// Turns a line into steps by adding, at each new X, a point that keeps the previous Y. (0,
        /// 10), (5, 20) becomes (0, 10), (5, 10), (5, 20), so n points give 2n - 1.
        /// </summary>
        private List<SKPoint> SetStepChange(List<SKPoint> points)
        {
            var npoints = new List<SKPoint>();

            for (var i = 0; i < points.Count; i++)
            {
                if (i > 0)
                    npoints.Add(new SKPoint(points[i].X, points[i - 1].Y));

                npoints.Add(points[i]);
            }

            return npoints;
        }

        /// <summary>
        /// Draws text rotated by angle degrees about (x, y); SKAutoCanvasRestore puts the canvas
        /// transform back when the block ends.
        /// </summary>
        public void DrawRotatedText(SKCanvas canvas, float x, float y, float angle, string text, SKColor brush)
        {
            using (var font = new SKPaint { TextSize = _fontSize, Color = brush })
            {
                var p = new SKPoint(x, y);

                using (new SKAutoCanvasRestore(canvas))
                {
                    canvas.Translate(p);
                    canvas.RotateDegrees(angle);

                    canvas.DrawText(text, new SKPoint(0, 0), font);

                    canvas.RotateDegrees(-angle);
                    canvas.Translate(new SKPoint(-x, -y));
                }
            }
        }

        /// <summary>
        /// Uses a font one size below FontSize, switching to the Simsun family when the current
        /// culture's language is Chinese.
        /// </summary>
        public void DrawText(SKCanvas canvas, float x, float y, string text, SKColor brush)
        {
            using (var font = new SKPaint { TextSize = _fontSize-1, Color = brush })
            {
                if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
                {
                    font.Typeface = SKTypeface.FromFamilyName("Simsun");
                }

                var p = new SKPoint(x, y);

                canvas.DrawText(text, p, font);
            }
        }

        /// <summary>
        /// Chooses the label format from the whole span, adding the time of day when it is under
        /// seven days. Chinese cultures get fixed year/month/day and 24-hour forms, and others use
        /// the culture's short patterns.
        /// </summary>
        private static string GetText(TimeSpan span, DateTime time)
        {
            if( Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "zh")
            {
                if (span.TotalDays < 7)
                {
                    return time.ToString("yyyy/MM/dd") + " " + time.ToString("HH:mm");
                }
                else
                {
                    return time.ToString("yyyy/MM/dd");
                }
            }
            else
            {
                if (span.TotalDays < 7)
                {
                    return time.ToShortDateString() + " " + time.ToShortTimeString();
                }
                else
                {
                    return time.ToShortDateString();
                }
            }          
        }
    }
}
