/*
 * A user control that shows one image with its text and an optional grey italic description, laid
 * out for a report column of a given width. Setting Item puts the item's bitmap into the image
 * element and appends text blocks to the stack panel. The width passed to the constructor fixes
 * how wide those blocks are.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelneZo
{
    /// <summary>
    /// Логика взаимодействия для ReportImageText.xaml
    /// </summary>
    public partial class ReportImageText : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Column width from the constructor. Text blocks get this value minus 330, so a 600-wide
        /// column gives blocks 270 wide.
        /// </summary>
        private double m_Width = 0;

        public ReportImageText(double columnWidth)
        {
            InitializeComponent();

            m_Width = columnWidth;
        }

        private ReportImageTextItem _item = null;
        public ReportImageTextItem Item
        {
            get
            {
                return _item;
            }
            set
            {
                // Assigning draws at once. Each non-null assignment appends new text blocks to
                // stack without removing earlier ones, and null leaves the control as it is.
                _item = value;
                Draw();
            }
        }

        private void Draw()
        {
            // Any error while drawing is swallowed, which can leave the image set without its
            // text.
            try
            {
                if (_item == null)
                    return;
                image.Source = _item.Image;
                AddOne();
            }
            catch { }
        }

        /// <summary>
        /// Перевод пунктов в пиксели
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static double PointsToPixels(double points)
        {
            // WPF units are 1/96 inch and points are 1/72 inch, so 12 points become 16 and 5
            // points about 6.67.
            return points * (96.0 / 72.0);
        }

        /// <summary>
        /// Добавление одного блока (только изоборажение + описание)
        /// </summary>
        private void AddOne()
        {
            TextBlock textBlock = new TextBlock()
            {
                Width = m_Width - 330,
                Margin = new Thickness(PointsToPixels(5), 0, 0, 0),
                FontSize = PointsToPixels(12),
                Text = _item.Text,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                TextAlignment = System.Windows.TextAlignment.Left,
                TextWrapping = System.Windows.TextWrapping.Wrap
            };

            stack.Children.Add(textBlock);

            // The description block is added only when there is text. It sits below the main text
            // with the same width, margin and size.
            if (!string.IsNullOrEmpty(_item.Description))
            {
                TextBlock textDescriptionBlock = new TextBlock()
                {
                    Width = m_Width - 330,
                    Margin = new Thickness(PointsToPixels(5), 0, 0, 0),
                    FontSize = PointsToPixels(12),
                    Text = _item.Description,
                    Foreground = System.Windows.Media.Brushes.Gray,
                    FontStyle = System.Windows.FontStyles.Italic,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    TextAlignment = System.Windows.TextAlignment.Left,
                    TextWrapping = System.Windows.TextWrapping.Wrap
                };
                stack.Children.Add(textDescriptionBlock);
            }
        }
    }

    /// <summary>
    /// Элемент для класса ReportImageText
    /// </summary>
    public class ReportImageTextItem
    {
        /// <summary>
        /// Bitmap shown in the image element. Text fills the first block and Description the
        /// optional second one.
        /// </summary>
        public BitmapImage Image { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
