// Test stand-in for WPF's System.Windows.Size (WindowsBase), as the report page layout uses it.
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
}
