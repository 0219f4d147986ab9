// Charts (the checked measurements plotted, the difference of two signals, the points copied) and the report's PNG through ChartFunctions on a PlotView, as ChartControl drives them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using SkiaSharp;
using Xunit;

namespace VelneZo.Tests.Charts
{
    public class ChartTests
    {
        /// <summary>
        /// The gain is the second Re column against a first column of 1, with zero imaginary parts,
        /// so gains of 1, 0.1 and 0.01 are plotted as 0, -20 and -40 dB.
        /// </summary>
        static Measurement Sfra(params (double freq, double gain)[] points)
        {
            var data = new Velnezo6Measure();
            data.header.CountPoint = (uint)points.Length;
            for (int i = 0; i < points.Length; i++)
                data.data[i] = new Velnezo6Value { Freq = points[i].freq, Re = new[] { 1.0, points[i].gain }, Im = new[] { 0.0, 0.0 } };
            return new Measurement(DateTime.Now, DataType.VelneZo6, data) { Owner = new TransTest() };
        }

        static ChartView View(bool logX) => new ChartView
        {
            Title = "Magnitude",
            AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, IsLog = logX },
            AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y }
        };

        [Fact]
        public void MeasurementsArePlottedWithTheirPointsOnTheAxesAsked()
        {
            var view = View(true);
            var chart = new PlotView();
            chart.SetUp(view);
            // ChangeAxes is wired to the axis event here, so the IsLog change further down
            // rebuilds the bottom axis.
            view.AxisX.AxisChanged += (s, e) => chart.ChangeAxes(view);
            var m1 = Sfra((100, 1), (1000, 0.1), (10000, 0.01));
            // MeasurePoint takes the amplitude before the frequency, as the copied text in a later
            // test shows: -6 dB at 200 Hz and -26 dB at 2000 Hz.
            var m2 = new Measurement(DateTime.Now, DataType.Import, new List<MeasurePoint> { new MeasurePoint(-6, 200, 0, 0), new MeasurePoint(-26, 2000, 0, 0) }) { Owner = new TransTest() };
            chart.AddAFData(m1, false);
            chart.AddAFData(m2, false);
            chart.RecalcAxes();

            var series = chart.GetSignalSeries().Cast<LineSeries>().ToList();
            Assert.Equal(new[] { m1.Name, m2.Name }, series.Select(s => s.Title));
            Assert.Equal(new[] { (100.0, 0.0), (1000, -20), (10000, -40) }, series[0].Points.Select(p => (p.X, Math.Round(p.Y, 9))));
            Assert.Equal(2, series[1].Points.Count);
            Axis x = Assert.IsType<LogarithmicAxis>(chart.Model.Axes.Single(a => a.Position == AxisPosition.Bottom));
            // The data spans 100 Hz to 10 kHz, and the log axis ends 5% beyond each end: 95 and
            // 10500.
            Assert.Equal((95.0, 10500.0), (x.Minimum, x.Maximum));

            view.AxisX.IsLog = false;
            x = (Axis)Assert.IsType<LinearAxis>(chart.Model.Axes.Single(a => a.Position == AxisPosition.Bottom));
            // The linear axis pads by 1% of the 9900 Hz span: 100 − 99 = 1 and 10000 + 99 = 10099.
            Assert.Equal((1.0, 10099.0), (x.Minimum, x.Maximum));
        }

        [Fact]
        public void FrequencyBandsSpanTheLogarithmicAmplitudeAxis()
        {
            var view = View(true);
            view.AxisY.IsLog = true;
            var chart = new PlotView();
            chart.SetUp(view);
            chart.AddAFData(Sfra((100, 10), (1000, 100)), false);
            chart.AddFrAreas(new ObservableCollection<FrequencySettings> { new FrequencySettings { Name = "Low", Abbreviation = "LF", MinFreq = 100, MaxFreq = 1000 } });
            chart.RecalcAxes();

            Axis y = chart.Model.Axes.Single(a => a.Position == AxisPosition.Left);
            var band = (OxyPlot.Annotations.RectangleAnnotation)Assert.Single(chart.Model.Annotations);
            // The band rectangle must take its vertical extent from the log amplitude axis limits
            // rather than from a fixed range.
            Assert.Equal((y.Minimum, y.Maximum), (band.MinimumY, band.MaximumY));
        }

        [Fact]
        public void DifferenceIsSignalOneLessSignalTwoOnBothGrids()
        {
            var chart = new PlotView();
            chart.SetUp(View(false));
            chart.AddDifference(
                new List<DataPoint> { new DataPoint(10, 0), new DataPoint(20, 10), new DataPoint(30, 20) },
                new List<DataPoint> { new DataPoint(15, 5), new DataPoint(25, 5), new DataPoint(35, 5) });

            var dif = (LineSeries)chart.GetSignalSeries().Single();
            // Only the overlap from 15 to 30 is kept, at the x values of both curves, and signal
            // one is interpolated between its points: at 15 it gives (0 + 10) / 2 − 5 = 0, and at
            // 25 it gives (10 + 20) / 2 − 5 = 10.
            Assert.Equal(new[] { (15.0, 0.0), (20, 5), (25, 10), (30, 15) }, dif.Points.Select(p => (p.X, p.Y)));
        }

        [Fact]
        public void CopiedPointsAreTheCurvesFrequencyAndAmplitude()
        {
            var m = Sfra((100, 1), (1000, 0.1));
            // GetUninitializedObject creates the control without running any constructor, so all
            // its fields are default; the private ParseMeasureToStr is reached by reflection.
            object charts = RuntimeHelpers.GetUninitializedObject(typeof(ChartControl));
            var parse = typeof(ChartControl).GetMethod("ParseMeasureToStr", BindingFlags.NonPublic | BindingFlags.Instance);
            string nl = Environment.NewLine;
            // A name line and a header, then one row per point, numbered from 1, with the
            // frequency and the amplitude in dB.
            Assert.Equal($"{m.Name}:{nl}Point\tFreq\tAmpl{nl}1\t100\t0{nl}2\t1000\t-20{nl}", parse.Invoke(charts, new object[] { m }));
        }

        [Fact]
        public void ImportedCurveIsListedAsASignalAndCopiedWithItsPoints()
        {
            var m = new Measurement(DateTime.Now, DataType.Import, new List<MeasurePoint> { new MeasurePoint(-6, 200, 0, 0), new MeasurePoint(-26, 2000, 0, 0) }) { Owner = new TransTest() };
            var chart = new PlotView();
            chart.SetUp(View(true));
            chart.AddAFData(m, true);
            var charts = (ChartControl)RuntimeHelpers.GetUninitializedObject(typeof(ChartControl));
            // Because no constructor ran, the signal list and the chartAF plot field are set here,
            // before BuildChartSignals reads them.
            charts.ChartSignals = new ObservableCollection<ChartSignal>();
            typeof(ChartControl).GetField("chartAF", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(charts, chart);

            typeof(ChartControl).GetMethod("BuildChartSignals", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(charts, new object[] { new List<Measurement> { m }, true });
            var parse = typeof(ChartControl).GetMethod("ParseMeasureToStr", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal(m.Name, Assert.Single(charts.ChartSignals).Name);
            string nl = Environment.NewLine;
            Assert.Equal($"{m.Name}:{nl}Point\tFreq\tAmpl{nl}1\t200\t-6{nl}2\t2000\t-26{nl}", parse.Invoke(charts, new object[] { m }));
        }

        [Fact]
        public void ChartExportsToPngImageForTheReport()
        {
            var chart = new PlotView();
            chart.SetUp(View(true));
            chart.AddAFData(Sfra((20, 1), (2000, 0.3), (2e6, 0.01)), true);
            var export = typeof(ChartControl).GetMethod("prepareGraphToDocx", BindingFlags.NonPublic | BindingFlags.Instance);
            // prepareGraphToDocx returns the chart as PNG bytes in a memory stream, and SkiaSharp
            // must be able to decode them into a non-empty bitmap.
            var png = (MemoryStream)export.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(ChartControl)), new object[] { chart });

            using var bitmap = SKBitmap.Decode(png.ToArray());
            Assert.True(bitmap.Width > 0 && bitmap.Height > 0);
            // After the export, the model on the view still carries the title taken from the
            // ChartView.
            Assert.Equal("Magnitude", chart.ActualModel.Title);
        }
    }
}
