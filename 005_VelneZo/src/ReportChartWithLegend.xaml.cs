/*
 * Shows an existing OxyPlot model as a static chart beside a legend, splitting the given width
 * into two thirds for the chart and one third for the legend. CloneModel exports the model into
 * the chart area as a canvas ImageRenderHeight tall. It then adds a legend row for each line
 * series, using that series' actual colour and the given font.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for ReportChartWithLegend.xaml
    /// </summary>
    public partial class ReportChartWithLegend : UserControl
    {
        public int ImageRenderHeight { get; set; } = 275;

        public ReportChartWithLegend(double width)
        {
            InitializeComponent();
            root.Width = width;
            chartArea.Width = width / 3 * 2;
            legendArea.Width = width / 3;
        }

        /// <summary>
        /// The text width is what the chart leaves minus 50, and the font size is given in points
        /// and converted to pixels.
        /// </summary>
        private void AddLegend(string text, Brush brush, FontFamily fontFamily, int fontSize)
        {
            var sp = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new Thickness(3.0)
            };
            var eli = new Ellipse
            {
                Margin = new Thickness(5, 5, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Stroke = Brushes.Black,
                Fill = brush,
                StrokeThickness = 1.0,
                Width = 10.0,
                Height = 10.0
            };
            var txt = new TextBlock
            {
                Width = root.Width - chartArea.Width - 50,
                Margin = new Thickness(PrintLayout.PointsToPixels(5), 0, 0, 0),
                FontSize = PrintLayout.PointsToPixels(fontSize),
                FontFamily = fontFamily,
                Text = text,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                TextAlignment = System.Windows.TextAlignment.Left,
                TextWrapping = TextWrapping.Wrap
            };
            sp.Children.Add(eli);
            sp.Children.Add(txt);

            this.legendArea.Children.Add(sp);
        }

        /// <summary>
        /// ImageRenderHeight is read here, so set it before calling. Only LineSeries get legend
        /// rows; other series are drawn but not listed. ActualColor is the colour the model
        /// resolved, including an automatic one. Exceptions are swallowed, so a failed export
        /// leaves the control partly filled.
        /// </summary>
        public void CloneModel(PlotModel model, string fontFamily, int fontSize)
        {
            try
            {
                chartArea.Children.Add(OxyExport.WriteCanvas(model, chartArea.Width, this.ImageRenderHeight));

                foreach (var item in model.Series)
                {
                    if (item is LineSeries ls)
                    {
                        AddLegend(item.Title,
                            new SolidColorBrush(Color.FromArgb(ls.ActualColor.A, ls.ActualColor.R, ls.ActualColor.G, ls.ActualColor.B)),
                            new FontFamily(fontFamily), fontSize);
                    }
                }
            }
            catch { }
        }
    }
}
