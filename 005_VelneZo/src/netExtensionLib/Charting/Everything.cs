/*
 * Holds the clamped linear rescale used to map chart values to pixels, and the X/Y point interface
 * that series store.
 */
namespace netExtensionLib.Charting
{
    internal static class DoubleTools
    {
        public static double Scale(this double value, double min, double max, double minScale, double maxScale)
        {
            // Example: 5 in 0..10 mapped to 0..200 gives 100; equal min and max give NaN or
            // infinity, which returns minScale.
            double ret = minScale + ((value - min) / (max - min) * (maxScale - minScale));
            if (double.IsNaN(ret) || double.IsInfinity(ret))
            {
                return minScale;
            }

            if (ret < minScale)
            {
                return minScale;
            }

            if (ret > maxScale)
            {
                return maxScale;
            }

            return ret;
        }
    }

    public interface ISPoint
    {
        double X { get; }
        double Y { get; }
    }
}
