// Test stand-in for WPF's PresentationCore (absent on Linux): the named colours ChartFunctions builds its band palette from (none here).
namespace System.Windows.Media
{
    public static class Colors
    {
    }
}
