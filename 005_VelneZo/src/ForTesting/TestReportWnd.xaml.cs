/*
 * Shows a sample flow document as paged XPS in a WPF document viewer, with buttons for opening and
 * saving it as Word or PDF. The constructor builds an A4 flow document. Window_Loaded wraps it in
 * a header and footer paginator and renders it into an in-memory XPS package, registered in
 * PackageStore under a fixed URI. It then inserts export buttons into the viewer's toolbar.
 * Temporary exports get Guid file names, so a background ClearTemp can find and delete older ones.
 * Window_Closed removes the package under the same URI and closes any XPS file opened from disk.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Packaging;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using VelneZo.Properties;

using netExtensionLib;
using netExtensionLib.Xps;
using netExtensionLib.net4.Wpf;
using System.Windows.Markup;
using System.Collections.Generic;

namespace VelneZo.ForTesting
{
    /// <summary>
    /// Interaction logic for TestReportWnd.xaml
    /// </summary>
    public partial class TestReportWnd : Window
    {
        /// <summary>
        /// Receives the full path of the .docx file to write; export_Click only calls it when it is
        /// set.
        /// </summary>
        public Action<string> DocxExporter { get; set; }

        #region PDF
        /// <summary>
        /// Relative pack-style prefix for the toolbar icons in the assembly's Images folder; the
        /// icon file name is appended directly, so the trailing slash is required.
        /// </summary>
        private string m_ImagePath = "/VelneZo;component/Images/";
        /// <summary>
        /// Built once in the constructor and paginated in Window_Loaded.
        /// </summary>
        private FlowDocument _document;
        /// <summary>
        /// Stays open while its pages are displayed, and is closed on the next load or when the
        /// window closes.
        /// </summary>
        private XpsDocument _loadedXps;

        public TestReportWnd()
        {
            InitializeComponent();

            _document = CreateFlowDocument();
            // Sizes are given in millimetres and converted to device-independent units (96 per inch).
            const double mm = 96 / 25.4;
            // 210 mm × 96 / 25.4 ≈ 793.7 units, the A4 width; the height is 297 mm ≈ 1122.5 units.
            _document.PageWidth = 210 * mm;
            _document.PageHeight = 297 * mm;
            _document.PagePadding = new Thickness(15 * mm, 20 * mm, 10 * mm, 20 * mm);
            // 185 mm equals 210 mm minus the 15 mm left and 10 mm right padding, so exactly one
            // column fills the text area.
            _document.ColumnWidth = 185 * mm;

            // Set before Window_Loaded builds the paginator that takes BaseHeaderModel as its
            // header type.
            BaseHeaderModel.HeaderText = "HEADER";
        }

        /// <summary>
        /// Nests one Run inside Bold, Italic and Underline, so "First Paragraph" appears bold,
        /// italic and underlined, in one paragraph inside one section.
        /// </summary>
        private FlowDocument CreateFlowDocument()
        {
            FlowDocument myFlowDoc = new FlowDocument();
            Section section = new Section();
            Paragraph paragraph = new Paragraph();
            Bold bold = new Bold();

            // Add bold text to the paragraph.
            bold.Inlines.Add(new Run("First Paragraph"));
            Italic italic = new Italic();

            // Add italic text to the paragraph.
            italic.Inlines.Add(bold);
            Underline underline = new Underline();

            // Add underline
            underline.Inlines.Add(italic);
            paragraph.Inlines.Add(underline);
            section.Blocks.Add(paragraph);
            myFlowDoc.Blocks.Add(section);
            return myFlowDoc;
        }

        private void EditToolbar()
        {
            try
            {
                // Runs after Window_Loaded has set the viewer's document, when the viewer's
                // toolbar is expected to be in its visual tree.
                ToolBar labelToolbar = documentViewer.FindVisualChild<ToolBar>();
                if (labelToolbar != null)
                {
                    //Add export buttons to the toolbar of documentviewer
                    Button exportPDFButton = new Button
                    {
                        ToolTip = string.Format("{0} {1}", Properties.Resources.Show, "PDF"),
                        Content = new Image
                        {
                            Height = 16,
                            Source = new BitmapImage(new Uri(m_ImagePath + "pdf-icon.png", UriKind.RelativeOrAbsolute))
                        }
                    };
                    exportPDFButton.Click += new RoutedEventHandler(pdf_Click);
                    // Each button is inserted at index 0, so the one added last ends up first,
                    // giving the order Save, docx, PDF.
                    labelToolbar.Items.Insert(0, exportPDFButton);

                    Button exportDOCXButton = new Button
                    {
                        ToolTip = string.Format("{0} {1}", Properties.Resources.Show, "docx"),
                        Content = new Image
                        {
                            Height = 16,
                            Source = new BitmapImage(new Uri(m_ImagePath + "word.png", UriKind.RelativeOrAbsolute))
                        }
                    };
                    exportDOCXButton.Click += new RoutedEventHandler(doc_Click);
                    labelToolbar.Items.Insert(0, exportDOCXButton);

                    Button saveToolbarButton = new Button
                    {
                        ToolTip = Properties.Resources.Save,
                        Content = new Image
                        {
                            Height = 16,
                            Source = new BitmapImage(new Uri(m_ImagePath + "Save-icon.png", UriKind.RelativeOrAbsolute))
                        }
                    };
                    saveToolbarButton.Click += new RoutedEventHandler(export_Click);
                    labelToolbar.Items.Insert(0, saveToolbarButton);

                    labelToolbar.Items.Add(new Separator());
                }

                //Hide the trailing items of the documentviewer menu.
                Menu menu = documentViewer.FindVisualChild<Menu>();
                if (menu == null)
                    return;

                foreach (MenuItem item in menu.Items.OfType<MenuItem>())
                {
                    // Only a menu item with exactly five children is changed: children at indexes
                    // 2, 3 and 4 are collapsed, and the first two stay visible.
                    if (item.Items.Count == 5)
                    {
                        for (int i = 2; i < item.Items.Count; i++)
                        {
                            if (item.Items[i] is MenuItem mi)
                                mi.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch { }
        }

        static FixedDocumentSequence ConvertDocument(DocumentPaginator paginator)
        {
            //Create a new package object
            Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);

            //Define a virtual URL
            Uri docUri = new Uri("memorystream://report.xps");

            //Add the package object to the package store
            PackageStore.AddPackage(docUri, package);

            //Create a new XpsDocument instance 
            XpsDocument xpsd = new XpsDocument(package) { Uri = docUri };

            //Convert the FlowDocument in XPS Document
            XpsDocumentWriter xpsdw = XpsDocument.CreateXpsDocumentWriter(xpsd);
            xpsdw.Write(paginator);

            // The returned sequence is backed by the in-memory package, not by a file.
            return xpsd.GetFixedDocumentSequence();
        }

        private static void Collect()
        {
            try
            {
                // The second collection reclaims objects whose finalizers ran in the first round.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch { }
        }

        public static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            // The first alternative matches invalid characters followed by trailing dots at the
            // end of the name, and the second matches any run of invalid characters. For example,
            // "a:b." becomes "a_b_", and a Guid string, made only of hex digits and hyphens, is
            // unchanged.
            string invalidReStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            return Regex.Replace(name, invalidReStr, "_");
        }

        /// <summary>
        /// Deletes every .pdf and .docx in the temp folder whose name is a Guid, as this window
        /// creates them, except the file passed in. Paths are
        /// compared ignoring case and trailing backslashes. Files that cannot be deleted, for
        /// example ones still open, are skipped one by one.
        /// </summary>
        private static void ClearTemp(object state)
        {
            try
            {
                // The state arrives as object because ClearTemp is started through
                // Task.Factory.StartNew with a state argument.
                if (!(state is string file) || string.IsNullOrEmpty(file))
                    return;

                foreach (var item in Directory.EnumerateFiles(Path.GetTempPath(), "*.pdf")
                    .Concat(Directory.EnumerateFiles(Path.GetTempPath(), "*.docx")))
                {
                    try
                    {
                        if (!Guid.TryParse(Path.GetFileNameWithoutExtension(item), out _))
                            continue;
                        if (string.Compare(Path.GetFullPath(item).TrimEnd('\\'), Path.GetFullPath(file).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0)
                            continue;

                        File.Delete(item);
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void SavePdf(string filename)
        {
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "XPS Files (*.xps)|*.xps";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // Writes whatever the viewer currently shows, either the generated report or a
                // loaded XPS file.
                XpsDocument doc = new XpsDocument(dialog.FileName, FileAccess.Write);

                //write fixed doc to file
                XpsDocumentWriter xdw = XpsDocument.CreateXpsDocumentWriter(doc);
                xdw.Write(documentViewer.Document.DocumentPaginator);

                //close file stream.
                doc.Close();
            }
        }

        private void Load_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "XPS Files (*.xps)|*.xps";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                var xps = new XpsDocument(dialog.FileName, FileAccess.Read);
                //read xps document to viewer.
                documentViewer.Document = xps.GetFixedDocumentSequence();
                _loadedXps?.Close();
                // Kept open because the displayed fixed document sequence still reads from this
                // file.
                _loadedXps = xps;
            }
        }

        private void doc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // The Guid name is what lets ClearTemp recognise this file as one of its own
                    // temporary exports later.
                    string tmpPath = Path.Combine(Path.GetTempPath(), string.Format("{0}.docx", MakeValidFileName(Guid.NewGuid().ToString())));
                    DocxExporter.Invoke(tmpPath);
                    // Cleanup runs in the background and skips the file just written, so only
                    // earlier exports are removed; those still open in another program fail to
                    // delete and are skipped.
                    Task.Factory.StartNew(ClearTemp, tmpPath);
                    Process.Start(tmpPath);
                }
                catch (Exception ex)
                { MessageBox.Show(ex.Message, GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Stop); }
            }
            catch { }
        }

        private void pdf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same Guid naming as doc_Click, so ClearTemp treats PDF exports the same
                // way.
                string tmpPath = Path.Combine(Path.GetTempPath(), string.Format("{0}.pdf", MakeValidFileName(Guid.NewGuid().ToString())));
                SavePdf(tmpPath);
                Task.Factory.StartNew(ClearTemp, tmpPath);
                Process.Start(tmpPath);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Stop); }
        }

        private void export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture),
                    DefaultExt = ".pdf",
                    AddExtension = true,
                    Filter = "PDF|*.pdf|Word Document|*.docx"
                };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // The extension comparison is case-sensitive. Only a lowercase .docx with an
                    // exporter set goes to DocxExporter; every other name, including .DOCX, goes
                    // to SavePdf.
                    if (Path.GetExtension(dialog.FileName) == ".docx" && DocxExporter != null)
                        DocxExporter.Invoke(dialog.FileName);
                    else
                        SavePdf(dialog.FileName);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Stop); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //add header & footer to the pages
                var pagi = new HeaderFooterPaginator<BaseHeaderModel, BaseFooterModel>(1, _document, this);
                documentViewer.Document = ConvertDocument(pagi);

                // The toolbar is edited only after the document is set and conversion has
                // succeeded; if anything fails earlier, the toolbar stays unchanged.
                this.EditToolbar();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Stop); }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // The URI must match the one registered in ConvertDocument.
                PackageStore.RemovePackage(new Uri("memorystream://report.xps"));
                _loadedXps?.Close();
                // Collection runs on a background task so closing the window does not wait for
                // finalizers.
                Task.Factory.StartNew(Collect);
            }
            catch { }
        }
        #endregion
    }
}
