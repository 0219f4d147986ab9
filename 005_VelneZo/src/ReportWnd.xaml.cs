/*
 * A window that shows a FlowDocument report in the viewer dvReport. On load it adds Save, Word and
 * PDF buttons to the viewer's toolbar and hides some menu entries. It then replaces the shown
 * document with the one ReportCreator builds from the passed document and generation time. PDF
 * output serialises the displayed document to XPS in memory and converts it page by page with
 * PdfSharp.Xps. Word output is handed entirely to the DocxExporter callback. The preview buttons
 * write a temp file, start a background sweep of older temp exports, and open the new file with
 * its associated program.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VelneZo.Properties;
using netExtensionLib.net4.Wpf;
using JalvaRel.FileHelper;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Xps;
using ComboBox = System.Windows.Controls.ComboBox;
using Page = System.Windows.Controls.Page;

namespace VelneZo
{
    public partial class ReportWnd
    {

        /// <summary>
        /// Word export is done only by this callback, which receives the target path. When it is
        /// null, no docx file is written.
        /// </summary>
        public Action<string> DocxExporter { get; set; }
        /// <summary>
        /// Pack URI prefix that the toolbar icon file names are appended to.
        /// </summary>
        private string m_ImagePath = "/VelneZo;component/Images/";
        private FlowDocument m_FlowDocument;
        /// <summary>
        /// Used both for the default file name in the save dialog and as input to ReportCreator.
        /// </summary>
        private DateTime m_GenerateDateTime;
        public ReportWnd(FlowDocument doc, DateTime time)
        {
            // Only the arguments are stored here. Building and showing the report waits until
            // Window_Loaded.
            InitializeComponent();
            m_FlowDocument = doc;
            m_GenerateDateTime = time;
        }

        /// <summary>
        /// Кастомизация тулбара просмотрщика
        /// </summary>
        private void EditToolbar()
        {
            try
            {
                // The toolbar is searched for in the viewer's visual tree, which exists once the
                // viewer's template is applied. For that reason this runs from Window_Loaded.
                var toolBar = dvReport.FindVisualChild<ToolBar>();
                if (toolBar != null)
                {
                    var btnPdf = new Button
                    {
                        ToolTip =
                            string.Format("{0} {1}", Properties.Resources.Show, "PDF")
                    };

                    btnPdf.Content =
                        new Image
                        {
                            Height = 16,
                            Source =
                                new BitmapImage(new Uri(m_ImagePath + "pdf-icon.png",
                                                    UriKind.RelativeOrAbsolute))
                        };

                    btnPdf.Click += BtnPdf_Click;
                    // Each button goes in at index 0, so the final order is Save, Word, PDF, then
                    // the original items. PDF is inserted first, Word pushes it to index 1, and
                    // Save pushes both along.
                    toolBar.Items.Insert(0, btnPdf);

                    var btnWord = new Button
                    {
                        ToolTip =
                            string.Format("{0} {1}", Properties.Resources.Show, "docx")
                    };

                    btnWord.Content =
                        new Image
                        {
                            Height = 16,
                            Source =
                                new BitmapImage(new Uri(m_ImagePath + "word.png",
                                                    UriKind.RelativeOrAbsolute))
                        };
                    btnWord.Click += BtnWord_Click;
                    toolBar.Items.Insert(0, btnWord);

                    var btnSave = new Button
                    {
                        ToolTip =
                            Properties.Resources.Save
                    };

                    btnSave.Content =
                        new Image
                        {
                            Height = 16,
                            Source =
                                new BitmapImage(new Uri(m_ImagePath + "Save-icon.png",
                                                    UriKind.RelativeOrAbsolute))
                        };
                    btnSave.Click += BtnSave_Click;
                    toolBar.Items.Insert(0, btnSave);
                    // The separator is appended after the original items, at the far end of the
                    // toolbar.
                    toolBar.Items.Add(new Separator());
                }

                var menu = dvReport.FindVisualChild<Menu>();
                if (menu == null)
                    return;

                foreach (var itm in menu.Items.OfType<MenuItem>())
                {
                    // Only menu items with exactly five children are changed. Their children at
                    // indexes 2 to 4 are collapsed, and the first two stay visible.
                    if (itm.Items.Count != 5)
                        continue;
                    for (var i = 2; i < itm.Items.Count; i++)
                    {
                        var item = itm.Items[i] as MenuItem;
                        if (item != null)
                            item.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch
            {
                //Не будем паниковать, если тулбар не хочет отдавать себя на поругание в руки разработчиков
            }
        }

        /// <summary>
        /// Сохранение в PDF
        /// </summary>
        /// <param name="filename"></param>
        private void SavePdf(string filename)
        {
            // Two stages: the displayed document is first written as an XPS package into this
            // memory stream, then read back and converted to PDF.
            using (var stream = new MemoryStream())
            {
                using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var document = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.Maximum))
                    {
                        var writer = new System.Windows.Xps.Serialization.XpsSerializationManager(
                            new System.Windows.Xps.Serialization.XpsPackagingPolicy(document), false);
                        // The paginator comes from the document currently in the viewer, so this
                        // needs Window_Loaded to have set it.
                        var paginator = dvReport.Document.DocumentPaginator;
                        writer.SaveAsXaml(paginator);
                        // Commit flushes the serialised pages into the package before it is
                        // disposed.
                        writer.Commit();
                    }
                }
                // The stream is rewound so that the XPS reader starts at the beginning of the
                // package just written.
                stream.Position = 0;
                using (var doc = PdfSharp.Xps.XpsModel.XpsDocument.Open(stream))
                {
                    using (var outDoc = new PdfDocument())
                    {
                        var conv = new XpsConverter(outDoc, doc);
                        var fdoc = doc.GetDocument();
                        // Counts the non-null pages converted so far. The same index is used to
                        // create the PDF page and to pick the XPS page to render into it.
                        var pageCount = 0;
                        foreach (var page in fdoc.Pages)
                        {
                            if (page == null)
                                continue;
                            var pdfPage = conv.CreatePage(pageCount);
                            conv.RenderPage(pdfPage, pageCount);
                            pageCount++;
                        }
                        // Sets the Producer and Creator entries of the PDF document information.
                        outDoc.Info.Elements.SetString("/Producer", "VELTRONIX");
                        outDoc.Info.Elements.SetString("/Creator", "VelneZo ver Beta");
                        outDoc.Save(filename);
                    }
                }
            }
        }

        /// <summary>
        /// Сохранение в Docx
        /// </summary>
        /// <param name="fileName"></param>
        private void SaveDocx(string fileName)
        {
            // With no callback set, this returns without creating the file.
            if (DocxExporter != null)
            {
                DocxExporter(fileName);
            }
        }

        /// <summary>
        /// Сборка мусора
        /// </summary>
        private static void Collect()
        {
            try
            {
                // Two collect-and-wait rounds: objects released by finalizers in the first round
                // can be reclaimed in the second. Any exception is swallowed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Сохранить временный файл
        /// </summary>
        /// <param name="fExt">Расширение файла</param>
        /// <param name="func">Делегат сохранения</param>
        private void SaveTempFile(string fExt, SaveFileDelegat func)
        {
            try
            {
                // The temp path is built from the extension alone. The save delegate then writes
                // the file.
                var fileName = Saver.GenerateTempFilePath(fExt);
                func(fileName);
                // Cleanup gets the new file's name so that it can skip that file while deleting
                // other temp exports.
                Task.Factory.StartNew(ClearTempFile, fileName);
                // UseShellExecute opens the file with whatever program is associated with its
                // extension.
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                // Errors from saving, from starting cleanup or from launching the viewer are shown
                // in a message box titled with the owning window's title.
                MessageBox.Show(
                    exception.Message,
                    GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Matches SavePdf and SaveDocx so that either can be passed to SaveTempFile.
        /// </summary>
        private delegate void SaveFileDelegat(string filename);

        /// <summary>
        /// Удалить временные файлы
        /// </summary>
        private static void ClearTempFile(object state)
        {
            try
            {
                // The name arrives as object because StartNew passes a single state argument. A
                // null or empty name ends the sweep with nothing deleted.
                var cur = state as string;
                if (string.IsNullOrEmpty(cur))
                    return;

                // Looks only at .pdf and .docx files directly in the user's temp folder.
                foreach (
                    var fileName in
                        Directory.EnumerateFiles(Path.GetTempPath(), "*.pdf").Concat(
                            Directory.EnumerateFiles(Path.GetTempPath(), "*.docx")))
                {
                    try
                    {
                        // Only the Guid-named files that Saver.GenerateTempFilePath creates are
                        // removed.
                        if (!Guid.TryParse(Path.GetFileNameWithoutExtension(fileName), out _))
                            continue;
                        // Full paths are compared case-insensitively, with any trailing backslash
                        // trimmed, so the file that was just created and is being opened is kept.
                        if (
                            string.Compare(Path.GetFullPath(fileName).TrimEnd('\\'), Path.GetFullPath(cur).TrimEnd('\\'),
                                StringComparison.InvariantCultureIgnoreCase) == 0)
                            continue;
                        // A failed delete, such as for a file still open in another program, is
                        // swallowed per file, so the remaining files are still processed.
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        #region Кнопки

        private void BtnWord_Click(object sender, RoutedEventArgs e)
        {
            // Writes a temp docx through DocxExporter and opens it.
            SaveTempFile("docx", SaveDocx);
        }

        private void BtnPdf_Click(object sender, RoutedEventArgs e)
        {
            // Writes a temp PDF of the displayed document and opens it.
            SaveTempFile("pdf", SavePdf);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The suggested name joins the localised Report and From words with the generation
                // time in yyyy-MM-dd-HH-mm-ss form. Invariant culture keeps the digits and
                // separators independent of the user's locale.
                var dlg = new SaveFileDialog
                {
                    FileName =
                        string.Format("{0} {1} {2}", Properties.Resources.Report, Properties.Resources.From,
                            m_GenerateDateTime.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)),
                                      DefaultExt = ".pdf",
                    AddExtension = true,
                    Filter = "PDF|*.pdf|Word Document|*.docx"
                };
                // ShowDialog returns a nullable bool. Only an explicit true continues.
                if (dlg.ShowDialog() != true)
                    return;

                // The comparison is exact and case-sensitive, so only ".docx" goes to the Word
                // export. Any other extension, ".DOCX" included, is saved as PDF.
                if (Path.GetExtension(dlg.FileName) == ".docx")
                {
                    SaveDocx(dlg.FileName);
                    return;
                }

                SavePdf(dlg.FileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(
                    exception.Message,
                    GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region События окна

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EditToolbar();
            // With no source document, the viewer is left empty, though the toolbar is still
            // customised.
            if (m_FlowDocument != null)
            {
                // The viewer shows what ReportCreator returns, not the passed document itself.
                // Both export paths read from dvReport.Document.
                dvReport.Document = ReportCreator.GetReport(m_FlowDocument, this, m_GenerateDateTime);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Drops whatever package is registered under this URI in the process-wide
                // PackageStore. Failures here are ignored.
                PackageStore.RemovePackage(new Uri("memorystream://report.xps"));
                // The forced collection runs on a background task so that closing the window does
                // not wait for it.
                Task.Factory.StartNew(Collect);
            }
            catch
            {
            }
        }

        #endregion
    }
}
