// A small modeless message window: an info or warning sign, the text and an OK button.
using System.Windows;
using System.Windows.Controls;

namespace VelneZo
{
    public class VelnezoMsgBox : Window
    {
        public enum IconType { Info, Warning }

        public VelnezoMsgBox(string title, string text, IconType iconType)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            // With IsDefault and IsCancel both set, Enter and Escape each press this button, so
            // either one closes the window.
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();
            var panel = new DockPanel { Margin = new Thickness(8) };
            // DockPanel docks children in the order they are added: the button takes the bottom,
            // the icon the left, and the text, added last, fills the rest.
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            var icon = new TextBlock { Text = iconType == IconType.Warning ? "\u26A0" : "\u2139", FontSize = 28, Margin = new Thickness(4, 0, 12, 0) };
            DockPanel.SetDock(icon, Dock.Left);
            panel.Children.Add(icon);
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, VerticalAlignment = VerticalAlignment.Center });
            Content = panel;
        }
    }
}
