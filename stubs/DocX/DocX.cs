// Stands in for DocX (Novacode): writes a .docx with paragraphs, tables, pictures, fonts, alignment, header, footer and page numbers on DocumentFormat.OpenXml.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    public enum Alignment { left, center, right, both }
    public enum AutoFit { ColumnWidth }
    public enum TableDesign { None, TableGrid }
    public enum PageNumberFormat { normal }
    public enum VerticalAlignment { Center }

    public class Font
    {
        public string Name { get; }
        public Font(string name) { Name = name; }
    }

    public class DocX : IDisposable
    {
        private readonly string _fileName;
        private readonly WordprocessingDocument _doc;
        private W.Body Body => _doc.MainDocumentPart.Document.Body;
        private W.SectionProperties Section => Body.GetFirstChild<W.SectionProperties>();
        private W.PageSize Size => Section.GetFirstChild<W.PageSize>();
        private W.PageMargin Margin => Section.GetFirstChild<W.PageMargin>();

        public Headers Headers { get; private set; }
        public Footers Footers { get; private set; }

        public float PageWidth { get => Size.Width.Value / 20f; set => Size.Width = (uint)(value * 20); }
        public float PageHeight { set => Size.Height = (uint)(value * 20); }
        public float MarginLeft { get => Margin.Left.Value / 20f; set => Margin.Left = (uint)(value * 20); }
        public float MarginRight { get => Margin.Right.Value / 20f; set => Margin.Right = (uint)(value * 20); }
        public float MarginTop { set => Margin.Top = (int)(value * 20); }
        public float MarginBottom { set => Margin.Bottom = (int)(value * 20); }

        private DocX(string fileName)
        {
            _fileName = fileName;
            _doc = WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document);
            _doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.SectionProperties(
                new W.PageSize { Width = 11906, Height = 16838 },
                new W.PageMargin { Left = 1440, Right = 1440, Top = 1440, Bottom = 1440, Header = 720, Footer = 720, Gutter = 0 })));
        }

        public static DocX Create(string fileName) => new DocX(fileName);

        /// <summary>
        /// Only a default header is made and only Headers.Odd is set. DocX itself also creates
        /// first-page and even-page headers.
        /// </summary>
        public void AddHeaders()
        {
            var part = _doc.MainDocumentPart.AddNewPart<HeaderPart>();
            part.Header = new W.Header(new W.Paragraph());
            Section.PrependChild(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = _doc.MainDocumentPart.GetIdOfPart(part) });
            Headers = new Headers { Odd = new Container(part, part.Header) };
        }

        /// <summary>
        /// As with AddHeaders, only the default footer exists here and only Footers.Odd is set,
        /// where DocX also makes first-page and even-page footers.
        /// </summary>
        public void AddFooters()
        {
            var part = _doc.MainDocumentPart.AddNewPart<FooterPart>();
            part.Footer = new W.Footer(new W.Paragraph());
            Section.InsertAfter(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = _doc.MainDocumentPart.GetIdOfPart(part) },
                Section.GetFirstChild<W.HeaderReference>());
            Footers = new Footers { Odd = new Container(part, part.Footer) };
        }

        public Image AddImage(string fileName) => new Image(File.ReadAllBytes(fileName));

        public Image AddImage(Stream stream, string contentType)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return new Image(ms.ToArray());
            }
        }

        public Paragraph InsertParagraph(string text)
        {
            var p = new W.Paragraph();
            Body.InsertBefore(p, Section);
            return new Paragraph(_doc.MainDocumentPart, p).Append(text);
        }

        public Table InsertTable(int rowCount, int columnCount)
        {
            var table = new W.Table(new W.TableProperties(), new W.TableGrid(Enumerable.Range(0, columnCount).Select(i => new W.GridColumn())));
            for (var r = 0; r < rowCount; r++)
                table.AppendChild(new W.TableRow(Enumerable.Range(0, columnCount).Select(i => new W.TableCell(new W.TableCellProperties(), new W.Paragraph()))));
            Body.InsertBefore(table, Section);
            return new Table(_doc.MainDocumentPart, table);
        }

        public void Save()
        {
            _doc.MainDocumentPart.Document.Save();
            _doc.Clone(_fileName).Dispose();
        }

        public void Dispose() => _doc.Dispose();
    }

    public class Headers
    {
        public Container Odd { get; set; }
    }

    public class Footers
    {
        public Container Odd { get; set; }
    }

    public class Container
    {
        private readonly OpenXmlPart _part;
        private readonly OpenXmlCompositeElement _root;

        internal Container(OpenXmlPart part, OpenXmlCompositeElement root) { _part = part; _root = root; }

        public void RemoveParagraphAt(int index) => _root.Elements<W.Paragraph>().ElementAt(index).Remove();

        public Paragraph InsertParagraph(string text = "") => new Paragraph(_part, _root.AppendChild(new W.Paragraph())).Append(text);
    }

    public class Image
    {
        internal byte[] Data { get; }
        internal Image(byte[] data) { Data = data; }

        public Picture CreatePicture() => CreatePicture(BinaryPrimitives.ReadInt32BigEndian(Data.AsSpan(20)), BinaryPrimitives.ReadInt32BigEndian(Data.AsSpan(16)));

        public Picture CreatePicture(float height, float width) => new Picture(this, height, width);
    }

    public class Picture
    {
        internal Image Image { get; }
        internal float Height { get; }
        internal float Width { get; }
        internal Picture(Image image, float height, float width) { Image = image; Height = height; Width = width; }
    }

    public class Paragraph
    {
        private readonly OpenXmlPart _part;
        internal W.Paragraph Xml { get; }

        internal Paragraph(OpenXmlPart part, W.Paragraph xml) { _part = part; Xml = xml; }

        private W.ParagraphProperties Props => Xml.ParagraphProperties ?? Xml.PrependChild(new W.ParagraphProperties());

        /// <summary>
        /// Formatting goes on every run already in the paragraph. DocX itself applies it only to
        /// the text added by the last Append.
        /// </summary>
        private Paragraph Format(Action<W.RunProperties> set)
        {
            foreach (var run in Xml.Descendants<W.Run>())
                set(run.RunProperties ?? run.PrependChild(new W.RunProperties()));
            return this;
        }

        public Alignment Alignment
        {
            set => Props.Justification = new W.Justification { Val = value == Alignment.center ? W.JustificationValues.Center : value == Alignment.right ? W.JustificationValues.Right : value == Alignment.both ? W.JustificationValues.Both : W.JustificationValues.Left };
        }

        public Paragraph Append(string text)
        {
            if (!string.IsNullOrEmpty(text))
                Xml.AppendChild(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
            return this;
        }

        public Paragraph Font(Font font) => Format(rp => rp.RunFonts = new W.RunFonts { Ascii = font.Name, HighAnsi = font.Name, ComplexScript = font.Name });
        public Paragraph FontSize(double size) => Format(rp => rp.FontSize = new W.FontSize { Val = ((int)(size * 2)).ToString() });
        public Paragraph Bold() => Format(rp => rp.Bold = new W.Bold());
        public Paragraph Color(System.Drawing.Color c) => Format(rp => rp.Color = new W.Color { Val = $"{c.R:X2}{c.G:X2}{c.B:X2}" });

        public Paragraph KeepNext()
        {
            Props.KeepNext = new W.KeepNext();
            return this;
        }

        public void InsertPageBreakBeforeSelf() => Props.PageBreakBefore = new W.PageBreakBefore();

        public Paragraph SpacingAfter(double points)
        {
            Props.SpacingBetweenLines = new W.SpacingBetweenLines { After = ((int)(points * 20)).ToString() };
            return this;
        }

        public Paragraph AppendPageNumber(PageNumberFormat format)
        {
            Xml.AppendChild(new W.SimpleField(new W.Run(new W.Text("1"))) { Instruction = " PAGE " });
            return this;
        }

        public Paragraph AppendPicture(Picture picture)
        {
            var data = picture.Image.Data;
            var type = data[0] == 0xFF ? ImagePartType.Jpeg : ImagePartType.Png;
            var part = _part is HeaderPart header ? header.AddImagePart(type) : ((MainDocumentPart)_part).AddImagePart(type);
            using (var ms = new MemoryStream(data))
                part.FeedData(ms);
            var id = _part.GetIdOfPart(part);
            long cx = (long)(picture.Width * 9525), cy = (long)(picture.Height * 9525);
            var n = _part.RootElement.Descendants<W.Drawing>().Count() + 1;
            Xml.AppendChild(new W.Run(new W.Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
                $"<wp:extent cx=\"{cx}\" cy=\"{cy}\"/><wp:docPr id=\"{n}\" name=\"Picture {n}\"/>" +
                "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                $"<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"{n}\" name=\"Picture {n}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                $"<pic:blipFill><a:blip r:embed=\"{id}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>")));
            return this;
        }
    }

    public class Table
    {
        private readonly OpenXmlPart _part;
        private readonly W.Table _xml;

        internal Table(OpenXmlPart part, W.Table xml) { _part = part; _xml = xml; }

        private W.TableProperties Props => _xml.GetFirstChild<W.TableProperties>();

        public List<Row> Rows => _xml.Elements<W.TableRow>().Select(r => new Row(_part, r)).ToList();

        public void SetWidths(float[] widths)
        {
            var grid = _xml.GetFirstChild<W.TableGrid>();
            grid.RemoveAllChildren();
            foreach (var w in widths)
                grid.AppendChild(new W.GridColumn { Width = ((int)(w * 15)).ToString() });
            foreach (var row in _xml.Elements<W.TableRow>())
                foreach (var (cell, i) in row.Elements<W.TableCell>().Select((c, i) => (c, i)).Where(x => x.i < widths.Length))
                    cell.TableCellProperties.TableCellWidth = new W.TableCellWidth { Width = ((int)(widths[i] * 15)).ToString(), Type = W.TableWidthUnitValues.Dxa };
        }

        public AutoFit AutoFit
        {
            set => Props.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Fixed };
        }

        public TableDesign Design
        {
            set
            {
                W.BorderValues b = value == TableDesign.TableGrid ? W.BorderValues.Single : W.BorderValues.None;
                Props.TableBorders = new W.TableBorders(new W.TopBorder { Val = b, Size = 4 }, new W.LeftBorder { Val = b, Size = 4 }, new W.BottomBorder { Val = b, Size = 4 },
                    new W.RightBorder { Val = b, Size = 4 }, new W.InsideHorizontalBorder { Val = b, Size = 4 }, new W.InsideVerticalBorder { Val = b, Size = 4 });
            }
        }

        public Alignment Alignment
        {
            set => Props.TableJustification = new W.TableJustification { Val = value == Alignment.center ? W.TableRowAlignmentValues.Center : value == Alignment.right ? W.TableRowAlignmentValues.Right : W.TableRowAlignmentValues.Left };
        }

        public void InsertPageBreakBeforeSelf() => _xml.InsertBeforeSelf(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));

        public void SetRepeatingHeaderRow()
        {
            var row = _xml.GetFirstChild<W.TableRow>();
            (row.TableRowProperties ?? row.PrependChild(new W.TableRowProperties())).AppendChild(new W.TableHeader());
        }

        /// <summary>
        /// Merges from startRow down to the table's last row. DocX's own method also takes an end
        /// row.
        /// </summary>
        public void MergeCellsInColumn(int columnIndex, int startRow)
        {
            var rows = _xml.Elements<W.TableRow>().Skip(startRow).ToList();
            for (var i = 0; i < rows.Count; i++)
                rows[i].Elements<W.TableCell>().ElementAt(columnIndex).TableCellProperties.VerticalMerge =
                    new W.VerticalMerge { Val = i == 0 ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
        }
    }

    public class Row
    {
        private readonly OpenXmlPart _part;
        private readonly W.TableRow _xml;

        internal Row(OpenXmlPart part, W.TableRow xml) { _part = part; _xml = xml; }

        public List<Cell> Cells => _xml.Elements<W.TableCell>().Select(c => new Cell(_part, c)).ToList();

        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = _xml.Elements<W.TableCell>().ToList();
            cells[startIndex].TableCellProperties.GridSpan = new W.GridSpan { Val = endIndex - startIndex + 1 };
            for (var i = startIndex + 1; i <= endIndex; i++)
                cells[i].Remove();
        }
    }

    public class Cell
    {
        private readonly OpenXmlPart _part;
        private readonly W.TableCell _xml;

        internal Cell(OpenXmlPart part, W.TableCell xml) { _part = part; _xml = xml; }

        public List<Paragraph> Paragraphs => _xml.Elements<W.Paragraph>().Select(p => new Paragraph(_part, p)).ToList();

        public void Clear()
        {
            _xml.RemoveAllChildren<W.Paragraph>();
            _xml.AppendChild(new W.Paragraph());
        }

        public System.Drawing.Color FillColor
        {
            set => _xml.TableCellProperties.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = $"{value.R:X2}{value.G:X2}{value.B:X2}" };
        }

        public VerticalAlignment VerticalAlignment
        {
            set => _xml.TableCellProperties.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = W.TableVerticalAlignmentValues.Center };
        }
    }
}
