/*
 * Describes one chart series: style settings that SChart reads when it copies the series for
 * drawing, plus a point list that callers fill. Scale turns those points into pixel coordinates
 * through the clamped rescale helper, so values outside the given ranges land on the chart edge.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using cl = System.Drawing.Color;

namespace netExtensionLib.Charting
{
    public class SChartSeries
    {
        private bool _stepChange;
        public bool StepChange
        {
            get { return _stepChange; }
            set { _stepChange = value; }
        }

        private double? _staticRange;
        public double? StaticRange
        {
            get { return _staticRange; }
            set { _staticRange = value; }
        }

        private System.Drawing.Color _color = cl.Blue;
        public System.Drawing.Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        private System.Drawing.Color? _fill;
        public System.Drawing.Color? Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }

        /// <summary>
        /// The default key is -1, and SChart copies it unchanged.
        /// </summary>
        private int _axisKey = -1;
        public int AxisKey
        {
            get
            {
                return _axisKey;
            }
            set
            {
                _axisKey = value;
            }
        }

        private double _axisOffset;
        public double AxisOffset
        {
            get { return _axisOffset; }
            set { _axisOffset = value; }
        }

        private double _min;
        public double MinY
        {
            get { return _min; }
            set { _min = value; }
        }

        private double _max;
        public double MaxY
        {
            get { return _max; }
            set { _max = value; }
        }

        private double _thickness = 2.0d;
        public double Thickness
        {
            get { return _thickness; }
            set { _thickness = value; }
        }

        /// <summary>
        /// Exposed as the live list; points are added through it and are not copied here.
        /// </summary>
        private readonly List<ISPoint> _points = new List<ISPoint>();
        public List<ISPoint> Points
        {
            get { return _points; }
        }

        /// <summary>
        /// Maps points to pixels, sorted by X. A point is kept only when it moves at least one
        /// pixel in X or Y from the last kept point, so dense data is thinned. Y is flipped
        /// because screen Y grows downward. X gets the xo offset; yo is not applied.
        /// </summary>
        public List<System.Drawing.PointF> Scale(double minX, double maxX, double minY, double maxY, int width, int height, int xo, int yo)
        {
            // Starting at double.MinValue makes the first point always pass the one-pixel test
            // below.
            double lx = double.MinValue, ly = double.MinValue;
            var pps = new List<System.Drawing.PointF>();
            foreach (var item in _points.OrderBy(p => p.X))
            {
                // Example: with minX 0, maxX 1000 and width 100, X values 0, 5 and 10 map to 0,
                // 0.5 and 1; the 0.5 point is dropped unless its Y moved a pixel.
                var x = item.X.Scale(minX, maxX, 0, width);
                var y = item.Y.Scale(minY, maxY, 0, height);

                // X is compared without Abs because points are sorted by X, so the change is never
                // negative.
                if (x - lx >= 1 || System.Math.Abs(y - ly) >= 1)
                {
                    // A Y value at minY maps to row height - 1, the bottom pixel row.
                    pps.Add(new System.Drawing.PointF((float)(x + xo), (float)(height - y) - 1));
                    lx = x;
                    ly = y;
                }
            }

            return pps;
        }
    }
}
