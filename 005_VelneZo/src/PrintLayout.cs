// Page geometry of the printed reports, in WPF pixels (1/96 inch): A4_1 is an A4 page with one column.
using System.Windows;

namespace VelneZo
{
    public class PrintLayout
    {
        public static readonly PrintLayout A4_1 = new PrintLayout(new Size(793.7, 1122.5), new Thickness(75.6, 56.7, 56.7, 56.7));

        public Size Size { get; }

        public Thickness Margin { get; }

        public double ColumnWidth => Size.Width - Margin.Left - Margin.Right;

        private PrintLayout(Size size, Thickness margin)
        {
            Size = size;
            Margin = margin;
        }

        public static double PointsToPixels(double points) => points * 96.0 / 72.0;

        public static double PixelsToPoints(double pixels) => pixels * 72.0 / 96.0;
    }
}
