/*
 * Shows measurements as a set of OxyPlot charts: amplitude or loss tangent, phase or capacitance,
 * impedance, and the difference between two signals. It also runs a correlation analysis on the
 * signals and builds a Word report from the chart images. AddData is the entry point. It picks the
 * chart views and visible controls from the first measurement's DataType, plots the data, and
 * fills ChartSignals with one colour entry per signal. The user then works through button
 * handlers, which use ChartSignals indices as series indices on chartAF. The views raise
 * AxisChanged and VisibleChanged events, and the handlers for these redraw the bound chart and
 * re-split the grid row heights.
 */
using VelneZo.DataTree;
using VelneZo.Properties;
using VelneZo.Report;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VelneZo
{
	/// <summary>
	/// Логика взаимодействия для ChartControl.xaml
	/// </summary>
	public partial class ChartControl : UserControl
	{
		#region переменные и конструктор

		/// <summary>
		/// Filled with fresh objects in the constructor. btnShowHmInfo_Click passes them to the
		/// humidity dialog.
		/// </summary>
		public HumidityInfoCs Humidity1 { get; private set; }
		public HumidityInfoCs Humidity2 { get; private set; }

		/// <summary>
		/// Влажности
		/// </summary>
		public ObservableCollection<HumidityInfoCs> humidities { get; private set; }

		/// <summary>
		/// Setting this raises the impedance view's VisibleChanged event. ChartImp_VisibleChanged
		/// then shows or collapses chartImp and recomputes the row heights.
		/// </summary>
		public bool ChartImpVisible
		{
			get { return _impView.Visible; }
			set { _impView.Visible = value; }
		}
		/// <summary>
		/// Reads and writes whichever view _conteinerPCView points at when called: the phase view,
		/// or the capacitance view for VelneZo7 data.
		/// </summary>
		public bool ChartPhaseVisible
		{
			get { return _conteinerPCView.Visible; }
			set { _conteinerPCView.Visible = value; }
		}

		/// <summary>
		/// Null until Analyzer_Run runs, and set back to null by ClearAnalysis.
		/// DgAnalyzer_SelectionChanged and the SFRA report read it in that state.
		/// </summary>
		private List<AnalysisTotalResult> m_AnalysisRes;
		/// <summary>
		/// The most recently plotted measurement. Copy and report use it when the measurements list
		/// is empty, as it is after the single-measurement AddData.
		/// </summary>
		private Measurement lastMeasure;
		public List<AnalysisTotalResult> AnalysisRes { get { return m_AnalysisRes; } }
		public ChartSettings Settings { get; set; }
		public ObservableCollection<ChartSignal> ChartSignals { get; set; }

		/// <summary>
		/// Each view holds a chart title and axis settings. ChartFunctions.SetUp binds a view to a
		/// PlotView, and ChartFunctions.ChangeAxes pushes later axis changes to that PlotView.
		/// </summary>
		private ChartView _amplView = new ChartView() { Title = Properties.Resources.Magnitude, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Magnitude, Unit = Properties.Resources.dB } };
		private ChartView _amplAnView = new ChartView() { Title = Properties.Resources.Magnitude, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Magnitude, Unit = Properties.Resources.dB } };
		private ChartView _phaseView = new ChartView() { Title = Properties.Resources.Phase, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Phase } };
		private ChartView _impView = new ChartView() { Title = Properties.Resources.Impedance, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Impedance, Unit = Properties.Resources.Ohms } };
		private ChartView _difView = new ChartView() { Title = Properties.Resources.AmplDiff, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Difference, Unit = Properties.Resources.dB } };
		private ChartView _tgView = new ChartView() { Title = Properties.Resources.Tangent, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Tangent, Unit = null } };
		private ChartView _cView = new ChartView() { Title = Properties.Resources.Capacity, AxisX = new ChartAxis { Type = ChartAxis.AxisType.X, Title = Properties.Resources.Freq, Unit = Properties.Resources.Hz, IsLog = true }, AxisY = new ChartAxis { Type = ChartAxis.AxisType.Y, Title = Properties.Resources.Capacity, Unit = Properties.Resources.pF } };
		/// <summary>
		/// These two instances are replaced in InitCharts, so the ChartView objects created here
		/// are never bound to a chart.
		/// </summary>
		private ChartView _conteinerATgView = new ChartView();
		private ChartView _conteinerPCView = new ChartView();

		/// <summary>
		/// Holds the list last passed to AddData(List). ClearData and the single-measurement
		/// AddData empty it.
		/// </summary>
		private List<Measurement> measurements = new List<Measurement>();

		/// <summary>
		/// Settings and the collections must exist before InitCharts, because event handlers fired
		/// during chart setup read Settings.
		/// </summary>
		public ChartControl()
		{
			InitializeComponent();
			InitSettings();
			InitCharts();
			Humidity1 = new HumidityInfoCs();
			Humidity2 = new HumidityInfoCs();
		}
		private void InitSettings()
		{
			Settings = new ChartSettings();
			Settings.FreqAreasVisibleChanged += Settings_FreqAreasVisibleChanged;
			ChartSignals = new ObservableCollection<ChartSignal>();
			humidities = new ObservableCollection<HumidityInfoCs>();
		}
		/// <summary>
		/// Binds the four main charts and the analysis chart to their views and attaches the axis
		/// and visibility handlers. All optional charts start hidden.
		/// </summary>
		private void InitCharts()
		{
			#region Инициализация плоттеров

			// The container fields start as aliases of the amplitude and phase views;
			// PrepareAFChart and PreparePFChart later swap them to the loss tangent and
			// capacitance views for VelneZo7 data, so handlers read the field at call time rather
			// than a fixed view.
			_conteinerATgView = _amplView;
			_conteinerPCView = _phaseView;

			ChartFunctions.SetUp(chartAF, _conteinerATgView);
			ChartFunctions.SetUp(chartPF, _conteinerPCView);
			ChartFunctions.SetUp(chartImp, _impView);
			ChartFunctions.SetUp(chartDif, _difView);

			#endregion

			#region Обработка событий

			//Амплитуды и фазы
			_conteinerATgView.AxisX.AxisChanged += ConteinerATg_AxesChanged;
			_conteinerATgView.AxisY.AxisChanged += ConteinerATg_AxesChanged;
			// The loss tangent view gets the same handler as the amplitude view, so its axis edits
			// still redraw chartAF after PrepareAFChart swaps it in.
			_tgView.AxisX.AxisChanged += ConteinerATg_AxesChanged;
			_tgView.AxisY.AxisChanged += ConteinerATg_AxesChanged;
			_conteinerPCView.AxisX.AxisChanged += ConteinerPC_AxesChanged;
			_conteinerPCView.AxisY.AxisChanged += ConteinerPC_AxesChanged;
			// The capacitance view gets the same handler as the phase view. It starts hidden, like
			// the phase view it can replace.
			_cView.AxisX.AxisChanged += ConteinerPC_AxesChanged;
			_cView.AxisY.AxisChanged += ConteinerPC_AxesChanged;
			_cView.Visible = false;
			//Фаза
			_conteinerPCView.VisibleChanged += ChartPC_VisibleChanged;
			// The handler is attached before Visible is set to false, so any change notification
			// from that assignment reaches it and collapses chartPF and its log checkbox.
			_conteinerPCView.Visible = false;
			_phaseView.Visible = false;
			// At this point _conteinerPCView and _phaseView are the same object, so the phase view
			// has both ConteinerPC_AxesChanged and Phase_AxesChanged attached. Both redraw
			// chartPF.
			_phaseView.AxisX.AxisChanged += Phase_AxesChanged;
			_phaseView.AxisY.AxisChanged += Phase_AxesChanged;
			// Импеданс
			_impView.VisibleChanged += ChartImp_VisibleChanged;
			_impView.AxisX.AxisChanged += Imp_AxesChanged;
			_impView.AxisY.AxisChanged += Imp_AxesChanged;
			_impView.Visible = false;
			//Разница сигналов
			_difView.VisibleChanged += ChartDif_VisibleChanged;
			_difView.AxisX.AxisChanged += Dif_AxesChanged;
			// Only the X axis of the difference view is attached to a handler.
			_difView.Visible = false;
			//Анализ
			ChartFunctions.SetUp(chartAnAF, _amplAnView, false);
			_amplAnView.AxisX.AxisChanged += AmplAn_AxesChanged;
			#endregion
		}
		/// <summary>
		/// Removes plotted data from the amplitude, phase and impedance charts. Frequency areas are
		/// removed only while the setting shows them. The difference chart is hidden, not cleared.
		/// </summary>
		private void ClearCharts()
		{
			ChartFunctions.RemoveData(chartAF);
			ChartFunctions.RemoveData(chartPF);
			ChartFunctions.RemoveData(chartImp);
			if (Settings.IsShowFreqAreas)
			{
				ChartFunctions.RemoveFrAreas(chartAF);
				ChartFunctions.RemoveFrAreas(chartPF);
				ChartFunctions.RemoveFrAreas(chartImp);
				ChartFunctions.RemoveFrAreas(chartDif);
			}
			_difView.Visible = false;
		}
		/// <summary>
		/// Resets the analysis tab. Index -1 tells Analyzer_ShowDetailedAnalysis to blank the name,
		/// detail grid and conclusion text.
		/// </summary>
		private void ClearAnalysis()
		{
			ChartFunctions.RemoveData(chartAnAF);
			ChartFunctions.RemoveFrAreas(chartAnAF);
			dgAnalyzer.Items.Clear();
			m_AnalysisRes = null;
			Analyzer_ShowDetailedAnalysis(-1);
		}
		/// <summary>
		/// Full reset of signals, stored measurements, charts and analysis. Settings and the
		/// humidity collection are left unchanged.
		/// </summary>
		public void ClearData()
		{
			ChartSignals.Clear();
			// A new list is assigned rather than Clear called, so a list that AddData(List) stored
			// by reference is left intact for its caller.
			measurements = new List<Measurement>();
			lastMeasure = null;
			ClearCharts();
			ClearAnalysis();
		}

		/// <summary>
		/// For VelneZo7 data, hides the controls for signal comparison, analysis and frequency
		/// areas. For other types, shows them again.
		/// </summary>
		private void PrepareTabControl(Measurement measurement)
		{
			if (measurement.Type == DataType.VelneZo7)
			{
				btnCmpSignals.Visibility = Visibility.Collapsed;
				btnAnalysis.Visibility = Visibility.Collapsed;
				cbShowFreq.Visibility = Visibility.Collapsed;
				tbMeasForCmp.Visibility = Visibility.Collapsed;
				// Hidden keeps the tab header's layout space, while the buttons above are
				// Collapsed.
				tiAnalysis.Visibility = Visibility.Hidden;
			}
			else
			{
				dgSignals.Visibility = Visibility.Visible;
				btnCmpSignals.Visibility = Visibility.Visible;
				btnAnalysis.Visibility = Visibility.Visible;
				cbShowFreq.Visibility = Visibility.Visible;
				tbMeasForCmp.Visibility = Visibility.Visible;
				tiAnalysis.Visibility = Visibility.Visible;
			}
		}
		/// <summary>
		/// Chooses the view for chartAF: loss tangent with the humidity grid and log-Y checkbox for
		/// VelneZo7, otherwise amplitude. Frequency areas are forced off for VelneZo7 and on for
		/// other types.
		/// </summary>
		private void PrepareAFChart(Measurement measurement)
		{
			if (measurement.Type == DataType.VelneZo7)
			{
				_conteinerATgView = _tgView;
				chbLogA.Visibility = Visibility.Visible;
				dgHumiditiesInfo.Visibility = Visibility.Visible;
				Settings.IsShowFreqAreas = false;
			}
			else
			{
				Settings.IsShowFreqAreas = true;
				_conteinerATgView = _amplView;
				dgHumiditiesInfo.Visibility = Visibility.Collapsed;
				chbLogA.Visibility = Visibility.Collapsed;
			}
			// Rebinds chartAF to the chosen view. This must happen before AddAFData so the data is
			// drawn with that view's axes and title.
			ChartFunctions.SetUp(chartAF, _conteinerATgView, false);

			Settings_CheckFreqAreasVisibility(measurement.Type);
		}
		/// <summary>
		/// Swaps chartPF between the capacitance view (VelneZo7) and the phase view, carrying over
		/// the shown or hidden state. For example, if phase was shown when VelneZo7 data arrives,
		/// the capacitance view is made visible.
		/// </summary>
		private void PreparePFChart(Measurement measurement)
		{
			bool IsVisible = _conteinerPCView.Visible;
			if (measurement.Type == DataType.VelneZo7)
				_conteinerPCView = _cView;
			else
				_conteinerPCView = _phaseView;

			// The handler is attached on each call so the newly chosen view reports its visibility
			// changes. It is attached before Visible is assigned so that assignment can reach it.
			_conteinerPCView.VisibleChanged += ChartPC_VisibleChanged;
			_conteinerPCView.Visible = IsVisible;
			ChartFunctions.SetUp(chartPF, _conteinerPCView, false);

			Settings_CheckFreqAreasVisibility(measurement.Type);
		}

		/// <summary>
		/// Rebuilds the humidity list only for VelneZo7 measurements. For other types the previous
		/// entries stay.
		/// </summary>
		private void HmCalcIfNeeded(Measurement measurement)
		{
			if (measurement.Type == DataType.VelneZo7)
			{
				humidities.Clear();
				// Channels 1 and 2 are checked, and grounded ones are skipped, so the list ends
				// with zero, one or two entries.
				for (int i = 1; i < 3; i++)
				{
					if (!measurement.IsChGrounded(i))
					{
						HumidityInfoCs info = HmCalculation.GetHumidity(i, measurement);
						humidities.Add(info);
					}
				}
			}
		}

		/// <summary>
		/// Plots one measurement on the amplitude, phase and impedance charts and adds its signal
		/// entries. ChartSignals is not cleared here, so entries build up until ClearData.
		/// </summary>
		public void AddData(Measurement measurement)
		{
			// Emptying the list makes copy and report use lastMeasure for this measurement.
			measurements.Clear();
			PrepareTabControl(measurement);
			//АЧХ
			PrepareAFChart(measurement);
			// PrepareAFChart must run first, since it decides which view chartAF uses for this
			// data type.
			ChartFunctions.AddAFData(chartAF, measurement, true);
			ChartFunctions.RecalcAxes(chartAF);
			//ФЧХ
			PreparePFChart(measurement);
			ChartFunctions.AddPFData(chartPF, measurement, true);
			// Set before the humidity calculation and impedance plot. The copy and report handlers
			// read it later.
			lastMeasure = measurement;
			HmCalcIfNeeded(measurement);
			ChartFunctions.RecalcAxes(chartPF);
			//Импеданс
			ChartFunctions.AddImpData(chartImp, measurement, true);
			ChartFunctions.RecalcAxes(chartImp);
			//Разница
			_difView.Visible = false;

			//Добавление сигнала в список
			if (measurement.Type != DataType.VelneZo7)
			{
				// One signal entry for the whole measurement. It takes the colour of the last
				// series on chartAF, the one just added.
				dgSignals.Columns[0].Visibility = Visibility.Visible;
				if (chartAF.Model.Series.Count != 0)
				{
					ChartSignals.Add(new ChartSignal()
					{
						Name = measurement.Name,
						Color = ((LineSeries)chartAF.Model.Series[chartAF.Model.Series.Count - 1]).ActualColor
					});
				}
			}
			else
			{
				// VelneZo7 data can add several series. Each series gets its own entry, named by
				// its title, and the name-only column is hidden.
				dgSignals.Columns[0].Visibility = Visibility.Collapsed;
				for (int i = 0; i < chartAF.Model.Series.Count; i++)
				{
					ChartSignals.Add(new ChartSignal()
					{
						Name = ((LineSeries)chartAF.Model.Series[i]).Title,
						Color = ((LineSeries)chartAF.Model.Series[i]).ActualColor
					});
				}
			}
		}
		/// <summary>
		/// Plots several measurements together. The first measurement alone sets the views and
		/// controls, so the list must not be empty and should hold one data type.
		/// </summary>
		public void AddData(List<Measurement> measurements)
		{
			// An empty list throws here, before any chart is touched.
			PrepareAFChart(measurements[0]);
			PreparePFChart(measurements[0]);
			PrepareTabControl(measurements[0]);
			foreach (var measurement in measurements)
			{
				ChartFunctions.AddAFData(chartAF, measurement, measurements.Count == 1);
				lastMeasure = measurement;
				// Humidity estimates are shown only for a single VelneZo7 measurement; any other
				// case hides the humidity grid, and the last measurement in the loop decides the
				// final state.
				if (measurements.Count == 1 && measurement.Type == DataType.VelneZo7)
				{
					dgHumiditiesInfo.Visibility = Visibility.Visible;
					HmCalcIfNeeded(measurement);
				}
				else
					dgHumiditiesInfo.Visibility = Visibility.Collapsed;

				ChartFunctions.AddPFData(chartPF, measurement, measurements.Count == 1);
				ChartFunctions.AddImpData(chartImp, measurement, measurements.Count == 1);
			}
			// Keeps the caller's list object, which copy, report and ClearData later read or
			// replace.
			this.measurements = measurements;
			ChartFunctions.RecalcAxes(chartAF);
			ChartFunctions.RecalcAxes(chartPF);
			ChartFunctions.RecalcAxes(chartImp);

			if (measurements[0].Type != DataType.VelneZo7)
			{
				dgSignals.Columns[0].Visibility = Visibility.Visible;
				chartAF.ContextMenu = null;
				// Series for the new measurements are the last ones on chartAF, so the loop starts
				// at Series.Count minus measurements.Count. Example: 5 series and 2 measurements
				// give indices 3 and 4, paired with measurements 0 and 1. This assumes AddAFData
				// adds exactly one series per measurement for non-VelneZo7 data.
				int seriesCount = chartAF.Model.Series.Count - measurements.Count;
				int mesCount = 0;
				while (seriesCount < chartAF.Model.Series.Count)
				{
					ChartSignals.Add(new ChartSignal()
					{
						Name = measurements[mesCount].Name,
						Color = ((LineSeries)chartAF.Model.Series[seriesCount]).ActualColor
					});
					seriesCount++;
					mesCount++;
				}
			}
			else
			{
				dgSignals.Columns[0].Visibility = Visibility.Collapsed;
				// VelneZo7 charts get the context menu for copying tangent tables. For other types
				// the menu is removed above.
				chartAF.ContextMenu = (ContextMenu)TryFindResource("TgCopyCmFull");
				for (int i = 0; i < chartAF.Model.Series.Count; i++)
				{
					ChartSignals.Add(new ChartSignal()
					{
						Name = ((LineSeries)chartAF.Model.Series[i]).Title,
						Color = ((LineSeries)chartAF.Model.Series[i]).ActualColor
					});
				}
			}
			_difView.Visible = false;
		}
		/// <summary>
		/// Frequency areas are drawn only for VelneZo6 and Import data, and only when the setting
		/// is on. In every other case they are removed from all four charts.
		/// </summary>
		public void Settings_CheckFreqAreasVisibility(DataType dataType)
		{
			if (Settings.IsShowFreqAreas && (dataType == DataType.VelneZo6 || dataType == DataType.Import))
			{
				ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartDif, CorrelationAnalysis.FrequencySettings);
			}
			else
			{
				ChartFunctions.RemoveFrAreas(chartAF);
				ChartFunctions.RemoveFrAreas(chartPF);
				ChartFunctions.RemoveFrAreas(chartImp);
				ChartFunctions.RemoveFrAreas(chartDif);
			}
		}

		/// <summary>
		/// Splits the grid heights between the amplitude row and the visible optional rows. It
		/// first stores each visible row's height relative to the amplitude row in the view's
		/// HKoef.
		/// </summary>
		private void SetChartsHeight()
		{
			int ChartsCount = 0;
			if (chartPF.Visibility == Visibility.Visible)
			{
				// The ratio is taken before the heights are reset below. It is kept so it can be
				// restored when no optional chart is counted.
				_phaseView.HKoef = areaPhase.Height.Value / areaAmpl.Height.Value;
				ChartsCount++;
			}
			if (chartImp.Visibility == Visibility.Visible)
			{
				_impView.HKoef = areaImp.Height.Value / areaAmpl.Height.Value;
				ChartsCount++;
			}

			if (chartDif.Visibility == Visibility.Visible)
			{
				_difView.HKoef = areaDif.Height.Value / areaAmpl.Height.Value;
				ChartsCount++;
			}

			double k;
			// k is 1.5 for one extra chart, 0.75 for two and 0.5 for three. With phase and
			// impedance both shown, phase gets 0.85*, impedance 0.65* and amplitude 1*.
			if (ChartsCount != 0)
			{
				ChartsCount = ChartsCount < 3 ? ChartsCount : 3;
				k = ChartsCount <= 1 ? 1.5 : 1.5 / ChartsCount;
			}
			else
				k = 0;
			// The amplitude row is always 1*, and the other rows are sized against it.
			areaAmpl.Height = new GridLength(1, GridUnitType.Star);

			// The count uses the PlotView Visibility, but these checks use the view flags. A row
			// is resized only when its view is marked visible.
			if (_conteinerPCView.Visible)
				areaPhase.Height = new GridLength(ChartsCount == 2 ? k + 0.1 : (ChartsCount == 0 ? _phaseView.HKoef : k), GridUnitType.Star);

			// When two charts are shown, impedance gets 0.1 less than k, the mirror of the 0.1
			// added to phase.
			if (_impView.Visible)
				areaImp.Height = new GridLength(ChartsCount == 2 ? k - 0.1 : (ChartsCount == 0 ? _impView.HKoef : k), GridUnitType.Star);

			// The difference row has no offset, so with three charts each optional row gets 0.5*.
			if (_difView.Visible)
				areaDif.Height = new GridLength(ChartsCount == 0 ? _difView.HKoef : k, GridUnitType.Star);
		}

		/// <summary>
		/// Builds the analysis grid. It has fixed Id and Name columns, one numeric column per
		/// result of the first entry, and a coloured Conclusion column. It expects at least one
		/// entry, and every entry to share the first entry's result names.
		/// </summary>
		private void Analyzer_GenerateColumns(List<AnalysisTotalResult> totalRes)
		{
			//Колонки
			dgAnalyzer.Items.Clear();
			dgAnalyzer.Columns.Clear();

			// The conclusion cell background is bound to each row's Clr value.
			Style acClrStyle = new Style(typeof(TextBlock));
			acClrStyle.Setters.Add(new Setter(TextBlock.BackgroundProperty, new Binding("Clr")));

			dgAnalyzer.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.AnalysisId, Binding = new Binding("Id") });
			dgAnalyzer.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.Name, Binding = new Binding("Name") });
			// Each result name is both the header and the binding path, shown with four decimals.
			// A name repeated across results would give two columns bound to one key.
			foreach (var res in totalRes[0].Results)
				dgAnalyzer.Columns.Add(new DataGridTextColumn() { Header = res.Name, Binding = new Binding(res.Name) { StringFormat = "N4" } });
			dgAnalyzer.Columns.Add(new DataGridTextColumn() { Header = Properties.Resources.Conclusion, Binding = new Binding("Conclusion"), ElementStyle = acClrStyle });

			//Заполнение таблицы
			try
			{
				// Each row is an ExpandoObject whose keys match the column binding paths. Any
				// exception stops the filling and leaves the rows added so far.
				for (int i = 0; i < totalRes.Count; i++)
				{
					dynamic item = new System.Dynamic.ExpandoObject();
					item.Id = totalRes[i].Id;
					item.Name = totalRes[i].Name;
					foreach (var res in totalRes[i].Results)
						((IDictionary<string, object>)item)[res.Name] = res.Value;
					// The conclusion text comes from the first deformation whose Type matches.
					// First throws if none matches, which the catch below absorbs.
					item.Conclusion = CorrelationAnalysis.Deformations.First(arg => arg.Type == totalRes[i].Conclusion).Name;
					item.Clr = CorrelationAnalysis.DeformationTypeToColor(totalRes[i].Conclusion);
					dgAnalyzer.Items.Add(item);
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Fills the detail panel from m_AnalysisRes at the given index. A negative index clears
		/// the panel instead of reading the list.
		/// </summary>
		private void Analyzer_ShowDetailedAnalysis(int index)
		{
			if (index < 0)
			{
				tbAnName.Text = "";
				dgAnalyzerRes.ItemsSource = null;
				tbAnalysisRes.Text = Properties.Resources.Conclusion + ": ";
			}
			else
			{
				tbAnName.Text = m_AnalysisRes[index].Id;
				dgAnalyzerRes.ItemsSource = m_AnalysisRes[index].Results;
				tbAnalysisRes.Text = Properties.Resources.Conclusion + ": " + CorrelationAnalysis.Deformations.First(arg => arg.Type == m_AnalysisRes[index].Conclusion).Name;
			}
		}
		/// <summary>
		/// Plots the selected signals with frequency areas, runs the correlation analysis, fills
		/// the grid, then shows the first result. The last step needs Run to return a non-empty
		/// list.
		/// </summary>
		private void Analyzer_Run(List<AnalyzedSignal> signals)
		{
			ChartFunctions.AddAnalyzedSignals(chartAnAF, signals);
			ChartFunctions.AddFrAreas(chartAnAF, CorrelationAnalysis.FrequencySettings);
			m_AnalysisRes = CorrelationAnalysis.Run(signals);
			Analyzer_GenerateColumns(m_AnalysisRes);
			Analyzer_ShowDetailedAnalysis(0);
		}
		#endregion

		#region обработчики событий
		/// <summary>
		/// Shows or hides chartPF and its log checkbox to match the current container view, then
		/// recomputes row heights.
		/// </summary>
		private void ChartPC_VisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_conteinerPCView.Visible)
			{
				chbLogP.Visibility = Visibility.Visible;
				chartPF.Visibility = Visibility.Visible;
				chartPF.InvalidatePlot();
			}
			else
			{
				// The row height is set to Auto while hidden, so the collapsed chart takes no
				// space.
				areaPhase.Height = GridLength.Auto;
				chartPF.Visibility = Visibility.Collapsed;
				chbLogP.Visibility = Visibility.Collapsed;
			}
			SetChartsHeight();
		}
		/// <summary>
		/// Same logic as ChartPC_VisibleChanged, but it reads the phase view directly instead of
		/// the container field.
		/// </summary>
		private void ChartPhase_VisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_phaseView.Visible)
			{
				chbLogP.Visibility = Visibility.Visible;
				chartPF.Visibility = Visibility.Visible;
				chartPF.InvalidatePlot();
			}
			else
			{
				areaPhase.Height = GridLength.Auto;
				chartPF.Visibility = Visibility.Collapsed;
				chbLogP.Visibility = Visibility.Collapsed;
			}
			SetChartsHeight();
		}
		/// <summary>
		/// Mirrors the phase handler for the impedance chart and its log checkbox.
		/// </summary>
		private void ChartImp_VisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_impView.Visible)
			{
				chbLogI.Visibility = Visibility.Visible;
				chartImp.Visibility = Visibility.Visible;
				chartImp.InvalidatePlot();
			}
			else
			{
				areaImp.Height = GridLength.Auto;
				chartImp.Visibility = Visibility.Collapsed;
				chbLogI.Visibility = Visibility.Collapsed;
			}
			SetChartsHeight();
		}
		/// <summary>
		/// The difference chart has no log checkbox, so only the chart itself is toggled.
		/// </summary>
		private void ChartDif_VisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_difView.Visible)
			{
				chartDif.Visibility = Visibility.Visible;
				chartDif.InvalidatePlot();
			}
			else
			{
				areaDif.Height = GridLength.Auto;
				chartDif.Visibility = Visibility.Collapsed;
			}
			SetChartsHeight();
		}

		private void Ampl_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartAF, _amplView);
		}
		/// <summary>
		/// The field is read at event time, so the handler pushes whichever view is currently bound
		/// to chartAF.
		/// </summary>
		private void ConteinerATg_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartAF, _conteinerATgView);
		}

		private void ConteinerPC_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartPF, _conteinerPCView);
		}

		private void AmplAn_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartAnAF, _amplAnView);
		}
		private void Phase_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartPF, _phaseView);
		}
		private void Imp_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartImp, _impView);
		}
		private void Dif_AxesChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartFunctions.ChangeAxes(chartDif, _difView);
		}


		/// <summary>
		/// Reacts to the settings flag for all four charts without checking the data type, unlike
		/// Settings_CheckFreqAreasVisibility.
		/// </summary>
		private void Settings_FreqAreasVisibleChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Settings.IsShowFreqAreas)
			{
				ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
				ChartFunctions.AddFrAreas(chartDif, CorrelationAnalysis.FrequencySettings);
			}
			else
			{
				ChartFunctions.RemoveFrAreas(chartAF);
				ChartFunctions.RemoveFrAreas(chartPF);
				ChartFunctions.RemoveFrAreas(chartImp);
				ChartFunctions.RemoveFrAreas(chartDif);
			}
		}


		/// <summary>
		/// The selected row index in dgSignals is used as the series index on all three charts. The
		/// checkbox state decides whether the series is styled as top order. Exceptions are
		/// absorbed.
		/// </summary>
		private void OnSignalChecked(object sender, RoutedEventArgs e)
		{
			try
			{
				// Index -1, meaning no row is selected, leaves the charts unchanged.
				int item = dgSignals.SelectedIndex;
				if (item >= 0)
				{
					bool isTopOrder = (e.Source as CheckBox).IsChecked == true;
					ChartFunctions.ChangeStyle(chartAF, item, isTopOrder);
					ChartFunctions.ChangeStyle(chartPF, item, isTopOrder);
					ChartFunctions.ChangeStyle(chartImp, item, isTopOrder);
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Formats one measurement as text. First comes a name line, then a header line, then one
		/// row per point: the point number from 1, the frequency, Tg1 and Tg2, each followed by a
		/// tab.
		/// </summary>
		private string ParseMeasureToStr(Measurement measurement)
		{
			string retStr = string.Empty;
			if (null != measurement)
			{
				retStr += (measurement.Name + ":" + retStr + Environment.NewLine);
				retStr += string.Format("Point\tFreq\tTg1\tTg2" + Environment.NewLine);

				// Assumes VelneZo7 data; a different Data type makes velnezo7Measure null and the loop
				// throws.
				Velnezo7Measure velnezo7Measure = measurement.Data as Velnezo7Measure;
				// A grounded channel prints "not enabled" in its column instead of a value, for
				// example "3\t<freq>\tnot enabled\t<tg2>\t".
				for (int i = 0; i < (long)velnezo7Measure.header.CountPoint; i++)
				{
					retStr += string.Format("{0}\t{1}\t", i + 1, velnezo7Measure.data[i].Freq);
					if (!measurement.IsChGrounded(1))
						retStr += string.Format("{0}\t", velnezo7Measure.data[i].Tg1);
					else
						retStr += "not enabled\t";
					if (!measurement.IsChGrounded(2))
						retStr += string.Format("{0}\t", velnezo7Measure.data[i].Tg2);
					else
						retStr += "not enabled\t";
					retStr += Environment.NewLine;
				}
			}

			return retStr;
		}
		/// <summary>
		/// Builds the tangent tables for every stored measurement, or for lastMeasure when none are
		/// stored, and puts the text on the clipboard.
		/// </summary>
		private void CopyTgtoClipboard_Click(object sender, RoutedEventArgs e)
		{
			string retStr = string.Empty;
			// A stored list has priority over lastMeasure, and only VelneZo7 data is copied;
			// otherwise an empty string is put on the clipboard.
			if (measurements.Count > 0)
			{
				if (measurements[0].Type == DataType.VelneZo7)
				{
					foreach (var measure in measurements)
					{
						retStr += ParseMeasureToStr(measure);
					}
				}
			}
			else if (null != lastMeasure)
			{
				if (lastMeasure.Type == DataType.VelneZo7)
				{
					retStr += ParseMeasureToStr(lastMeasure);
				}
			}

			// Non-VelneZo7 data or no data at all gives an empty string here.
			Clipboard.SetText(retStr);
		}
		/// <summary>
		/// Dispatches on the checkbox's Name, so the case labels must match the names set in the
		/// XAML.
		/// </summary>
		private void CboxLog_Click(object sender, RoutedEventArgs e)
		{
			string checkBox = ((CheckBox)sender).Name;
			bool f = ((CheckBox)sender).IsChecked == true;

			switch (checkBox)
			{
				case "chbLogA":
					// Frequency areas are removed before the Y scale changes and added back
					// afterward, so they are rebuilt for the new scale.
					if (Settings.IsShowFreqAreas) ChartFunctions.RemoveFrAreas(chartAF);
					_conteinerATgView.AxisY.IsLog = f;
					if (Settings.IsShowFreqAreas) ChartFunctions.AddFrAreas(chartAF, CorrelationAnalysis.FrequencySettings);
					break;

				case "chbLogP":
					if (Settings.IsShowFreqAreas) ChartFunctions.RemoveFrAreas(chartPF);
					_conteinerPCView.AxisY.IsLog = f;
					if (Settings.IsShowFreqAreas) ChartFunctions.AddFrAreas(chartPF, CorrelationAnalysis.FrequencySettings);
					break;
				case "chbLogI":
					if (Settings.IsShowFreqAreas) ChartFunctions.RemoveFrAreas(chartImp);
					_impView.AxisY.IsLog = f;
					if (Settings.IsShowFreqAreas) ChartFunctions.AddFrAreas(chartImp, CorrelationAnalysis.FrequencySettings);
					break;

				// Log frequency applies to the four main charts through their current views. The
				// analysis chart has its own checkbox.
				case "chbLogF":
					_conteinerATgView.AxisX.IsLog = f;
					_conteinerPCView.AxisX.IsLog = f;
					_impView.AxisX.IsLog = f;
					_difView.AxisX.IsLog = f;
					break;
				case "chbLogAnF":
					_amplAnView.AxisX.IsLog = f;
					break;
			}
		}
		/// <summary>
		/// Needs exactly two marked signals. Their amplitude series are passed to AddDifference,
		/// and the difference chart is titled "A vs B".
		/// </summary>
		private void BtnShowDifference_Click(object sender, RoutedEventArgs e)
		{
			List<int> selectedSignals = new List<int>();
			for (int i = 0; i < ChartSignals.Count; i++)
			{
				if (ChartSignals[i].IsSelected)
					selectedSignals.Add(i);
			}
			// With any other count, an open difference chart is hidden and a warning is shown.
			if (selectedSignals.Count != 2)
			{
				if (_difView.Visible)
					_difView.Visible = false;
				MessageBox.Show(Properties.Resources.W_MarkSignals);
				return;
			}
			// ChartSignals index i is used as series index i, so both lists must keep the same
			// order.
			var series = ChartFunctions.GetSignalSeries(chartAF);
			ChartFunctions.AddDifference(chartDif, ((LineSeries)series[selectedSignals[0]]).Points, ((LineSeries)series[selectedSignals[1]]).Points);
			chartDif.Model.Title = Properties.Resources.AmplDiff + " (" + series[selectedSignals[0]].Title + " vs " + series[selectedSignals[1]].Title + ")";
			_difView.Visible = true;
		}
		/// <summary>
		/// Collects the marked signals with their amplitude points and colours for the correlation
		/// analysis. The analysis needs at least two.
		/// </summary>
		private void BtnAnalyzer_Click(object sender, RoutedEventArgs e)
		{
			//Определение выбранных сигналов
			var series = ChartFunctions.GetSignalSeries(chartAF);
			List<AnalyzedSignal> signals = new List<AnalyzedSignal>();
			for (int i = 0; i < ChartSignals.Count; i++)
			{
				if (ChartSignals[i].IsSelected)
					signals.Add(new AnalyzedSignal
					{
						Name = ChartSignals[i].Name,
						Data = ((LineSeries)series[i]).Points,
						Color = ChartSignals[i].Color
					});
			}
			// With fewer than two signals, the earlier analysis results and plot stay as they are.
			if (signals.Count < 2)
			{
				MessageBox.Show(Properties.Resources.W_SelectSignals);
				return;
			}
			Analyzer_Run(signals);
		}
		private void BtnAnalysisSettings_Click(object sender, RoutedEventArgs e)
		{
			CorrelationAnalysisWnd fcs = new CorrelationAnalysisWnd();
			fcs.ShowDialog();
		}
		/// <summary>
		/// Finds the clicked row's Id in m_AnalysisRes and shows that entry's details. Rows without
		/// an Id are ignored.
		/// </summary>
		private void DgAnalyzer_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var Id = (((sender as DataGrid).SelectedItem as System.Dynamic.ExpandoObject) as IDictionary<string, object>)?["Id"] as string;
			if (Id == null)
				return;
			// When m_AnalysisRes is null, the lifted comparison is false and the loop does not
			// run.
			for (int i = 0; i < m_AnalysisRes?.Count; i++)
			{
				if (m_AnalysisRes[i].Id == Id)
				{
					Analyzer_ShowDetailedAnalysis(i);
					return;
				}
			}
		}

		/// <summary>
		/// Exports the plot to PNG with the title removed, since the report supplies its own
		/// caption, and with the legend shown; both are restored after export.
		/// </summary>
		private MemoryStream prepareGraphToDocx(PlotView plot)
		{
			// The stream receives the PNG bytes and is returned to the caller. A null plot throws
			// ArgumentNullException.
			MemoryStream retStream = new MemoryStream();
			if (null != plot)
			{
				PlotView localPlot = plot;
				PngExporter png = new PngExporter();

				var title = plot.ActualModel.Title;
				plot.ActualModel.Title = string.Empty;
				var legend = new OxyPlot.Legends.Legend();
				localPlot.ActualModel.Legends.Add(legend);
				localPlot.ActualModel.IsLegendVisible = true;
				png.Export(plot.ActualModel, retStream);
				localPlot.ActualModel.IsLegendVisible = false;
				localPlot.ActualModel.Legends.Remove(legend);
				plot.ActualModel.Title = title;
			}
			else throw new ArgumentNullException(nameof(plot));
			return retStream;
		}
		private void BtnPrint_Click(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Copies a Word template into the report folder under a time-stamped name, exports the
		/// visible charts as PNG streams, and has FastReport fill the copy.
		/// </summary>
		private void BtnReport_Click(object sender, RoutedEventArgs e)
		{
			// Falls back to lastMeasure and adds it to the measurements field, so later copy and
			// report calls see it as stored. With no data at all, nothing happens.
			if (measurements.Count == 0)
			{
				if (null != lastMeasure)
					measurements.Add(lastMeasure);
				else
					return;
			}

			// Asks for a folder only when the saved report folder does not exist. The choice is
			// saved to the settings, and cancelling stops the report.
			if (!Directory.Exists(Properties.Settings.Default.ReportDirectory))
			{
				using (System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog()
				{
					SelectedPath = Properties.Settings.Default.WorkingDirectory,
					ShowNewFolderButton = true,
					Description = Properties.Resources.ReportFolder,
				})
					if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						Properties.Settings.Default.ReportDirectory = openFolderDialog.SelectedPath;
						Properties.Settings.Default.Save();
					}
					else
						return;
			}

			string currentPath;
			string fullReportPath;
			// The template is chosen by type (LF for VelneZo7, SFRA otherwise) and resolved relative
			// to the application's base directory.
			if (measurements[0].Type == DataType.VelneZo7)
				currentPath = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Report\Report Velnezo-LF.docx")).FullName;
			else
				currentPath = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Report\Report Velnezo-SFRA.docx")).FullName;

			var reportFolder = Properties.Settings.Default.ReportDirectory;
			string fileName;
			if (measurements[0].Type == DataType.VelneZo7)
				fileName = @"Velnezo-LF Report ";
			else
				fileName = @"Velnezo-SFRA Report ";
			// The time stamp is in day-month-year hour-minute-second form, with hyphens, so it is
			// valid in a file name.
			fileName += DateTime.Now.ToString("dd-MM-yy HH-mm-ss") + ".docx";
			fullReportPath = reportFolder + Path.DirectorySeparatorChar + fileName;
			// An existing file with the same name is not overwritten. The report is then written
			// into that file.
			if (!File.Exists(fullReportPath))
				File.Copy(currentPath, fullReportPath);

			List<GraphInfo> Pngs = new List<GraphInfo>();
			string label;

			#region Создание png из графиков

			// The amplitude or tangent chart is always included, and the difference chart only
			// while it is visible.
			Pngs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartAF), GraphName = label = chartAF.ActualModel.Title });
			if (chartDif.IsVisible)
				Pngs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartDif), GraphName = label = chartDif.ActualModel.Title });

			#endregion

			#region Генерация и отправка отчета

			// Errors from report creation and from the later exports are shown in a message box
			// with the file name.
			try
			{
				if (measurements[0].Type == DataType.VelneZo7)
				{
					if (chartPF.IsVisible)
						Pngs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartPF), GraphName = label = chartPF.ActualModel.Title });
					if (chartImp.IsVisible)
						Pngs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartImp), GraphName = label = chartImp.ActualModel.Title });

					if (Report.FastReport.CreateReportLF(measurements, fullReportPath, Pngs))
					{
						MessageBox.Show(Properties.Resources.File + " " + new FileInfo(fullReportPath).Name + " " + Properties.Resources.Saved, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
				}
				else
				{
					// The analysis chart is added only after an analysis has plotted series, and
					// its caption is fixed.
					if (chartAnAF.ActualModel.Series.Count > 0)
						Pngs.Add(new GraphInfo() { PngStream = prepareGraphToDocx(chartAnAF), GraphName = "DL/T 911 - 2016 " + Properties.Resources.Analysis });

					if (Report.FastReport.CreateReportSFRA(measurements, fullReportPath, Pngs, m_AnalysisRes))
					{
						MessageBox.Show(Properties.Resources.File + " " + new FileInfo(fullReportPath).Name + " " + Properties.Resources.Saved, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(Properties.Resources.FileSaveError + " " + new FileInfo(fullReportPath).Name + " " + ex.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			#endregion
		}
		/// <summary>
		/// Collapses the settings bar when the control first loads.
		/// </summary>
		private void ChartControl_Loaded(object sender, RoutedEventArgs e)
		{
			obarSettings.IsMaximized = false;
		}

		/// <summary>
		/// Chooses the channel's humidity object by button name and opens the detail dialog. Errors
		/// are shown in a message box.
		/// </summary>
		private void btnShowHmInfo_Click(object sender, RoutedEventArgs e)
		{
			var btn = (Button)sender;
			HumidityInfoCs chanHm = new HumidityInfoCs();
			// A button name that matches neither case keeps the new empty HumidityInfoCs created
			// above.
			switch (btn.Name)
			{
				case "btnShowHm1Info":
					chanHm = Humidity1;
					break;
				case "btnShowHm2Info":
					chanHm = Humidity2;
					break;
			}
			try
			{
				HumidityInfo hi = new HumidityInfo(chanHm);
				if (hi.ShowDialog() == true)
				{ }
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private void TabControl_KeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.I)
			{
				if (btnShowHm1Info.Visibility == Visibility.Visible)
					btnShowHm1Info.Visibility = Visibility.Collapsed;
				else
					btnShowHm1Info.Visibility = Visibility.Visible;
				if (btnShowHm2Info.Visibility == Visibility.Visible)
					btnShowHm2Info.Visibility = Visibility.Collapsed;
				else
					btnShowHm2Info.Visibility = Visibility.Visible;
			}
		}
		#endregion
	}
}
