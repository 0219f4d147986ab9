/*
 * Defines a chart point as read-only X and Y doubles, with a plain struct implementation.
 */
namespace SkiaSharpUtils
{
    public interface ISPoint
    {
        double X { get; }
        double Y { get; }
    }

    public struct SDoublePoint : ISPoint
    {
        public double X { get; }
        public double Y { get; private set; }

        public SDoublePoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
