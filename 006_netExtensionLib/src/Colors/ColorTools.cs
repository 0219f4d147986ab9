using System;
using System.Windows.Media;

namespace netExtensionLib.Colors
{
    /// <summary>
    /// Colour palettes and conversions for charts.
    /// </summary>
    public static class ColorTools
    {
        // Palette of phase-resolved partial-discharge plots: low values blue, high values red.
        private static readonly System.Drawing.Color[] PrpdStops =
        {
            System.Drawing.Color.Blue, System.Drawing.Color.Cyan, System.Drawing.Color.Lime,
            System.Drawing.Color.Yellow, System.Drawing.Color.Red
        };

        /// <summary>
        /// Returns count colours running evenly through the PRPD palette.
        /// </summary>
        public static System.Drawing.Color[] PRPD(int count)
        {
            var result = new System.Drawing.Color[count];
            for (int i = 0; i < count; i++)
            {
                double pos = count == 1 ? 0 : (double)i / (count - 1) * (PrpdStops.Length - 1);
                int k = Math.Min((int)pos, PrpdStops.Length - 2);
                double t = pos - k;
                System.Drawing.Color a = PrpdStops[k], b = PrpdStops[k + 1];
                result[i] = System.Drawing.Color.FromArgb(
                    (int)Math.Round(a.R + (b.R - a.R) * t),
                    (int)Math.Round(a.G + (b.G - a.G) * t),
                    (int)Math.Round(a.B + (b.B - a.B) * t));
            }
            return result;
        }

        public static SolidColorBrush ToWpfBrush(this System.Drawing.Color color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
