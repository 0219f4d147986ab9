// Shows the connection/type scheme picture enlarged.
using System.Windows;
using System.Windows.Media;

namespace VelneZo
{
    public partial class ShemaWindow : Window
    {
        public ShemaWindow(ImageSource source)
        {
            InitializeComponent();
            imShema.Source = source;
        }
    }
}
