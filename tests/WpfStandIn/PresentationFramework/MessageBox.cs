// Test stand-in for WPF's PresentationFramework (absent on Linux): the message box the code reports errors with.
namespace System.Windows
{
    public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }
    public enum MessageBoxImage { None = 0, Error = 16, Hand = 16, Question = 32, Warning = 48, Exclamation = 48, Asterisk = 64 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
