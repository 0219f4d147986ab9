/*
 * Tests the measurement file converters: importing an XFRA text file, exporting to XFRA or IEC XML
 * and reading the file back, the MSFR writer's error on a path it cannot write, and the IEC
 * importer's error on XML without the expected content. Each test writes into its own new
 * temporary directory from NewDir. Two tests switch the current culture to Russian, which uses a
 * comma as decimal separator, so their dot-separated numbers only come out right if the converters
 * parse and format independently of the culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace VelneZo.Tests.ImportExport
{
    public class ConverterTests
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder under the system temp path, so
        /// tests never share files.
        /// </summary>
        static string NewDir() => Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Only frequency, amplitude and phase are compared, in sequence order; the fourth
        /// MeasurePoint argument is ignored.
        /// </summary>
        static void AssertSamePoints(IEnumerable<MeasurePoint> expected, IEnumerable<MeasurePoint> actual) =>
            Assert.Equal(expected.Select(p => (p.Freq, p.Ampl, p.Phase)), actual.Select(p => (p.Freq, p.Ampl, p.Phase)));

        [Fact]
        public void XfraFileImportGivesTheMeasurementPoints()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            string file = Path.Combine(NewDir(), "m.xfra");
            // The expected values below show that spaces around a key are trimmed, "10h30" is
            // combined with the date, and a line without a key ("no comments") continues the
            // comment on a new line.
            File.WriteAllText(file, "identifier: A-B\ndate: 2020-01-15\ntime: 10h30\n  transformer manufacturer: Example\n" +
                "comments: Oil sampled\nno comments\n \nfrequency (Hz)\tamplitude (dB)\tphase(degree)\n20.5\t-20.25\t-5\n2000\t-45.125\t80.5\n");

            ResultXFRA result = ConverterXFRA.Import(file);

            Assert.Equal(new DateTime(2020, 1, 15, 10, 30, 0), result.TestTime);
            Assert.Equal("Example", result.TransManufacturer);
            Assert.Equal("Oil sampled\nno comments", result.TestComment);
            Assert.Equal(DataType.Import, result.Measurement.Type);
            // The constructor takes amplitude before frequency: the file row 20.5 Hz, -20.25 dB,
            // -5° becomes MeasurePoint(-20.25, 20.5, -5, 0).
            AssertSamePoints(new[] { new MeasurePoint(-20.25, 20.5, -5, 0), new MeasurePoint(-45.125, 2000, 80.5, 0) },
                (List<MeasurePoint>)result.Measurement.Data);
        }

        /// <summary>
        /// Runs once per format; the extension picks both the exporter and the matching importer.
        /// </summary>
        [Theory]
        [InlineData(".xfra")]
        [InlineData(".xml")]
        public void ExportedFileReimportsToTheSamePoints(string extension)
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            var trans = new Transformer { Name = "T1", Manufacturer = "Maker", SerialNo = "42" };
            var test = new TransTest { Name = "HV-LV", Owner = trans };
            // Nine decimals and a 1e6 Hz frequency are compared exactly after the round trip, so
            // the exporters must write enough digits to reproduce these doubles.
            var points = new List<MeasurePoint> { new MeasurePoint(-20.123456789, 20, -5.5, 0), new MeasurePoint(-0.1, 1e6, 179.25, 0) };
            // The Owner chain gives the writer the test name and the transformer's manufacturer
            // and serial number, which come back as Identifier, TransManufacturer and
            // TransSerialNo.
            var measurement = new Measurement(new DateTime(2021, 3, 4, 5, 6, 0), DataType.Import, points) { Owner = test };
            string file = Path.Combine(NewDir(), "m" + extension);

            if (extension == ".xml") ConverterIECFra.ExportXML(file, measurement);
            else ConverterXFRA.Export(file, measurement);
            ResultXFRA result = extension == ".xml" ? ConverterIECFra.Import(file) : ConverterXFRA.Import(file);

            Assert.Equal(("HV-LV", "Maker", "42"), (result.Identifier, result.TransManufacturer, result.TransSerialNo));
            Assert.Equal(measurement.CreationTime, result.TestTime);
            AssertSamePoints(points, (List<MeasurePoint>)result.Measurement.Data);
        }

        [Fact]
        public void MsfrSaveThatCannotWriteItsFileFails()
        {
            var measurement = new Measurement(new DateTime(2024, 5, 2, 9, 0, 0), DataType.VelneZo7, new Velnezo7Measure { header = new Velnezo7Header { Tenv = 21.5f } });
            string dir = NewDir();
            ConverterVelnezo6.ExportNew(Path.Combine(dir, "m.msfr"), measurement);
            Assert.True(File.Exists(Path.Combine(dir, "m.msfr")));

            // The "missing" subfolder is never created, so the write fails; ThrowsAny also accepts
            // IOException subclasses such as DirectoryNotFoundException.
            Assert.ThrowsAny<IOException>(() => ConverterVelnezo6.ExportNew(Path.Combine(dir, "missing", "m.msfr"), measurement));
        }

        [Fact]
        public void MalformedIecFileGivesTheSerializersError()
        {
            string file = Path.Combine(NewDir(), "x.xml");
            File.WriteAllText(file, "<VelnezoAppData/>");

            // Throws demands exactly InvalidOperationException, the type XmlSerializer raises when
            // deserialization fails, so the importer passes that error on unwrapped.
            Assert.Throws<InvalidOperationException>(() => ConverterIECFra.Import(file));
        }
    }
}
