/*
 * Fills the program's Word templates through FastReport and reads the saved documents back. For
 * SFRA, it checks transformer data, measurement names, the analysis id, the tap position and the
 * embedded chart image. For LF, it checks environment values and a humidity row only for the
 * channel not grounded. Both tests require that no "##" text is left in the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using OxyPlot.Series;
using VelneZo.Report;
using Xunit;

namespace VelneZo.Tests.Reports
{
    [Collection("Settings")]
    public class ProtocolReportTests
    {
        [Fact]
        public void SfraProtocolHoldsTheMeasurementsAnalysisAndChart()
        {
            CorrelationAnalysis.DefaultFreqSettings();
            var trans = new Transformer { Name = "T-101", Manufacturer = "Works", SerialNo = "SN-7", Year = "1987", Location = "Substation 5",
                TransType = new TransTemplate(TransTypeIndex.P3_W2_Dy1, "Dy1", "none.png") };
            var test = new TransTest { Owner = trans, TapPosition = "9" };
            var measurements = new List<Measurement> { new Measurement(new DateTime(2024, 5, 1, 10, 0, 0), DataType.VelneZo6) { Owner = test },
                new Measurement(new DateTime(2024, 5, 1, 11, 0, 0), DataType.VelneZo6) { Owner = test } };
            var curve = Enumerable.Range(0, 60).Select(i => new DataPoint(2000 * Math.Pow(1.11, i), Math.Sin(i))).ToList();
            // The second measurement's curve is scaled by 2 (k + 1), so the analysis compares two
            // different signals.
            var results = CorrelationAnalysis.Run(measurements.Select((m, k) => new AnalyzedSignal { Name = m.Name, Data = curve.Select(p => new DataPoint(p.X, p.Y * (k + 1))).ToList() }).ToList());

            var model = new PlotModel { Title = "Amplitude" };
            model.Series.Add(new LineSeries { ItemsSource = curve });
            var png = new MemoryStream();
            // The chart's PNG bytes must appear unchanged as one of the document's image parts.
            new OxyPlot.Wpf.PngExporter().Export(model, png);
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.docx");
            // The report is written into a copy, so the template in the program folder stays
            // untouched.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Report", "Report Velnezo-SFRA.docx"), path);

            Assert.True(FastReport.CreateReportSFRA(measurements, path, new List<GraphInfo> { new GraphInfo { PngStream = png, GraphName = "Amplitude" } }, results));

            using var doc = WordprocessingDocument.Open(path, false);
            var body = doc.MainDocumentPart.Document.Body;
            string text = body.InnerText;
            foreach (var value in new[] { "T-101", "Works", "SN-7", "1987", "Substation 5", "Amplitude", results[0].Id, measurements[1].Name })
                Assert.Contains(value, text);
            Assert.DoesNotContain("##", text);
            // No content controls may remain in the filled body.
            Assert.Empty(body.Descendants<SdtElement>());
            // The tap position is read from the last cell of the row whose text starts with the
            // R_TapPosition label.
            Assert.Equal("9", body.Descendants<TableRow>().First(r => r.InnerText.StartsWith(Properties.Resources.R_TapPosition)).Elements<TableCell>().Last().InnerText);
            Assert.Contains(doc.MainDocumentPart.ImageParts, p => { using var s = new MemoryStream(); p.GetStream().CopyTo(s); return s.ToArray().SequenceEqual(png.ToArray()); });
        }

        [Fact]
        public void LfProtocolHasAHumidityRowPerChannelNotGrounded()
        {
            var test = new TransTest { Owner = new Transformer { Name = "T-7", TransType = new TransTemplate(TransTypeIndex.P3_W2_Dy1, "Dy1", "none.png") } };
            var header = new Velnezo7Header { Tenv = 21.5f, Hm = 1.75f };
            // Channel 2 is marked grounded, so only channel 1 should get a humidity row.
            header.Command.Options = (uint)MeasureOption.Channel_2_Grounded;
            var m = new Measurement(new DateTime(2024, 5, 2, 9, 0, 0), DataType.VelneZo7, new Velnezo7Measure { header = header }) { Owner = test };
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.docx");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Report", "Report Velnezo-LF.docx"), path);

            Assert.True(FastReport.CreateReportLF(new List<Measurement> { m }, path, new List<GraphInfo>()));

            using var doc = WordprocessingDocument.Open(path, false);
            var body = doc.MainDocumentPart.Document.Body;
            foreach (var value in new[] { "T-7", m.Name, "21.5", "1.75" })
                Assert.Contains(value, body.InnerText);
            Assert.DoesNotContain("##", body.InnerText);
            // Every row from the R_ChNum header to the end of the body is taken. The test expects
            // only the header and channel "1".
            var hmRows = body.Descendants<TableRow>().SkipWhile(r => !r.InnerText.StartsWith(Properties.Resources.R_ChNum)).ToList();
            Assert.Equal(new[] { Properties.Resources.R_ChNum, "1" }, hmRows.Select(r => r.Elements<TableCell>().First().InnerText));
        }
    }
}
