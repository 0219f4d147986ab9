/*
 * Maps a value linearly from one range onto another and clamps the result to the target range.
 */
namespace SkiaSharpUtils
{
    internal static class DoubleTools
    {
        public static double Scale(this double value, double min, double max, double minScale, double maxScale)
        {
            var result = minScale + (value - min) / (max - min) * (maxScale - minScale);

            // If max equals min the division yields NaN or infinity, so minScale is returned;
            // Scale(5, 0, 10, 0, 100) yields 50.
            if (double.IsNaN(result) || double.IsInfinity(result))
                return minScale;

            if (result < minScale)
                return minScale;

            if (result > maxScale)
                return maxScale;

            return result;
        }
    }
}
