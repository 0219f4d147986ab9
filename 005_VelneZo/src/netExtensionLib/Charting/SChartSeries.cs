/*
 * Holds one chart series: its points and drawing settings such as colour, optional fill, axis key
 * and offset, Y range, static range and line thickness. Scale turns the points into pixel
 * positions for a plot area of given size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace netExtensionLib.Charting
{
    public class SChartSeries
    {
        private Color _color = Color.Blue;
        private bool _stepChange;
        private double? _staticRange;
        private int _axisKey = -1;
        private string _title;
        private Color? _fill = null;
        private double _axisOffset = 0;
        /// <summary>
        /// MinY and MaxY start at 0; SChart passes them to the renderer as they are.
        /// </summary>
        private double _min = 0;
        private double _max= 0;
        private double _thickness = 2;
        private readonly List<ISPoint> _points = new List<ISPoint>();
        public bool StepChange { get { return _stepChange; } set { _stepChange = value; } }
        public double? StaticRange { get { return _staticRange; } set { _staticRange = value; } }
        public Color Color { get { return _color; } set { _color = value; } }
        public string Title { get { return _title; } set { _title = value; } }
        public Color? Fill { get { return _fill; } set { _fill = value; } }
        public int AxisKey { get { return _axisKey; } set { _axisKey = value; } }
        public double AxisOffset { get { return _axisOffset; } set { _axisOffset = value; } }
        public double MinY { get { return _min; } set { _min = value; } }
        public double MaxY { get { return _max; } set { _max = value; } }
        public double Thickness { get { return _thickness; } set { _thickness = value; } }
        public List<ISPoint> Points { get { return _points; } }

        /// <summary>
        /// Sorts by X, maps into 0..width and 0..height with clamping, shifts X by xo and flips Y
        /// so larger values sit higher. The first point is always kept; later ones only if dx or dy
        /// grew by at least one pixel since the last kept point, which thins dense data. Example:
        /// height 100 and dy 30 give a Y of 69.
        /// </summary>
        public List<PointF> Scale(double minX, double maxX, double minY, double maxY, int width, int height, int xo, int yo)
        {
                var lastX = double.MinValue;
                var lastY = double.MinValue;
                
                List<PointF> points = new List<PointF>();
                foreach (var p in _points.OrderBy(p => p.X))
                {
                    var dx = DoubleTools.Scale(p.X, minX, maxX, 0, width);
                    var dy = DoubleTools.Scale(p.Y, minY, maxY, 0, height);
                    if (dx - lastX >= 1 || dy - lastY >= 1)
                    {
                        points.Add(new PointF((float)(dx + xo), (float)(height - dy) - 1));
                        lastX = dx;
                        lastY = dy;      
                    }
                }
                return points;
        }
    }
}
