/*
 * Renders a series of points as a filled area chart into a GDI+ bitmap, and converts such a bitmap
 * into a WPF image. DrawPlot takes the X range from the data. It builds the Y range through a
 * fixed chain: Minimum/DownShift/Step snapping, 10% headroom, ceiling, SmartRound, Maximum, then
 * PlotMin/PlotMax overrides. It then maps every point to pixels with the clamped Scale helper. The
 * bounds stay in the instance fields, so MinX..MaxY and ActualPlotMin/ActualPlotMax read after
 * DrawPlot describe that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Drawing = System.Drawing;
using ImagingSys = System.Drawing.Imaging;
using Windows = System.Windows;

namespace JalvaRel.CommonControlos
{
    public class PlotDrawer
    {
        /// <summary>
        /// Data bounds. DrawPlot overwrites all four whenever it gets a non-empty point array, and
        /// the Y pair then holds the adjusted range actually used for scaling.
        /// </summary>
        private double _minX;
        private double _maxX;
        private double _minY;
        private double _maxY;

        private bool _smartRounding = true;
        /// <summary>
        /// NaN in _plotMin/_plotMax means no override; any other value replaces the computed Y
        /// bound at draw time, while the _actual fields keep the bound computed before that
        /// override.
        /// </summary>
        double _plotMin = double.NaN;
        double _actualPlotMin = double.NaN;
        double _plotMax = double.NaN;
        double _actualPlotMax = double.NaN;

        public static double Scale(double value, double min, double max, double minScale, double maxScale)
        {
            // Linear map of value from [min,max] onto [minScale,maxScale], clamped to the target
            // range. Example: 5 in [0,10] onto [0,100] gives 50, and 15 gives 100. When max equals
            // min the division yields NaN or infinity and minScale is returned.
            var result = minScale + ((value - min) / (max - min) * (maxScale - minScale));

            if (double.IsNaN(result) || double.IsInfinity(result))
                return minScale;

            if (result < minScale)
            {
                return minScale;
            }
            if (result > maxScale)
            {
                return maxScale;
            }
            return result;
        }
        public double MinX
        {
            get { return _minX; }
            set { _minX = value; }
        }
        public double MaxX
        {
            get { return _maxX; }
            set { _maxX = value; }
        }
        public double MinY
        {
            get { return _minY; }
            set { _minY = value; }
        }
        public double MaxY
        {
            get { return _maxY; }
            set { _maxY = value; }
        }
        public bool SmartRounding { get => _smartRounding; set => _smartRounding = value; }
        public bool ForceCelling { get; set; }
        public double? Minimum { get; set; }

        /// <summary>
        /// Максимально возможное отклонение, в абсолютном выражении, в сторону минимума, ниже минимума плюс 100 росчерков в случае с ГОСТовым графиком
        /// </summary>
        public double? DownShift { get; set; }

        public double? Step { get; set; }
        public double? Maximum { get; set; }
        public double PlotMin { get => _plotMin; set => _plotMin = value; }
        public double ActualPlotMin { get => _actualPlotMin; set => _actualPlotMin = value; }
        public double PlotMax { get => _plotMax; set => _plotMax = value; }
        public double ActualPlotMax { get => _actualPlotMax; set => _actualPlotMax = value; }

        ///<summary>
        /// Returns the truncated, rouded to upper step value.
        ///</summary>
        public static double More(double value, int increment)
        {
            // Values within one increment of zero come back unchanged. Otherwise the start is
            // value rounded to the nearest ten, then stepped up by increment until it is not below
            // value. Example: 1234 with 25 starts at 1230 and ends at 1255, so the result need not
            // be a multiple of increment.
            if (Math.Abs(value) <= increment)
                return value;
            double returnValue = Math.Round(value / 100.0, 1) * 100.0;

            while (returnValue < value)
            {
                returnValue += increment;
            }
            return returnValue;
        }

        public static double Less(double value, int increment)
        {
            if (Math.Abs(value) <= increment)
                return value;
            // Mirror of More, stepping down from the nearest ten. Example: 1267 with 25 starts at
            // 1270 and ends at 1245.
            double returnValue = Math.Round(value / 100.0, 1) * 100.0;
            while (returnValue > value)
            {
                returnValue -= increment;
            }
            return returnValue;
        }

        public static double Increase(double velue, int devider)
        {
            // Lands on the next multiple of devider above the ceiling, so an exact multiple still
            // rises a full step. Example: 1234.2 with 25 gives 1235, remainder 10, result 1250;
            // 1250 gives 1275.
            double strippedValue = Math.Ceiling(velue);
            double remainder = strippedValue % devider;
            return strippedValue - remainder + devider;
        }

        private static double SmartRound(double value)
        {
            // Granularity follows magnitude: above 1000 a multiple of 25, above 100 of 10, above
            // 50 of 5, and below that plain rounding with more decimals as the value shrinks.
            // Example: 73 gives 75, 42.6 gives 43, 0.3456 gives 0.35. Only the top three bands
            // always move upward.
            double positiveValue = Math.Abs(value);
            if (positiveValue > 1000.0)
                return Increase(value, 25);
            else if (positiveValue > 100.0)
                return Increase(value, 10);
            else if (positiveValue > 50.0)
                return Increase(value, 5);
            else if (positiveValue > 10.0)
                return Math.Round(value);
            else if (positiveValue > 1.0)
                return Math.Round(value, 1);
            else if (positiveValue > 1.0e-1)
                return Math.Round(value, 2);
            else if (positiveValue > 1.0e-2)
                return Math.Round(value, 3);
            else if (positiveValue > 1.0e-3)
                return Math.Round(value, 4);
            else
                return Math.Round(value, 6);
        }

        public Drawing.Bitmap DrawPlot(double width, double height, Point[] points, Drawing.Color fill, Drawing.Color stroke)
        {
            int auxWidth = (int)width;
            int auxHeight = (int)height;
            Drawing.Bitmap bitmap = new Drawing.Bitmap(auxWidth, auxHeight);

            Drawing.Pen lightGrayPen = new Drawing.Pen(Drawing.Color.LightGray, 1);

            // Minimum horizontal pixel gap between drawn points: auxWidth/512 in integer division,
            // at least 1. Example: 1024 px wide gives 2, so a point closer than 2 px to the last
            // kept one is skipped.
            double coordStrokeThreshold = Math.Max(1, auxWidth / 512);

            // With no points the bitmap is returned blank and the bound fields keep their previous
            // values.
            if (points.Length > 0)
            {
                _minX = Double.MaxValue;
                _maxX = Double.MinValue;
                _minY = Double.MaxValue;
                _maxY = Double.MinValue;
                foreach (var point in points)
                {
                    _minX = Math.Min(_minX, point.X);
                    _maxX = Math.Max(_maxX, point.X);
                    _minY = Math.Min(_minY, point.Y);
                    _maxY = Math.Max(_maxY, point.Y);
                }
                // Records whether the DownShift branch ran; that branch already snaps the maximum,
                // so the 10% headroom below is skipped after it.
                bool noDownShift = true;
                if(DownShift != null && Step != null && Minimum != null)
                {
                    // Min plus DownShift is snapped down by Step but never falls below Minimum,
                    // and the maximum is snapped up by Step. Step is truncated to int, at least 1.
                    _minY = Math.Max(Less(_minY + DownShift.Value, Math.Max(1, (int)Step)), Minimum.Value);
                    _maxY = More(_maxY, Math.Max(1, (int)Step));
                    noDownShift = false;
                }
                else if (Minimum != null)
                {
                    // Minimum alone replaces the data minimum exactly, without snapping.
                    _minY = Minimum.Value;
                }
                // Грани возможностей для округлений максимума и минимума в зависимости от относительной амплитуды значений
                if (noDownShift && _smartRounding)
                {
                    // Example: data 20..80 raises the maximum to 86, which SmartRound then turns
                    // into 90.
                    _maxY += Math.Abs(_maxY - _minY) * 0.1; // + 10%
                }
                if (ForceCelling)
                {
                    // A maximum of exactly zero is left alone by both rounding steps; an explicit
                    // Maximum bypasses them and is applied afterwards.
                    if (Maximum == null && _maxY != 0)
                    { _maxY = Math.Ceiling(_maxY); }
                }
                if (_smartRounding)
                {
                    if (Maximum == null && _maxY != 0)
                    { _maxY = SmartRound(_maxY); }
                }
                if (Maximum != null)
                {
                    _maxY = Maximum.Value;
                }
                // The computed bounds are published before the PlotMin/PlotMax overrides, so
                // callers can see both.
                _actualPlotMax = _maxY;
                _actualPlotMin = _minY;
                if (!double.IsNaN(_plotMax))
                    _maxY = _plotMax;
                if (!double.IsNaN(_plotMin))
                    _minY = _plotMin;

                using (Drawing.Graphics graphics = Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    // Coordinates span width-2 by height-2, so the last two pixel rows and columns
                    // stay outside the plotted range.
                    auxHeight -= 2;
                    auxWidth -= 2;
                    // pp of last significant x
                    float ppReg = float.MinValue;
                    float x;
                    float y;
                    List<Drawing.PointF> pointFs = new List<Drawing.PointF>();
                    // The polygon starts and ends on the bottom edge so FillPolygon shades the
                    // area under the curve.
                    pointFs.Add(new Drawing.PointF(0, (float)auxHeight));
                    foreach (var point in points)
                    {
                        x = (float)Scale(point.X, _minX, _maxX, 0, auxWidth);
                        // With ppReg starting at float.MinValue, the first point is always kept.
                        if ((Math.Abs(ppReg - x) >= coordStrokeThreshold))
                        {
                            // A flat range of zeros puts points on the bottom edge and any other
                            // flat range puts them on the top edge, instead of relying on Scale's
                            // NaN fallback.
                            if (_minY == _maxY && _minY == 0)
                            {
                                y = 0;
                            }
                            else if (_minY == _maxY)
                            {
                                y = (float)auxHeight;
                            }
                            else
                            {
                                y = (float)Scale(point.Y, _minY, _maxY, 0, auxHeight);
                            }
                            // Bitmap Y grows downward, so the scaled height is subtracted from the
                            // bottom.
                            pointFs.Add(new Drawing.PointF(x, (float)(auxHeight - y)));
                            ppReg = x;
                        }
                    }
                    if (points.Length == 1 && pointFs.Count > 0)
                    {
                        // A single point maps to x = 0 with no horizontal extent, so a copy at the
                        // right edge turns it into a level line.
                        pointFs.Add(new Drawing.PointF((float)auxWidth, pointFs[pointFs.Count - 1].Y));
                    }
                    pointFs.Add(new Drawing.PointF((float)auxWidth, (float)auxHeight));
                    Drawing.PointF[] finalPoints = pointFs.ToArray();
                    graphics.FillPolygon(new Drawing.SolidBrush(fill), finalPoints);
                    graphics.DrawLines(new Drawing.Pen(stroke), finalPoints);


                    //Отрисовка линии последнего значения
                    if (points.Length > 0)
                    {
                        // Full-width line at the last input value. Unlike the polygon, a flat
                        // range here falls back to Scale's minScale, the bottom edge.
                        y = (float)Scale(points[points.Length - 1].Y, _minY, _maxY, 0, auxHeight);
                        graphics.DrawLine(new Drawing.Pen(Drawing.Color.Tomato), 0, (float)auxHeight - y, (float)auxWidth, (float)auxHeight - y);
                    }
                }
            }
            return bitmap;
        }
        public static ImageSource FromBmp(Drawing.Image bitmap, ImagingSys.ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The image is encoded into memory and decoded by WPF. With OnLoad, BitmapImage
                // reads the whole stream during EndInit, so the image stays usable after the
                // stream is disposed.
                bitmap.Save(ms, format);
                ms.Position = 0;
                System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = ms;
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bmp.EndInit();
                return bmp;
            }
        }

    }
}
