/*
 * Shows measurement data as charts by wrapping a nested charts control and building reports from
 * its plot models. Chart visibility and data operations are forwarded to that control. A list of
 * measurements is handed to a background task, which posts the chart update back to the UI thread
 * while a loading label is shown and the control is disabled. Each report button passes one
 * builder method to OpenReport, which runs it against a flow-document creator for preview and runs
 * it again against a DOCX creator when the preview window exports. IsOpen raises PropertyChanged
 * so that bindings can react to the report button.
 */
using JalvaRel.IO;
using WeltaRel;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OxyPlot.Annotations;
using VelneZo.Properties;
using Microsoft.Win32;

namespace VelneZo
{
    /// <summary>
    /// Предоставляет возможность отображения данных замеров объекта исследования в графическом виде.
    /// </summary>
    public partial class ViewerControl : INotifyPropertyChanged
    {
        private bool _isOpen;

        #region Свойства

        /// <summary>
        /// Получает или задает значение, определяющее, отображается ли график импеданса.
        /// </summary>
        public bool ChartImpVisible
        {
            get
            {
                return charts.ChartImpVisible;
            }
            set
            {
                charts.ChartImpVisible = value;
            }
        }

        /// <summary>
        /// Получает или задает значение, определяющее, отображается ли график фаз.
        /// </summary>
        public bool ChartPhaseVisible
        {
            get
            {
                return charts.ChartPhaseVisible;
            }
            set
            {
                charts.ChartPhaseVisible = value;
            }
        }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // Notifies only on an actual change, so assigning the current value raises
                // nothing.
                if (_isOpen != value)
                {
                    _isOpen = value;
                    OnPropertyChanged(nameof(IsOpen));
                }
            }
        }

        #endregion Свойства

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ViewerControl"/>.
        /// </summary>
        public ViewerControl() : base()
        {
            InitializeComponent();
            gbContent.Header = Properties.Resources.ShowingMeasures;
        }

        #endregion Конструкторы

        /// <summary>
        /// Происходит при изменении значения свойства.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="propertyName">Имя свойства, которое изменилось.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Очищает данные выбранных замеров на графике.
        /// </summary>
        public void ClearData()
        {
            charts.ClearData();
        }

        public void PrepareChBoxes(Measurement measurement)
        {
            // A null measurement is ignored rather than passed on to the charts control.
            if (measurement == null)
            {
                return;
            }
            charts.PrepareChBoxes(measurement);
        }

        /// <summary>
        /// Добавляет данные замеров на графики.
        /// </summary>
        /// <param name="measurement">Замер.</param>
        public void AddData(Measurement measurement)
        {
            // The group box is made visible before the charts receive the measurement, and all of
            // this runs on the calling thread.
            IsEnabled = false;
            gbContent.Visibility = Visibility.Visible;
            charts.AddData(measurement);
            IsEnabled = true;
        }

        /// <summary>
        /// Добавляет данные списка замеров на графики.
        /// </summary>
        /// <param name="measureList">Список замеров.</param>
        public void AddData(List<Measurement> measureList)
        {
            // The control stays disabled and the loading label stays visible until LoadDataAsync
            // posts its final UI action.
            IsEnabled = false;
            tbLoading.Visibility =  Visibility.Visible;
            // The list travels as the task's state object and is cast back in LoadDataAsync.
            Task.Factory.StartNew(LoadDataAsync, measureList);
        }

        void LoadDataAsync(object state)
        {
            try
            {
                List<Measurement> measureList = state as List<Measurement>;
                // This runs on a pool thread, so chart and visibility changes are queued to the
                // control's Dispatcher instead of touching UI elements here.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    charts.AddData(measureList); 
                    gbContent.Visibility = Visibility.Visible;
                }));
            }
            catch { }
            finally
            {
                // This is queued after the data action, so at the same priority the control is
                // re-enabled and the loading label hidden only after the charts are filled.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    IsEnabled = true;
                    tbLoading.Visibility = Visibility.Collapsed;
                }));
            }
        }

        /// <summary>
        /// Очищает графики.
        /// </summary>
        public void Close()
        {
            ClearData();
            // Hidden rather than Collapsed keeps the layout space of both group boxes.
            gbContent.Visibility = Visibility.Hidden;
            gbContentTest.Visibility = Visibility.Hidden;
        }

        private void CreateMainReport(IReportCreator creator, DateTime creationTime) {
            // Models are listed as chartAF, chartPF, then chartImp, and the report builder
            // receives them in that order.
            List <PlotModel> models = new List<PlotModel>(){ charts.chartAF.Model, charts.chartPF.Model, charts.chartImp.Model };
            ReportCreator.CreateReportMain(creator, creationTime, models);
        }

        private void CreateDlAnalysisReport(IReportCreator creator, DateTime creationTime) {
            ReportCreator.CreateReportDlAnalysis(creator, creationTime, charts.chartAnAF.Model, charts.AnalysisRes);
        }

        private void CreateDifferensReport(IReportCreator creator, DateTime creationTime) {
            ReportCreator.CreateReportDifferens(creator, creationTime, charts.chartDif.Model);
        }

        /// <summary>
        /// Each Create…Report method matches this signature, so OpenReport can drive one builder
        /// for both preview and DOCX output.
        /// </summary>
        private delegate void CreateReportFunc(IReportCreator creator, DateTime creationTime);

        private void OpenReport(CreateReportFunc createReport) {
            // Captured once so the preview, the window and any later DOCX export all carry the
            // same creation time.
            DateTime creationTime = DateTime.Now;
            FlowDocReportCreator c = new FlowDocReportCreator(PrintLayout.A4_1, null);
            createReport.Invoke(c, creationTime);
            ReportWnd reportWnd = new ReportWnd(c.Document, creationTime)
            {
                DocxExporter = (fileName) => {
                    DocXReportCreator creator = new DocXReportCreator(fileName, PrintLayout.A4_1);
                    createReport.Invoke(creator, creationTime);
                    creator.Save();
                }
            };
            // Modal, so the button handler returns only after the report window closes.
            reportWnd.ShowDialog();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reset to false first so IsOpen changes twice and raises PropertyChanged even
                // when it was already true.
                IsOpen = false;
                IsOpen = true;
            }
            catch(Exception exc)
            {
                // Any exception from the notification handlers is shown with the owning window's
                // title as caption.
                MessageBox.Show(exc.Message, Window.GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnReportMain_Click(object sender, RoutedEventArgs e)
        {
            OpenReport(CreateMainReport);
        }

        private void BtnReportDlAnalysis_Click(object sender, RoutedEventArgs e)
        {
            OpenReport(CreateDlAnalysisReport);
        }

        private void BtnReportDifferens_Click(object sender, RoutedEventArgs e)
        {
            OpenReport(CreateDifferensReport);
        }
    }
}
