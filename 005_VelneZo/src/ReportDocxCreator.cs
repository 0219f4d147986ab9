/*
 * Builds report content through an IReportCreator and turns a finished FlowDocument into an
 * in-memory XPS FixedDocumentSequence. Each CreateReport method writes a right-aligned timestamp
 * and a bold centred title, then adds charts, and the analysis report also adds a results table.
 * AddCommonElement maps a typed ReportElement to a paragraph, image, blank line or separator, and
 * splits multi-line text into one element per line. It remembers the last type it added in a
 * static field. GetReport wraps the flow document in a header/footer paginator and hands it to
 * ConvertDocument, which writes the pages into an XPS package registered under a fixed URI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using OxyPlot;
using netExtensionLib;
using netExtensionLib.Xps;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Markup;
using System.Data;
using System.Text.RegularExpressions;
using OxyPlot.Axes;
using System.Windows.Data;
using System.Globalization;
using FontWeights = System.Windows.FontWeights;

namespace VelneZo
{
    /// <summary>
    /// Класс для создания отчета
    /// </summary>
    public static class ReportCreator
    {
        /// <summary>
        /// Font family passed for every paragraph, table and chart this class adds. AddChart also
        /// sets it on the PlotModel while exporting.
        /// </summary>
        const string FontNameDefault = "Times New Roman";

        /// <summary>
        /// Size of the bold titles written by the CreateReport methods.
        /// </summary>
        const int TitleFontSize = 14;

        /// <summary>
        /// Size for timestamps, the analysis table, blank lines and the legend chart. ReportElement
        /// text uses the element's own FontSize instead.
        /// </summary>
        const int FontSizeDefault = 12;

        /// <summary>
        /// Представление ссылки, которое используется для формирования страниц
        /// </summary>
        public const string UriString = @"memorystream://report.xps";

        /// <summary>
        /// Создание XPS документа по документу с областью печати
        /// </summary>
        /// <param name="paginator"></param>
        /// <returns></returns>
        static FixedDocumentSequence ConvertDocument(DocumentPaginator paginator)
        {
            // The package is backed only by this memory stream, so no file is created.
            Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);

            Uri documentUri = new Uri(UriString);

            // Registering the package lets the XPS parts be resolved through this URI.
            // PackageStore holds one package per URI, so nothing may already be registered under
            // UriString when this runs.
            PackageStore.AddPackage(documentUri, package);

            XpsDocument xpsDocument = new XpsDocument(package)
            {
                Uri = documentUri
            };

            // Writing pulls every page from the paginator, so the whole document is laid out here,
            // before the sequence is read back.
            XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(paginator);

            return xpsDocument.GetFixedDocumentSequence();
        }

        /// <summary>
        /// Создание отчета
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="resourceOwner"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static FixedDocumentSequence GetReport(FlowDocument doc, FrameworkElement resourceOwner, DateTime dateTime)
        {
            // The FlowDocument is not converted directly: the header/footer paginator wraps it,
            // with resourceOwner passed along, and the wrapped pages go to XPS.
            return ConvertDocument(new HeaderFooterPaginator<BaseHeaderModel, BaseFooterModel>(1, doc, resourceOwner));
        }

        /// <summary>
        /// Из строки в картинку
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        private static BitmapImage Base64StringToBitmap(string base64String)
        {
            // Text that is not valid Base64 throws FormatException here. AddCommonElement catches
            // it and adds no image.
            byte[] binaryData = Convert.FromBase64String(base64String);

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(binaryData);
            bi.EndInit();

            return bi;
        }

        #region Методы для добавление различных данных
        /// <summary>
        /// Добавление элемента типа ReportElement с учетом перевода строки \n
        /// </summary>
        /// <param name="e"></param>
        private static void AddCommonElement(IReportCreator creator, ReportElement e)
        {
            // The platform newline is used as a regex pattern and empty pieces are dropped. On
            // Windows "A\r\n\r\nB" gives ["A","B"], so blank lines vanish.
            string[] lines = System.Text.RegularExpressions.Regex.Split(e.Text, System.Environment.NewLine).Where(i => !string.IsNullOrEmpty(i)).ToArray();

            // With two or more lines, each line runs through this method again as a one-line
            // clone, so it keeps the same type, size and colour. With exactly one line the
            // original text is used unchanged. With no lines the element is still added.
            if (lines.Length > 1)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    ReportElement copyElement = e.Clone();
                    copyElement.Text = lines[i];

                    AddCommonElement(creator, copyElement);
                }
                return;
            }

            Color textColor = Colors.Black;

            // Any colour string the converter rejects falls back to black instead of stopping the
            // report.
            try
            {
                textColor = (Color)ColorConverter.ConvertFromString(e.FontColor);
            }
            catch
            {
                textColor = Colors.Black;
            }

            SolidColorBrush textBrush = new SolidColorBrush(textColor);

            switch (e.Type)
            {
                case ReportElementType.Base64Image:
                    {
                        // For this type, Text holds the Base64 image data. Decoding errors are
                        // swallowed, so a bad image is simply skipped.
                        try
                        {
                            BitmapImage source = Base64StringToBitmap(e.Text);

                            // The image keeps the bitmap's own Width and Height and is not fitted
                            // to the content width.
                            Image image = new Image()
                            {
                                Source = source,
                                Height = source.Height,
                                Width = source.Width
                            };

                            creator.AddUIElement(image, System.Windows.TextAlignment.Center);
                        }
                        catch { }
                    }
                    break;
                // Header types pass BreakingParagraph.KeepWithNext, while the body-text types
                // below pass None.
                case ReportElementType.HEADER:
                case ReportElementType.BOLD_TABLE_HEADER:
                    {
                        creator.AddParagraph(e.Text, FontNameDefault, e.FontSize, FontWeights.Bold, System.Windows.TextAlignment.Center, textBrush, BreakingParagraph.KeepWithNext);
                    }
                    break;
                case ReportElementType.TABLE_HEADER:
                    {
                        creator.AddParagraph(e.Text, FontNameDefault, e.FontSize, FontWeights.Normal, System.Windows.TextAlignment.Center, textBrush, BreakingParagraph.KeepWithNext);
                    }
                    break;
                case ReportElementType.INTERNAL_HEADER:
                    {
                        creator.AddParagraph(e.Text, FontNameDefault, e.FontSize, FontWeights.Normal, System.Windows.TextAlignment.Justify, textBrush, BreakingParagraph.KeepWithNext);
                    }
                    break;
                case ReportElementType.BOLD_INTERNAL_HEADER:
                    {
                        creator.AddParagraph(e.Text, FontNameDefault, e.FontSize, FontWeights.Bold, System.Windows.TextAlignment.Justify, textBrush, BreakingParagraph.KeepWithNext);
                    }
                    break;
                // Body text, bold text and the default case start with a tab and are justified.
                case ReportElementType.COMMENT:
                    {
                        creator.AddParagraph("\t" + e.Text, FontNameDefault, e.FontSize, FontWeights.Normal, System.Windows.TextAlignment.Justify, textBrush, BreakingParagraph.None);
                    }
                    break;
                case ReportElementType.BOLD_TEXT:
                    {
                        creator.AddParagraph("\t" + e.Text, FontNameDefault, e.FontSize, FontWeights.Bold, System.Windows.TextAlignment.Justify, textBrush, BreakingParagraph.None);
                    }
                    break;
                // A blank line in the default size. It is marked KeepWithNext only when the
                // element added just before it was one of the five header types, so spacing after
                // a header gets the same marking as the header.
                case ReportElementType.VOID:
                    {
                        BreakingParagraph breaking = BreakingParagraph.None;
                        switch (_previousElement)
                        {
                            case ReportElementType.HEADER:
                            case ReportElementType.INTERNAL_HEADER:
                            case ReportElementType.BOLD_INTERNAL_HEADER:
                            case ReportElementType.BOLD_TABLE_HEADER:
                            case ReportElementType.TABLE_HEADER:
                                {
                                    breaking = BreakingParagraph.KeepWithNext;
                                };
                                break;
                        }

                        creator.AddParagraph(string.Empty, FontNameDefault, FontSizeDefault, FontWeights.Normal, System.Windows.TextAlignment.Center, Brushes.Black, breaking);
                    }
                    break;
                case ReportElementType.Separator:
                    {
                        // A dark blue bar 3 units high. Width NaN means automatic, so the bar
                        // takes whatever width the layout gives it.
                        Rectangle rectangle = new Rectangle()
                        {
                            Stroke = Brushes.DarkBlue,
                            StrokeThickness = 3,
                            Height = 3,
                            Width = Double.NaN
                        };

                        creator.AddUIElement(rectangle, System.Windows.TextAlignment.Justify);
                    }
                    break;
                default:
                    {
                        creator.AddParagraph("\t" + e.Text, FontNameDefault, e.FontSize, FontWeights.Normal, System.Windows.TextAlignment.Justify, textBrush, BreakingParagraph.None);
                    }
                    break;
            }

            // Read by the next call's VOID case. A multi-line element returns earlier, so its type
            // is recorded by the recursive calls instead.
            _previousElement = e.Type;
        }

        /// <summary>
        /// Добавление графика
        /// </summary>
        /// <param name="chart"></param>
        private static void AddChart(this IReportCreator creator, PlotModel chart)
        {
            // Font and legend visibility are changed only for the export and restored afterwards,
            // so the caller's model looks the same once this returns.
            string oldFont = chart.DefaultFont;
            bool isLegendVisible = chart.IsLegendVisible;
            chart.DefaultFont = FontNameDefault;
            chart.IsLegendVisible = true;
            // The canvas is as wide as the content area and half as tall: a content width of 600
            // gives a 600 by 300 chart.
            creator.AddUIElement(OxyExport.WriteCanvas(chart, creator.ContentWidth, creator.ContentWidth / 2), System.Windows.TextAlignment.Center);
            chart.DefaultFont = oldFont;
            chart.IsLegendVisible = isLegendVisible;
        }

        /// <summary>
        /// Добавление легенды и графика
        /// </summary>
        /// <param name="chart"></param>
        private static void AddChartWithLegend(this IReportCreator creator, PlotModel chart)
        {
            bool isLegendVisible = chart.IsLegendVisible;
            // The original model's legend is hidden while CloneModel runs and restored after the
            // control is added.
            chart.IsLegendVisible = false;

            ReportChartWithLegend pm = new ReportChartWithLegend(creator.ContentWidth);
            pm.CloneModel(chart, FontNameDefault, FontSizeDefault);
            creator.AddUIElement(pm, System.Windows.TextAlignment.Justify);
            
            chart.IsLegendVisible = isLegendVisible;
        }

        private static void CreateChart(this IReportCreator creator)
        {
            // The title is fixed text, and Draw runs before the control is added.
            ReportChart chart = new ReportChart()
            {
                Text = "CHART TITLE"
            };

            chart.Draw();
            creator.AddUIElement(chart, System.Windows.TextAlignment.Justify);
        }

        /// <summary>
        /// Добавление таблицы результатов анализа
        /// </summary>
        /// <param name="analysisRes"></param>
        static void AddAnalysisTable(this IReportCreator creator, List<AnalysisTotalResult> analysisRes)
        {
            // A null list adds nothing, not even the section heading.
            if (analysisRes == null)
                return;

            creator.AddParagraph(Properties.Resources.AnalysisResult, FontNameDefault, FontSizeDefault, FontWeights.Normal, System.Windows.TextAlignment.Center, Brushes.Black, BreakingParagraph.KeepWithNext);

            DataTable table = new DataTable();

            table.Columns.Add(new DataColumnExt(Properties.Resources.AnalysisId, 1));
            table.Columns.Add(new DataColumnExt(Properties.Resources.Name, 1));

            // Value columns come from the first result only, so every result must have the same
            // Results in the same order. The columns are Id, Name, one per result, then
            // Conclusion.
            foreach (AnalysisResult r in analysisRes[0].Results)
            {
                table.Columns.Add(new DataColumnExt(r.Name, 1));
            }

            // Conclusion cells hold ColorCellExt objects rather than text, so the column is typed
            // to match and flagged IsUiElement.
            table.Columns.Add(new DataColumnExt(Properties.Resources.Conclusion, 1) { IsUiElement = true, DataType = typeof(ColorCellExt) });

            // Any exception ends row filling, for example First throwing when a conclusion type is
            // missing from Deformations. Rows already added are kept, and the table is still
            // passed to AddDataTable.
            try
            {
                for (int i = 0; i < analysisRes.Count; i++)
                {
                    List<object> row = new List<object>()
                    {
                        analysisRes[i].Id,
                        analysisRes[i].Name,
                    };

                    foreach (AnalysisResult r in analysisRes[i].Results)
                    {
                        // N4 gives four decimals in the current culture, so 0.123456 becomes
                        // "0.1235". A null value adds a null entry to the row.
                        row.Add(r.Value?.ToString("N4"));
                    }

                    row.Add(new ColorCellExt()
                    {
                        Text = CorrelationAnalysis.Deformations.First(arg => arg.Type == analysisRes[i].Conclusion).Name,
                        Color = CorrelationAnalysis.DeformationTypeToFillColor(analysisRes[i].Conclusion)
                    });
                    table.Rows.Add(row.ToArray());
                }
            }
            catch { }

            creator.AddDataTable(table,FontNameDefault, FontSizeDefault, true, false);
        }

        /// <summary>
        /// Добавление результатов анализа ВТД
        /// </summary>
        /// <param name="creationTime"></param>
        /// <param name="chart"></param>
        /// <param name="analysisRes"></param>
        public static void CreateReportDlAnalysis(IReportCreator creator, DateTime creationTime, PlotModel chart, List<AnalysisTotalResult> analysisRes = null)
        {
            // The timestamp uses DateTime.ToString() in the current culture and sits right-aligned
            // above the title.
            creator.AddParagraph(creationTime.ToString(), FontNameDefault, FontSizeDefault, FontWeights.Normal, System.Windows.TextAlignment.Right, Brushes.Black, BreakingParagraph.None);
            creator.AddParagraph(Properties.Resources.AnalyzerDLT, FontNameDefault, TitleFontSize, FontWeights.Bold, System.Windows.TextAlignment.Center, Brushes.Black, BreakingParagraph.None);
            AddChart(creator, chart);
            // The table is skipped when analysisRes is left at its default of null.
            AddAnalysisTable(creator, analysisRes);
        }

        /// <summary>
        /// Добавление отчета сравнения
        /// </summary>
        /// <param name="chart"></param>
        public static void CreateReportDifferens(IReportCreator creator, DateTime creationTime, PlotModel chart)
        {
            creator.AddParagraph(creationTime.ToString(), FontNameDefault, FontSizeDefault, FontWeights.Normal, System.Windows.TextAlignment.Right, Brushes.Black, BreakingParagraph.None);
            creator.AddParagraph(Properties.Resources.Difference, FontNameDefault, TitleFontSize, FontWeights.Bold, System.Windows.TextAlignment.Center, Brushes.Black, BreakingParagraph.None);
            AddChart(creator, chart);
        }

        /// <summary>
        /// Добавление главного отчета
        /// </summary>
        public static void CreateReportMain(IReportCreator creator, DateTime creationTime, List<PlotModel> charts)
        {
            creator.AddParagraph(creationTime.ToString(), FontNameDefault, FontSizeDefault, FontWeights.Normal, System.Windows.TextAlignment.Right, Brushes.Black, BreakingParagraph.None);
            creator.AddParagraph(Properties.Resources.Report, FontNameDefault, TitleFontSize, FontWeights.Bold, System.Windows.TextAlignment.Center, Brushes.Black, BreakingParagraph.None);
            // Charts are added in list order, each at full content width through AddChart. An
            // empty list leaves only the timestamp and title.
            foreach (PlotModel ch in charts)
            {
                AddChart(creator, ch);
            }
        }

        /// <summary>
        /// Предыдущий элемент, внесенный с помощью AddCommonElement 
        /// </summary>
        private static ReportElementType _previousElement = ReportElementType.VOID;
        #endregion
    }

    /// <summary>
    /// Логотип для отчета
    /// </summary>
    sealed class ReportLogoConverter : IValueConverter
    {
        /// <summary>
        /// Ignores the bound value and always returns the pack URI of the logo in the VelneZo
        /// assembly. Use it only in one-way bindings, because ConvertBack throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return $"/VelneZo;component/Images/logo.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
