/*
 * Builds a Word report containing only the correlation-analysis table and checks the result. It
 * checks the header row, one data row per result with values in N4 format, a green conclusion
 * cell, and a PAGE field in the footer. The table method is private, so it is reached by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using Xunit;

namespace VelneZo.Tests.Reports
{
    [Collection("Settings")]
    public class DocxReportTests
    {
        [Fact]
        public void WordReportHoldsTheAnalysisTableRows()
        {
            // The static frequency settings are reset first, so the results do not depend on what
            // an earlier test in the Settings collection left.
            CorrelationAnalysis.DefaultFreqSettings();
            // The curve has 60 points starting at 2000, each 1.11 times the one before. A and B
            // get the same curve, so the one result reports no deformation.
            var curve = Enumerable.Range(0, 60).Select(i => new DataPoint(2000 * Math.Pow(1.11, i), Math.Sin(i))).ToList();
            var results = CorrelationAnalysis.Run(new List<AnalyzedSignal> { new AnalyzedSignal { Name = "A", Data = curve }, new AnalyzedSignal { Name = "B", Data = curve } });
            // The header logo path is Windows-relative to the program's folder; on Linux it is one file name there.
            string logo = Path.Combine(AppContext.BaseDirectory, "..\\..\\Images\\LogoHeader.jpg");
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.docx");
            // A small file is written at the logo path so the report has an image to embed.
            File.WriteAllBytes(logo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Started from another folder, the report still finds its logo.
            string startFolder = Environment.CurrentDirectory;
            // The current directory is moved away from the program folder. The finally block
            // restores it and removes the logo file.
            Environment.CurrentDirectory = Path.GetDirectoryName(file);
            try
            {
                using (var creator = new DocXReportCreator(file, PrintLayout.A4_1))
                {
                    // The analysis report's table, as ReportCreator.CreateReportDlAnalysis adds it after the chart.
                    typeof(ReportCreator).GetMethod("AddAnalysisTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { creator, results });
                    creator.Save();
                }

                using var doc = WordprocessingDocument.Open(file, false);
                var rows = doc.MainDocumentPart.Document.Body.Descendants<TableRow>().Select(r => r.Elements<TableCell>().ToList()).ToList();
                // The first row is the header, with the LF, MF and HF band columns between the
                // name and the conclusion.
                Assert.Equal(new[] { Properties.Resources.AnalysisId, Properties.Resources.Name, "LF", "MF", "HF", Properties.Resources.Conclusion }, rows[0].Select(c => c.InnerText));
                var r = results.Single();
                Assert.Equal(new[] { r.Id, r.Name }.Concat(r.Results.Select(b => b.Value?.ToString("N4"))).Append(Properties.Resources.DeformationNotDetected), rows[1].Select(c => c.InnerText));
                // A "not detected" conclusion cell is shaded 00FF00.
                Assert.Equal("00FF00", rows[1].Last().TableCellProperties.Shading.Fill.Value);
                Assert.Contains("PAGE", doc.MainDocumentPart.FooterParts.Single().Footer.OuterXml);
            }
            finally
            {
                Environment.CurrentDirectory = startFolder;
                File.Delete(logo);
            }
        }
    }
}
