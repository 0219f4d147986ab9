// Stand-in for the Silver theme's BusyIndicator: a plain WPF overlay with a running progress bar, shown while IsBusy is true.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomControls.WPF.Theme.Silver
{
    public class BusyIndicator : Border
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public BusyIndicator()
        {
            Visibility = Visibility.Collapsed;
            Background = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xFF, 0xFF));
            Child = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 16 };
        }
    }
}
