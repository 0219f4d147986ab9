using VelneZo.Helpers.Templates;
using Svg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Timers;
using System.Xml;
using System.Xml.Linq;

namespace VelneZo
{
    public static class TreeEditor
    {
        /// <summary>
        /// Both file names start with a backslash so they can be appended straight to a folder
        /// path, and LoadMeasures matches them with IndexOf to keep these description files out of
        /// the measurement list.
        /// </summary>
        public const string TransFileName = @"\transinfo.xml";
        private const string TestFileName = @"\testinfo.xml";

        /// <summary>
        /// Fixed 14-digit timestamp used for test folder names and measurement file names;
        /// ConvertStrToDT parses exactly this layout back, e.g. 2023-05-07 14:03:09 becomes
        /// "20230507140309".
        /// </summary>
        public const string DateStringFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// In-memory root of the tree; LoadTree clears and refills it from the working directory,
        /// and the UI binds to it, so items must be added and removed on the UI thread.
        /// </summary>
        public static ObservableCollection<Transformer> Transformers = new ObservableCollection<Transformer>();

        #region Work with Measures

        /// <summary>
        /// The name is the creation time plus an optional suffix plus the extension, e.g.
        /// "20230507140309_.xfra". Two measurements made in the same second get the same name
        /// unless a suffix is passed.
        /// </summary>
        private static void GenerateFileName(Measurement measurement, string extension, string attr = null)
        {
            measurement.FileName = measurement.CreationTime.ToString(DateStringFormat) + (string.IsNullOrEmpty(attr) ? "" : attr) + extension;
        }

        private static string MeasureFileName(Measurement measurement)
        {
            return TestPath(measurement.Owner) + @"\" + measurement.FileName;
        }

        public static string TransPath(Transformer trans)
        {
            return Properties.Settings.Default.WorkingDirectory + @"\" + trans.Name;
        }

        public static string TestPath(TransTest test)
        {
            return TransPath(test.Owner) + @"\" + test.Folder;
        }

        /// <summary>
        /// Returns DateTime.MinValue for any string that is not exactly 14 characters or does not
        /// form a valid date. Callers use MinValue to mean "no date in the name" and fall back to
        /// file or folder times.
        /// </summary>
        public static DateTime ConvertStrToDT(string str)
        {
            if (str.Length != 14)
            {
                return DateTime.MinValue;
            }
            string year = "", month = "", day = "", hours = "", minuts = "", seconds = "";
            for (int i = 0; i < 4; i++)
            {
                year += str[i];
            }
            for (int i = 0; i < 2; i++)
            {
                month += str[i + 4];
            }
            for (int i = 0; i < 2; i++)
            {
                day += str[i + 6];
            }
            for (int i = 0; i < 2; i++)
            {
                hours += str[i + 8];
            }
            for (int i = 0; i < 2; i++)
            {
                minuts += str[i + 10];
            }
            for (int i = 0; i < 2; i++)
            {
                seconds += str[i + 12];
            }
            // Non-digit characters make Convert.ToInt32 throw, and out-of-range parts such as
            // month 13 make the DateTime constructor throw; both end up as MinValue.
            try
            {
                return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day),
                Convert.ToInt32(hours), Convert.ToInt32(minuts), Convert.ToInt32(seconds));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        #endregion Work with Measures

        #region Trans Functions

        public static bool TransNameIsExist(string name)
        {
            // Names are compared case-sensitively, but on Windows the folder names are not, so
            // "T1" and "t1" can pass this check and still share one folder.
            return Transformers.Where(arg => arg.Name == name).ToList().Count > 0;
        }

        public static void AddTrans(Transformer trans)
        {
            Transformers.Add(trans);
            // The collection is updated before the XML is written. SaveTransInfo swallows its own
            // errors, so the file is checked afterwards and a failed write removes the transformer
            // again and is reported to the caller.
            SaveTransInfo(trans);
            if (!File.Exists(TransPath(trans) + TransFileName))
            {
                Transformers.Remove(trans);
                throw new IOException("Transformer data could not be saved: " + TransPath(trans));
            }
        }

        /// <summary>
        /// Only the folder is moved. The Name of the matching Transformer in Transformers is left
        /// unchanged, so the caller must keep it in step, otherwise TransPath points to the old
        /// folder.
        /// </summary>
        public static void RenameTrans(string oldName, string newName)
        {
            Directory.Move(Properties.Settings.Default.WorkingDirectory + @"\" + oldName, Properties.Settings.Default.WorkingDirectory + @"\" + newName);
        }

        public static void DeleteTrans(Transformer trans)
        {
            try
            {
                // The item leaves the tree before the folder is deleted, so a failed delete still
                // hides the transformer until the next LoadTree.
                Transformers.Remove(trans);
                Directory.Delete(TransPath(trans), true);
            }
            catch { }
        }

        #endregion Trans Functions

        #region Test Functions

        public static void AddTest(Transformer transformer, TransTest test)
        {
            // The folder name is the test name plus a timestamp. '|' is replaced because Windows
            // does not allow it in folder names; other invalid characters are left as they are.
            test.Folder = (test.Name + "_" + test.CreationTime.ToString(DateStringFormat)).Replace("|", "_");
            test.Owner = transformer;
            transformer.Members.Add(test);
            try
            {
                SaveTestInfo(test);
            }
            catch { }
        }

        public static void DeleteTest(TransTest test)
        {
            try
            {
                test.Owner.Members.Remove(test);
                Directory.Delete(TestPath(test), true);
            }
            catch { }
        }

        public static void AddMeasure(TransTest test, Measurement measurement)
        {
            measurement.Owner = test;
            test.Members.Add(measurement);
            // A new measurement starts out checked, so it is part of the current selection right
            // away.
            ItemHelper.SetIsChecked(measurement, true);
        }

        public static void DeleteMeasure(Measurement measurement)
        {
            try
            {
                measurement.Owner.Members.Remove(measurement);
                string extension = string.Empty;
                switch (measurement.Type)
                {
                    case DataType.VelneZo6:
                    case DataType.VelneZo7:
                        extension = ".ms";
                        break;

                    case DataType.Import:
                        extension = ".xfra";
                        break;
                }
                // Only VelneZo6, VelneZo7 and Import measurements have their file deleted; any other
                // type is just removed from the tree. The file name itself comes from
                // measurement.FileName, not from the extension chosen here.
                if (extension != string.Empty)
                {
                    File.Delete(MeasureFileName(measurement));
                }
            }
            catch { }
        }

        #region Export To Fereda msfr File

        /// <summary>
        /// VelneZo6 measurements are written without touching the header. VelneZo7 measurements get the
        /// current Tenv/Hm settings and a new CRC first. Any other type is not written at all.
        /// </summary>
        public static void SaveVelnezoMeasure(Measurement measurement)
        {
            switch (measurement.Type)
            {
                case DataType.VelneZo6:
                    {
                        break;
                    }
                case DataType.VelneZo7:
                    {
                        if (measurement.Data is Velnezo7Measure mf7)
                        {
                            mf7.header.Tenv = Properties.Settings.Default.StgTenv;
                            mf7.header.Hm = Properties.Settings.Default.StgHm;

                            // The CRC field is zeroed before the bytes are serialised so that the
                            // stored old checksum is not included in the new one; CRC_Jalvarel also
                            // zeroes the last two bytes of the range itself.
                            mf7.header.CRC = 0x00;
                            mf7.header.CRC = Utilities.CRC_Jalvarel(ConverterVelnezo6.ConvertToBytes(measurement), (measurement.Data as Velnezo7Measure).header.Lenght());
                        }
                        break;
                    }
                default: return;
            }
            // The file name is generated again from CreationTime, so every save overwrites the
            // same ".msfr" file for that measurement.
            GenerateFileName(measurement, ".msfr", null);
            ConverterVelnezo6.ExportNew(MeasureFileName(measurement), measurement);
        }

        #endregion

        public static void ImportMeasureFile(string sourceFile, Measurement measurement)
        {
            try
            {
                var extension = Path.GetExtension(sourceFile);
                GenerateFileName(measurement, extension);
                var directory = MeasureFileName(measurement);

                // While the name is taken, one more underscore is added, e.g. "X.ms", "X_.ms",
                // "X__.ms", so an import never overwrites an existing file.
                string addendum = "_";
                while (File.Exists(directory))
                {
                    GenerateFileName(measurement, extension, addendum);
                    directory = MeasureFileName(measurement);
                    addendum += "_";
                }

                // On any failure, including a missing source or the target test folder not
                // existing, the measurement leaves the tree and the error passes on.
                File.Copy(sourceFile, directory);
            }
            catch
            {
                measurement.Owner?.Members.Remove(measurement);
                throw;
            }
        }

        /// <summary>
        /// Builds the measurement list from the files in one test folder, chosen by extension.
        /// Extension matching is case-sensitive, so ".MS" files are skipped.
        /// </summary>
        private static ObservableCollection<Measurement> LoadMeasures(string path, TransTest owner)
        {
            var result = new ObservableCollection<Measurement>();

            var dirInfo = new DirectoryInfo(path);

            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                var directory = fileInfo.FullName;
                Measurement m = null;

                try
                {
                switch (fileInfo.Extension)
                {
                    case ".ms":
                        {
                            // The date comes from the file name when it has the 14-digit
                            // timestamp; otherwise the file's creation time is used.
                            var dt = ConvertStrToDT(fileInfo.Name.Remove(fileInfo.Name.Length - fileInfo.Extension.Length));
                            m = ConverterVelnezo6.Import(directory, dt == DateTime.MinValue ? fileInfo.CreationTime : dt);
                            if (m.Type != DataType.VelneZo6)
                            {
                                m = null;
                            }
                            break;
                        }
                    case ".msfr":
                        {
                            DataType type = ConverterTools.GetMeasureDataType(directory);
                            m = ConverterVelnezo6.ImportNew(directory);
                            break;
                        }
                    case ".xfra":
                        {
                            m = ConverterXFRA.Import(directory).Measurement;
                            if (m.Type != DataType.Import)
                            {
                                m = null;
                            }
                            break;
                        }
                    case ".xml":
                        {
                            // Description files share the .xml extension, so they are excluded by
                            // name before trying to parse them as IEC FRA measurements.
                            if (directory.IndexOf(TransFileName) == -1 && directory.IndexOf(TestFileName) == -1)
                            {
                                m = ConverterIECFra.Import(directory).Measurement;
                                if (m.Type != DataType.Import)
                                {
                                    m = null;
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
                }
                catch
                {
                    m = null;
                }

                if (m != null)
                {
                    // FileName is set to the name on disk, not regenerated, so later deletes and
                    // saves still find the file even if it has an added suffix.
                    m.FileName = fileInfo.Name;
                    m.Owner = owner;

                    result.Add(m);
                    m = null;
                }
            }

            return result;
        }

        #endregion Test Functions

        #region Load Functions

        /// <summary>
        /// Returns null when testinfo.xml is missing, malformed, or not version 1. Such folders are
        /// skipped silently, not reported.
        /// </summary>
        private static TransTest ParseTest(string path)
        {
            var testpath = path + TestFileName;
            if (!File.Exists(testpath))
            {
                return null;
            }
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(testpath);

                var xTest = xDoc.SelectSingleNode("/VelnezoAppData/TestInfo");
                if (xTest == null)
                {
                    throw new Exception("Wrong data format!");
                }

                var att = xTest.Attributes["version"];
                if (att == null)
                {
                    throw new Exception("Wrong data format!");
                }
                if (att.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }

                // Name and CreationTime are required: if either element is missing, the null
                // access throws and the whole test is rejected.
                var test = new TransTest
                {
                    Name = xTest["Name"].InnerText,
                    CreationTime = ConvertStrToDT(xTest["CreationTime"].InnerText)
                };

                if (xTest["TapPosition"] != null)
                {
                    test.TapPosition = xTest["TapPosition"].InnerText;
                }
                if (xTest["Description"] != null)
                {
                    test.Description = xTest["Description"].InnerText;
                }

                // Older files have no Test element; the template then stays unset and the test
                // still loads.
                try
                {
                    test.TestTemplate = TemplateEditor.GetTest(xTest.SelectSingleNode("Test"));
                }
                catch { } //старый вид файла

                test.Members = LoadMeasures(path, test);
                return test;
            }
            catch
            {
                return null;
            }
        }

        private static ObservableCollection<TransTest> LoadTests(string path, Transformer owner)
        {
            var result = new ObservableCollection<TransTest>();

            var dirInfo = new DirectoryInfo(path);

            foreach (DirectoryInfo directoryInfo in dirInfo.GetDirectories())
            {
                var test = ParseTest(directoryInfo.FullName);
                if (test != null)
                {
                    test.Folder = directoryInfo.Name;
                    // CreationTime falls back first to a timestamp in the folder name, then to the
                    // folder's creation time on disk.
                    if (test.CreationTime == DateTime.MinValue)
                    {
                        test.CreationTime = ConvertStrToDT(directoryInfo.Name);
                    }
                    if (test.CreationTime == DateTime.MinValue)
                    {
                        test.CreationTime = directoryInfo.CreationTime;
                    }
                    test.Owner = owner;
                    result.Add(test);
                }
            }
            return result;
        }

        private static Transformer LoadTrans(string path)
        {
            var testpath = path + TransFileName;
            if (!File.Exists(testpath))
            {
                return null;
            }
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(testpath);

                var xTrans = xDoc.SelectSingleNode("/VelnezoAppData/TransInfo");
                if (xTrans == null)
                {
                    throw new Exception("Wrong data format!");
                }

                var att = xTrans.Attributes["version"];
                if (att == null)
                {
                    throw new Exception("Wrong data format!");
                }
                if (att.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }

                var trans = new Transformer
                {
                    Manufacturer = xTrans["Manufacturer"].InnerText,
                    SerialNo = xTrans["SerialNo"].InnerText,
                    Year = xTrans["Year"].InnerText,
                    Location = xTrans["Location"].InnerText
                };

                // Tests are loaded only when a Type element exists; without one, the transformer
                // shows up with no tests even if test folders are present.
                if (xTrans["Type"] != null)
                {
                    trans.TransType = TemplateEditor.GetTransTemplate(xTrans["Type"].InnerText);
                    trans.Members = LoadTests(path, trans);
                }

                return trans;
            }
            catch
            {
                return null;
            }
        }

        public static void LoadTree()
        {
            Transformers.Clear();
            if (!string.IsNullOrEmpty(Properties.Settings.Default.WorkingDirectory))
            {
                var dirInfo = new DirectoryInfo(Properties.Settings.Default.WorkingDirectory);

                foreach (DirectoryInfo directoryInfo in dirInfo.GetDirectories())
                {
                    var trans = LoadTrans(directoryInfo.FullName);
                    if (trans != null)
                    {
                        // The display name always comes from the folder, not from the XML, so the
                        // name and TransPath stay consistent.
                        trans.Name = new DirectoryInfo(directoryInfo.FullName).Name;
                        Transformers.Add(trans);
                    }
                }
            }
        }

        #endregion Load Functions

        #region Save Functions

        private static void SaveTestInfo(TransTest test)
        {
            try
            {
                string directory = TestPath(test);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                directory += TestFileName;
                XDocument doc = new XDocument();
                XElement xML = new XElement("VelnezoAppData");
                XElement xTest = new XElement("TestInfo");
                xTest.Add(new XAttribute("version", "1"));
                xTest.Add(new XElement("Name", test.Name));
                xTest.Add(new XElement("CreationTime", test.CreationTime.ToString(DateStringFormat)));
                // A null TapPosition or Description passes these checks and is written as an empty
                // element. LoadTree then reads it back as an empty string.
                if (test.TapPosition != string.Empty)
                {
                    xTest.Add(new XElement("TapPosition", test.TapPosition));
                }
                if (test.Description != string.Empty)
                {
                    xTest.Add(new XElement("Description", test.Description));
                }
                if (test.TestTemplate != null)
                {
                    xTest.Add(TemplateEditor.GetXmlTest(test.TestTemplate));
                }

                xML.Add(xTest);
                doc.Add(xML);
                doc.Save(directory);
            }
            catch { }
        }

        private static void SaveTransInfo_New(Transformer trans)
        {
            try
            {
                var directory = TransPath(trans);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                directory += TransFileName;
                XDocument doc = new XDocument();
                XElement xML = new XElement("VelnezoAppData");
                XElement xTrans = new XElement("TransInfo");
                xTrans.Add(new XAttribute("version", "1"));
                xTrans.Add(new XElement("Manufacturer", trans.Manufacturer));
                xTrans.Add(new XElement("SerialNo", trans.SerialNo));
                xTrans.Add(new XElement("Year", trans.Year));
                xTrans.Add(new XElement("Location", trans.Location));
                if (trans.TransType != null)
                {
                    xTrans.Add(new XElement("Type", trans.TransType.Index));
                }

                xML.Add(xTrans);
                doc.Add(xML);
                doc.Save(directory);
            }
            catch { }
        }

        /// <summary>
        /// Writes transinfo.xml, creating the transformer folder first if needed. Errors are
        /// swallowed, so the caller never learns that a save failed.
        /// </summary>
        public static void SaveTransInfo(Transformer trans)
        {
            try
            {
                var directory = TransPath(trans);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                directory += TransFileName;
                XDocument doc = new XDocument();
                XElement xML = new XElement("VelnezoAppData");
                XElement xTrans = new XElement("TransInfo");
                xTrans.Add(new XAttribute("version", "1"));
                xTrans.Add(new XElement("Manufacturer", trans.Manufacturer));
                xTrans.Add(new XElement("SerialNo", trans.SerialNo));
                xTrans.Add(new XElement("Year", trans.Year));
                xTrans.Add(new XElement("Location", trans.Location));
                if (trans.TransType != null)
                {
                    xTrans.Add(new XElement("Type", trans.TransType.Index));
                }

                xML.Add(xTrans);
                doc.Add(xML);
                doc.Save(directory);
            }
            catch { }
        }

        #endregion Save Functions
    }

    public static class TreeViewExtensions
    {
        /// <summary>
        /// Sets the expansion of items recursively
        /// </summary>
        public static void SetExpansion(this System.Windows.Controls.TreeView treeView, bool isExpanded)
        {
            // The cast selects the private overload, so the call does not loop back into this
            // extension method.
            SetExpansion((System.Windows.Controls.ItemsControl)treeView, isExpanded);
        }

        private static void SetExpansion(
            System.Windows.Controls.ItemsControl parent,
            bool isExpanded)
        {
            var treeViewItem = parent as System.Windows.Controls.TreeViewItem;
            if (treeViewItem != null)
                treeViewItem.IsExpanded = isExpanded;
            if (!parent.HasItems)
                return;

            var treeViewItems = parent.Items.Cast<object>().Select(item => GetTreeViewItem(parent, item, isExpanded));
            foreach (var tvi in treeViewItems)
                if (tvi != null)
                    SetExpansion(tvi, isExpanded);
        }

        private static System.Windows.Controls.TreeViewItem GetTreeViewItem(
            System.Windows.Controls.ItemsControl parent,
            object item,
            bool isExpanded)
        {
            var treeViewItem = item as System.Windows.Controls.TreeViewItem;
            if (treeViewItem != null)
                return treeViewItem;
            var containerForItem = ContainerFromItem(parent, item);
            // Containers for collapsed or virtualised children may not exist yet. When expanding,
            // a layout pass generates them; when collapsing, missing containers are skipped.
            if (containerForItem == null & isExpanded)
            {
                parent.UpdateLayout();
                containerForItem = ContainerFromItem(parent, item);
            }
            return containerForItem;
        }

        private static System.Windows.Controls.TreeViewItem ContainerFromItem(
            System.Windows.Controls.ItemsControl parent,
            object item)
        {
            return (System.Windows.Controls.TreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(item);
        }
    }
}
