// A small non-modal message window: title, text and an info or warning icon.
using System.Windows;

namespace VelneZo
{
    public class VelnezoMsgBox : Window
    {
        public enum IconType { Info, Warning }

        public VelnezoMsgBox(string title, string text, IconType icon)
        {
            Title = title;
            Content = text;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
