/*
 * Extension methods that drive an OxyPlot PlotView for measurement charts. SetUp builds the model
 * and its two axes. The Add*Data methods turn a measurement's points into LineSeries, with one
 * series per ungrounded channel for VelneZo7 data, and AddDifference and AddAnalyzedSignals draw
 * computed curves. SetUp, ChangeAxes, ChangeStyle, AddDifference and AddAnalyzedSignals end in
 * RecalcAxes, which fits both axes to the visible LineSeries and then stretches the frequency-area
 * rectangles to the new Y limits; the Add*Data methods leave refitting and redrawing to the
 * caller. Axes are found by position, so the model must hold one Bottom and one Left axis before
 * any of this runs.
 */
namespace VelneZo
{
    using OxyPlot;
    using OxyPlot.Annotations;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using OxyPlot.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Color = System.Windows.Media.Colors;

    /// <summary>
    /// All state here is static and shared by every chart: the area palette and the Random used
    /// once the palette runs out.
    /// </summary>
    public static class ChartFunctions
    {
        /// <summary>
        /// Replaces the chart's model with a new one, so any series, axes and annotations already
        /// on the chart are dropped. A palette only colors series that have no explicit Color. The
        /// model must be assigned before ChangeAxes, which works on chart.Model.
        /// </summary>
        public static void SetUp(this PlotView chart, ChartView view, bool showLegend = false, IList<OxyColor> palette = null)
        {
            PlotModel model = new PlotModel
            {
                Title = view.Title,
                IsLegendVisible = showLegend,
                DefaultFontSize = 14
            };
            if (palette != null)
            {
                model.DefaultColors = palette;
            }
            chart.Model = model;
            chart.ChangeAxes(view);
        }

        /// <summary>
        /// Built once when the class is first used: indices 0, 1 and 2 are red, green and blue, and
        /// the rest run from dark to light.
        /// </summary>
        private static OxyColor[] m_AreaColors = Colors();

        /// <summary>
        /// Collects every Color-typed static property of System.Windows.Media.Colors by reflection,
        /// adds 16 hue and 16 rainbow colors and sorts them all by HSL brightness. It then puts
        /// red, green and blue in front. If anything throws, the 64-color hue palette is returned
        /// instead.
        /// </summary>
        private static OxyColor[] Colors()
        {
            try
            {
                List<OxyColor> clrs = new List<OxyColor>();
                var propInfo = typeof(Color).GetProperties();
                foreach (var prop in propInfo)
                {
                    if (prop.PropertyType == typeof(System.Windows.Media.Color))
                    {
                        // The properties are static, so the Color instance passed in is not read.
                        System.Windows.Media.Color clr = (System.Windows.Media.Color)prop.GetValue(new System.Windows.Media.Color(), System.Reflection.BindingFlags.GetProperty, null, null, null);
                        // Alpha is forced to 255 here; GetColor applies its own alpha later.
                        clrs.Add(OxyColor.FromArgb(255, clr.R, clr.G, clr.B));
                    }
                }
                clrs.AddRange(OxyPalettes.Hue(16).Colors);
                clrs.AddRange(OxyPalettes.Rainbow(16).Colors);
                // GetBrightness looks only at R, G and B, so the zero alpha has no effect on the
                // order.
                var sortedClrs = clrs.OrderBy(c => System.Drawing.Color.FromArgb(0, c.R, c.G, c.B).GetBrightness()).ToList();
                // Each insert goes to the front, so after all three the order is Red, Green, Blue,
                // followed by the sorted list.
                sortedClrs.Insert(0, OxyColors.Blue);
                sortedClrs.Insert(0, OxyColors.Green);
                sortedClrs.Insert(0, OxyColors.Red);
                return sortedClrs.ToArray();
            }
            catch
            {
                return OxyPalettes.Hue64.Colors.ToArray();
            }
        }

        /// <summary>
        /// Returns palette entry counter with its alpha replaced by A, from 0 (transparent) to 255
        /// (opaque). A counter past the end picks a random index through Random.Next(0, Length -
        /// 1), whose upper bound is exclusive, so the index runs from 0 to Length - 2. Any
        /// exception yields YellowGreen.
        /// </summary>
        private static OxyColor GetColor(int counter, byte A)
        {
            try
            {
                return OxyColor.FromAColor(A, m_AreaColors[counter < m_AreaColors.Length ? counter : random.Next(0, m_AreaColors.Length - 1)]);
            }
            catch
            {
                return OxyColors.YellowGreen;
            }
        }

        /// <summary>
        /// Adds the series as the overload below does, then recolors them when only one measurement
        /// is shown.
        /// </summary>
        public static void AddAFData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            chart.AddAFData(measurement);
            if (IsSingleMeasure)
            {
                // Every series in the model is visited, not just the new ones, and series i is
                // paired with channel i + 1. Series 0 turns red and later ones blue. A series
                // whose paired channel IsChGrounded reports as grounded keeps its palette color.
                for (int i = 0; i < chart.Model.Series.Count; i++)
                {
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = (i + 1 == 1) ? OxyColors.Red : OxyColors.Blue;
                }
            }
        }
        /// <summary>
        /// Import and VelneZo6 data give one series of frequency against Ampl. VelneZo7 data gives
        /// one series per ungrounded channel, 1 and 2, of frequency against Tg. Any other Type adds
        /// nothing, and the chart is neither refit nor redrawn here.
        /// </summary>
        public static void AddAFData(this PlotView chart, Measurement measurement)
        {
            string input = measurement.Owner.TestTemplate != null ? measurement.Owner.TestTemplate.Input.ToString() : string.Empty;
            string output = measurement.Owner.TestTemplate != null ? "-" + measurement.Owner.TestTemplate.Output.ToString() + " " : string.Empty;
            // With a test template, Input 1, Output 2 and Name "M" give the title "1-2 M"; without
            // one, the title is just the name.
            string name = input + output + measurement.Name;
            LineSeries signal = new LineSeries()
            {
                StrokeThickness = 2,
                CanTrackerInterpolatePoints = false,
                Title = name,
                LineStyle = LineStyle.Solid
            };

            switch (measurement.Type)
            {
                case DataType.Import:
                case DataType.VelneZo6:
                    measurement.GetSignal().ToList().ForEach(delegate (MeasurePoint point)
                    {
                        signal.Points.Add(new DataPoint(point.Freq, point.Ampl));
                    });
                    // A line through a single point draws no segment, so that point gets a circle
                    // marker instead.
                    signal.MarkerType = signal.Points.Count == 1 ? MarkerType.Circle : MarkerType.None;
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    // Only channels 1 and 2 are read, and a grounded channel gets no series.
                    for (int ch = 1; ch < 3; ch++)
                    {
                        if (!measurement.IsChGrounded(ch))
                        {
                            // The spline also marks these as channel series, because RecalcAxes
                            // treats any series with an InterpolationAlgorithm as the
                            // percentage-padded case.
                            LineSeries chSignal = new LineSeries()
                            {
                                StrokeThickness = 2,
                                CanTrackerInterpolatePoints = false,
                                Title = measurement.Name + " канал " + ch.ToString(),
                                MarkerSize = 3,
                                InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline
                            };
                            measurement.GetSignal(ch).ToList().ForEach(delegate (MeasurePoint point)
                            {
                                chSignal.Points.Add(new DataPoint(point.Freq, point.Tg));
                            });
                            chSignal.MarkerType = chSignal.Points.Count == 1 ? MarkerType.Circle : MarkerType.None;
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Same channel recoloring as the amplitude overload, applied after the phase series are
        /// added.
        /// </summary>
        public static void AddPFData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            chart.AddPFData(measurement);
            if (IsSingleMeasure)
            {
                for (int i = 0; i < chart.Model.Series.Count; i++)
                {
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = (i + 1 == 1) ? OxyColors.Red : OxyColors.Blue;
                }
            }
        }
        /// <summary>
        /// Import and VelneZo6 give frequency against Phase in one series titled like the amplitude
        /// series. VelneZo7 gives frequency against C for each ungrounded channel. Unlike
        /// AddAFData, single-point series get no circle marker.
        /// </summary>
        public static void AddPFData(this PlotView chart, Measurement measurement)
        {
            string input = measurement.Owner.TestTemplate != null ? measurement.Owner.TestTemplate.Input.ToString() : string.Empty;
            string output = measurement.Owner.TestTemplate != null ? "-" + measurement.Owner.TestTemplate.Output.ToString() + " " : string.Empty;
            string name = input + output + measurement.Name;
            LineSeries signal = new LineSeries()
            {
                StrokeThickness = 2,
                CanTrackerInterpolatePoints = false,
                Title = name,
                MarkerSize = 3
            };
            switch (measurement.Type)
            {
                case DataType.Import:
                case DataType.VelneZo6:
                    measurement.GetSignal().ToList().ForEach(delegate (MeasurePoint point)
                    {
                        signal.Points.Add(new DataPoint(point.Freq, point.Phase));
                    });
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    for (int ch = 1; ch < 3; ch++)
                    {
                        if (!measurement.IsChGrounded(ch))
                        {
                            LineSeries chSignal = new LineSeries()
                            {
                                StrokeThickness = 2,
                                CanTrackerInterpolatePoints = false,
                                Title = measurement.Name + " канал " + ch.ToString(),
                                MarkerSize = 3,
                                InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline
                            };
                            measurement.GetSignal(ch).ToList().ForEach(delegate (MeasurePoint point)
                            {
                                chSignal.Points.Add(new DataPoint(point.Freq, point.C));
                            });
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            };
        }

        /// <summary>
        /// Same channel recoloring as the amplitude overload, applied after the impedance series
        /// are added.
        /// </summary>
        public static void AddImpData(this PlotView chart, Measurement measurement, bool IsSingleMeasure)
        {
            chart.AddImpData(measurement);
            if (IsSingleMeasure)
            {
                for (int i = 0; i < chart.Model.Series.Count; i++)
                {
                    if (!measurement.IsChGrounded(i + 1))
                        (chart.Model.Series[i] as LineSeries).Color = (i + 1 == 1) ? OxyColors.Red : OxyColors.Blue;
                }
            }
        }
        /// <summary>
        /// Both data paths plot frequency against Imp. The single series is titled with the
        /// measurement name alone, without the template prefix.
        /// </summary>
        public static void AddImpData(this PlotView chart, Measurement measurement)
        {
            LineSeries signal = new LineSeries()
            {
                StrokeThickness = 2,
                CanTrackerInterpolatePoints = false,
                Title = measurement.Name,
                MarkerSize = 3
            };
            switch (measurement.Type)
            {
                case DataType.Import:
                case DataType.VelneZo6:
                    measurement.GetSignal().ToList().ForEach(delegate (MeasurePoint point)
                    {
                        signal.Points.Add(new DataPoint(point.Freq, point.Imp));
                    });
                    chart.Model.Series.Add(signal);
                    break;
                case DataType.VelneZo7:
                    for (int ch = 1; ch < 3; ch++)
                    {
                        if (!measurement.IsChGrounded(ch))
                        {
                            LineSeries chSignal = new LineSeries()
                            {
                                StrokeThickness = 2,
                                CanTrackerInterpolatePoints = false,
                                Title = measurement.Name + " канал " + ch.ToString(),
                                MarkerSize = 3,
                                InterpolationAlgorithm = InterpolationAlgorithms.CatmullRomSpline
                            };
                            measurement.GetSignal(ch).ToList().ForEach(delegate (MeasurePoint point)
                            {
                                chSignal.Points.Add(new DataPoint(point.Freq, point.Imp));
                            });
                            chart.Model.Series.Add(chSignal);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws signal1 minus signal2 as one untitled series and replaces all LineSeries on the
        /// chart. Both lists must be sorted by ascending X, because FindIndex takes the first point
        /// at or past a frequency as the upper neighbour. Only frequencies inside both signals'
        /// ranges produce points.
        /// </summary>
        public static void AddDifference(this PlotView chart, List<DataPoint> signal1, List<DataPoint> signal2)
        {
            // удаляем все точки графика
            chart.RemoveData();

            // вычисляем точки разности сигналов
            List<DataPoint> pnts = new List<DataPoint>();
            foreach (DataPoint point in signal1)
            {
                // для точки сигнала 1 найдем точку с той же частотой по сигналу 2
                int pos = signal2.FindIndex(p => p.X >= point.X);
                // pos is -1 when the frequency lies past signal2's last point, and that point is
                // skipped.
                if (pos >= 0)
                {
                    double Y;
                    if (signal2[pos].X == point.X)
                        Y = signal2[pos].Y;
                    else
                    {
                        // The frequency is below signal2's first point, so there is no lower
                        // neighbour to interpolate from.
                        if (pos == 0) continue;
                        // если точек с такой частотой по сигналу 2 нет, то найдем для этой частоты значение амплитуды 
                        // по сигналу 2 линейной интерполяцией
                        Y = (signal2[pos].Y - signal2[pos - 1].Y) * (point.X - signal2[pos - 1].X) / (signal2[pos].X - signal2[pos - 1].X) + signal2[pos - 1].Y;
                    }
                    // Example: with signal2 (10,1),(20,3) and a signal1 point (15,5), pos is 1 and
                    // Y = (3 - 1) * (15 - 10) / (20 - 10) + 1 = 2, so the point added is (15, 3).
                    pnts.Add(new DataPoint(point.X, point.Y - Y));
                }
            }
            // This pass adds frequencies that only signal2 has, keeping the signal1 minus signal2
            // sign. Frequencies present in both signals were handled above and are skipped by the
            // inequality test.
            foreach (DataPoint point in signal2)
            {
                // И наоборот, для точки сигнала 2 найдем точку с той же частотой по сигналу 1
                int pos = signal1.FindIndex(p => p.X >= point.X);
                // pos > 0 drops frequencies past signal1's end (-1) and those at or below its
                // first point (0). A frequency equal to the first point was already added by the
                // first pass.
                if (pos > 0)
                {
                    if (signal1[pos].X != point.X)
                    {
                        // если точек с такой частотой по сигналу 1 нет, то найдем для этой частоты значение амплитуды 
                        // по сигналу 1 линейной интерполяцией
                        double Y = (signal1[pos].Y - signal1[pos - 1].Y) * (point.X - signal1[pos - 1].X) / (signal1[pos].X - signal1[pos - 1].X) + signal1[pos - 1].Y;
                        pnts.Add(new DataPoint(point.X, Y - point.Y));
                    }
                }
            }

            // When nothing overlaps, the chart stays empty, and RemoveData has already reset the
            // axes.
            if (pnts.Count == 0) return;

            LineSeries signal = new LineSeries()
            {
                StrokeThickness = 2,
                CanTrackerInterpolatePoints = false,
                MarkerSize = 3,
            };
            // The two passes append points in separate X runs, so the merged list is sorted here.
            // RecalcAxes reads the first and last points as the X range.
            signal.Points.AddRange(pnts.OrderBy(p => p.X));
            chart.Model.Series.Add(signal);
            chart.RecalcAxes();
        }

        /// <summary>
        /// Clears every series, not only LineSeries. It then adds one series per signal in that
        /// signal's own color and refits the axes.
        /// </summary>
        public static void AddAnalyzedSignals(this PlotView chart, List<AnalyzedSignal> signals)
        {
            chart.Model.Series.Clear();
            foreach (AnalyzedSignal signal in signals)
            {
                LineSeries sigSeries = new LineSeries()
                {
                    StrokeThickness = 2,
                    CanTrackerInterpolatePoints = false,
                    Title = signal.Name,
                    MarkerSize = 3,
                    Color = signal.Color
                };
                sigSeries.Points.AddRange(signal.Data);
                chart.Model.Series.Add(sigSeries);
            }
            chart.RecalcAxes();
        }

        public static List<Series> GetSignalSeries(this PlotView chart)
        {
            // Matches on the exact runtime type name. Series of any other type, including types
            // derived from LineSeries, are left out of refitting, removal and ChangeStyle
            // indexing.
            return chart.Model.Series.Where(s => s.GetType().Name == "LineSeries").ToList();
        }

        public static void RemoveData(this PlotView chart)
        {
            var series = chart.GetSignalSeries();
            // The list is a separate copy, so removing from Model.Series inside this loop does not
            // disturb the enumeration.
            series.ForEach(delegate (Series signal)
            {
                chart.Model.Series.Remove(signal);
            });
            chart.DefaultAxes();
        }

        /// <summary>
        /// nSignal indexes the LineSeries list from GetSignalSeries, not Model.Series, and an index
        /// out of range throws. A hidden series is also left out of the axis fit in RecalcAxes.
        /// </summary>
        public static void ChangeStyle(this PlotView chart, int nSignal, bool isSelected)
        {
            (chart.GetSignalSeries()[nSignal] as LineSeries).StrokeThickness = 2;
            (chart.GetSignalSeries()[nSignal] as LineSeries).IsVisible = isSelected;
            chart.RecalcAxes();
            chart.InvalidatePlot();
        }

        private static Axis GetAxisX(this PlotView chart)
        {
            // First throws InvalidOperationException when no axis sits at the bottom; GetAxisY
            // behaves the same for the left side.
            return chart.Model.Axes.First(axis => axis.Position == AxisPosition.Bottom);
        }

        private static Axis GetAxisY(this PlotView chart)
        {
            return chart.Model.Axes.First(axis => axis.Position == AxisPosition.Left);
        }

        public static void DefaultAxes(this PlotView chart)
        {
            foreach (var axes in chart.Model.Axes)
            {
                // NaN limits put each axis back to automatic ranging from the data on the next
                // redraw.
                axes.Maximum = axes.Minimum = double.NaN;
            }
            chart.InvalidatePlot();
        }

        /// <summary>
        /// Fits the axes to the visible, non-empty LineSeries and passes the resulting Y limits to
        /// the area rectangles. Any exception is shown in a message box and not rethrown, so the
        /// axes may be left partly updated.
        /// </summary>
        public static void RecalcAxes(this PlotView chart)
        {
            try
            {
                bool forTG = false;
                // ResetAllAxes clears user zoom and pan before the new limits are set.
                chart.ResetAllAxes();
                // axis
                Axis axisX = chart.GetAxisX();
                Axis axisY = chart.GetAxisY();
                // series
                List<Series> series = chart.GetSignalSeries();
                if (series.Count == 0)
                {
                    chart.DefaultAxes();
                    return;
                }

                double XMax = double.MinValue;
                double YMax = double.MinValue;
                double XMin = double.MaxValue;
                double YMin = double.MaxValue;
                double YMinPos = double.MaxValue;

                // X limits come from each series' first and last points, so points are taken to be
                // sorted by X.
                foreach (LineSeries sg in series)
                {
                    if (sg.IsVisible && sg.Points.Count != 0)
                    {
                        // This is overwritten by each visible series, so the last one decides how
                        // Y is padded for all of them. Only the channel series built with a spline
                        // have a non-null algorithm.
                        forTG = sg.InterpolationAlgorithm != null;
                        if (XMax < sg.Points[sg.Points.Count - 1].X)
                        {
                            XMax = sg.Points[sg.Points.Count - 1].X;
                        }
                        if (XMin > sg.Points[0].X)
                        {
                            XMin = sg.Points[0].X;
                        }
                        if (YMax < sg.Points.Max(p => p.Y))
                        {
                            YMax = sg.Points.Max(p => p.Y);
                        }
                        if (YMin > sg.Points.Min(p => p.Y))
                        {
                            YMin = sg.Points.Min(p => p.Y);
                        }
                        // Smallest positive Y, used below as the floor of a logarithmic Y axis
                        // when the padded minimum is negative.
                        foreach (DataPoint p in sg.Points)
                        {
                            if ((p.Y > 0) && (YMinPos > p.Y))
                            {
                                YMinPos = p.Y;
                            }
                        }
                    }
                }
                // This holds only when no visible series had points, because the start values were
                // never replaced.
                if (XMax < XMin)
                {
                    chart.DefaultAxes();
                    return;
                }
                // X is padded by 1% of the span, or by 0.01 when all points share one X. Example:
                // 100..1100 gives 90..1110.
                double deltX = ((XMax == XMin) ? 0.01 : (XMax - XMin) * 0.01);
                axisX.Minimum = XMin - deltX;
                axisX.Maximum = XMax + deltX;
                // A logarithmic axis is padded by factors instead, so 100..1000 gives 95..1050.
                if (axisX is LogarithmicAxis)
                {
                    axisX.Minimum = XMin * 0.95;
                    axisX.Maximum = XMax * 1.05;
                }

                // 10% of the span for forTG series, otherwise a fixed 0.5. Example: -3..7 gives
                // -4..8 with forTG and -3.5..7.5 without.
                double deltY = ((YMax == YMin) ? 0.1 : (YMax - YMin) * 0.1);
                if (forTG)
                {
                    YMin -= deltY;
                    YMax += deltY;
                }
                else
                {
                    YMax += 0.5;
                    YMin -= 0.5;
                }

                axisY.Minimum = YMin;
                axisY.Maximum = YMax;
                // Log limits are scaled from the already padded values. Example: data 2..10
                // without forTG pads to 1.5..10.5, which becomes 1.35..10.605. A negative minimum
                // falls back to 90% of the smallest positive Y, and a maximum not above the
                // minimum becomes minimum + 1.
                if (axisY is LogarithmicAxis)
                {
                    axisY.Minimum = YMin * 0.9;
                    if (axisY.Minimum < 0) axisY.Minimum = YMinPos * 0.9;
                    axisY.Maximum = YMax * 1.01;
                    if (axisY.Maximum <= axisY.Minimum) axisY.Maximum = axisY.Minimum + 1;
                }

                // Receives the axis limits, log-adjusted on a logarithmic axis. Every annotation
                // must be a RectangleAnnotation, or the cast throws.
                chart.UpdateFrAreas(axisY.Minimum, axisY.Maximum);

                // This tests the axis's Actual limits, not the Minimum and Maximum just assigned,
                // and skips the redraw when they are equal.
                if (axisY.ActualMinimum != axisY.ActualMaximum)
                {
                    chart.InvalidatePlot();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Выпало в пересчете по оси Y " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces both axes with the ones the view supplies. The order of adding does not matter,
        /// because the axes are found by position: Bottom for X and Left for Y.
        /// </summary>
        public static void ChangeAxes(this PlotView chart, ChartView view)
        {
            chart.Model.Axes.Clear();
            chart.Model.Axes.Add(view.AxisY.Get());
            chart.Model.Axes.Add(view.AxisX.Get());
            chart.RecalcAxes();
        }

        // Для группировки графиков по областям

        private static List<Series> GetAreaSeries(this PlotView chart)
        {
            // Picks series whose runtime type name is exactly AreaSeries, the same way
            // GetSignalSeries picks LineSeries.
            return chart.Model.Series.Where(s => s.GetType().Name == "AreaSeries").ToList();
        }

        /// <summary>
        /// Shared by GetColor for area indices beyond the end of the palette.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Only the vertical extent changes; each rectangle keeps its frequency range.
        /// </summary>
        private static void UpdateFrAreas(this PlotView chart, double minAmpl, double maxAmpl)
        {
            foreach (RectangleAnnotation ann in chart.Model.Annotations)
            {
                ann.MinimumY = minAmpl;
                ann.MaximumY = maxAmpl;
            }
        }

        public static void RemoveFrAreas(this PlotView chart)
        {
            // Removes every annotation, not only the frequency rectangles.
            chart.Model.Annotations.Clear();
            chart.InvalidatePlot();
        }

        /// <summary>
        /// Rebuilds the areas as one translucent rectangle per setting, spanning MinFreq..MaxFreq
        /// and drawn below the series. The setting's index chooses the palette color, so the first
        /// three are red, green and blue at alpha 20.
        /// </summary>
        public static void AddFrAreas(this PlotView chart, ObservableCollection<FrequencySettings> areas)
        {
            Axis yAxis = chart.GetAxisY();

            // Uses the axis limits from the last render. A minimum of exactly 0 is mirrored, so
            // 0..40 gives -40..40, and the next RecalcAxes replaces both values with the fitted
            // limits.
            double minYAxis = yAxis.ActualMinimum == 0 ? -yAxis.ActualMaximum : yAxis.ActualMinimum;
            double maxYAxis = yAxis.ActualMaximum;
            chart.Model.Annotations.Clear();
            int counter = 0;
            foreach (FrequencySettings setting in areas)
            {
                chart.Model.Annotations.Add(new RectangleAnnotation
                {
                    MinimumX = setting.MinFreq,
                    MaximumX = setting.MaxFreq,
                    MinimumY = minYAxis,
                    MaximumY = maxYAxis,
                    Layer = AnnotationLayer.BelowSeries,
                    Fill = GetColor(counter, 20),
                    Stroke = GetColor(counter, 20),
                    StrokeThickness = 1
                });
                counter++;
            }
            chart.InvalidatePlot();
        }

        /// <summary>
        /// RemoveFrAreas redraws once with no areas, then AddFrAreas clears again and redraws with
        /// the new set.
        /// </summary>
        public static void ChangeFrAreas(this PlotView chart, ObservableCollection<FrequencySettings> areas)
        {
            chart.RemoveFrAreas();
            chart.AddFrAreas(areas);
        }
    }
}
