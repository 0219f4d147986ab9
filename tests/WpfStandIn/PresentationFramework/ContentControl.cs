// Test stand-in for WPF's PresentationFramework (absent on Linux): the control bases OxyPlot.Wpf's PlotView and the code-behind classes stand on; never laid out.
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
    }

    public class UserControl : ContentControl
    {
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
