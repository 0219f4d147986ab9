/*
 * Sends WPF content to a printer chosen in the standard print dialog: a visual as it is, a ready
 * FlowDocument, or a DataGrid rebuilt as a printable table. Each method opens its own PrintDialog
 * and does nothing when the dialog is cancelled or closed, because GetValueOrDefault turns a null
 * or false result into false. PrintDataGrid builds a FlowDocument with a title paragraph followed
 * by one table. It sizes the pages to the chosen printer's printable area and prints through the
 * document's paginator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VelneZo
{
    public class Printer
    {
        public static void PrintVisual(System.Windows.Media.Visual visual, string title)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                dialog.PrintVisual(visual, title);
            }
        }
        public static void PrintDocument(FlowDocument doc)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // FlowDocument implements IDocumentPaginatorSource, and its paginator splits the
                // content into pages from the document's own page settings. The job name is fixed
                // text rather than a parameter.
                IDocumentPaginatorSource paginator = doc;
                dialog.PrintDocument(paginator.DocumentPaginator, "Hello WPF Printing.");
            }
        }
        public static void PrintDataGrid(DataGrid dataGrid, string title)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                FlowDocument doc = new FlowDocument();
                // The title takes the grid's font family and style but a fixed size of 18 instead
                // of the grid's size.
                Paragraph par = new Paragraph(new Run(title))
                {
                    FontStyle = dataGrid.FontStyle,
                    FontFamily = dataGrid.FontFamily,
                    FontSize = 18
                };
                doc.Blocks.Add(par);
                Table table = new Table();
                TableRowGroup group = new TableRowGroup();
                TableRow row1 = new TableRow();
                // Page size comes from the printer picked in the dialog, so this only makes sense
                // after ShowDialog has returned true.
                doc.PageWidth = dialog.PrintableAreaWidth;
                doc.PageHeight = dialog.PrintableAreaHeight;
                doc.BringIntoView();
                // Center alignment is inherited by every paragraph added below, including those
                // inside the table cells.
                doc.TextAlignment = System.Windows.TextAlignment.Center;
                doc.ColumnWidth = 500;
                table.CellSpacing = 0;
                // Header texts come from each column's Header through ToString, in the grid's
                // column order. The data cells below are filled in the same order, so they line up
                // under these headers.
                List<string> header = dataGrid.Columns.Select(e => e.Header.ToString()).ToList();
                for (int i = 0; i < header.Count; i++)
                {
                    row1.Cells.Add(new TableCell(new Paragraph(new Run(header[i]))));
                    // Every header cell spans 4 columns, the same value the data cells use, so
                    // headers and values stay aligned.
                    row1.Cells[i].ColumnSpan = 4;
                    row1.Cells[i].Padding = new System.Windows.Thickness(4);
                    row1.Cells[i].BorderBrush = System.Windows.Media.Brushes.Black;
                    row1.Cells[i].FontWeight = System.Windows.FontWeights.Bold;
                    row1.Cells[i].Background = System.Windows.Media.Brushes.DarkGray;
                    row1.Cells[i].Foreground = System.Windows.Media.Brushes.White;
                    row1.Cells[i].BorderThickness = new System.Windows.Thickness(1, 1, 1, 1);
                }
                group.Rows.Add(row1);
                table.RowGroups.Add(group);
                // Each item gets its own TableRowGroup holding a single row. The variables row1
                // and group are pointed at new objects for every item.
                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    // Cells take each grid column's bound value, so rows of any item type line up
                    // with the headers.
                    object rowSelected = dataGrid.Items.GetItemAt(i);
                    table.BorderBrush = System.Windows.Media.Brushes.Gray;
                    // The table draws only its top and left edges, while each data cell draws its
                    // right and bottom edges, so together they give one line on every side.
                    table.BorderThickness = new System.Windows.Thickness(1, 1, 0, 0);
                    table.FontStyle = dataGrid.FontStyle;
                    table.FontFamily = dataGrid.FontFamily;
                    table.FontSize = 13;
                    group = new TableRowGroup();
                    row1 = new TableRow();
                    for (int k = 0; k < dataGrid.Columns.Count; k++)
                    {
                        row1.Cells.Add(new TableCell(new Paragraph(new Run(dataGrid.Columns[k].OnCopyingCellClipboardContent(rowSelected)?.ToString()))));
                        row1.Cells[k].ColumnSpan = 4;
                        row1.Cells[k].Padding = new System.Windows.Thickness(4);
                        row1.Cells[k].BorderBrush = System.Windows.Media.Brushes.DarkGray;
                        row1.Cells[k].BorderThickness = new System.Windows.Thickness(0, 0, 1, 1);
                    }
                    group.Rows.Add(row1);
                    table.RowGroups.Add(group);
                }
                doc.Blocks.Add(table);
                IDocumentPaginatorSource paginator = doc;
                dialog.PrintDocument(paginator.DocumentPaginator, "Test print");
            }
        }
    }
}
