// Test stand-in for WPF's PresentationFramework (absent on Linux): the message box the code reports errors with.
namespace System.Windows
{
    public enum MessageBoxButton { }
    public enum MessageBoxImage { }
    public enum MessageBoxResult { }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", default, default);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
            return default;
        }
    }
}
