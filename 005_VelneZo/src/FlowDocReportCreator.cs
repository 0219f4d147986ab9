// The on-screen report builder: the FlowDocument counterpart of DocXReportCreator, laid out by a PrintLayout.
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace VelneZo
{
    public class FlowDocReportCreator : IReportCreator
    {
        private readonly PrintLayout _layout;

        public FlowDocument Document { get; }

        public double ContentWidth => _layout.ColumnWidth;

        public FlowDocReportCreator(PrintLayout layout, FlowDocument document = null)
        {
            _layout = layout;
            Document = document ?? new FlowDocument();
            Document.PageWidth = layout.Size.Width;
            Document.PageHeight = layout.Size.Height;
            Document.PagePadding = layout.Margin;
            Document.ColumnWidth = layout.ColumnWidth;
        }

        // Font sizes are given in points, as for the Word document.
        private static Paragraph CreateParagraph(string text, string fontName, int fontSize, FontWeight weight, TextAlignment alignment, Brush brush) =>
            new Paragraph(new Run(text))
            {
                FontFamily = new FontFamily(fontName),
                FontSize = PrintLayout.PointsToPixels(fontSize),
                FontWeight = weight,
                TextAlignment = alignment,
                Foreground = brush
            };

        public void AddParagraph(string text, string fontName, int fontSize, FontWeight weight, TextAlignment alignment, Brush brush, BreakingParagraph breaking = BreakingParagraph.None)
        {
            var paragraph = CreateParagraph(text, fontName, fontSize, weight, alignment, brush);
            paragraph.BreakPageBefore = breaking == BreakingParagraph.BreakPageBefore;
            paragraph.KeepWithNext = breaking == BreakingParagraph.KeepWithNext;
            Document.Blocks.Add(paragraph);
        }

        public void AddUIElement(UIElement visual, TextAlignment alignment)
        {
            if (visual is FrameworkElement element)
            {
                element.HorizontalAlignment = alignment == TextAlignment.Center ? HorizontalAlignment.Center :
                    alignment == TextAlignment.Right ? HorizontalAlignment.Right :
                    alignment == TextAlignment.Left ? HorizontalAlignment.Left : HorizontalAlignment.Stretch;
            }
            Document.Blocks.Add(new BlockUIContainer(visual));
        }

        public void AddOneDimentionalTable(params Paragraph[] paragraphs)
        {
            var table = new Table();
            var row = new TableRow();
            foreach (var paragraph in paragraphs)
            {
                table.Columns.Add(new TableColumn());
                row.Cells.Add(new TableCell(paragraph));
            }
            table.RowGroups.Add(new TableRowGroup());
            table.RowGroups[0].Rows.Add(row);
            Document.Blocks.Add(table);
        }

        public void AddDataTable(DataTable sourceTable, string fontName, int fontSize, bool canSplit, bool breakPageBefore = false)
        {
            var table = new Table { CellSpacing = 0, BreakPageBefore = breakPageBefore, BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.5) };
            var group = new TableRowGroup();
            var header = new TableRow();
            foreach (var column in sourceTable.Columns.OfType<DataColumnExt>())
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(column.Width, GridUnitType.Star) });
                header.Cells.Add(Cell(CreateParagraph(column.ColumnName, fontName, fontSize, FontWeights.Bold, TextAlignment.Center, Brushes.Black)));
            }
            group.Rows.Add(header);
            foreach (DataRow dataRow in sourceTable.Rows)
            {
                var row = new TableRow();
                foreach (var column in sourceTable.Columns.OfType<DataColumnExt>())
                {
                    var value = dataRow[column];
                    if (value is ColorCellExt colorCell)
                    {
                        var cell = Cell(CreateParagraph(colorCell.Text, fontName, fontSize, FontWeights.Normal, column.Alignment, Brushes.Black));
                        cell.Background = new SolidColorBrush(colorCell.Color);
                        row.Cells.Add(cell);
                    }
                    else if (value is UIElement element)
                    {
                        row.Cells.Add(Cell(new BlockUIContainer(element)));
                    }
                    else
                    {
                        var text = value?.ToString();
                        var bold = value is string s && column.ElementTypes.TryGetValue(s, out var e) && e.Type == ReportElementType.BOLD_TEXT;
                        row.Cells.Add(Cell(CreateParagraph(text, fontName, fontSize, bold ? FontWeights.Bold : FontWeights.Normal, column.Alignment, Brushes.Black)));
                    }
                }
                group.Rows.Add(row);
            }
            table.RowGroups.Add(group);
            Document.Blocks.Add(table);
        }

        private static TableCell Cell(Block content) =>
            new TableCell(content) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.5), Padding = new Thickness(2) };
    }
}
