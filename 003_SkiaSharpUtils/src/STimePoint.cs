/*
 * Makes a point whose X is its DateTime's Ticks as a double, which SChart.Draw turns back into
 * dates for its labels. Time can change after construction, but Y cannot.
 */
using System;

namespace SkiaSharpUtils
{
    public class STimePoint : ISPoint
    {
        private DateTime _time;

        public STimePoint(DateTime x, double y)
        {
            _time = x;
            Y = y;
        }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public double X
        {
            get { return _time.Ticks; }
        }

        public double Y { get; private set; }
    }
}
