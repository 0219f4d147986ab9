/*
 * Extension methods that draw measurement curves on an OxyPlot PlotView and keep its axes and
 * shaded frequency bands in step with them. SetUp builds the model and calls ChangeAxes, which
 * installs the view's axes and calls RecalcAxes to fit them to the data. The Add*Data,
 * AddDifference and AddAnalyzedSignals methods add LineSeries and then need RecalcAxes, which some
 * of them call themselves. Band AreaSeries are told apart from signal LineSeries by exact type
 * name. RecalcAxes stretches each band to the new Y limits through UpdateFrAreas, and band colours
 * come from the shared m_AreaColors table.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Color = OxyPlot.OxyColor;
using Point = OxyPlot.DataPoint;
using ColorsW = System.Windows.Media.Colors;

namespace VelneZo
{
    public static class ChartFunctions
    {
        #region Прибамбасы для графиков

        /// <summary>Начальная настройка диаграммы</summary>
        /// <param name="chart">Объект диаграммы</param>
        public static void SetUp(this PlotView chart, ChartView view, bool showLegend = false, IList<Color> palette = null)
        {
            // Every other method works on chart.Model, so the model has to be assigned before
            // ChangeAxes clears and refills its axes.
            PlotModel model = new PlotModel()
            {
                Title = view.Title,
                IsLegendVisible = showLegend,
                DefaultFontSize = 14
            };

            if (palette != null)
                model.DefaultColors = palette;

            // A null palette leaves OxyPlot's default series colours in place.
            chart.Model = model;

            ChangeAxes(chart, view);
        }

        /// <summary>
        /// Цвета
        /// </summary>
        /// <returns></returns>
        private static Color[] Colors()
        {
            try
            {
                List<Color> colors = new List<Color>();
                // Reflection reads every static Color property of System.Windows.Media.Colors, and
                // each is copied with alpha forced to 255, so named colours with transparency
                // become opaque.
                foreach (PropertyInfo propertyInfo in typeof(ColorsW).GetProperties())
                {
                    if (propertyInfo.PropertyType == typeof(System.Windows.Media.Color))
                    {
                        // The properties are static, so the target object passed to GetValue plays
                        // no part in the result.
                        System.Windows.Media.Color clr = (System.Windows.Media.Color)propertyInfo.GetValue(default(System.Windows.Media.Color), BindingFlags.GetProperty, null, null, null);
                        colors.Add(Color.FromArgb(255, clr.R, clr.G, clr.B));
                    }
                }
                // After the named colours come 16 Hue and 16 Rainbow entries, and the whole list
                // is then ordered by System.Drawing HSL brightness, darkest first.
                colors.AddRange(OxyPalettes.Hue(16).Colors); colors.AddRange(OxyPalettes.Rainbow(16).Colors);
                // - все цвета, отсортированные по яркости
                List<Color> colors1 = colors.OrderBy(c => (System.Drawing.Color.FromArgb(0, c.R, c.G, c.B)).GetBrightness()).ToList();
                // - Сначала Красный(для первого канала), зеленый - маленький контраст с фоном, голубой - тоже плохо читается.
                colors1.Insert(0, OxyColors.Blue); colors1.Insert(0, OxyColors.Green); colors1.Insert(0, OxyColors.Red);
                // The three Insert(0, …) calls run in reverse, so the table starts Red, Green,
                // Blue, and the first three bands get those colours.
                return colors1.ToArray();
            }
            catch
            {
                // If reflection or sorting throws anything, a 64-entry hue palette is used
                // instead.
                return OxyPalettes.Hue64.Colors.ToArray();
            }
        }

        /// <summary>
        /// Получение цвета по его порядку
        /// </summary>
        /// <param name="counter"></param>
        /// <returns></returns>
        private static Color GetColor(int counter)
        {
            try
            {
                // Indices inside the table map straight to it, e.g. counter 2 gives Blue. Larger
                // indices pick a random table entry, so bands past the table length can change
                // colour each time they are rebuilt.
                return Color.FromAColor(255, m_AreaColors[counter < m_AreaColors.Length ? counter : random.Next(0, m_AreaColors.Length - 1)]);
            }
            catch
            {
                // Any exception, for example from an empty table, falls back to a fixed colour.
                return OxyColors.YellowGreen;
            }
        }

        /// <summary>Рисуем АЧХ (для двухканальных измерений - tg) из измерения</summary>
        /// <param name="chart"></param>
        /// <param name="measurement"></param>
        public static void AddAFData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            // Series index i is taken to be channel i+1, so with one measurement on the chart the
            // first channel's curve is red and the second's blue. A series whose channel is
            // grounded keeps its palette colour.
            chart.AddAFData(measurement);
            if (IsSingleMeasure)
                for (int i = 0; i < chart.Model.Series.Count; i++)
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = ((i + 1) == 1) ? OxyColors.Red : OxyColors.Blue;
        }

        public static void AddAFData(this PlotView chart, Measurement measurement)
        {
            // Every curve is drawn 2 px wide, and ChangeStyle toggles between this width and 3 to
            // show selection.
            LineSeries signal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name };
            switch (measurement.Type)
            {
                case DataType.VelneZo6:
                default:
                    // VelneZo6 and any unknown type are plotted as a single curve from GetSignal().
                    measurement.GetSignal().ToList().ForEach(point => signal.Points.Add(new Point(point.Freq, point.Ampl)));
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    // VelneZo7 has two channels, numbered 1 and 2. A grounded channel gets no
                    // series.
                    for (int nc = 1; nc < 3; nc++)
                    {
                        if (!measurement.IsChGrounded(nc))
                        {
                            // Only these per-channel series set an InterpolationAlgorithm, and
                            // RecalcAxes reads that property to choose the proportional Y padding.
                            LineSeries chSignal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name + " канал " + nc.ToString(), InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline };
                            measurement.GetSignal(nc).ToList().ForEach(point => chSignal.Points.Add(new Point(point.Freq, point.Tg)));
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            }
        }

        /// <summary>Рисуем ФЧХ (для двухканальных измерений - емкость) из измерения</summary>
        /// <param name="chart"></param>
        /// <param name="measurement"></param>
        public static void AddPFData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            // Recolouring works as in AddAFData, with channel 1 in red and channel 2 in blue.
            chart.AddPFData(measurement);
            if (IsSingleMeasure)
                for (int i = 0; i < chart.Model.Series.Count; i++)
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = ((i + 1) == 1) ? OxyColors.Red : OxyColors.Blue;
        }

        public static void AddPFData(this PlotView chart, Measurement measurement)
        {
            LineSeries signal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name };
            switch (measurement.Type)
            {
                case DataType.VelneZo6:
                default:
                    // Phase is plotted for single-channel data and capacitance (C) for each
                    // ungrounded channel of VelneZo7.
                    measurement.GetSignal().ToList().ForEach(point => signal.Points.Add(new Point(point.Freq, point.Phase)));
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    for (int nc = 1; nc < 3; nc++)
                    {
                        if (!measurement.IsChGrounded(nc))
                        {
                            LineSeries chSignal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name + " канал " + nc.ToString(), InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline };
                            measurement.GetSignal(nc).ToList().ForEach(point => chSignal.Points.Add(new Point(point.Freq, point.C)));
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            }
        }

        /// <summary>Рисуем импеданс от частоты из измерения</summary>
        /// <param name="chart"></param>
        /// <param name="measurement"></param>
        public static void AddImpData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            chart.AddImpData(measurement);
            if (IsSingleMeasure)
                for (int i = 0; i < chart.Model.Series.Count; i++)
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = ((i + 1) == 1) ? OxyColors.Red : OxyColors.Blue;
        }

        public static void AddImpData(this PlotView chart, Measurement measurement)
        {
            LineSeries signal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name };
            switch (measurement.Type)
            {
                case DataType.VelneZo6:
                default:
                    // Impedance is plotted for both data types, but VelneZo7 gets one smoothed
                    // series per ungrounded channel.
                    measurement.GetSignal().ToList().ForEach(point => signal.Points.Add(new Point(point.Freq, point.Imp)));
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    for (int nc = 1; nc < 3; nc++)
                    {
                        if (!measurement.IsChGrounded(nc))
                        {
                            LineSeries chSignal = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = measurement.Name + " канал " + nc.ToString(), InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline };
                            measurement.GetSignal(nc).ToList().ForEach(point => chSignal.Points.Add(new Point(point.Freq, point.Imp)));
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The result is signal1 minus signal2, sampled at both curves' X values within their
        /// overlap. Both lists must be sorted by X ascending, because FindIndex takes the first
        /// point at or beyond each X.
        /// </summary>
        public static void AddDifference(this PlotView chart, List<Point> signal1, List<Point> signal2)
        {
            // Old line series are removed first, so the difference replaces whatever curves were
            // on the chart, while frequency bands stay.
            RemoveData(chart);
            List<Point> signal = new List<Point>();
            // Извлекает точки из сигнала 1, которые удовлетворяюют условию:
            // точка является последней в сигнале или подходит к условию: j = Min (x2i > x1).
            // Тогда новое значение Y1j = Y1j - (x1j - x2j) * (y2j - y2j - 1) / (x2j - x2j - 1)
            foreach (Point point in signal1)
            {
                // An i of -1 means the point lies right of signal2's last X, and such points are
                // dropped.
                int i = signal2.FindIndex(p => p.X >= point.X);
                if (i >= 0)
                {
                    double y2;
                    // An exact X match subtracts directly. An index of 0 with no match means the
                    // point lies left of signal2, so it is skipped.
                    if (signal2[i].X == point.X)
                        y2 = signal2[i].Y;
                    else if (i == 0)
                        continue;
                    else
                        y2 = (signal2[i].Y - signal2[i - 1].Y) * (point.X - signal2[i - 1].X) / (signal2[i].X - signal2[i - 1].X) + signal2[i - 1].Y;
                    // Worked example: with signal2 = (0,0),(10,20) and signal1 point (5,8), i is 1
                    // and y2 = 20·5/10 = 10, which gives the point (5,−2).
                    signal.Add(new Point(point.X, point.Y - y2));
                }
            }
            // Извлекает точки из сигнала 2, которые удовлетворяюют условию:
            // точка является последней в сигнале или подходит к условию: j = Max (x2i <= x1).
            // Тогда новое значение Y1j = Y1j - (x1j - x2j) * (y2j - y2j - 1) / (x2j - x2j - 1)
            foreach (Point point in signal2)
            {
                // The second pass adds signal2's X positions that fall strictly inside signal1's
                // range. Matching X values are skipped because the first pass already produced
                // them, so no X appears twice.
                int i = signal1.FindIndex(p => p.X >= point.X);
                if (i > 0)
                    if (signal1[i].X != point.X)
                    {
                        double y1 = (signal1[i].Y - signal1[i - 1].Y) * (point.X - signal1[i - 1].X) / (signal1[i].X - signal1[i - 1].X) + signal1[i - 1].Y;
                        // The sign stays signal1 minus signal2, as in the first pass.
                        signal.Add(new Point(point.X, y1 - point.Y));
                    }
            }
            // отрисовка сигнала
            if (signal.Count == 0)
                return;
            LineSeries series = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false };
            // Points from the two passes are interleaved by sorting on X, so the series draws left
            // to right.
            series.Points.AddRange(signal.OrderBy(p => p.X));
            chart.Model.Series.Add(series);
            RecalcAxes(chart);
        }

        public static void AddAnalyzedSignals(this PlotView chart, List<AnalyzedSignal> signals)
        {
            // Clear removes every series, frequency bands included, unlike RemoveData, which keeps
            // bands.
            chart.Model.Series.Clear();
            foreach (AnalyzedSignal signal in signals)
            {
                LineSeries series = new LineSeries { StrokeThickness = 2, MarkerSize = 3, CanTrackerInterpolatePoints = false, Title = signal.Name, Color = signal.Color };
                series.Points.AddRange(signal.Data);

                chart.Model.Series.Add(series);
            }
            RecalcAxes(chart);
        }

        /// <summary>
        /// Matching by exact type name instead of `is` matters because OxyPlot's AreaSeries derives
        /// from LineSeries, and a type test would treat bands as signals. Subclasses of LineSeries
        /// are also excluded.
        /// </summary>
        public static List<Series> GetSignalSeries(this PlotView chart) =>
            chart.Model.Series.Where(s => s.GetType().Name == "LineSeries").ToList();

        public static void RemoveData(this PlotView chart)
        {
            // The list is a copy, so removing from Model.Series while iterating does not break the
            // loop.
            foreach (Series series in chart.GetSignalSeries())
                chart.Model.Series.Remove(series);

            chart.DefaultAxes();
        }

        #endregion Прибамбасы для графиков

        #region Пересчет осей

        /// <summary>
        /// nSignal counts signal series only, in the order they were added, and skips bands.
        /// </summary>
        public static void ChangeStyle(this PlotView chart, int nSignal, bool isSelected)
        {
            (chart.GetSignalSeries()[nSignal] as LineSeries).StrokeThickness = isSelected ? 3 : 2;
            chart.InvalidatePlot(true);
        }

        #region Функции для выдергивания оси X и Y

        /// <summary>
        /// First throws when no axis sits at that position, and RecalcAxes catches this and reports
        /// it in its message box.
        /// </summary>
        private static Axis GetAxisX(this PlotView chart) =>
              chart.Model.Axes.First(axis => axis.Position == AxisPosition.Bottom);

        private static Axis GetAxisY(this PlotView chart) =>
            chart.Model.Axes.First(axis => axis.Position == AxisPosition.Left);

        #endregion Функции для выдергивания оси X и Y

        public static void DefaultAxes(this PlotView chart)
        {
            // NaN limits hand the range back to OxyPlot's autoscaling.
            foreach (Axis axis in chart.Model.Axes)
                axis.Maximum = axis.Minimum = double.NaN;

            chart.InvalidatePlot(true);
        }

        public static void RecalcAxes(this PlotView chart)
        {
            try
            {
                bool forTG = false;
                // ResetAllAxes drops any user zoom or pan before explicit limits are set.
                chart.ResetAllAxes();

                Axis axisX = chart.GetAxisX();
                Axis axisY = chart.GetAxisY();

                #region Замеряем длину осей. минимумы и максимумы по оси Y

                // Bands are left out, so their rectangles never affect the fitted range.
                List<Series> signalSeries = chart.GetSignalSeries();
                if (signalSeries.Count == 0)
                {
                    chart.DefaultAxes();
                    return;
                }

                double maxFreq = double.MinValue;
                double maxAmpl = double.MinValue;
                double minFreq = double.MaxValue;
                double minAmpl = double.MaxValue;
                foreach (LineSeries series in signalSeries)
                    if (series.Points.Count != 0)
                    {
                        // Only channel series built for VelneZo7 set an interpolation algorithm, so
                        // this flag picks the 10% Y padding instead of the fixed 0.5. The last
                        // non-empty series decides it.
                        forTG = series.InterpolationAlgorithm != null;
                        // The X extent comes from each series' first and last points, so it
                        // assumes points sorted by X. The Y extent scans all points.
                        if (maxFreq < series.Points[series.Points.Count - 1].X)
                            maxFreq = series.Points[series.Points.Count - 1].X;

                        if (minFreq > series.Points[0].X)
                            minFreq = series.Points[0].X;

                        if (maxAmpl < series.Points.Max(p => p.Y))
                            maxAmpl = series.Points.Max(p => p.Y);

                        if (minAmpl > series.Points.Min(p => p.Y))
                            minAmpl = series.Points.Min(p => p.Y);
                    }

                // This holds only when every series was empty, since the sentinels were never
                // replaced, and then autoscaling takes over.
                if (maxFreq < minFreq)
                {
                    chart.DefaultAxes();
                    return;
                }

                /// Отступ по оси X 1%
                double deltaPercent = maxFreq == minFreq ? 0.01 : (maxFreq - minFreq) * 0.01;
                // The X range gets 1% of its span on each side, or 0.01 when all points share one
                // X. For example, 100–1100 Hz becomes 90–1110.
                axisX.Minimum = minFreq - deltaPercent;
                axisX.Maximum = maxFreq + deltaPercent;
                // A log axis uses multiplicative margins instead, so the same 100–1100 becomes
                // 95–1155 and the minimum stays positive for positive data.
                if (axisX is LogarithmicAxis)
                {
                    axisX.Minimum = minFreq * 0.95;
                    axisX.Maximum = maxFreq * 1.05;
                }

                ///////////// Для Y
                double deltaPercentY = maxAmpl == minAmpl ? 0.1 : (maxAmpl - minAmpl) * 0.1;
                // Tg-style curves get 10% of their span, e.g. 0.02–0.06 becomes 0.016–0.064. Other
                // curves get a fixed ±0.5, which would swamp such small values.
                if (forTG)
                {
                    minAmpl -= deltaPercentY;
                    maxAmpl += deltaPercentY;
                }
                else
                {
                    maxAmpl += 0.5;
                    minAmpl -= 0.5;
                }

                axisY.Minimum = minAmpl;
                axisY.Maximum = maxAmpl;
                // Log scaling works on the already padded values. A negative minimum is clamped to
                // 1e-16, and the maximum is forced above the minimum by at least 1.
                if (axisY is LogarithmicAxis)
                {
                    axisY.Minimum = minAmpl * 0.9;
                    if (axisY.Minimum < 0)
                        axisY.Minimum = Math.Pow(10, -16);
                    axisY.Maximum = maxAmpl * 1.1;
                    if (axisY.Maximum <= axisY.Minimum)
                        axisY.Maximum = axisY.Minimum + 1;
                }

                #endregion Замеряем длину осей. минимумы и максимумы по оси Y

                // Bands are resized to the final Y limits so that they span the full plot height.
                UpdateFrAreas(chart, axisY.Minimum, axisY.Maximum);
                chart.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                // Any failure in fitting is shown to the user and leaves the axes as they were at
                // the point of failure.
                MessageBox.Show("Выпало в пересчете по оси Y " + ex.Message);
            }
        }

        #endregion Пересчет осей

        #region Смена осей

        /// <summary>
        /// Axis objects are found later by Bottom and Left position, not by the order they are
        /// added here.
        /// </summary>
        public static void ChangeAxes(this PlotView chart, ChartView view)
        {
            chart.Model.Axes.Clear();

            chart.Model.Axes.Add(view.AxisY.Get()); chart.Model.Axes.Add(view.AxisX.Get());
            // The new axes are fitted at once to the series already on the chart.
            chart.RecalcAxes();
        }
        #endregion

        #region Области частот

        private static List<Series> GetAreaSeries(this PlotView chart)=>
            chart.Model.Series.Where(s => s.GetType().Name == "AreaSeries").ToList();

        /// <summary>
        /// Each band keeps its X extent and is rebuilt as a four-corner rectangle from minAmpl to
        /// maxAmpl.
        /// </summary>
        private static void UpdateFrAreas(this PlotView chart, double minAmpl, double maxAmpl)
        {
            foreach (AreaSeries area in chart.GetAreaSeries())
            {
                double x0 = area.Points.Min(p => p.X);
                double x1 = area.Points.Max(p => p.X);
                area.Points.Clear();
                area.Points.Add(new Point(x0, minAmpl));
                area.Points.Add(new Point(x1, minAmpl));
                area.Points.Add(new Point(x1, maxAmpl));
                area.Points.Add(new Point(x0, maxAmpl));
            }
        }

        public static void RemoveFrAreas(this PlotView chart)
        {
            foreach (Series area in chart.GetAreaSeries())
                chart.Model.Series.Remove(area);
            chart.InvalidatePlot(true);
        }

        /// <summary>
        /// One rectangle is added per frequency setting, from MinFreq to MaxFreq horizontally and
        /// across the current Y limits vertically.
        /// </summary>
        public static void AddFrAreas(this PlotView chart, ObservableCollection<FrequencySettings> areas)
        {
            Axis axisY = chart.GetAxisY();
            // The limits are read as they stand, so after DefaultAxes they are NaN until the next
            // RecalcAxes rewrites the rectangles through UpdateFrAreas.
            double minAmpl = axisY.Minimum, maxAmpl = axisY.Maximum;
            int counter = 0;
            foreach (FrequencySettings frSetting in areas)
            {
                // The colour is taken by position in the collection, so the first three bands are
                // Red, Green and Blue.
                AreaSeries areaSeries = new AreaSeries { StrokeThickness = 1, MarkerSize = 0, LineStyle = LineStyle.Solid, MarkerType = MarkerType.None, Color = GetColor(counter) };
                areaSeries.Points.Add(new Point(frSetting.MinFreq, minAmpl));
                areaSeries.Points.Add(new Point(frSetting.MaxFreq, minAmpl));
                areaSeries.Points.Add(new Point(frSetting.MaxFreq, maxAmpl));
                areaSeries.Points.Add(new Point(frSetting.MinFreq, maxAmpl));
                chart.Model.Series.Add(areaSeries);
                counter++;
            }
            chart.InvalidatePlot(true);
        }

        /// <summary>
        /// Bands are rebuilt from scratch, so their colours again follow collection order.
        /// </summary>
        public static void ChangeFrAreas(this PlotView chart, ObservableCollection<FrequencySettings> areas)
        {
            chart.RemoveFrAreas();
            chart.AddFrAreas(areas);
        }

        #endregion Области частот
        /// <summary>
        /// The colour table is built once, when the class is first initialised, and the same
        /// instance is shared by every chart.
        /// </summary>
        private static Color[] m_AreaColors = Colors();
        /// <summary>
        /// One shared generator serves the random colour choice for bands beyond the table length.
        /// </summary>
        private static Random random = new Random();
    }
}
