// Test stand-in for WPF's PresentationCore (absent on Linux): the colour types ChartFunctions builds its band palette from.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public static class Colors
    {
    }
}
