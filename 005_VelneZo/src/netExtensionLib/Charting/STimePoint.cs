/*
 * A chart point whose X is the time's tick count, so time series scale on the same numeric axis as
 * plain points.
 */
using System;

namespace netExtensionLib.Charting
{
    public class STimePoint : ISPoint
    {
        private DateTime _time;
        public STimePoint (DateTime x, double y)
        {
            _time = x;
            Y = y;
        }
        public DateTime Time { get { return _time; } set { _time = value; } }
        public double X { get { return _time.Ticks; } }
        public double Y { get; private set; }
    }
}
