// Test stand-in for WPF's System.Xaml (absent on Linux): the interface a XAML code-behind class implements.
namespace System.Windows.Markup
{
    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);
        void InitializeComponent();
    }
}
