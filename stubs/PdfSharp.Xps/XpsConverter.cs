// Stands in for PdfSharp.Xps (no served package turns XPS into PDF): a plain converter that gives each XPS page a PDF page of its size with the page's text lines at their places.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument : IDisposable
    {
        private readonly ZipArchive _zip;

        private XpsDocument(Stream stream) { _zip = new ZipArchive(stream, ZipArchiveMode.Read, true); }

        public static XpsDocument Open(Stream stream) => new XpsDocument(stream);

        public FixedDocument GetDocument()
        {
            var doc = _zip.Entries.First(e => e.FullName.EndsWith(".fdoc", StringComparison.OrdinalIgnoreCase));
            var baseUri = new Uri("pack://xps/" + doc.FullName);
            return new FixedDocument(Load(doc).Descendants().Where(e => e.Name.LocalName == "PageContent")
                .Select(p => Load(_zip.GetEntry(Uri.UnescapeDataString(new Uri(baseUri, (string)p.Attribute("Source")).AbsolutePath.TrimStart('/')))).Root).ToList());
        }

        private static XDocument Load(ZipArchiveEntry entry)
        {
            using (var s = entry.Open())
                return XDocument.Load(s);
        }

        public void Dispose() => _zip.Dispose();
    }

    public class FixedDocument
    {
        public List<XElement> Pages { get; }
        internal FixedDocument(List<XElement> pages) { Pages = pages; }
    }
}

namespace PdfSharp.Xps
{
    public class XpsConverter
    {
        private readonly PdfDocument _pdf;
        private readonly FixedDocument _xps;

        public XpsConverter(PdfDocument pdf, XpsDocument xps)
        {
            _pdf = pdf;
            _xps = xps.GetDocument();
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        public PdfPage CreatePage(int index)
        {
            var page = _pdf.AddPage();
            page.Width = XUnit.FromPoint((double)_xps.Pages[index].Attribute("Width") * 0.75);
            page.Height = XUnit.FromPoint((double)_xps.Pages[index].Attribute("Height") * 0.75);
            return page;
        }

        /// <summary>
        /// Only Glyphs elements with a UnicodeString are drawn, all in black Arial at their origin.
        /// Paths, images, brushes, embedded fonts and transforms of the XPS page are skipped,
        /// whereas PdfSharp.Xps renders the whole page.
        /// </summary>
        public void RenderPage(PdfPage page, int index)
        {
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                foreach (var g in _xps.Pages[index].Descendants().Where(e => e.Name.LocalName == "Glyphs" && !string.IsNullOrEmpty((string)e.Attribute("UnicodeString"))))
                {
                    gfx.DrawString((string)g.Attribute("UnicodeString"), new XFont("Arial", (double)g.Attribute("FontRenderingEmSize") * 0.75), XBrushes.Black,
                        (double)g.Attribute("OriginX") * 0.75, (double)g.Attribute("OriginY") * 0.75);
                }
            }
        }
    }
}
