/*
 * Builds a Word report through DocX. The constructor creates the file, sizes the page from a
 * PrintLayout given in pixels, and adds a logo header and a page-number footer. Callers then
 * append content in reading order and finish with Save. Content can be paragraphs, rendered WPF
 * elements, a one-row table of WPF paragraphs, or a DataTable whose DataColumnExt columns carry
 * widths, grouping flags and cell kinds. Widths stay in pixels on the caller's side and are
 * converted through PrintLayout, with ContentWidth giving the usable width between margins.
 */
using Novacode;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelneZo
{
    internal class DocXReportCreator : IReportCreator, IDisposable
    {
        /// <summary>
        /// This is a relative path, so it is resolved against the application's base directory.
        /// </summary>
        private const string ImageDirectory = "..\\..\\Images\\";

        /// <summary>
        /// Combined with the base directory and normalised by GetFullPath, so the two ".." segments
        /// resolve to a folder two levels above the base directory.
        /// </summary>
        private readonly string ImageLogoPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ImageDirectory + "LogoHeader.jpg"));

        public DocX Document { get; private set; }

        /// <summary>
        /// Page width minus left and right margins, all held in points by SetPageSize, converted
        /// back to pixels. Table column widths and the header logo width are sized from this value.
        /// </summary>
        public double ContentWidth
        {
            get
            {
                return PrintLayout.PointsToPixels(Document.PageWidth - Document.MarginLeft - Document.MarginRight);
            }
        }

        /// <summary>
        /// With a null or empty file name no document is created and Document stays null. The page
        /// size must be set before the header is built, because the logo width is read from
        /// ContentWidth.
        /// </summary>
        public DocXReportCreator(string fileName, PrintLayout layout)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                Document = DocX.Create(fileName);

                SetPageSize(layout);

                AddHeaderAndFooter();
            }
        }

        /// <summary>
        /// Each pixel value is converted to points and truncated to a whole number before being
        /// stored, so 56.7 points becomes 56.
        /// </summary>
        private void SetPageSize(PrintLayout layout)
        {
            Document.MarginLeft = (float)(int)PrintLayout.PixelsToPoints(layout.Margin.Left);
            Document.MarginTop = (float)(int)PrintLayout.PixelsToPoints(layout.Margin.Top);
            Document.MarginRight = (float)(int)PrintLayout.PixelsToPoints(layout.Margin.Right);
            Document.MarginBottom = (float)(int)PrintLayout.PixelsToPoints(layout.Margin.Bottom);
            Document.PageWidth = (float)(int)PrintLayout.PixelsToPoints(layout.Size.Width);
            Document.PageHeight = (float)(int)PrintLayout.PixelsToPoints(layout.Size.Height);
        }

        /// <summary>
        /// Justify maps to DocX "both", which stretches lines to both margins.
        /// </summary>
        private void SetAlignment(Novacode.Paragraph paragraph, TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Center:
                    paragraph.Alignment = Alignment.center;
                    break;
                case TextAlignment.Justify:
                    paragraph.Alignment = Alignment.both;
                    break;
                case TextAlignment.Left:
                    paragraph.Alignment = Alignment.left;
                    break;
                case TextAlignment.Right:
                    paragraph.Alignment = Alignment.right;
                    break;
            }
        }

        /// <summary>
        /// Bold is set for FontWeights.Bold but never cleared for other weights. Colour is copied
        /// from a SolidColorBrush without its alpha, and any other brush leaves the text colour as
        /// it is.
        /// </summary>
        private void SetParagraphParameters(Novacode.Paragraph paragraph, FontWeight weight, TextAlignment alignment, Brush brush)
        {
            if (weight == FontWeights.Bold)
            {
                paragraph.Bold();
            }

            SetAlignment(paragraph, alignment);

            if (brush is SolidColorBrush b)
            {
                paragraph.Color(System.Drawing.Color.FromArgb(b.Color.R, b.Color.G, b.Color.B));
            }
        }

        private void AddHeaderAndFooter()
        {
            Document.AddHeaders();
            Document.AddFooters();

            if (!string.IsNullOrEmpty(ImageLogoPath))
            {
                // The logo is scaled to a height of 50 and to the full content width, truncated to
                // a whole number.
                var imgLogo = Document.AddImage(ImageLogoPath).CreatePicture(50, (float)(int)ContentWidth);

                // The first existing paragraph of the odd-page header is removed, so the logo
                // paragraph takes its place.
                Document.Headers.Odd.RemoveParagraphAt(0);

                var paragraph = Document.Headers.Odd.InsertParagraph();
                paragraph.AppendPicture(imgLogo);
                paragraph.SpacingAfter(10);
            }

            Document.Footers.Odd.RemoveParagraphAt(0);

            // The footer reads the localised "Page" resource, a space and a page-number field,
            // aligned right.
            var footerParagraph = Document.Footers.Odd.InsertParagraph(Properties.Resources.Page + " ");
            footerParagraph.AppendPageNumber(PageNumberFormat.normal);
            footerParagraph.Alignment = Alignment.right;

        }

        public void Save()
        {
            Document.Save();
        }

        /// <summary>
        /// Appends a paragraph at the end of the body with the given font and size. BreakPageBefore
        /// starts it on a new page, KeepWithNext keeps it on the same page as the following
        /// paragraph, and None adds neither.
        /// </summary>
        public void AddParagraph(string text, string fontName, int fontSize, FontWeight weight, TextAlignment alignment, Brush brush, BreakingParagraph breaking = BreakingParagraph.None)
        {
            var paragraph = Document.InsertParagraph(text).Font(new Novacode.Font(fontName)).FontSize(fontSize);

            switch (breaking)
            {
                case BreakingParagraph.BreakPageBefore:
                    paragraph.InsertPageBreakBeforeSelf();
                    break;
                case BreakingParagraph.KeepWithNext:
                    paragraph.KeepNext();
                    break;
            }

            SetParagraphParameters(paragraph, weight, alignment, brush);
        }

        /// <summary>
        /// Renders the element at scale 1 and inserts the picture at its natural size into a new
        /// empty paragraph with the requested alignment.
        /// </summary>
        public void AddUIElement(UIElement visual, TextAlignment alignment)
        {
            using (var ms = new MemoryStream(visual.GetPngImage(1)))
            {
                var img = Document.AddImage(ms, "image/jpeg");
                var paragraph = this.Document.InsertParagraph(string.Empty);

                SetAlignment(paragraph, alignment);
    
                var p = img.CreatePicture();
                paragraph.AppendPicture(p);
            }
        }

        /// <summary>
        /// Builds a single-row table with no table design, one cell per WPF paragraph and equal
        /// widths. For example, a content width of 600 with three paragraphs gives three columns of
        /// 200. Only the plain text of each paragraph is copied, so inline formatting is lost. The
        /// paragraph's own weight, alignment and foreground are applied to the whole cell.
        /// </summary>
        public void AddOneDimentionalTable(params System.Windows.Documents.Paragraph[] paragraphs)
        {
            var table = Document.InsertTable(1, paragraphs.Length);

            var width = (float)Math.Round(ContentWidth / paragraphs.Length);
            var widths = new List<float>();

            for (var i = 0; i < paragraphs.Length; i++)
            {
                widths.Add(width);
            }

            table.SetWidths(widths.ToArray());

            table.AutoFit = AutoFit.ColumnWidth;
            table.Design = TableDesign.None;
            table.Alignment = Alignment.left;

            for (var i = 0; i < paragraphs.Length; i++)
            {
                var ownParagraph = paragraphs[i];
                var ownCell = table.Rows[0].Cells[i].Paragraphs[0];

                TextRange textRange = new TextRange(ownParagraph.ContentStart, ownParagraph.ContentEnd);
                ownCell.Append(textRange.Text);

                SetParagraphParameters(ownCell, ownParagraph.FontWeight, ownParagraph.TextAlignment, ownParagraph.Foreground);
            }
        }

        /// <summary>
        /// Writes a DataTable as a grid. Row 0 holds the headers and repeats on each page, and data
        /// row r goes to table row r + 1. Columns are read as DataColumnExt: Width sets each
        /// column's share of the content width, the group flags control merging, and ElementTypes
        /// marks bold cells.
        /// </summary>
        public void AddDataTable(DataTable sourceTable, string fontName, int fontSize, bool canSplit, bool breakPageBefore = false)
        {
            var table = Document.InsertTable(sourceTable.Rows.Count + 1, sourceTable.Columns.Count);

            if (breakPageBefore)
            {
                table.InsertPageBreakBeforeSelf();
            }

            var widths = new List<float>();
            // Widths are scaled to add up to the content width. With content 600 and column widths
            // 100 and 200, coef is 2 and the columns get 200 and 400, each rounded.
            var total = sourceTable.Columns.OfType<DataColumnExt>().Select(c => c.Width).Sum();
            var coef = ContentWidth / total;

            for (var i = 0; i < sourceTable.Columns.Count; i++)
            {
                var column = sourceTable.Columns[i] as DataColumnExt;

                // A group column's cells are merged within the column from row 1. The data loop
                // writes its value only once, so the merged cell holds a single entry.
                if (column.IsGroup)
                {
                    table.MergeCellsInColumn(i, 1);
                }

                widths.Add((int)Math.Round(column.Width * coef));
            }

            table.SetRepeatingHeaderRow();
            table.SetWidths(widths.ToArray());
            table.AutoFit = AutoFit.ColumnWidth;
            table.Design = TableDesign.TableGrid;
            table.Alignment = Alignment.both;

            // Header cells are centred vertically. InHeaderGroup columns get an empty header,
            // because the merge below folds them into the header of the ordinary column just
            // before them. Every other header shows its column name in bold, centred and black, in
            // the given font.
            for (var column = 0; column < sourceTable.Columns.Count; ++column)
            {
                table.Rows[0].Cells[column].VerticalAlignment = Novacode.VerticalAlignment.Center;
                var co = sourceTable.Columns[column] as DataColumnExt;

                if (co != null)
                {
                    if (co.InHeaderGroup)
                    {
                        table.Rows[0].Cells[column].Clear();
                        continue;
                    }

                    var headerParagraph = table.Rows[0].Cells[column].Paragraphs[0].Append(co.ColumnName);
                    SetParagraphParameters(headerParagraph, FontWeights.Bold, TextAlignment.Center, Brushes.Black);
                    headerParagraph.Font(new Novacode.Font(fontName)).FontSize(fontSize);
                }
            }

            // Merges each run of InHeaderGroup columns into the preceding ordinary column's
            // header. currentIndex counts ordinary columns seen, which after earlier merges equals
            // that column's cell position plus one. keyGroup marks the last column of the run so
            // its later members are skipped. Take columns A, B*, C*, D, where * marks grouped
            // columns: A sets currentIndex to 1; at B the run gives countKeyGroup 3, so header
            // cells 0 to 2 merge; C is skipped; D sets currentIndex to 2, its new cell index 1
            // plus one.
            var keyGroup = 0;
            var countKeyGroup = 0;
            var currentIndex = 0;
            for (var i = 0; i < sourceTable.Columns.Count; ++i)
            {
                var co = sourceTable.Columns[i] as DataColumnExt;

                if (co != null)
                {
                    if (co.InHeaderGroup && keyGroup < i)
                    {
                        countKeyGroup = 0;
                        keyGroup = i;
                        ++countKeyGroup;

                        for (var j = i; j < sourceTable.Columns.Count; ++j)
                        {
                            var co1 = sourceTable.Columns[j] as DataColumnExt;

                            if (co1 == null || !co1.InHeaderGroup)
                            {
                                break;
                            }
                            else
                            {
                                ++countKeyGroup;
                                keyGroup = j;
                            }
                        }

                        // countKeyGroup is the run length plus one, so the merged range covers the
                        // ordinary column and every column in the run.
                        table.Rows[0].MergeCells(currentIndex - 1, (currentIndex - 1) + countKeyGroup - 1);
                    }
                    else
                    {
                        if (!co.InHeaderGroup)
                        {
                            ++currentIndex;
                        }
                    }
                }
            }

            // Add Data
            for (int row = 0; row < sourceTable.Rows.Count; ++row)
            {
                for (int column = 0; column < sourceTable.Columns.Count; ++column)
                {
                    var co = sourceTable.Columns[column] as DataColumnExt;
                    if (co != null)
                    {
                        var cell = table.Rows[row + 1].Cells[column];
                        // Ordinary columns are written on every row. A group column is written
                        // only until IsGroupAdded is set, which happens after its first write and
                        // stays set on the column object.
                        if (!co.IsGroup || (co.IsGroup && !co.IsGroupAdded))
                        {
                            cell.VerticalAlignment = Novacode.VerticalAlignment.Center;
                            var para = cell.Paragraphs[cell.Paragraphs.Count - 1];
                            if (co.IsUiElement)
                            {
                                if (sourceTable.Rows[row].ItemArray[column] is UIElement uiel)
                                {
                                    // A ColorCellExt shows its text on a cell shaded with its
                                    // colour, alpha dropped. Any other UIElement is rendered into
                                    // a centred picture, and a value that is not an element leaves
                                    // the cell empty.
                                    if (sourceTable.Rows[row].ItemArray[column] is ColorCellExt colorCell)
                                    {
                                        para.Append(colorCell.Text);
                                        SetParagraphParameters(para, FontWeights.Normal, co.Alignment, Brushes.Black);
                                        para.Font(new Novacode.Font(fontName)).FontSize(fontSize);
                                        cell.FillColor = System.Drawing.Color.FromArgb(colorCell.Color.R, colorCell.Color.G, colorCell.Color.B);
                                    }
                                    else
                                    {
                                        using (var ms = new MemoryStream(uiel.GetPngImage(1)))
                                        {
                                            var img = Document.AddImage(ms, "image/jpeg");
                                            var p = img.CreatePicture();

                                            SetAlignment(para, TextAlignment.Center);
                                            para.AppendPicture(p);
                                        }
                                    }
                                }
                                else
                                {
                                    para.Append(string.Empty);
                                }
                            }
                            else
                            {
                                // DBNull values print as an empty string. The cell is bold only
                                // when its string value is a key in the column's ElementTypes
                                // mapped to BOLD_TEXT.
                                para.Append(sourceTable.Rows[row].ItemArray[column]?.ToString());

                                var weight = FontWeights.Normal;
                                if (sourceTable.Rows[row][column] is string
                                    && co.ElementTypes.TryGetValue(sourceTable.Rows[row][column] as string, out var element)
                                    && element.Type == ReportElementType.BOLD_TEXT)
                                {
                                    weight = FontWeights.Bold;
                                }

                                SetParagraphParameters(para, weight, co.Alignment, Brushes.Black);

                                para.Font(new Novacode.Font(fontName)).FontSize(fontSize);
                            }
                            co.IsGroupAdded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The document is disposed only when the constructor created one.
        /// </summary>
        public void Dispose()
        {
            if (Document != null)
            {
                Document.Dispose();
            }
        }
    }

    public static class UIElementRender
    {
            /// <summary>
            /// Turns a WPF element into PNG bytes. The element is measured with unlimited space,
            /// arranged at its desired size and laid out, so an element never shown on screen still
            /// gets a size. The bitmap is 96 DPI, with pixel size equal to the render size times
            /// scale, truncated; 300.6 by 200 at scale 1 gives 300 by 200. The element is drawn
            /// through a VisualBrush into a rectangle at the origin, under the scale transform, so
            /// it fills the bitmap.
            /// </summary>
            public static byte[] GetPngImage(this UIElement source, double scale)
            {
                source.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                source.Arrange(new Rect(source.DesiredSize));
                source.UpdateLayout();


                var actualHeight = source.RenderSize.Height;
                var actualWidth = source.RenderSize.Width;
                var renderHeight = actualHeight * scale;

                var renderTarget = new RenderTargetBitmap((int)(actualWidth * scale), (int)renderHeight, 96, 96, PixelFormats.Pbgra32);
                var sourceBrush = new VisualBrush(source);

                var drawingVisual = new DrawingVisual();
                var drawingContext = drawingVisual.RenderOpen();

                using (drawingContext)
                {
                    drawingContext.PushTransform(new ScaleTransform(scale, scale));
                    drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                }
                renderTarget.Render(drawingVisual);

                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                byte[] bitmapArray;
                using (var imgStream = new MemoryStream())
                {
                    pngEncoder.Save(imgStream);
                    bitmapArray = imgStream.ToArray();
                }
                return bitmapArray;
            }
    }
}
