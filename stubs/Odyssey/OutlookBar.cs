// Stands in for Odyssey's OutlookBar: a plain DockPanel of sections; IsMaximized expands or collapses them.
using System.Windows;
using System.Windows.Controls;

namespace Odyssey.Controls
{
    public class OutlookBar : DockPanel
    {
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register(
            "IsMaximized", typeof(bool), typeof(OutlookBar), new PropertyMetadata(true, (d, e) => ((OutlookBar)d).ApplyMaximized()));

        public bool IsMaximized
        {
            get { return (bool)GetValue(IsMaximizedProperty); }
            set { SetValue(IsMaximizedProperty, value); }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualAdded is OutlookSection section)
            {
                SetDock(section, Dock.Top);
                section.IsExpanded = IsMaximized;
            }
        }

        private void ApplyMaximized()
        {
            foreach (var child in Children)
            {
                if (child is OutlookSection section) section.IsExpanded = IsMaximized;
            }
        }
    }
}
