/*
 * Declares the point interface charts consume and a clamped linear mapping helper.
 */
namespace netExtensionLib.Charting
{
	public interface ISPoint
    {
		double X { get; }
		double Y { get; }
    }

    static class DoubleTools
    {
        /// <summary>
        /// Maps value from min..max onto minScale..maxScale, clamping to that range; a NaN or
        /// infinite result, as when min equals max, gives minScale. Example: 5 in 0..10 onto 0..200
        /// gives 100.
        /// </summary>
        public static double Scale(this double value, double min, double max, double minScale, double maxScale)
        {
            var res = minScale + (((value - min) / (max - min)) * (maxScale - minScale));
            if (double.IsNaN(res) || double.IsInfinity(res))
                return minScale;
            if (res < minScale)
                return minScale;
            if (res > maxScale)
                return maxScale;
            return res;
        }
    }
}
