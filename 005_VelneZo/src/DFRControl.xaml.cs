/*
 * Code-behind for a view that shows three charts with logarithmic axes and a results grid. The
 * constructor sets up each chart with its own ChartView. It then draws a fixed DF curve on the
 * moisture chart and binds the grid to DFRAnalysis.Run. The Loaded handler only collapses the
 * settings bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Odyssey.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace VelneZo
{
    /// <summary>
    /// Логика взаимодействия для DFRControl.xaml
    /// </summary>
    public partial class DFRControl : UserControl
    {
          /// <summary>
          /// These are the same 19 frequencies as the x values of the test curve in FillTestData.
          /// </summary>
          List<double> FList = new List<double>() { 0.002, 0.004, 0.01, 0.02, 0.04, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 40, 70, 110, 220, 470, 1000 };
        
        private ChartView _capacityView = new ChartView()
        {
            Title = "Capacity",
            AxisX = new ChartAxis() { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true },
            AxisY = new ChartAxis() { Type = ChartAxis.AxisType.Y, Title = "Capacity", Unit = "F", IsLog = true }
        };

        private ChartView _percentsView = new ChartView()
        {
            Title = "DF",
            AxisX = new ChartAxis() { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true },
            AxisY = new ChartAxis() { Type = ChartAxis.AxisType.Y, Title = "DF", Unit = "%", IsLog = true }
        };

        /// <summary>
        /// Configured the same way as _percentsView but a separate instance; it is attached to
        /// chartMoisture.
        /// </summary>
        private ChartView _dfView = new ChartView()
        {
            Title = "DF",
            AxisX = new ChartAxis() { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true },
            AxisY = new ChartAxis() { Type = ChartAxis.AxisType.Y, Title = "DF", Unit = "%", IsLog = true }
        };

        public DFRControl()
        {
            this.InitializeComponent();

            // FillTestData must run after these calls, because FillSeriaData adds to chart.Model,
            // which has to be set by then.
            ChartFunctions.SetUp(chartCapacity, _capacityView, false, null);
            ChartFunctions.SetUp(chartPercents, _percentsView, false, null);
            ChartFunctions.SetUp(chartMoisture, _dfView, false, null);

            FillTestData();
        }

        /// <summary>
        /// Wraps the points in one line series with markers and adds it to the chart's model. The
        /// tracker reports only real points, not interpolated ones. Each call adds another series
        /// and keeps the earlier ones.
        /// </summary>
        private void FillSeriaData(OxyPlot.Wpf.PlotView chart, List<DataPoint> points)
        {
            var serie = new LineSeries()
            {
                StrokeThickness = 2,
                MarkerSize = 3,
                CanTrackerInterpolatePoints = false,
            };
            serie.Points.AddRange(points);
            chart.Model.Series.Add(serie);
        }

        /// <summary>
        /// The data is fixed: DF in percent against frequency. It falls from 43.21 at 0.002 to a
        /// minimum of 0.258 at 220, then rises slightly. All values are positive, as the
        /// logarithmic axes of that chart need.
        /// </summary>
        private void FillTestData()
        {
            var dfPoints = new List<DataPoint>()
            {
                new DataPoint(0.002, 43.21),
                new DataPoint(0.004, 32.85),
                new DataPoint(0.01, 24.6),
                new DataPoint(0.02, 20.48),
                new DataPoint(0.04, 16.02),
                new DataPoint(0.1, 9.795),
                new DataPoint(0.2, 6.096),
                new DataPoint(0.5, 3.014),
                new DataPoint(1, 1.849),
                new DataPoint(2, 1.11),
                new DataPoint(5, 0.6021),
                new DataPoint(10, 0.4173),
                new DataPoint(20, 0.32),
                new DataPoint(40, 0.2782),
                new DataPoint(70, 0.2635),
                new DataPoint(110, 0.2585),
                new DataPoint(220, 0.258),
                new DataPoint(470, 0.2648),
                new DataPoint(1000, 0.2759),
            };
            FillSeriaData(chartMoisture, dfPoints);

            dgResults.ItemsSource = DFRAnalysis.Run();
        }

        /// <summary>
        /// Runs once the control is loaded, so the settings bar starts collapsed.
        /// </summary>
        private void DFRControl_Loaded(object sender, RoutedEventArgs e)
        {
            obarSettings.IsMaximized = false;
        }
    }
}
