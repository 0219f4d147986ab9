/*
 * Describes one chart line: its points, its look and the y axis it shares with other series.
 * SChart.Draw groups series by AxisKey and writes each group's y range and label width into MinY,
 * MaxY and AxisOffset. It then calls Scale with those values to get pixel points, and SChartSeries
 * itself computes no range.
 */
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace SkiaSharpUtils
{
    public class SChartSeries
    {
        private bool _stepChange;
        private double? _staticRange;
        private SKColor _color = SKColors.Blue;
        private string _title;
        private SKColor? _fill;

        public bool StepChange
        {
            get { return _stepChange; }
            set { _stepChange = value; }
        }

        public double? StaticRange
        {
            get { return _staticRange; }
            set { _staticRange = value; }
        }

        public SKColor Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public SKColor? Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }

        /// <summary>
        /// Returns the Fill color at alpha 128, about half opacity, for the area under the line, or
        /// transparent when Fill is unset.
        /// </summary>
        public SKColor TFill
        {
            get
            {
                if (_fill != null)
                {
                    return new SKColor(_fill.Value.Red, _fill.Value.Green, _fill.Value.Blue, 128);
                }
                else
                {
                    return SKColors.Transparent;
                }
            }
        }

        /// <summary>
        /// Series that keep the default key -1 share a single y axis.
        /// </summary>
        private int _axisKey = -1;
        private double _axisOffset;
        /// <summary>
        /// These back MinY and MaxY, which SChart.Draw sets per axis group before it draws.
        /// </summary>
        private double _min;
        private double _max;
        private double _thickness = 2;
        private readonly List<ISPoint> _points = new List<ISPoint>();

        public int AxisKey
        {
            get { return _axisKey; }
            set { _axisKey = value; }
        }

        public double AxisOffset
        {
            get { return _axisOffset; }
            set { _axisOffset = value; }
        }

        public double MinY
        {
            get { return _min; }
            set { _min = value; }
        }

        public double MaxY
        {
            get { return _max; }
            set { _max = value; }
        }

        public double Thickness
        {
            get { return _thickness; }
            set { _thickness = value; }
        }

        public List<ISPoint> Points
        {
            get { return _points; }
        }

        /// <summary>
        /// Maps data to pixels, with y flipped so larger values sit higher. Points are sorted by X.
        /// A point is dropped unless it moves at least 1 pixel right, up or down from the last
        /// point kept.
        /// </summary>
        public List<SKPoint> Scale(double minX, double maxX, double minY, double maxY, int width, int height, int xo,
            int yo)
        {
            // Starting both at double.MinValue makes the first point always pass the distance
            // test.
            var lx = double.MinValue;
            var ly = double.MinValue;

            var points = new List<SKPoint>();

            foreach (var point in _points.OrderBy(p => p.X))
            {
                var x = point.X.Scale(minX, maxX, 0, width);
                // Values outside the given ranges are clamped to the edges by DoubleTools.Scale.
                var y = point.Y.Scale(minY, maxY, 0, height);

                if (x - lx >= 1 || System.Math.Abs(y - ly) >= 1)
                {
                    // Flips y so the axis minimum lands on row height - 1, and xo shifts the point
                    // past the label columns.
                    points.Add(new SKPoint((float)(x + xo), (float)(height - y) - 1));
                    lx = x;
                    ly = y;
                }
            }

            return points;
        }
    }
}
