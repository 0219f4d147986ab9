// Test stand-in for Windows Forms (absent on Linux): the message box TreeEditor reports a failed rename with.
namespace System.Windows.Forms
{
    public enum MessageBoxButtons { OK }
    public enum MessageBoxIcon { None = 0, Error = 16 }
    public enum DialogResult { None, OK }

    public static class MessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Console.Error.WriteLine(caption + ": " + text);
            return DialogResult.OK;
        }
    }
}
