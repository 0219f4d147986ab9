// Test stand-in for WPF's System.Windows.Size and Point (WindowsBase), as the report page layout and the humidity calculation use them.
namespace System.Windows
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
