/*
 * Builds a report chart as a WPF control, with a chart area two thirds of the A4 column width and
 * a legend area taking the rest. Callers fill Series, optionally set Text, then call Draw. Draw
 * builds an OxyPlot model, exports it as a canvas into the chart area, and adds one legend row per
 * series plus the note text. The model has a date-time X axis and one Y axis per distinct AxisKey,
 * stacked on the left by position tier, and each series is drawn as steps between its time points.
 */
using netExtensionLib.Charting;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for ReportChart.xaml
    /// </summary>
    public partial class ReportChart : UserControl
    {
        private List<SChartSeries> _series = new List<SChartSeries>();

        public ICollection<SChartSeries> Series
        {
            get { return _series; }
        }

        /// <summary>
        /// Height in pixels of the exported chart canvas; its width is fixed at two thirds of the
        /// column width.
        /// </summary>
        public int ImageRenderHeight { get; set; } = 275;

        private string _text;
        /// <summary>
        /// Note shown below the legend rows. Only Draw reads it, so it has to be set before Draw.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// Widths come from the A4 column width: a width of 600 gives the chart 400 and the legend
        /// 200.
        /// </summary>
        public ReportChart()
        {
            this.InitializeComponent();
            root.Width = PrintLayout.A4_1.ColumnWidth;
            chartArea.Width = PrintLayout.A4_1.ColumnWidth / 3 * 2;
            legendArea.Width = PrintLayout.A4_1.ColumnWidth / 3;
        }

        private static OxyColor ToOxy(System.Drawing.Color c)
        {
            return OxyColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// Replaces the colour's alpha; for example, 128 gives a half-transparent fill.
        /// </summary>
        private static OxyColor ToOxy(byte alpha, System.Drawing.Color c)
        {
            return OxyColor.FromArgb(alpha, c.R, c.G, c.B);
        }

        /// <summary>
        /// Converts typographic points to WPF units at 96 per inch, so 12 points gives 16.
        /// </summary>
        public static double PointsToPixels(double points)
        {
            return points * 96.0 / 72.0;
        }

        private PlotModel GetModel()
        {
            var model = new PlotModel { PlotAreaBackground = OxyColors.White, Background = OxyColors.White };

            // The title is kept but drawn transparent at size 1, so it takes almost no space and
            // does not show.
            var xAxis = new CustomDateTimeAxis
            {
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.None,
                Position = AxisPosition.Bottom,
                AxisTitleDistance = 0.0,
                TextColor = OxyColors.Blue,
                Title = Properties.Resources.Phase,
                TitleFontSize = 1,
                TitleColor = OxyColors.Transparent,
                TickStyle = OxyPlot.Axes.TickStyle.Inside
            };
            model.Axes.Add(xAxis);

            // With no points in any series, the model holds only the X axis and no Y axis is
            // created.
            if (!Series.SelectMany(s => s.Points).Any())
            {
                return model;
            }

            // Series sharing an AxisKey share one Y axis. Groups are numbered 0, 1 and so on in
            // order of first appearance, and that number is both the axis key and its position
            // tier.
            var groupped = Series.GroupBy(s => s.AxisKey);
            int i = 0;
            foreach (var g in groupped)
            {
                var axis = this.GetAxis(i);
                axis.Key = i.ToString();
                model.Axes.Add(axis);

                foreach (var s in g)
                {
                    // Only STimePoint points are plotted, ordered by X. A series with none is
                    // skipped, but its group's axis is still added.
                    var points = s.Points.OfType<STimePoint>().OrderBy(p => p.X).ToArray();
                    if (points.Length == 0) continue;

                    if (s.Fill != null)
                    {
                        var ares = new AreaSeries
                        {
                            Decimator = Decimator.Decimate,
                            Color = ToOxy(s.Color),
                            Fill = ToOxy(128, s.Fill.Value),
                            StrokeThickness = s.Thickness / 2,
                            YAxisKey = axis.Key
                        };

                        // Each point adds a vertical jump at its time from the previous Y to its
                        // own, and a final point drops to zero, so the fill closes on the
                        // baseline. For (t1, 5), (t2, 3) this gives (t1, 0), (t1, 5), (t2, 5),
                        // (t2, 3), (t2, 0).
                        var prevY = 0.0;
                        foreach (var p in points)
                        {
                            ares.Points.Add(new DataPoint(DateTimeAxis.ToDouble(p.Time), prevY));
                            ares.Points.Add(new DataPoint(DateTimeAxis.ToDouble(p.Time), p.Y));
                            prevY = p.Y;
                        }

                        ares.Points.Add(new DataPoint(DateTimeAxis.ToDouble(points[points.Length - 1].Time), 0));

                        model.Series.Add(ares);
                    }
                    else
                    {
                        var ls = new LineSeries { Color = ToOxy(s.Color), StrokeThickness = s.Thickness, YAxisKey = axis.Key };
                        // NaN marks that there is no earlier point, so the line starts at the
                        // first point without a jump from zero. For (t1, 5), (t2, 3) this gives
                        // (t1, 5), (t2, 5), (t2, 3).
                        var prevY = double.NaN;
                        foreach (var p in points)
                        {
                            if (!double.IsNaN(prevY))
                            {
                                ls.Points.Add(new DataPoint(DateTimeAxis.ToDouble(p.Time), prevY));
                            }

                            ls.Points.Add(new DataPoint(DateTimeAxis.ToDouble(p.Time), p.Y));

                            prevY = p.Y;
                        }
                        model.Series.Add(ls);
                    }
                    
                }
                ++i;
            }

            model.InvalidatePlot(true);

            return model;
        }

        /// <summary>
        /// Builds the Y axis for one group on the left at the given tier, so several axes sit side
        /// by side. Labels are red, the title is hidden like the X axis title, and minor grid lines
        /// are light grey at half alpha.
        /// </summary>
        private LinearAxis GetAxis(int key)
        {
            var yAxis1 = new LinearAxis();
            yAxis1.Position = AxisPosition.Left;
            yAxis1.MajorGridlineStyle = LineStyle.Solid;
            yAxis1.MinorGridlineStyle = LineStyle.Solid;
            yAxis1.MinorGridlineColor = OxyColor.FromArgb(128, 211, 211, 211);
            yAxis1.PositionTier = key;
            yAxis1.TextColor = OxyColors.Red;
            yAxis1.Title = Properties.Resources.Amplitude;
            yAxis1.TitleFontSize = 1;
            yAxis1.TitleColor = OxyColors.Transparent;
            yAxis1.TickStyle = TickStyle.Inside;

            return yAxis1;
        }

        /// <summary>
        /// Each call adds a new canvas and new legend rows, so calling Draw again duplicates them.
        /// Any exception is caught and discarded, leaving whatever had already been added.
        /// </summary>
        public void Draw()
        {
            try
            {
                this.chartArea.Children.Add(OxyExport.WriteCanvas(GetModel(), PrintLayout.A4_1.ColumnWidth / 3 * 2, this.ImageRenderHeight));

                foreach (var item in this.Series)
                {
                    AddOne(item.Title,
                        new SolidColorBrush(Color.FromArgb(item.Color.A, item.Color.R, item.Color.G, item.Color.B)));
                }

                if (!string.IsNullOrEmpty(_text))
                {

                    // Same width as the legend text: the legend third minus 50, so 600 − 400 − 50
                    // gives 150.
                    var	noteBlock = new TextBlock
                    {
                        Width =  PrintLayout.A4_1.ColumnWidth - 2 * PrintLayout.A4_1.ColumnWidth / 3 - 50,
                        Margin = new Thickness(PointsToPixels(5), 20, 0, 0),
                        FontSize = PointsToPixels(12),
                        Text = _text,
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        TextAlignment = System.Windows.TextAlignment.Left,
                        TextWrapping = TextWrapping.Wrap
                    };

                    this.legendArea.Children.Add(noteBlock);
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds one legend row: a 10 by 10 ellipse filled with the series colour beside its title,
        /// wrapped, at 12 points.
        /// </summary>
        private void AddOne(string text, Brush brush)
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
                Width = PrintLayout.A4_1.ColumnWidth - 2 * PrintLayout.A4_1.ColumnWidth / 3 - 50,
                Margin = new Thickness(PointsToPixels(5), 0, 0, 0),
                FontSize = PointsToPixels(12),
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
    }
}
