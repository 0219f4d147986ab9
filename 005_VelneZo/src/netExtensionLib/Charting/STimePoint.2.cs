/*
 * Chart point whose X comes from a DateTime, with Y fixed at construction.
 */
using System;

namespace netExtensionLib.Charting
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
            // Ticks count 100-nanosecond intervals, so X spans are very large numbers.
            get { return _time.Ticks; }
        }

        public double Y
        {
            get;
            private set;
        }
    }
}
