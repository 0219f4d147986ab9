/*
 * Packs the working directory, one transformer folder or a single test into a zip file, and
 * restores such archives into the working directory. Every archive carries an ArchiveDetails XML
 * entry. That entry records whether the whole working directory was packed and, if not, the
 * transformer name. On unpacking it decides whether content lands in the working directory itself
 * or in a subfolder named after the transformer. A single test is first copied into a temporary
 * folder shaped like a transformer folder, which is zipped and then deleted. Both entry points
 * take an object state and report failures through message boxes instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Ionic.Zip;
using netExtensionLib.Xml;

namespace VelneZo
{
    class Archiver
    {
        /// <summary>
        /// The same encoding is used for entry names and for the details XML when writing and
        /// reading, so both round-trip between the two methods.
        /// </summary>
        private static readonly Encoding ARCHIVE_ENCODING = new UTF8Encoding(true);

        /// <summary>
        /// Recursive copy joined with backslashes. File.Copy is called without overwrite, so a file
        /// already present at the target raises an exception.
        /// </summary>
        private static void CopyDir(string fromDir, string toDir)
        {
            Directory.CreateDirectory(toDir);
            foreach (string d in Directory.GetFiles(fromDir))
            {
                string dst = toDir + @"\" + Path.GetFileName(d);
                File.Copy(d, dst);
            }
            foreach (string d in Directory.GetDirectories(fromDir))
            {
                CopyDir(d, toDir + @"\" + Path.GetFileName(d));
            }
        }

        /// <summary>
        /// Tries WorkingDirectory\temp first and appends "0" while the name is taken: temp, temp0,
        /// temp00, and so on. The loop ends once the new folder is confirmed to exist. The
        /// transformer's transinfo.xml and the test's folder are copied in, giving a transformer
        /// layout that holds only this one test.
        /// </summary>
        private static string CreateTempTransDir(TransTest test)
        {
            string path = Properties.Settings.Default.WorkingDirectory + @"\temp";
            bool created = false;
            while (!created)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    created = Directory.Exists(path);
                }
                else
                {
                    path = path + "0";
                }
            }
            File.Copy(TreeEditor.TransPath(test.Owner) + @"\transinfo.xml", path + @"\transinfo.xml");
            CopyDir(TreeEditor.TestPath(test), path + @"\" + test.Folder);
            return path;
        }
        private static void DeleteTempTransDir(string tempDir) => Directory.Delete(tempDir, true);
        /// <summary>
        /// Both paths are normalized and given exactly one trailing separator before a
        /// case-insensitive prefix test. For example, C:\Work\ is not a prefix of C:\Work2\x\, so a
        /// sibling with a longer name is rejected. A path equal to the base counts as inside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// A missing entry and any failure to extract or parse both yield null, so the caller
        /// treats them as one case.
        /// </summary>
        private static ArchiveDetails TryExtractDetails(ZipEntry entry)
        {
            if (entry == null)
                return null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    entry.Extract(stream);
                    return ArchiveDetails.FromXml(ARCHIVE_ENCODING.GetString(stream.ToArray()));
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// The state is expected as a Tuple whose Item1 is the target zip path and whose Item2 is
        /// null (the whole working directory), a Transformer or a TransTest. Any other state or
        /// Item2 type returns without writing anything.
        /// </summary>
        public static void CreateArchiveAsync(object state)
        {
            try
            {
                var states = state as Tuple<string, object>;
                if (states == null) return;

                DirectoryInfo directoryToZip = new DirectoryInfo(Properties.Settings.Default.WorkingDirectory);

                using (var zip = new ZipFile(ARCHIVE_ENCODING) { UseZip64WhenSaving = Zip64Option.Always })
                {
                    var details = new ArchiveDetails { IsRootFolder = true };

                    string pathToZip = directoryToZip.FullName;
                    if (states.Item2 != null)
                    {
                        if (states.Item2 is Transformer transformer)
                        {
                            pathToZip = TreeEditor.TransPath(transformer);
                            details.TransName = transformer.Name;
                        }
                        else if (states.Item2 is TransTest test)
                        {
                            pathToZip = CreateTempTransDir(test);
                            details.TransName = test.Owner.Name;
                        }
                        else return;

                        details.IsRootFolder = false;
                    }

                    zip.AddDirectory(pathToZip);
                    // A details file already present in the packed folder is removed, so the
                    // archive carries only the freshly built entry.
                    if (zip.Any((e) => e.FileName.ToLowerInvariant() == ArchiveDetails.FILENAME.ToLowerInvariant()))
                        zip.RemoveEntry(ArchiveDetails.FILENAME);
                    zip.AddEntry(ArchiveDetails.FILENAME, details.ToByteArray(ARCHIVE_ENCODING));
                    zip.Save(states.Item1);

                    // The temporary copy made for a single test is deleted only after a successful
                    // save.
                    if (states.Item2 is TransTest)
                        DeleteTempTransDir(pathToZip);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static bool UnzipArchiveAsync(object state)
        {
            try
            {
                // The state's string form is used as the zip path. The method returns true only
                // when every entry was processed without error.
                string path = state.ToString();
                Exception extractError = null;
                using (var zip = ZipFile.Read(path, new ReadOptions { Encoding = ARCHIVE_ENCODING }))
                {
                    var destinationFolderPath = new DirectoryInfo(Properties.Settings.Default.WorkingDirectory).FullName;

                    string detailsFileName = ArchiveDetails.FILENAME.ToLowerInvariant();
                    var details = TryExtractDetails(zip.FirstOrDefault(i => i.FileName.ToLowerInvariant() == detailsFileName));

                    // An archive without readable details is rejected before anything is written
                    // to disk.
                    if (details == null)
                    {
                        MessageBox.Show(Properties.Resources.W_NoInfoInArchive, Properties.Resources.Error,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    if (!details.IsRootFolder)
                    {
                        // For example, TransName "T1" sends the content to WorkingDirectory\T1. A
                        // name that resolves outside the working directory gets the same warning
                        // as missing details.
                        string transDir = Path.Combine(destinationFolderPath, details.TransName);
                        if (!IsInsideFolder(destinationFolderPath, transDir))
                        {
                            MessageBox.Show(Properties.Resources.W_NoInfoInArchive, Properties.Resources.Error,
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                        if (!Directory.Exists(transDir))
                            Directory.CreateDirectory(transDir);
                        destinationFolderPath = transDir;
                    }

                    // Each entry fails on its own: one that cannot be extracted is skipped without
                    // stopping the rest, and the first error is reported. Files that already exist
                    // are kept. Entries that would land outside the destination are skipped as well.
                    foreach (ZipEntry entry in zip.Entries.ToArray())
                        try
                        {
                            // The details entry only steers extraction and is never written to
                            // disk.
                            if (entry.FileName.ToLowerInvariant() == detailsFileName) continue;
                            if (!IsInsideFolder(destinationFolderPath, Path.Combine(destinationFolderPath, entry.FileName))) continue;
                            entry.Extract(destinationFolderPath, ExtractExistingFileAction.DoNotOverwrite);
                        }
                        catch (Exception entryEx)
                        {
                            if (extractError == null)
                                extractError = entryEx;
                        }
                }
                // Checked after the zip is disposed, so one error message covers all the entries
                // that failed.
                if (extractError != null)
                {
                    MessageBox.Show(extractError.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
    /// <summary>
    /// Describes an archive's scope. It is serialized to XML with netExtensionLib when an archive
    /// is written, and parsed back by FromXml when one is read.
    /// </summary>
    public class ArchiveDetails
    {
        public const string FILENAME = "velnezo_archive_content_info.drac";

        /// <summary>
        /// Defaults to true, which is the whole-working-directory case that CreateArchiveAsync also
        /// starts from.
        /// </summary>
        private bool _isRootFolder = true;

        public bool IsRootFolder { get => _isRootFolder; set => _isRootFolder = value; }
        private string _transName;

        public string TransName { get => _transName; set => _transName = value; }

        public string ToXml() => this.StringSerializeAs<ArchiveDetails>();
        public byte[] ToByteArray(Encoding encoding) => encoding.GetBytes(ToXml());

        public static ArchiveDetails FromXml(string xml) => xml.StringDeserializeAs<ArchiveDetails>();
    }
}
