// Test stand-in for WPF's PresentationFramework (absent on Linux): the control base OxyPlot.Wpf's PlotView stands on; it is never laid out.
namespace System.Windows
{
    public class FrameworkElement
    {
        public double ActualWidth { get; }
        public double ActualHeight { get; }
    }
}

namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }
}
