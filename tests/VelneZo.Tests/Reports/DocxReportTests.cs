using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace VelneZo.Tests.Reports
{
    public class DocxReportTests
    {
        [Fact]
        public void WordReportHoldsTheTableRows()
        {
            // The header logo path is Windows-relative; on Linux it is one file name in the working folder.
            const string logo = "..\\..\\Images\\LogoHeader.jpg";
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.docx");
            File.WriteAllBytes(logo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            try
            {
                var table = new DataTable();
                table.Columns.Add(new DataColumnExt("No.", 1));
                table.Columns.Add(new DataColumnExt("Name", 2));
                table.Columns.Add(new DataColumnExt("LF", 1));
                table.Rows.Add("1", "A-a", "0.9876");
                table.Rows.Add("2", "B-b", "1.2345");

                using (var creator = new DocXReportCreator(file, PrintLayout.A4_1))
                {
                    creator.AddDataTable(table, "Times New Roman", 12, true);
                    creator.Save();
                }

                using var doc = WordprocessingDocument.Open(file, false);
                var rows = doc.MainDocumentPart.Document.Body.Descendants<TableRow>()
                    .Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))).ToArray();
                Assert.Equal(new[] { "No.|Name|LF", "1|A-a|0.9876", "2|B-b|1.2345" }, rows);
                Assert.Contains("PAGE", doc.MainDocumentPart.FooterParts.Single().Footer.OuterXml);
            }
            finally
            {
                File.Delete(logo);
            }
        }
    }
}
