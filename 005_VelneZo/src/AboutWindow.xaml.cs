// About box opened from Help > About.
using System.Windows;

namespace VelneZo
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            tbVersion.Text = typeof(AboutWindow).Assembly.GetName().Version.ToString();
        }
    }
}
