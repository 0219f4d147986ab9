/*
 * Shows frequency-response measurements on OxyPlot charts and runs a correlation analysis over
 * curves the user picks. Each plot is paired with a ChartView that holds its title and axes:
 * ChartFunctions.SetUp links the two, and axis-change handlers call ChartFunctions.ChangeAxes to
 * apply the view again. AddData is the entry point. The first measurement's DataType picks the
 * views (VelneZo7 uses the tangent and capacity views); then every measurement is plotted,
 * humidity rows are filled for VelneZo7, and ChartSignals is rebuilt in chartAF series order. The
 * checkbox, difference and analyzer handlers all treat a ChartSignals index as a series index. The
 * report button exports chart images into a copy of a docx template.
 */
namespace VelneZo
{
    using VelneZo.Report;
    using OxyPlot;
    using OxyPlot.Legends;
    using OxyPlot.Series;
    using OxyPlot.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Логика взаимодействия для ChartControl.xaml
    /// </summary>
    public partial class ChartControl : UserControl {

        #region Variables & Properties

        /// <summary>
        /// Null until an analysis runs on the data shown.
        /// </summary>
        private List<AnalysisTotalResult> m_AnalysisRes;

        /// <summary>
        /// Set to the last item of each AddData batch and cleared by ClearData. The clipboard copy
        /// and the report fall back to it when the measurements list is empty.
        /// </summary>
        private Measurement lastMeasure;


        /// <summary>
        /// One row per ungrounded channel (1 or 2) of each VelneZo7 measurement, in the order
        /// added. AddData empties it first, and BuildChartSignals links row i to ChartSignals[i].
        /// </summary>
        public ObservableCollection<HumidityInfoCs> humidities { get; private set; }


        /// <summary>
        /// Goes through the view rather than the plot, so the VisibleChanged handler wired in
        /// InitCharts can show or collapse chartImp and share out the row heights again.
        /// </summary>
        public bool ChartImpVisible
        {
            get
            {
                return _impView.Visible;
            }
            set
            {
                _impView.Visible = value;
            }
        }
        /// <summary>
        /// Acts on whatever view _conteinerPCView holds at the time: the phase view for
        /// non-VelneZo7 data, the capacity view for VelneZo7. One switch therefore controls both.
        /// </summary>
        public bool ChartPhaseVisible
        {
            get
            {
                return _conteinerPCView.Visible;
            }
            set
            {
                _conteinerPCView.Visible = value;
            }
        }
        /// <summary>
        /// Returns the field itself, not a copy. It is null until Analyzer_Run and again after
        /// ClearAnalysis.
        /// </summary>
        public List<AnalysisTotalResult> AnalysisRes { get { return m_AnalysisRes; } }



        /// <summary>
        /// Default view for chartAF. It gives way to _tgView while VelneZo7 data is shown.
        /// </summary>
        ChartView _amplView = new ChartView
                              {
                                  Title = Properties.Resources.Magnitude,
                                  AxisX = new ChartAxis()
                                          {
                                              Type = ChartAxis.AxisType.X,
                                              Title = Properties.Resources.Freq,
                                              Unit = Properties.Resources.Hz,
                                              IsLog = true
                                          },
                                  AxisY = new ChartAxis()
                                          {
                                              Type = ChartAxis.AxisType.Y,
                                              Title = Properties.Resources.Magnitude,
                                              Unit = Properties.Resources.dB
                                          }
                              };
        /// <summary>
        /// Separate view for the analysis plot chartAnAF, so the log-frequency box for the analysis
        /// (chbLogAnF) changes only this axis and not chartAF's.
        /// </summary>
        ChartView _amplAnView = new ChartView
                              {
                                  Title = Properties.Resources.Magnitude,
                                  AxisX = new ChartAxis()
                                          {
                                              Type = ChartAxis.AxisType.X,
                                              Title = Properties.Resources.Freq,
                                              Unit = Properties.Resources.Hz,
                                              IsLog = true
                                          },
                                  AxisY = new ChartAxis()
                                          {
                                              Type = ChartAxis.AxisType.Y,
                                              Title = Properties.Resources.Magnitude,
                                              Unit = Properties.Resources.dB
                                          }
                              };

        /// <summary>
        /// Default view for chartPF. Its Y axis has a title but no unit.
        /// </summary>
        ChartView _phaseView = new ChartView
                               {
                                   Title = Properties.Resources.Phase,
                                   AxisX = new ChartAxis()
                                           {
                                               Type = ChartAxis.AxisType.X,
                                               Title = Properties.Resources.Freq,
                                               Unit = Properties.Resources.Hz,
                                               IsLog = true
                                           },
                                   AxisY = new ChartAxis()
                                           {
                                               Type = ChartAxis.AxisType.Y,
                                               Title = Properties.Resources.Phase
                                           }
                               };

        /// <summary>
        /// View for chartImp. Its Visible flag is what ChartImpVisible reads and writes.
        /// </summary>
        ChartView _impView = new ChartView
                             {
                                 Title = Properties.Resources.Impedance,
                                 AxisX = new ChartAxis()
                                         {
                                             Type = ChartAxis.AxisType.X,
                                             Title = Properties.Resources.Freq,
                                             Unit = Properties.Resources.Hz,
                                             IsLog = true
                                         },
                                 AxisY = new ChartAxis()
                                         {
                                             Type = ChartAxis.AxisType.Y,
                                             Title = Properties.Resources.Impedance,
                                             Unit = Properties.Resources.Ohms
                                         }
                             };

        /// <summary>
        /// View for chartDif. It is shown only after BtnShowDifference_Click has filled the chart,
        /// and AddData and ClearCharts hide it again.
        /// </summary>
        ChartView _difView = new ChartView
                             {
                                 Title = Properties.Resources.AmplDiff,
                                 AxisX = new ChartAxis()
                                         {
                                             Type = ChartAxis.AxisType.X,
                                             Title = Properties.Resources.Freq,
                                             Unit = Properties.Resources.Hz,
                                             IsLog = true
                                         },
                                 AxisY = new ChartAxis()
                                         {
                                             Type = ChartAxis.AxisType.Y,
                                             Title = Properties.Resources.Difference,
                                             Unit = Properties.Resources.dB,
                                         }
                             };

        /// <summary>
        /// Used for chartAF instead of _amplView when the data type is VelneZo7. Its Y axis has no
        /// unit.
        /// </summary>
        ChartView _tgView = new ChartView
                            {
                                Title = Properties.Resources.Tangent,
                                AxisX = new ChartAxis()
                                        {
                                            Type = ChartAxis.AxisType.X,
                                            Title = Properties.Resources.Freq,
                                            Unit = Properties.Resources.Hz,
                                            IsLog = true
                                        },
                                AxisY = new ChartAxis()
                                        {
                                            Type = ChartAxis.AxisType.Y,
                                            Title = Properties.Resources.Tangent,
                                            Unit = null
                                        }
                            };
        /// <summary>
        /// Used for chartPF instead of _phaseView when the data type is VelneZo7.
        /// </summary>
        ChartView _cView = new ChartView
                           {
                               Title = Properties.Resources.Capacity,
                               AxisX = new ChartAxis()
                                       {
                                           Type = ChartAxis.AxisType.X,
                                           Title = Properties.Resources.Freq,
                                           Unit = Properties.Resources.Hz,
                                           IsLog = true
                                       },
                               AxisY = new ChartAxis()
                                       {
                                           Type = ChartAxis.AxisType.Y,
                                           Title = Properties.Resources.Capacity,
                                           Unit = Properties.Resources.pF
                                       }
                           };

        /// <summary>
        /// Replaced in InitCharts by _amplView and _phaseView. From then on these two fields hold
        /// whichever view chartAF and chartPF show, and most handlers read the fields rather than a
        /// fixed view.
        /// </summary>
        ChartView _conteinerATgView = new ChartView();
        ChartView _conteinerPCView = new ChartView();

        public ChartSettings Settings { get; set; }
        /// <summary>
        /// After BuildChartSignals there is one entry per chartAF series it covers, in series
        /// order. The position of an entry is the series index used by the style, difference and
        /// analyzer code.
        /// </summary>
        public ObservableCollection<ChartSignal> ChartSignals { get; set; }

        /// <summary>
        /// Copy of the list given to the last AddData call. BtnReport_Click may append lastMeasure
        /// to it.
        /// </summary>
        private List<Measurement> measurements = new List<Measurement>();

        #endregion Variables & Properties

        #region Construct & Init

        public ChartControl() {
            // Must run first, because InitCharts and the handlers refer to the plots and rows
            // created from the XAML.
            InitializeComponent();
            InitSettings();
            InitCharts();
        }

        /// <summary>
        /// Subscribing to FreqAreasVisibleChanged here means turning the frequency-areas setting on
        /// or off adds or removes the areas on all four main charts.
        /// </summary>
        private void InitSettings() {
            Settings = new ChartSettings();
            Settings.FreqAreasVisibleChanged += Settings_FreqAreasVisibleChanged;
            ChartSignals = new ObservableCollection<ChartSignal>();
            humidities = new ObservableCollection<HumidityInfoCs>();
        }

        /// <summary>
        /// Handlers attach to view objects, not to the fields. The ATg handler therefore covers
        /// _amplView and _tgView, and the PC handler covers _phaseView and _cView, whichever of
        /// them sits in the field when an axis changes.
        /// </summary>
        private void InitCharts() {
            _conteinerATgView = _amplView;
            _conteinerPCView = _phaseView;

            ChartFunctions.SetUp(chartAF, _conteinerATgView);
            ChartFunctions.SetUp(chartPF, _conteinerPCView);
            ChartFunctions.SetUp(chartImp, _impView);
            ChartFunctions.SetUp(chartDif, _difView);

            // At this point _conteinerATgView is _amplView, so these lines subscribe the amplitude
            // view's axes.
            _conteinerATgView.AxisX.AxisChanged += ConteinerATg_AxesChanged;
            _conteinerATgView.AxisY.AxisChanged += ConteinerATg_AxesChanged;
            _tgView.AxisX.AxisChanged += ConteinerATg_AxesChanged;
            _tgView.AxisY.AxisChanged += ConteinerATg_AxesChanged;
            // Here _conteinerPCView is _phaseView, so the phase view's axes also get
            // Phase_AxesChanged below. Both handlers redraw chartPF.
            _conteinerPCView.AxisX.AxisChanged += ConteinerPC_AxesChanged;
            _conteinerPCView.AxisY.AxisChanged += ConteinerPC_AxesChanged;
            _cView.AxisX.AxisChanged += ConteinerPC_AxesChanged;
            _cView.AxisY.AxisChanged += ConteinerPC_AxesChanged;

            _cView.Visible = false;

            // Subscribed before Visible is set to false, so ChartPC_VisibleChanged can collapse
            // chartPF and its checkbox from the start.
            _conteinerPCView.VisibleChanged += ChartPC_VisibleChanged;
            _conteinerPCView.Visible = false;

            _phaseView.Visible = false;
            // Both axes of the phase view also call Phase_AxesChanged, which always applies
            // _phaseView to chartPF.
            _phaseView.AxisX.AxisChanged += Phase_AxesChanged;
            _phaseView.AxisY.AxisChanged += Phase_AxesChanged;

            // Subscribed before the Visible = false below, for the same reason: chartImp starts
            // collapsed.
            _impView.VisibleChanged += ChartImp_VisibleChanged;
            _impView.AxisX.AxisChanged += Imp_AxesChanged;
            _impView.AxisY.AxisChanged += Imp_AxesChanged;

            _impView.Visible = false;

            _difView.VisibleChanged += ChartDif_VisibleChanged;
            // Only the X axis of the difference view is wired to redraw chartDif.
            _difView.AxisX.AxisChanged += Dif_AxesChanged;
            _difView.Visible = false;

            // The analysis plot is set up on its own. Only its X axis is wired, matching the
            // single log checkbox that changes it.
            ChartFunctions.SetUp(chartAnAF, _amplAnView);
            _amplAnView.AxisX.AxisChanged += AmplAn_AxesChanged;
        }

        #endregion Construct & Init

        #region Data management

        /// <summary>
        /// Removes the series from the three main plots. chartDif keeps its data but is hidden by
        /// turning its view off. Frequency areas are removed only while the setting is on.
        /// </summary>
        private void ClearCharts() {
            ChartFunctions.RemoveData(chartAF);
            ChartFunctions.RemoveData(chartPF);
            ChartFunctions.RemoveData(chartImp);
            if(Settings.IsShowFreqAreas) {
                ChartFunctions.RemoveFrAreas(chartAF);
                ChartFunctions.RemoveFrAreas(chartPF);
                ChartFunctions.RemoveFrAreas(chartImp);
                ChartFunctions.RemoveFrAreas(chartDif);
            }
            _difView.Visible = false;
        }

        /// <summary>
        /// Clears the analysis plot, grid, humidity rows and results. Passing -1 to
        /// Analyzer_ShowDetailedAnalysis blanks the detail panel.
        /// </summary>
        private void ClearAnalysis() {
            ChartFunctions.RemoveData(chartAnAF);
            ChartFunctions.RemoveFrAreas(chartAnAF);
            dgAnalyzer.Items.Clear();
            humidities.Clear();
            m_AnalysisRes = null;
            Analyzer_ShowDetailedAnalysis(-1);
        }

        /// <summary>
        /// Full reset. With lastMeasure null and the list empty, a clipboard copy yields an empty
        /// string and the report returns at once.
        /// </summary>
        public void ClearData() {
            ChartSignals.Clear();
            measurements.Clear();
            lastMeasure = null;

            ClearCharts();
            ClearAnalysis();
        }

        /// <summary>
        /// VelneZo7 data hides the comparison and analysis controls. The analysis tab is set to
        /// Hidden, not Collapsed, so it keeps its layout space. Only the other branch sets
        /// dgSignals, because UpdateTablesVisability handles it for VelneZo7.
        /// </summary>
        private void PrepareTabControl(Measurement measurement) {
            if(measurement.Type == DataType.VelneZo7) {
                btnCmpSignals.Visibility = Visibility.Collapsed;
                btnAnalysis.Visibility = Visibility.Collapsed;
                cbShowFreq.Visibility = Visibility.Collapsed;
                tbMeasForCmp.Visibility = Visibility.Collapsed;
                tiAnalysis.Visibility = Visibility.Hidden;
            }
            else {
                dgSignals.Visibility = Visibility.Visible;
                btnCmpSignals.Visibility = Visibility.Visible;
                btnAnalysis.Visibility = Visibility.Visible;
                cbShowFreq.Visibility = Visibility.Visible;
                tbMeasForCmp.Visibility = Visibility.Visible;
                tiAnalysis.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Swaps the view chartAF shows, then applies again the frequency-area rule for the new
        /// data type.
        /// </summary>
        private void PrepareAFChart(Measurement measurement) {
            if(measurement.Type == DataType.VelneZo7)
                _conteinerATgView = _tgView;
            else
                _conteinerATgView = _amplView;
            ChartFunctions.SetUp(chartAF, _conteinerATgView);
            Settings_CheckFreqAreasVisibility(measurement.Type);
        }

        /// <summary>
        /// Exactly one of the two tables is shown, and each separator follows its table.
        /// </summary>
        private void UpdateTablesVisability(DataType dataType) {
            if(dataType == DataType.VelneZo7) {
                dgHumiditiesInfo.Visibility = Visibility.Visible;
                dgSignals.Visibility = Visibility.Collapsed;
            } else {
                dgHumiditiesInfo.Visibility = Visibility.Collapsed;
                dgSignals.Visibility = Visibility.Visible;
            }
            HmInfoSeparator.Visibility = dgHumiditiesInfo.Visibility;
            tableSeparator.Visibility = dgSignals.Visibility;
        }
        /// <summary>
        /// For VelneZo7 the Y-axis log box starts from the saved LF_LogYAxes value. For other types
        /// it is forced off. ChBoxUpdChart is called directly because setting IsChecked from code
        /// does not raise the Click event that CboxLog_Click handles.
        /// </summary>
        public void PrepareChBoxes(Measurement measurement) {

            PrepareAFChart(measurement);
            UpdateTablesVisability(measurement.Type);
            if(measurement.Type == DataType.VelneZo7) {
                chbLogA.Visibility = Visibility.Visible;
                if(chbLogA.IsChecked != Properties.Settings.Default.LF_LogYAxes) {
                    chbLogA.IsChecked = Properties.Settings.Default.LF_LogYAxes;
                }
                // Passes the value just read from settings, so the save branch in ChBoxUpdChart
                // finds nothing changed.
                ChBoxUpdChart(chbLogA.Name, Properties.Settings.Default.LF_LogYAxes);
            }
            else {
                // Collapsed before ChBoxUpdChart runs, so its IsVisible check fails and the saved
                // VelneZo7 preference is not overwritten with false.
                chbLogA.Visibility = Visibility.Collapsed;
                chbLogA.IsChecked = false;
                ChBoxUpdChart(chbLogA.Name, false);
            }


        }

        private void PreparePFChart(Measurement measurement) {
            // Carries the outgoing view's Visible flag over to the new view. Example: with the
            // phase chart shown, loading VelneZo7 data shows the capacity chart in its place.
            bool visible = _conteinerPCView.Visible;
            if (measurement.Type == DataType.VelneZo7)
                _conteinerPCView = _cView;
            else
                _conteinerPCView = _phaseView;
            // The chosen view must be wired to ChartPC_VisibleChanged before Visible is set on the
            // next line, so chartPF is shown or collapsed to match.
            _conteinerPCView.VisibleChanged += ChartPC_VisibleChanged;
            _conteinerPCView.Visible = visible;
            ChartFunctions.SetUp(chartPF, _conteinerPCView);
            Settings_CheckFreqAreasVisibility(measurement.Type);
        }

        private void CalculateHumidities(Measurement measurement) {
            if(measurement.Type != DataType.VelneZo7)
                return;

            // The lazy pattern takes the first bracketed part of the owner's name, brackets
            // included. Measurement "M1" with owner "Unit [T2]" gives "M1 [T2]". With no brackets
            // the name is "M1 " with a trailing space.
            Match match = Regex.Match(measurement.Owner.Name, @"\[(.*?)\]");
            string name = measurement.Name + " " + (match.Success ? match.Value : "");
            bool hasNegativeTg50Hz = false;
            // Only channels 1 and 2 are checked. Grounded channels get no row, so one measurement
            // adds zero to two rows.
            for(int i = 1; i < 3; i++) {
                if(!measurement.IsChGrounded(i)) {
                    HumidityInfoCs info = new HumidityInfoCs(i, name);
                    HmCalculation.GetHumidity(info, i, measurement);
                    if(info.Tg50Hz < 0)
                        hasNegativeTg50Hz = true;
                    humidities.Add(info);

                }
            }

            // DeviceInfo's flag limits the warning to the first negative 50 Hz tangent seen while
            // the flag stays set. The box is kept in DeviceInfo.NegativeTgMsg.
            if(hasNegativeTg50Hz && !DeviceInfo.IsNegTg50MsgShown) {
                DeviceInfo.IsNegTg50MsgShown = true;
                VelnezoMsgBox msg = new VelnezoMsgBox(Properties.Resources.Attention, Properties.Resources.W_NegTg50HzMsg, VelnezoMsgBox.IconType.Warning);
                DeviceInfo.NegativeTgMsg = msg;
                msg?.Show();
            }
        }

        /// <summary>
        /// Expects a non-empty list, since it reads measurements[0]. The parameter hides the field
        /// of the same name.
        /// </summary>
        private void BuildChartSignals(List<Measurement> measurements, bool isSingle) {
            ChartSignals.Clear();

            if(measurements[0].Type != DataType.VelneZo7) {
                // Takes the last series of chartAF: one when isSingle, otherwise one per
                // measurement. Example: 5 series and 3 measurements give start 2, so series 2, 3
                // and 4 pair with measurements 0, 1 and 2.
                int start = isSingle ? chartAF.Model.Series.Count - 1 : chartAF.Model.Series.Count - measurements.Count;
                int j = 0;
                for(int i = start; i < chartAF.Model.Series.Count; i++, j++) {
                    LineSeries s = (LineSeries)chartAF.Model.Series[i];
                    // A test without a template (an imported one) names its signals by the
                    // measurement alone, as ChartFunctions titles its series.
                    MeasureTestTemplate template = measurements[j].Owner.TestTemplate;
                    ChartSignals.Add(new ChartSignal() {
                        Name = (template != null ? template.Input.ToString() + "-" +
                        template.Output.ToString() + " " : string.Empty) +
                        measurements[j].Name,
                        Color = s.ActualColor,
                        IsSelected = true
                    });
                }
            }

            else {
                // For VelneZo7 every chartAF series becomes a signal named by its series title.
                foreach (LineSeries s in chartAF.Model.Series.Cast<LineSeries>()) {
                    ChartSignals.Add(new ChartSignal() {
                        Name = s.Title,
                        Color = s.ActualColor,
                        IsSelected = true
                    });
                }
                // Links humidity rows to signals by position, up to the shorter list. This lets
                // OnLFSignalChecked use a humidity index as a series index.
                for(int i = 0; i < Math.Min(humidities.Count, ChartSignals.Count); i++) {
                    humidities[i].ChartSignal = ChartSignals[i];
                }
            }
        }

        public void AddData(Measurement measurement) {
            // A null measurement is ignored. Otherwise it goes through the list overload as a
            // batch of one.
            if(measurement == null)
                return;
            AddData(new List<Measurement>() { measurement });
        }

        public void AddData(List<Measurement> measurements) {
            // A null or empty list changes nothing, so the old data stays on screen.
            if(measurements == null || measurements.Count == 0)
                return;
            humidities.Clear();
            ChartSignals.Clear();
            Measurement firstMeasurement = measurements[0];
            // The first measurement decides the tab layout and the AF and PF views for the whole
            // batch, even if later items have another type.
            PrepareTabControl(firstMeasurement);
            PrepareAFChart(firstMeasurement);
            PreparePFChart(firstMeasurement);

            // Passed to ChartFunctions and BuildChartSignals. It also decides how many trailing
            // series BuildChartSignals reads.
            bool isSingle = (measurements.Count == 1);

            foreach(Measurement measurement in measurements) {
                ChartFunctions.AddAFData(chartAF, measurement, isSingle);
                ChartFunctions.AddPFData(chartPF, measurement, isSingle);
                ChartFunctions.AddImpData(chartImp, measurement, isSingle);
                lastMeasure = measurement;
                if(measurement.Type == DataType.VelneZo7)
                    CalculateHumidities(measurement);
                UpdateTablesVisability(measurement.Type);
            }
            // Copies the caller's list, so later changes to that list do not reach the clipboard
            // or report code.
            this.measurements = new List<Measurement>(measurements);
            // Axes are recalculated once, after every series has been added.
            ChartFunctions.RecalcAxes(chartAF);
            ChartFunctions.RecalcAxes(chartPF);
            ChartFunctions.RecalcAxes(chartImp);
            // The difference chart refers to series that may be gone, so it is hidden until the
            // button is pressed again.
            _difView.Visible = false;

            
            
            // Must come last, because it reads the series that the loop above has just added to
            // chartAF.
            BuildChartSignals(measurements, isSingle);
        }

        #endregion Data management

        #region Data visualization
        /// <summary>
        /// Called whenever the AF or PF view changes. It puts the areas on the four main charts, or
        /// takes them off, for the given data type.
        /// </summary>
        public void Settings_CheckFreqAreasVisibility(DataType dataType) {
            if(Settings.IsShowFreqAreas) {
                // Frequency areas apply only to VelneZo6 and imported data. Any other type has them
                // removed even when the setting is on.
                if(dataType == DataType.VelneZo6 || dataType == DataType.Import) {
                    ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
                    ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
                    ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
                    ChartFunctions.AddFrAreas(chartDif, CorrelationAnalysis.FrequencySettings);
                    return;
                }
            }
            ChartFunctions.RemoveFrAreas(chartAF);
            ChartFunctions.RemoveFrAreas(chartPF);
            ChartFunctions.RemoveFrAreas(chartImp);
            ChartFunctions.RemoveFrAreas(chartDif);
        }

        /// <summary>
        /// Before rebuilding, records each visible extra chart's height relative to the amplitude
        /// row as HKoef. The amplitude row and each visible extra row then get the same star
        /// height: 1.0 when one extra chart is visible, otherwise 1.5 divided by their count.
        /// </summary>
        private void SetChartsHeight() {
            int visibleCharts = 0;
            double height = 0;

            double totalHeight = areaAmpl.Height.Value;

            if(chartPF.Visibility == Visibility.Visible) {
                _phaseView.HKoef = areaPhase.Height.Value / areaAmpl.Height.Value;
                visibleCharts++;
            }
            if(chartImp.Visibility == Visibility.Visible) {
                _impView.HKoef = areaImp.Height.Value / areaAmpl.Height.Value;
                visibleCharts++;
            }
            if(chartDif.Visibility == Visibility.Visible) {
                _difView.HKoef = areaDif.Height.Value / areaAmpl.Height.Value;
                visibleCharts++;
            }
            // Example: two extra charts give 0.75 star each, three give 0.5. visibleCharts counts
            // only chartPF, chartImp and chartDif, never chartAF.
            height = ((visibleCharts == 1) ? 1.0 : 1.5) / visibleCharts;

            // With at most one extra chart, the amplitude row is 1 star. With one, the extra row
            // is also 1 star, an even split.
            areaAmpl.Height = (visibleCharts > 1) ? new GridLength(height, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);

            // The grid needs more height only once at least one extra chart is shown.
            GraphGrid.MinHeight = (visibleCharts < 1) ? 300 : 850;

            // These rows are keyed on the views' Visible flags, which the VisibleChanged handlers
            // keep in step with the plots' Visibility.
            if(_conteinerPCView.Visible) {
                areaPhase.Height = new GridLength(height, GridUnitType.Star);
            }
            if(_impView.Visible) {
                areaImp.Height = new GridLength(height, GridUnitType.Star);
            }
            if(_difView.Visible) {
                areaDif.Height = new GridLength(height, GridUnitType.Star);
            }
        }

        #endregion Data visualization

        #region Analysis
        /// <summary>
        /// Rebuilds the grid columns for each run: Id, Name, one numeric column per result of the
        /// first entry, and Conclusion. It needs a non-empty list. Results whose names are missing
        /// from the first entry get no column.
        /// </summary>
        private void Analyzer_GenerateColumns(List<AnalysisTotalResult> totalRes) {
            dgAnalyzer.Items.Clear();
            dgAnalyzer.Columns.Clear();

            var conclusionStyle = new Style(typeof(TextBlock));
            // The Conclusion cell's background binds to each row's Clr value.
            conclusionStyle.Setters.Add(new Setter(TextBlock.BackgroundProperty, new System.Windows.Data.Binding("Clr")));

            dgAnalyzer.Columns.Add(new DataGridTextColumn {
                Header = Properties.Resources.AnalysisId,
                Binding = new System.Windows.Data.Binding("Id")
            });
            dgAnalyzer.Columns.Add(new DataGridTextColumn {
                Header = Properties.Resources.Name,
                Binding = new System.Windows.Data.Binding("Name")
            });
            foreach(var res in totalRes[0].Results) {
                dgAnalyzer.Columns.Add(new DataGridTextColumn {
                    Header = res.Name,
                    Binding = new System.Windows.Data.Binding(res.Name) { StringFormat = "N4" }
                });
            }
            dgAnalyzer.Columns.Add(new DataGridTextColumn {
                Header = Properties.Resources.Conclusion,
                Binding = new System.Windows.Data.Binding("Conclusion"),
                ElementStyle = conclusionStyle
            });

            // If First finds no deformation for a conclusion, the exception ends the loop. Rows
            // added before it stay in the grid.
            try {
                for(int i = 0; i < totalRes.Count; ++i) {
                    // An ExpandoObject row exposes its dictionary keys as members, so the bindings
                    // above resolve by name.
                    dynamic row = new ExpandoObject();
                    ((IDictionary<string, object>)row)["Id"] = totalRes[i].Id;
                    ((IDictionary<string, object>)row)["Name"] = totalRes[i].Name;
                    foreach(var smallRes in totalRes[i].Results) {
                        ((IDictionary<string, object>)row)[smallRes.Name] = smallRes.Value;
                    }
                    ((IDictionary<string, object>)row)["Conclusion"] = CorrelationAnalysis.Deformations.First(arg => arg.Type == totalRes[i].Conclusion).Name;
                    ((IDictionary<string, object>)row)["Clr"] = CorrelationAnalysis.DeformationTypeToColor(totalRes[i].Conclusion);
                    dgAnalyzer.Items.Add(row);
                }
            }
            catch { }

        }
        /// <summary>
        /// A negative index blanks the panel. Any other index must be valid for m_AnalysisRes,
        /// which must not be null.
        /// </summary>
        private void Analyzer_ShowDetailedAnalysis(int index) {
            if(index < 0) {
                tbAnName.Text = "";
                dgAnalyzerRes.ItemsSource = null;
                tbAnalysisRes.Text = Properties.Resources.Conclusion + ": ";
                return;
            }

            tbAnName.Text = m_AnalysisRes[index].Id;
            dgAnalyzerRes.ItemsSource = m_AnalysisRes[index].Results;
            tbAnalysisRes.Text = Properties.Resources.Conclusion + ": " + 
                CorrelationAnalysis.Deformations.First(arg => arg.Type == m_AnalysisRes[index].Conclusion).Name;
        }
        /// <summary>
        /// Plots the signals, overlays the frequency areas, runs the analysis, fills the grid, then
        /// shows the first result. This assumes the analysis returns at least one entry.
        /// </summary>
        private void Analyzer_Run(List<AnalyzedSignal> signals) {
            ChartFunctions.AddAnalyzedSignals(chartAnAF, signals);
            ChartFunctions.AddFrAreas(chartAnAF, CorrelationAnalysis.FrequencySettings);
            m_AnalysisRes = CorrelationAnalysis.Run(signals);
            Analyzer_GenerateColumns(m_AnalysisRes);
            Analyzer_ShowDetailedAnalysis(0);
        }

        #endregion Analysis

        #region Events

        /// <summary>
        /// Reads the field, not the sender, so it follows whichever of the phase and capacity views
        /// chartPF shows. Auto height lets the hidden row shrink before SetChartsHeight shares out
        /// the space again.
        /// </summary>
        private void ChartPC_VisibleChanged(object sender, PropertyChangedEventArgs e) {
            if(_conteinerPCView.Visible) {
                chbLogP.Visibility = Visibility.Visible;
                chartPF.Visibility = Visibility.Visible;
                chartPF.InvalidatePlot(true);
            }
            else {
                areaPhase.Height = GridLength.Auto;
                chartPF.Visibility = Visibility.Collapsed;
                chbLogP.Visibility = Visibility.Collapsed;
            }
            SetChartsHeight();
        }

        /// <summary>
        /// Works like ChartPC_VisibleChanged but always reads _phaseView.
        /// </summary>
        private void ChartPhase_VisibleChanged(object sender, PropertyChangedEventArgs e) {
            if(_phaseView.Visible) {
                chbLogP.Visibility = Visibility.Visible;
                chartPF.Visibility = Visibility.Visible;
                chartPF.InvalidatePlot(true);
            }
            else {
                areaPhase.Height = GridLength.Auto;
                chartPF.Visibility = Visibility.Collapsed;
                chbLogP.Visibility = Visibility.Collapsed;
            }
            SetChartsHeight();
        }

        /// <summary>
        /// Shows or hides chartImp together with its log checkbox, then shares out the heights
        /// again.
        /// </summary>
        private void ChartImp_VisibleChanged(object sender, PropertyChangedEventArgs e) {
            if(_impView.Visible) {
                chbLogI.Visibility = Visibility.Visible;
                chartImp.Visibility = Visibility.Visible;
                chartImp.InvalidatePlot(true);
            }
            else {
                areaImp.Height = GridLength.Auto;
                chartImp.Visibility = Visibility.Collapsed;
                chbLogI.Visibility = Visibility.Collapsed;
            }
            SetChartsHeight();
        }

        /// <summary>
        /// The difference chart has no log-Y checkbox, so only the plot is toggled.
        /// </summary>
        private void ChartDif_VisibleChanged(object sender, PropertyChangedEventArgs e) {
            if(_difView.Visible) {
                chartDif.Visibility = Visibility.Visible;
                chartDif.InvalidatePlot(true);
            }
            else {
                areaDif.Height = GridLength.Auto;
                chartDif.Visibility = Visibility.Collapsed;
            }
            SetChartsHeight();
        }

        /// <summary>
        /// Always applies the amplitude view, whatever chartAF currently shows.
        /// </summary>
        private void Ampl_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartAF, _amplView);
        }

        /// <summary>
        /// Reads the field when the event fires, so the view chartAF currently holds is the one
        /// applied.
        /// </summary>
        private void ConteinerATg_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartAF, _conteinerATgView);
        }

        /// <summary>
        /// Same for chartPF, with the phase or capacity view that the field currently holds.
        /// </summary>
        private void ConteinerPC_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartPF, _conteinerPCView);
        }


        /// <summary>
        /// Redraws the analysis plot with its own view.
        /// </summary>
        private void AmplAn_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartAnAF, _amplAnView);
        }

        private void Phase_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartPF, _phaseView);
        }

        private void Imp_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartImp, _impView);
        }

        private void Dif_AxesChanged(object sender, PropertyChangedEventArgs e) {
            ChartFunctions.ChangeAxes(chartDif, _difView);
        }

        /// <summary>
        /// Unlike Settings_CheckFreqAreasVisibility, this adds the areas whatever the data type is.
        /// </summary>
        private void Settings_FreqAreasVisibleChanged(object sender, PropertyChangedEventArgs e) {
            if(Settings.IsShowFreqAreas) {
                ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
                ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
                ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
                ChartFunctions.AddFrAreas(chartDif, CorrelationAnalysis.FrequencySettings);
            }
            else {
                ChartFunctions.RemoveFrAreas(chartAF);
                ChartFunctions.RemoveFrAreas(chartPF);
                ChartFunctions.RemoveFrAreas(chartImp);
                ChartFunctions.RemoveFrAreas(chartDif);
            }
        }

        /// <summary>
        /// The same series index is styled on all three main charts. A negative index, from IndexOf
        /// missing a row, does nothing.
        /// </summary>
        private void UpdChartSignalsVisability(int index, bool isSelected) {
            if(index < 0) {
                return;
            }
            ChartFunctions.ChangeStyle(chartAF, index, isSelected);
            ChartFunctions.ChangeStyle(chartPF, index, isSelected);
            ChartFunctions.ChangeStyle(chartImp, index, isSelected);
        }

        /// <summary>
        /// Checkbox handler for rows of the signal table.
        /// </summary>
        private void OnSignalChecked(object sender, RoutedEventArgs e) {
            try {
                 // Uses the row that owns the clicked box. The catch also covers a Source that
                 // is not a CheckBox.
                 int index = ChartSignals.IndexOf((e.Source as CheckBox).DataContext as ChartSignal);
                 bool isSelected = (e.Source as CheckBox).IsChecked.GetValueOrDefault();
                 UpdChartSignalsVisability(index, isSelected);
            }
            catch { }
        }

        /// <summary>
        /// Uses the humidity row's index as the series index. BuildChartSignals built both lists in
        /// series order.
        /// </summary>
        private void OnLFSignalChecked(object sender, RoutedEventArgs e) {
            try {
                int index = humidities.IndexOf((e.Source as CheckBox).DataContext as HumidityInfoCs);
                bool isSelected = (e.Source as CheckBox).IsChecked.GetValueOrDefault();
                UpdChartSignalsVisability(index, isSelected);
            }
            catch { }

        }

        /// <summary>
        /// Builds one tab-separated text block per measurement. It starts with "Name:" and a
        /// newline; s is still empty at that point, so {s} adds nothing.
        /// </summary>
        private string ParseMeasureToStr(Measurement measurement) {
            string s = string.Empty;
            if(measurement is Measurement) {
                s += $"{measurement.Name}:{s}{Environment.NewLine}";
                // For VelneZo7 each row holds the point number, frequency and both tangents, with
                // "not enabled" for a grounded channel and a tab after the last column. Example
                // row: "1\t20\t0.013\tnot enabled\t".
                if(measurement.Type == DataType.VelneZo7) {
                    s += string.Format("Point\tFreq\tTg1\tTg2" + Environment.NewLine);
                    Velnezo7Measure velnezo7Measure = measurement.Data as Velnezo7Measure;
                    for(int i = 0; i < velnezo7Measure.header.CountPoint; ++i) {
                        s += string.Format("{0}\t{1}\t", i+1, velnezo7Measure.data[i].Freq);
                        if(!measurement.IsChGrounded(1))
                            s += string.Format("{0}\t", velnezo7Measure.data[i].Tg1);
                        else
                            s += "not enabled\t";

                        if(!measurement.IsChGrounded(2))
                            s += string.Format("{0}\t", velnezo7Measure.data[i].Tg2);
                        else
                            s += "not enabled\t";
                        s += Environment.NewLine;
                    }
                }
                else if(measurement.Type == DataType.VelneZo6 || measurement.Type == DataType.Import) {
                    // Imported curves share the VelneZo6 columns, as ChartFunctions plots both through GetSignal.
                    s += string.Format("Point\tFreq\tAmpl" + Environment.NewLine);
                    List<MeasurePoint> points = measurement.GetSignal();
                    // Point numbers start at 1. Example: the first point at 20 Hz and -3.1 dB
                    // gives "1\t20\t-3.1". Types other than these three produce only the name
                    // line.
                    for(int i = 0; i < points.Count; ++i) {
                        s += string.Format("{0}\t{1}\t{2}", i + 1,
                        points[i].Freq, points[i].Ampl);
                        s += Environment.NewLine;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// The blocks for all measurements of the last batch are joined in batch order. If nothing
        /// is loaded, the empty string is passed to the clipboard.
        /// </summary>
        private void CopyPointsToClipboard_Click(object sender, RoutedEventArgs e) {
            string s = string.Empty;
            if(measurements.Count > 0) {
                foreach(Measurement measurement in measurements) {
                    s += ParseMeasureToStr(measurement);
                }
            }
            else if(lastMeasure != null) {
                s += ParseMeasureToStr(lastMeasure);
            }
            Clipboard.SetText(s);
        }

        /// <summary>
        /// Picks the axis by the checkbox's name, so the strings must match the XAML names.
        /// Frequency areas are removed before the axis type switches and added again after, but
        /// only while they are shown.
        /// </summary>
        private void ChBoxUpdChart(string name, bool IsChecked) {
            if( name == "chbLogA") {
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.RemoveFrAreas(chartAF);
                }
                _conteinerATgView.AxisY.IsLog = IsChecked;
                // Saves the preference only while chbLogA is visible, which is only for VelneZo7
                // data. The forced false for other types therefore leaves the saved value alone.
                if(chbLogA.IsVisible) {
                    if(Properties.Settings.Default.LF_LogYAxes != IsChecked) {
                        Properties.Settings.Default.LF_LogYAxes = IsChecked;
                        Properties.Settings.Default.Save();
                    }
                }
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
                }
            }
            else if(name == "chbLogP") {
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.RemoveFrAreas(chartPF);
                }
                _conteinerPCView.AxisY.IsLog = IsChecked;
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
                }
            }
            else if(name == "chbLogI") {
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.RemoveFrAreas(chartImp);
                }
                _impView.AxisY.IsLog = IsChecked;
                if(Settings.IsShowFreqAreas) {
                    ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
                }
            }
            else if(name == "chbLogF") {
                // Changes only the views currently in the container fields, so a view swapped out
                // keeps its own X scale. The analysis view has its own checkbox.
                _conteinerATgView.AxisX.IsLog = IsChecked;
                _conteinerPCView.AxisX.IsLog = IsChecked;
                _impView.AxisX.IsLog = IsChecked;
                _difView.AxisX.IsLog = IsChecked;
            }
            else if(name == "chbLogAnF") {
                _amplAnView.AxisX.IsLog = IsChecked;
            }
        }

        /// <summary>
        /// Shared Click handler for the log checkboxes. An indeterminate state counts as unchecked.
        /// </summary>
        private void CboxLog_Click(object sender, RoutedEventArgs e) {
            string cbName = ((CheckBox)sender).Name;
            bool isChecked = ((CheckBox)sender).IsChecked.GetValueOrDefault();

            ChBoxUpdChart(cbName, isChecked);
        }

        /// <summary>
        /// Needs exactly two selected signals. Otherwise it hides any shown difference and warns.
        /// The two selected indexes pick the matching chartAF series, first minus second in list
        /// order as passed to AddDifference.
        /// </summary>
        private void BtnShowDifference_Click(object sender, RoutedEventArgs e) {
            List<int> selectedIndexes = new List<int>();
            for (int i = 0; i < ChartSignals.Count; i ++) {
                if(ChartSignals[i].IsSelected) {
                    selectedIndexes.Add(i);
                }
            }
            if(selectedIndexes.Count != 2) {
                if(_difView.Visible)
                    _difView.Visible = false;
                System.Windows.MessageBox.Show(Properties.Resources.W_MarkSignals);
                return;
            }

           
            List<Series> signals = ChartFunctions.GetSignalSeries(chartAF);
            ChartFunctions.AddDifference(
                chartDif,
                ((LineSeries)signals[selectedIndexes[0]]).Points,
                ((LineSeries)signals[selectedIndexes[1]]).Points
            );
            // The title names both curves, for example "Difference (A vs B)" built from the
            // resource text and the two series titles.
            chartDif.Model.Title = Properties.Resources.AmplDiff + " (" + 
                signals[selectedIndexes[0]].Title + " vs " + signals[selectedIndexes[1]].Title+ ")";
            _difView.Visible = true;
        }

        /// <summary>
        /// Builds one AnalyzedSignal for each selected entry, taking the data from the chartAF
        /// series at the same index. At least two are needed before the analysis tab opens.
        /// </summary>
        private void BtnAnalyzer_Click(object sender, RoutedEventArgs e) {

            List<Series> signals = ChartFunctions.GetSignalSeries(chartAF);
            List<AnalyzedSignal> chartSignals = new List<AnalyzedSignal>();
            for(int i = 0; i < ChartSignals.Count; i++) {
                if(ChartSignals[i].IsSelected) {
                    chartSignals.Add(new AnalyzedSignal() {
                        Name = ChartSignals[i].Name,
                        Data = ((LineSeries)signals[i]).Points,
                        Color = ChartSignals[i].Color
                    });
                }
            }

            if(chartSignals.Count < 2) {
                System.Windows.MessageBox.Show(Properties.Resources.W_SelectSignals);
                return;
            }

            Analyzer_Run(chartSignals);
            tcAnalysis.SelectedItem = tiAnalysis;
        }

        private void BtnAnalysisSettings_Click(object sender, RoutedEventArgs e) {
            // Modal: the control waits until the settings window closes.
            CorrelationAnalysisWnd wnd = new CorrelationAnalysisWnd();
            wnd.ShowDialog();
        }

        /// <summary>
        /// A null selection gives a null id through the ?. operator and does nothing. With
        /// duplicate ids the first matching result is shown.
        /// </summary>
        private void DgAnalyzer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            {
                string id = ((IDictionary<string, object>)((sender as DataGrid).SelectedItem as ExpandoObject))?["Id"] as string;
                if(id != null)
                    for(int i = 0; i < m_AnalysisRes?.Count; ++i) {
                        if(m_AnalysisRes[i].Id == id) {
                            Analyzer_ShowDetailedAnalysis(i);
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// For export only, the title is cleared and a legend is shown; both are put back
        /// afterwards. The caller gets the stream and owns it. A null plot throws.
        /// </summary>
        private MemoryStream prepareGraphToDocx(PlotView plot) {
            MemoryStream memStream = new MemoryStream();
            if(plot != null) {
                PngExporter pngExport = new PngExporter();

                string title = plot.ActualModel.Title;

                plot.ActualModel.Title = string.Empty;

                Legend legend = new Legend();
                legend.ShowInvisibleSeries = false;

                plot.ActualModel.Legends.Add(legend);
                plot.ActualModel.IsLegendVisible = true;
                pngExport.Export(plot.ActualModel, memStream);
                plot.ActualModel.IsLegendVisible = false;
                plot.ActualModel.Legends.Remove(legend);

                plot.ActualModel.Title = title;
            } else {
                throw new ArgumentNullException(nameof(plot));
            }
            return memStream;
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e) {
            // Prints the analysis grid as it is currently filled.
            Printer.PrintDataGrid(dgAnalyzer, Properties.Resources.AnalysisResult);
        }
        /// <summary>
        /// Fills the report from the last batch, or from lastMeasure appended to the list. If the
        /// report folder does not exist the user must choose one; cancelling aborts. The type of
        /// the first measurement picks the template and the file name, and the template is copied
        /// to a path stamped with day-month-year hour-minute-second.
        /// </summary>
        private void BtnReport_Click(object sender, RoutedEventArgs e) {

            if(measurements.Count == 0) {
                if(lastMeasure == null) {
                    return;
                }
                // Appends to the field, so lastMeasure stays in the list after this report.
                measurements.Add(lastMeasure);
            }

            if(!Directory.Exists(Properties.Settings.Default.ReportDirectory)) {
                using(var folderDialog = new System.Windows.Forms.FolderBrowserDialog {
                    SelectedPath = Properties.Settings.Default.WorkingDirectory,
                    ShowNewFolderButton = true,
                    Description = Properties.Resources.ReportFolder
                }) {
                    if(folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                        Properties.Settings.Default.ReportDirectory = folderDialog.SelectedPath;
                        Properties.Settings.Default.Save();
                    }
                    else
                        return;
                }

            }
            // Template paths are resolved against the executable's folder.
            string template = measurements[0].Type == DataType.VelneZo7 ? 
                new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Report\Report Velnezo-LF.docx")).FullName : new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Report\Report Velnezo-SFRA.docx")).FullName;

            string folder = Properties.Settings.Default.ReportDirectory;
            string name = measurements[0].Type == DataType.VelneZo7 ? "Velnezo-LF Report " : "Velnezo-SFRA Report ";
            name += DateTime.Now.ToString("dd-MM-yy HH-mm-ss") + ".docx";
            string path = Path.Combine(folder, name);

            // When a file with the same name already exists, it is used as it is and the template
            // is not copied.
            if(!File.Exists(path)) {
                File.Copy(template, path);
            }

            List<GraphInfo> graphs = new List<GraphInfo>();
            // The title is read before export because prepareGraphToDocx blanks it for the
            // duration of the export.
            string graphTitle = chartAF.ActualModel.Title;
            graphs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartAF), GraphName = graphTitle });
            // The difference chart is included only while it is on screen.
            if(chartDif.IsVisible) {
                graphTitle = chartDif.ActualModel.Title;
                graphs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartDif), GraphName = graphTitle });
            }

            try {
                // VelneZo7 reports add the capacity and impedance charts when visible. Other
                // reports add the analysis chart when it has series and pass the analysis results,
                // which may be null.
                if(measurements[0].Type == DataType.VelneZo7) {

                    if(chartPF.IsVisible) {
                        graphTitle = chartPF.ActualModel.Title;
                        graphs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartPF), GraphName = graphTitle });
                    }

                    if(chartImp.IsVisible) {
                        graphTitle= chartImp.ActualModel.Title;
                        graphs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartImp), GraphName = graphTitle });
                    }

                   
                    // The confirmation appears only when the report call returns true. Exceptions
                    // from the copy or the exports above this try are not handled here.
                    if(FastReport.CreateReportLF(measurements, path, graphs)) {
                        GC.Collect();
                        System.Windows.MessageBox.Show(Properties.Resources.File + " " + new FileInfo(path).Name + " " + Properties.Resources.Saved,
                         Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                
                else {
                    if(chartAnAF.ActualModel.Series.Count > 0) {
                        graphTitle = chartAnAF.ActualModel.Title;
                        graphs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartAnAF), GraphName = "DL/T 911 - 2016 " + Properties.Resources.Analysis });
                    }
                      
                    if(FastReport.CreateReportSFRA(measurements, path, graphs, m_AnalysisRes)) {
                        GC.Collect();
                        System.Windows.MessageBox.Show(Properties.Resources.File + " " + new FileInfo(path).Name + " " + Properties.Resources.Saved,
                            Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Information);

                    }
                }
            }
            catch(Exception ex) {
                // Failures inside the try are shown with the file name and the exception message.
                GC.Collect();
                System.Windows.MessageBox.Show(Properties.Resources.FileSaveError + " " + new FileInfo(path).Name + " " + ex.Message,
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void maximaizedPropertyChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
           
        }

        private void ChartControl_Loaded(object sender, RoutedEventArgs e)
        {
           // The settings bar starts collapsed each time the control loads.
           obarSettings.IsMaximized = false;
        }

        /// <summary>
        /// If the row the button asks for does not exist, an empty HumidityInfoCs is shown. Errors
        /// from the dialog are reported in a message box.
        /// </summary>
        private void btnShowHmInfo_Click(object sender, RoutedEventArgs e) {
            Button s = (Button)sender;
            HumidityInfoCs info = new HumidityInfoCs();
            switch(s.Name) {
                case "btnShowHm1Info":
                    if(humidities.Count >= 1)
                        info = humidities[0];
                    break;
                case "btnShowHm2Info":
                    if(humidities.Count >= 2)
                        info = humidities[1];
                    break;
                default:
                    break;
            }
            try {
                DataTree.HumidityInfo hmInfo = new DataTree.HumidityInfo(info);
                hmInfo.ShowDialog();
            }
            catch(Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TabControl_KeyDown(object sender, KeyEventArgs e) {
            if((System.Windows.Input.Keyboard.Modifiers &
                System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control &&
                e.Key == Key.I) {
                if(btnShowHm1Info.Visibility == Visibility.Visible)
                    btnShowHm1Info.Visibility = Visibility.Collapsed;
                else
                    btnShowHm1Info.Visibility = Visibility.Visible;
                if(btnShowHm2Info.Visibility == Visibility.Visible)
                    btnShowHm2Info.Visibility = Visibility.Collapsed;
                else
                    btnShowHm2Info.Visibility = Visibility.Visible;
            }
        }
        #endregion Events

    }
}
