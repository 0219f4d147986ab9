// Test stand-in for Windows Forms (absent on Linux): the message box TreeEditor reports a failed rename with.
namespace System.Windows.Forms
{
    public enum MessageBoxButtons { }
    public enum MessageBoxIcon { }
    public enum DialogResult { }

    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.Error.WriteLine(caption + ": " + text);
            return default;
        }
    }
}
