// Stands in for TemplateEngine.Docx: fills the content controls of a .docx template (tag = field, table, list or image name) on DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace TemplateEngine.Docx
{
    public interface IContentItem
    {
        string Name { get; }
    }

    public class FieldContent : IContentItem
    {
        public string Name { get; }
        public string Value { get; }
        public FieldContent(string name, string value) { Name = name; Value = value; }
    }

    public class ImageContent : IContentItem
    {
        public string Name { get; }
        public byte[] Binary { get; }
        public ImageContent(string name, byte[] binary) { Name = name; Binary = binary; }
    }

    public class TableContent : IContentItem
    {
        public string Name { get; }
        public List<IContentItem[]> Rows { get; } = new List<IContentItem[]>();
        public TableContent(string name) { Name = name; }
        public TableContent AddRow(params IContentItem[] row) { Rows.Add(row); return this; }
    }

    public class ListItemContent
    {
        public List<IContentItem> Items { get; } = new List<IContentItem>();
        public ListItemContent(params IContentItem[] items) { Items.AddRange(items); }
        public ListItemContent(string name, string value) : this(new FieldContent(name, value)) { }
        public ListItemContent AddField(string name, string value) { Items.Add(new FieldContent(name, value)); return this; }
        public ListItemContent AddTable(TableContent table) { Items.Add(table); return this; }
    }

    public class ListContent : IContentItem
    {
        public string Name { get; }
        public List<ListItemContent> Items { get; } = new List<ListItemContent>();
        public ListContent() { }
        public ListContent(string name) { Name = name; }
        public ListContent AddItem(params IContentItem[] items) => AddItem(new ListItemContent(items));
        public ListContent AddItem(ListItemContent item) { Items.Add(item); return this; }
    }

    public class Content
    {
        public List<FieldContent> Fields { get; } = new List<FieldContent>();
        public List<TableContent> Tables { get; } = new List<TableContent>();
        public List<ListContent> Lists { get; } = new List<ListContent>();
    }

    public class TemplateProcessor : IDisposable
    {
        private readonly WordprocessingDocument _doc;
        private readonly HashSet<SdtElement> _filled = new HashSet<SdtElement>();
        private bool _removeControls;

        public TemplateProcessor(string fileName)
        {
            _doc = WordprocessingDocument.Open(fileName, true);
        }

        public TemplateProcessor SetRemoveContentControls(bool remove)
        {
            _removeControls = remove;
            return this;
        }

        public TemplateProcessor FillContent(Content content)
        {
            Fill(_doc.MainDocumentPart.Document.Body, content.Tables.Cast<IContentItem>().Concat(content.Lists).Concat(content.Fields));
            return this;
        }

        public void SaveChanges()
        {
            var document = _doc.MainDocumentPart.Document;
            if (_removeControls)
            {
                foreach (var sdt in document.Descendants<SdtElement>().ToList())
                {
                    foreach (var child in Inner(sdt).ChildElements.ToList())
                    {
                        child.Remove();
                        sdt.InsertBeforeSelf(child);
                    }
                    sdt.Remove();
                }
            }
            document.Save();
        }

        public void Dispose() => _doc.Dispose();

        private static OpenXmlElement Inner(SdtElement sdt) => sdt.ChildElements.First(e => e.LocalName == "sdtContent");

        /// <summary>
        /// Items whose tag matches no content control are skipped silently here.
        /// TemplateEngine.Docx by default writes an error notice into the document for them.
        /// </summary>
        private void Fill(OpenXmlElement scope, IEnumerable<IContentItem> items)
        {
            foreach (var item in items.OrderBy(i => i is FieldContent || i is ImageContent))
            {
                var controls = scope.Descendants<SdtElement>()
                    .Where(s => !_filled.Contains(s) && s.SdtProperties?.GetFirstChild<Tag>()?.Val?.Value == item.Name).ToList();
                foreach (var sdt in controls)
                {
                    _filled.Add(sdt);
                    switch (item)
                    {
                        case TableContent table: FillTable(sdt, table); break;
                        case ListContent list: FillList(sdt, list); break;
                        case FieldContent field: SetText(sdt, field.Value ?? string.Empty); break;
                        case ImageContent image: SetImage(sdt, image.Binary); break;
                    }
                }
            }
        }

        private void FillTable(SdtElement sdt, TableContent content)
        {
            var pattern = sdt.Descendants<TableRow>().LastOrDefault(r => r.Descendants<SdtElement>().Any());
            if (pattern == null)
                return;
            foreach (var row in content.Rows)
            {
                var copy = (TableRow)pattern.CloneNode(true);
                pattern.InsertBeforeSelf(copy);
                Fill(copy, row);
            }
            pattern.Remove();
        }

        private void FillList(SdtElement sdt, ListContent content)
        {
            var inner = Inner(sdt);
            var pattern = inner.CloneNode(true);
            inner.RemoveAllChildren();
            foreach (var item in content.Items)
            {
                var copy = pattern.CloneNode(true);
                Fill(copy, item.Items);
                foreach (var child in copy.ChildElements.ToList())
                {
                    child.Remove();
                    inner.AppendChild(child);
                }
            }
        }

        private static void SetText(SdtElement sdt, string value)
        {
            var inner = Inner(sdt);
            var texts = inner.Descendants<Text>().ToList();
            foreach (var t in texts.Skip(1))
                t.Remove();
            if (texts.Count > 0)
                texts[0].Text = value;
            else
                (inner.Descendants<Paragraph>().FirstOrDefault() ?? inner).AppendChild(new Run(new Text(value)));
            inner.Descendants<Text>().First().Space = SpaceProcessingModeValues.Preserve;
        }

        private void SetImage(SdtElement sdt, byte[] data)
        {
            var blip = sdt.Descendants<A.Blip>().FirstOrDefault();
            if (blip == null)
                return;
            var drawing = blip.Ancestors<Drawing>().First();
            if (data == null || data.Length == 0)
            {
                drawing.Remove();
                return;
            }
            var main = _doc.MainDocumentPart;
            var part = main.AddImagePart(data[0] == 0xFF ? ImagePartType.Jpeg : data[0] == (byte)'B' ? ImagePartType.Bmp : ImagePartType.Png);
            using (var stream = new MemoryStream(data))
                part.FeedData(stream);
            blip.Embed = main.GetIdOfPart(part);
            drawing.Descendants<DW.DocProperties>().First().Id = (uint)(1000 + _filled.Count);
            if (data.Length > 24 && data[1] == (byte)'P')
            {
                long w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                long h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                var extent = drawing.Descendants<DW.Extent>().First();
                extent.Cy = extent.Cx * h / w;
                foreach (var ext in drawing.Descendants<A.Extents>())
                    ext.Cy = extent.Cy;
            }
        }
    }
}
