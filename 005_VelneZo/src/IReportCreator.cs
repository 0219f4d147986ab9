/*
 * Contract for building a report document step by step from styled paragraphs, embedded WPF
 * elements, one-dimensional tables of paragraphs and data tables, exposing the usable content
 * width for sizing.
 */
using VelneZo;
using System.Data;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VelneZo
{
    public interface IReportCreator
    {
        double ContentWidth { get; }
        /// <summary>
        /// breaking defaults to None, adding no page break or keep-with-next rule.
        /// </summary>
        void AddParagraph(string text, string fontName, int fontSize, FontWeight weight, TextAlignment alignment, Brush brush, BreakingParagraph breaking = BreakingParagraph.None);
        void AddUIElement(UIElement visual, TextAlignment alignment);
        void AddOneDimentionalTable(params Paragraph[] paragraphs);
        void AddDataTable(DataTable sourceTable, string fontName, int fontSize, bool canSplit, bool breakPageBefore = false);
    }
}
