/*
 * Checks that Archiver can pack a transformer folder into a zip and unpack it into another working
 * directory with the same files and bytes. It also checks that an archive is refused, with nothing
 * created, when its details point outside the working folder, when the file is not a zip, or when
 * it has no details entry. Each test sets Settings.Default.WorkingDirectory to a fresh temporary
 * directory before it calls Archiver, and Archiver reads that setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using VelneZo.Properties;
using Xunit;

namespace VelneZo.Tests.ImportExport
{
    [Collection("Settings")]
    public class ArchiveTests
    {
        static string NewDir() => Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void TransformerArchiveUnzipsIntoTheSameTree()
        {
            // The source tree has three files: transinfo.xml, a test folder holding testinfo.xml,
            // and an .xfra measurement.
            Settings.Default.WorkingDirectory = NewDir();
            var trans = new Transformer { Name = "T1" };
            string transDir = TreeEditor.TransPath(trans);
            string testDir = Path.Combine(transDir, "HV-LV_20210304050600");
            Directory.CreateDirectory(testDir);
            File.WriteAllText(Path.Combine(transDir, "transinfo.xml"), "<VelnezoAppData><TransInfo version=\"1\"/></VelnezoAppData>");
            File.WriteAllText(Path.Combine(testDir, "testinfo.xml"), "<VelnezoAppData><TestInfo version=\"1\"/></VelnezoAppData>");
            ConverterXFRA.Export(Path.Combine(testDir, "20210304050600.xfra"),
                new Measurement(new DateTime(2021, 3, 4, 5, 6, 0), DataType.Import, new List<MeasurePoint> { new MeasurePoint(-1, 20, 2, 0) }));
            string zip = Path.Combine(NewDir(), "T1.zip");

            Archiver.CreateArchiveAsync(Tuple.Create(zip, (object)trans));
            // The working directory changes after the zip is made, so the unpacked tree lands in a
            // new, empty folder T1.
            Settings.Default.WorkingDirectory = NewDir();
            Assert.True(Archiver.UnzipArchiveAsync(zip));

            string unzipped = Path.Combine(Settings.Default.WorkingDirectory, "T1");
            // Relative paths are sorted, so both listings compare without depending on enumeration
            // order.
            string[] files = Directory.GetFiles(transDir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(transDir, f)).Order().ToArray();
            Assert.Equal(3, files.Length);
            Assert.Equal(files, Directory.GetFiles(unzipped, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(unzipped, f)).Order());
            Assert.All(files, f => Assert.Equal(File.ReadAllBytes(Path.Combine(transDir, f)), File.ReadAllBytes(Path.Combine(unzipped, f))));
            // Unpacking it again over the same tree keeps the files there and succeeds.
            Assert.True(Archiver.UnzipArchiveAsync(zip));
        }

        /// <summary>
        /// MakeZip writes the ArchiveDetails entry only when details is not null, then adds one
        /// entry per name whose content is the name itself.
        /// </summary>
        static string MakeZip(ArchiveDetails details, params string[] entries)
        {
            string zip = Path.Combine(NewDir(), "a.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                if (details != null)
                    using (var s = archive.CreateEntry(ArchiveDetails.FILENAME).Open())
                        s.Write(details.ToByteArray(Encoding.UTF8));
                foreach (string name in entries)
                    using (var w = new StreamWriter(archive.CreateEntry(name).Open()))
                        w.Write(name);
            }
            return zip;
        }

        [Fact]
        public void ArchiveThatWouldUnpackOutsideTheWorkingFolderIsRefused()
        {
            string root = NewDir();
            Settings.Default.WorkingDirectory = Path.Combine(root, "work");
            Directory.CreateDirectory(Settings.Default.WorkingDirectory);

            // With IsRootFolder false, TransName "../T2" would resolve to root/T2, beside the
            // working folder. The unzip must fail and create nothing there.
            Assert.False(Archiver.UnzipArchiveAsync(MakeZip(new ArchiveDetails { IsRootFolder = false, TransName = "../T2" }, "transinfo.xml")));
            Assert.False(Directory.Exists(Path.Combine(root, "T2")));
        }

        [Fact]
        public void MalformedArchiveIsRefusedWithTheCodesError()
        {
            string dir = NewDir();
            Settings.Default.WorkingDirectory = dir;
            string notZip = Path.Combine(dir, "x.zip");
            File.WriteAllText(notZip, "not a zip");

            // The first file is plain text, not a zip. The second is a valid zip with no details
            // entry. Both must fail and leave no T1 folder.
            Assert.False(Archiver.UnzipArchiveAsync(notZip));
            Assert.False(Archiver.UnzipArchiveAsync(MakeZip(null, "T1/transinfo.xml")));
            Assert.False(Directory.Exists(Path.Combine(dir, "T1")));
        }
    }
}
