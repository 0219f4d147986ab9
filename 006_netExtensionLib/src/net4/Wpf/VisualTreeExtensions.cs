// Finds the first visual child of a type, depth first.
using System.Windows;
using System.Windows.Media;

namespace netExtensionLib.net4.Wpf
{
    public static class VisualTreeExtensions
    {
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its own children, so a match under an earlier child
                // wins over a later sibling. When no descendant matches, null is returned.
                var found = child as T ?? child.FindVisualChild<T>();
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
