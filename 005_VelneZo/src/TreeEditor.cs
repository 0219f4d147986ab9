using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using VelneZo.Properties;

namespace VelneZo
{
    /// <summary>
    /// Tree editor
    /// </summary>
    public static class TreeEditor
    {
        #region Private methods

        /// <summary>
        /// Generate file name
        /// </summary>
        /// <param name="measurement">Measurement</param>
        /// <param name="extension">Extension for file</param>
        /// <param name="attr">Additional attributes</param>
        private static void GenerateFileName(Measurement measurement, string extension, string attr=null)
        {
            // Produces the 14-character timestamp, then the optional suffix, then the extension,
            // e.g. timestamp + "__" + ".xfra". The same timestamp format is what ConvertStrToDT
            // reads back.
            measurement.FileName = measurement.CreationTime.ToString(DateStringFormat) + (String.IsNullOrEmpty(attr) ? "" : attr) + extension; 
        }

        /// <summary>
        /// Return measure file name
        /// </summary>
        /// <param name="measurement">Measurement</param>
        /// <returns>Measure file name</returns>
        private static String MeasureFileName(Measurement measurement)
        {
            // Needs measurement.Owner set, and that test's Owner set, because the path is built
            // working directory \ transformer name \ test folder \ file name.
            return TestPath(measurement.Owner) + "\\" + measurement.FileName;
        }

        /// <summary>
        /// Return transformer path
        /// </summary>
        /// <param name="trans">Transformer</param>
        /// <returns>Transformer path</returns>
        public static string TransPath(Transformer trans)
        {
            // The transformer's folder is named after trans.Name, so a name change has to go with
            // a directory move (see RenameTrans).
            return Settings.Default.WorkingDirectory + "\\" + trans.Name;
        }

        /// <summary>
        /// Return test measurement directory path
        /// </summary>
        /// <param name="test">Test measurement directory name</param>
        /// <returns>Path of test </returns>
        public static string TestPath(TransTest test)
        {
            return TransPath(test.Owner) + "\\" + test.Folder;
        }


        /// <summary>
        /// Reads a DateStringFormat string: chars 0-3 year, 4-5 month, 6-7 day, 8-9 hour, 10-11
        /// minute, 12-13 second. Any other length, non-digits or an out-of-range part give
        /// DateTime.MinValue, which callers test as "not parsed".
        /// </summary>
        public static DateTime ConvertStrToDT(string str)
        {
            if (str.Length != 14)
                return DateTime.MinValue;

            string syear = "";
            string smonth = "";
            string sday = "";
            string shour = "";
            string sminute = "";
            string ssecond = "";

            for (int i = 0; i < 4; i++)
                syear += str[i].ToString();

            for (int i = 0; i < 2; i++)
                smonth += str[i + 4].ToString();

            for (int i = 0; i < 2; i++)
                sday += str[i + 6].ToString();

            for (int i = 0; i < 2; i++)
                shour += str[i + 8].ToString();

            for (int i = 0; i < 2; i++)
                sminute += str[i + 10].ToString();

            for (int i = 0; i < 2; i++)
                ssecond += str[i + 12].ToString();

            // Convert.ToInt32 throws on non-digits and the DateTime constructor throws on values
            // such as month 13. Both fall into the catch below.
            try
            {
                return new DateTime(Convert.ToInt32(syear),
                                    Convert.ToInt32(smonth),
                                    Convert.ToInt32(sday),
                                    Convert.ToInt32(shour),
                                    Convert.ToInt32(sminute),
                                    Convert.ToInt32(ssecond));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Test if trans name is exist in base
        /// </summary>
        /// <param name="name">Transformer name</param>
        /// <returns>True - exist, else - false</returns>
        public static bool TransNameIsExist(string name)
        {
            // Exact, case-sensitive comparison against the transformers already loaded in memory.
            return (from t in Transformers where t.Name==name select t).ToList().Count > 0;
        }

        /// <summary>
        /// Add transformer to collection
        /// </summary>
        /// <param name="trans">Transformer</param>
        public static void AddTrans(Transformer trans)
        {
            Transformers.Add(trans);
            // Writes transinfo.xml and creates the transformer folder if it is missing. Write
            // errors are swallowed inside SaveTransInfo, so a missing file afterwards takes the
            // transformer out again and is reported to the caller.
            SaveTransInfo(trans); // saving transformer if it's new
            if (!File.Exists(TransPath(trans) + TransFileName))
            {
                Transformers.Remove(trans);
                throw new IOException("Transformer data could not be saved: " + TransPath(trans));
            }
        }

        /// <summary>
        /// Rename transformer
        /// </summary>
        /// <param name="oldName">Old transformer name</param>
        /// <param name="newName">New transformer name</param>
        /// <returns>True if rename operation was success else new name was empty </returns>
        public static bool RenameTrans(string oldName, string newName)
        {
            try
            {
                // Only the folder moves. The Transformer object's Name is not changed here, and a
                // failure leaves both folder and object as they were.
                Directory.Move(Settings.Default.WorkingDirectory + "\\" + oldName, Settings.Default.WorkingDirectory + "\\" + newName);
                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message + " " + VelneZo.Properties.Resources.DirectoryIsBusy, VelneZo.Properties.Resources.Attention, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Delete specified transformer
        /// </summary>
        /// <param name="trans">Transformer</param>
        public static void DeleteTrans(Transformer trans)
        {
            try
            {
                // Removed from the tree first. If the recursive folder delete then throws, the
                // error is swallowed and the folder stays on disk.
                Transformers.Remove(trans);
                Directory.Delete(TransPath(trans), true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add new test
        /// </summary>
        /// <param name="transformer">Transformer</param>
        /// <param name="test">Test</param>
        public static void AddTest(Transformer transformer, TransTest test)
        {
            // Folder is the test name, "_" and the creation timestamp. "|" is replaced because it
            // cannot appear in a Windows path, "/" (from a short date) because it separates folders.
            test.Folder = (test.Name + "_" + test.CreationTime.ToString(DateStringFormat)).Replace("|", "_").Replace("/", "_");
            // Owner must be set before SaveTestInfo, because TestPath walks Owner to find the
            // transformer folder.
            test.Owner = transformer;
            transformer.Members.Add(test);
            try
            {
                // A failed save is ignored, so the test stays in the tree even when nothing was
                // written.
                SaveTestInfo(test);
            }
            catch
            { }
        }

        /// <summary>
        /// Delete specified test
        /// </summary>
        /// <param name="test">Test</param>
        public static void DeleteTest(TransTest test)
        {
            try
            {
                test.Owner.Members.Remove(test);
                Directory.Delete(TestPath(test), true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add new measurement to specified test
        /// </summary>
        /// <param name="test">Test</param>
        /// <param name="measurement">Measurement</param>
        public static void AddMeasure(TransTest test, Measurement measurement)
        {
            // Only links the measurement into the tree and marks it checked. No file is written
            // here.
            measurement.Owner = test;
            test.Members.Add(measurement);
            ItemHelper.SetIsChecked(measurement, true);
        }

        /// <summary>
        /// Delete specified measurement
        /// </summary>
        /// <param name="measurement">Measurement</param>
        public static void DeleteMeasure(Measurement measurement)
        {
            try
            {
                measurement.Owner.Members.Remove(measurement);
                string extension = string.Empty;

                // Only these types map to a file extension. For any other type the entry leaves
                // the tree but no file is deleted. The file deleted is always Owner folder +
                // FileName, whatever the extension.
                if (measurement.Type == DataType.VelneZo6 || measurement.Type == DataType.VelneZo7)
                    extension = ".ms";
                else if (measurement.Type == DataType.Import)
                    extension = ".xfra";

                // если это тип, на который есть файл конвертации в отчет
                if (extension != string.Empty)
                {
                    File.Delete(MeasureFileName(measurement));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Save measurement
        /// </summary>
        /// <param name="measurement">Measurement</param>
        public static void SaveVelnezoMeasure(Measurement measurement)
        {
            // Only VelneZo6 and VelneZo7 are written. Every other type returns without touching disk.
            switch (measurement.Type)
            {
                case DataType.VelneZo6:
                    break;

                case DataType.VelneZo7:
                    if (measurement.Data is Velnezo7Measure)
                    { // Подсчет CRC и запись в заголовок
                        (measurement.Data as Velnezo7Measure).header.CRC = 0; // Очистка чексуммы
                        (measurement.Data as Velnezo7Measure).header.CRC = Utilities.CRC_Jalvarel(ConverterVelnezo6.ConvertToBytes(measurement), (measurement.Data as Velnezo7Measure).header.Lenght());
                    }
                    break;

                default:
                    return;
            }
            // The file name is regenerated from CreationTime, and the file always gets ".msfr",
            // the extension LoadMeasures reads back through ImportNew.
            GenerateFileName(measurement, ".msfr");
            ConverterVelnezo6.ExportNew(MeasureFileName(measurement), measurement);
        }

        /// <summary>
        /// Copy measurement file from source directory to current measurement path
        /// </summary>
        /// <param name="sourceFile">Source file path</param>
        /// <param name="measurement">Current measurement</param>
        public static void ImportMeasureFile(string sourceFile, Measurement measurement)
        {
            try
            {
                string extension = Path.GetExtension(sourceFile);
                GenerateFileName(measurement, extension);
                string destFile = MeasureFileName(measurement);
                string add = "_";
                // Adds one more "_" per collision until the name is free: "", "_", "__", and so
                // on. If the copy below fails, the measurement leaves the tree and the error
                // passes on.
                while (File.Exists(destFile))
                {
                    GenerateFileName(measurement, extension, add);
                    destFile = MeasureFileName(measurement);
                    add += "_";
                }

                File.Copy(sourceFile, destFile);
            }
            catch
            {
                measurement.Owner?.Members.Remove(measurement);
                throw;
            }
        }

        /// <summary>
        /// Get list of measurements
        /// </summary>
        /// <param name="path">Measurement path</param>
        /// <returns>List of measurements</returns>
        private static ObservableCollection<Measurement> LoadMeasures(string path, TransTest owner)
        {
            var measures = new ObservableCollection<Measurement>();
            // Each file's extension picks its importer. Extensions not listed are skipped, and the
            // match is case-sensitive.
            foreach (string file in Directory.GetFiles(path))
            {
                Measurement measurement = null;

                try
                {
                switch (Path.GetExtension(file))
                {
                    case ".ms":
                        // The name without its extension is parsed as a timestamp. If that fails,
                        // the file's creation time is used instead.
                        DateTime dateTime = ConvertStrToDT(Path.GetFileName(file).Remove(Path.GetFileName(file).Length - Path.GetExtension(file).Length)); // Try parse date time from file name 
                        measurement =  dateTime == DateTime.MinValue ? ConverterVelnezo6.Import(file, File.GetCreationTime(file)) : ConverterVelnezo6.Import(file, dateTime);
                        
                        if (measurement.Type != DataType.VelneZo6)
                            measurement = null;
                        break;

                    case ".msfr":
                        DataType type = ConverterTools.GetMeasureDataType(file);
                        measurement = ConverterVelnezo6.ImportNew(file);
                        break;

                    case ".xfra":
                        measurement = ConverterXFRA.Import(file).Measurement;
                        if (measurement.Type != DataType.Import)
                            measurement = null;
                        break;

                    case ".xml": // IEC
                        // Full-path substring check, so the folder's own transinfo.xml and
                        // testinfo.xml are not imported as IEC measurements.
                        if (file.IndexOf(TransFileName) == -1 && file.IndexOf(TestFileName) == -1)
                        {
                            measurement = ConverterIECFra.Import(file).Measurement;

                            if(measurement.Type != DataType.Import)
                                measurement = null;
                        }
                        break;
                }
                }
                catch
                {
                    measurement = null;
                }

                if (measurement != null)
                {
                    // The on-disk name overrides whatever the importer set, so later deletes and
                    // saves point to the real file.
                    measurement.FileName = Path.GetFileName(file);
                    measurement.Owner = owner;
                    measures.Add(measurement);
                }
            }
            return measures;
        }

        /// <summary>
        /// Get test by specified path
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns>Test or null if it is not a test</returns>
        private static TransTest ParseTest(string path)
        {
            // TestFileName starts with a backslash, so path must not end with one.
            string fileXml = path + TestFileName;
            if (!File.Exists(fileXml))
                return null;

            try
            {
                var document = new XmlDocument();
                document.Load(fileXml);
                XmlNode mTestInfoNode = document.SelectSingleNode(@"/VelnezoAppData/TestInfo");
                if (mTestInfoNode == null)
                    throw new Exception("Wrong data format!");

                XmlAttribute vAttributeNode = mTestInfoNode.Attributes["version"];
                if (vAttributeNode == null)
                    throw new Exception("Wrong data format!");

                // Only version "1" is accepted. Any other value, a wrong root, a missing Name or a
                // missing CreationTime element makes the whole folder count as "not a test".
                if (vAttributeNode.Value != "1")
                    throw new Exception("Wrong data format!");

                var test = new TransTest
                {
                    Name = mTestInfoNode["Name"].InnerText,
                    CreationTime = ConvertStrToDT(mTestInfoNode["CreationTime"].InnerText),
                };

                if (mTestInfoNode["TapPosition"] != null)
                    test.TapPosition = mTestInfoNode["TapPosition"].InnerText;

                if (mTestInfoNode["Description"] != null)
                    test.Description = mTestInfoNode["Description"].InnerText;

                try
                {
                    // A template that cannot be read does not reject the test. TestTemplate just
                    // stays unset, and the test sorts into the undefined group.
                    test.TestTemplate = TemplateEditor.GetTest(mTestInfoNode.SelectSingleNode("Test"));
                }
                catch
                {
                }
                test.Members = LoadMeasures(path, test);
                return test;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get tests collection
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="owner">Owner transformer</param>
        /// <returns>Test collection</returns>
        private static ObservableCollection<TransTest> LoadTests(string path, Transformer owner)
        {
            var tests = new ObservableCollection<TransTest>();
            foreach (var info in new DirectoryInfo(path).GetDirectories())
            {
                TransTest test = ParseTest(info.FullName);
                if (test != null)
                {
                    // Folder always comes from the real directory name, so paths stay right even
                    // if the XML name differs.
                    test.Folder = info.Name;

                    if (test.CreationTime == DateTime.MinValue)
                        test.CreationTime = ConvertStrToDT(info.Name);
                    if (test.CreationTime == DateTime.MinValue)
                        test.CreationTime = info.CreationTime;

                    test.Owner = owner;
                    tests.Add(test);
                }
            }

            // Final order: tests with a VelneZo6 template, then tests with any other template, then
            // tests without a template. Each group is sorted with the current TestComparator sort
            // type.
            List<TransTest> hrTest = new List<TransTest>();
            List<TransTest> lrTest = new List<TransTest>();
            List<TransTest> undefined = new List<TransTest>();

            for (int i = 0; i < tests.Count; i++)
            {
                if (tests[i].TestTemplate != null)
                {
                    if (tests[i].TestTemplate.DeviceType == VelnezoDevices.VelneZo6)
                    {
                        hrTest.Add(tests[i]);
                    }
                    else
                    {
                        lrTest.Add(tests[i]);
                    }
                }
                else
                {
                    undefined.Add(tests[i]);
                }
            }
            hrTest.Sort(TestComparator);
            lrTest.Sort(TestComparator);
            undefined.Sort(TestComparator);
            tests.Clear();
            tests = new ObservableCollection<TransTest>(hrTest.Concat(lrTest).Concat(undefined));

            return tests;
        }

        /// <summary>
        /// Get transformer by path
        /// </summary>
        /// <param name="path">Transformer path</param>
        /// <returns>Transformer or null 0 if path is not a transformer</returns>
        private static Transformer LoadTrans(string path)
        {
            // Missing transinfo.xml, a wrong root or version, or a missing Manufacturer, SerialNo,
            // Year or Location element all return null.
            string fileXml = path + TransFileName;
            if (!File.Exists(fileXml))
                return null;
            try
            {
                var document = new XmlDocument();
                document.Load(fileXml);
                XmlNode mTransInfoNode = document.SelectSingleNode(@"/VelnezoAppData/TransInfo");
                if (mTransInfoNode == null)
                    throw new Exception("Wrong data format!");

                XmlAttribute vAttributeNode = mTransInfoNode.Attributes["version"];
                if (vAttributeNode == null)
                    throw new Exception("Wrong data format!");

                if(vAttributeNode.Value != "1")
                    throw new Exception("Wrong data format!");

                var trans = new Transformer()
                {
                    Manufacturer = mTransInfoNode["Manufacturer"].InnerText,
                    SerialNo = mTransInfoNode["SerialNo"].InnerText,
                    Year = mTransInfoNode["Year"].InnerText,
                    Location = mTransInfoNode["Location"].InnerText,
                };
                // Tests are loaded only when a Type element exists. Otherwise Members keeps
                // whatever the Transformer constructor gives it.
                if (mTransInfoNode["Type"] != null)
                {
                    trans.TransType = TemplateEditor.GetTransTemplate(mTransInfoNode["Type"].InnerText);
                    trans.Members = LoadTests(path, trans);
                }
                // Name is not stored in the XML. LoadTree sets it from the folder name.
                return trans;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Load list of directories
        /// </summary>
        public static void LoadTree()
        {
            // Cleared first, so an empty WorkingDirectory setting leaves an empty tree. Subfolders
            // without a readable transinfo.xml are skipped.
            Transformers.Clear();
            if (!String.IsNullOrEmpty(Settings.Default.WorkingDirectory))
            {
                var dirInfo = new DirectoryInfo(Settings.Default.WorkingDirectory);
                foreach (var di in dirInfo.GetDirectories())
                {
                    Transformer trans = LoadTrans(di.FullName);
                    if (trans != null)
                    {
                        trans.Name = di.Name;
                        Transformers.Add(trans);
                    }
                }
            }
        }
        #endregion

        #region Sort tests methods

        /// <summary>
        /// Tests comparator
        /// </summary>
        private static TestsComparator TestComparator = new TestsComparator();
        private static DeviceTestsComparator DeviceTestsComparator = new DeviceTestsComparator();
        #endregion

        public static void SetShemaSortType(TestSortType sortType)
        {
            // The comparator is shared and only used while LoadTests runs, so a new sort type
            // shows up on the next load.
            TestComparator.sortType = sortType;
        }

        #region Constants

        /// <summary>
        /// Path to file of transInfo
        /// </summary>
        public const string TransFileName = @"\transinfo.xml";

        /// <summary>
        /// Path to file of testInfo
        /// </summary>
        private const string TestFileName = @"\testinfo.xml";
        #endregion

        #region Saving method

        /// <summary>
        /// Save test info
        /// </summary>
        /// <param name="test">Test</param>
        public static void SaveTestInfo(TransTest test)
        {
            try
            {
                string path = TestPath(test);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The layout must match what ParseTest expects: VelnezoAppData/TestInfo with version
                // "1", and CreationTime in DateStringFormat.
                var document = new XDocument();
                var velnezoNode = new XElement("VelnezoAppData");
                var testNode = new XElement("TestInfo");

                testNode.Add(new XAttribute("version", "1"));
                testNode.Add(new XElement("Name", test.Name));
                testNode.Add(new XElement("CreationTime", test.CreationTime.ToString(DateStringFormat)));
                if (test.TapPosition != string.Empty)
                    testNode.Add(new XElement("TapPosition", test.TapPosition));
                if (test.Description != String.Empty)
                    testNode.Add(new XElement("Description", test.Description));

                if (test.TestTemplate != null)
                {
                    testNode.Add(TemplateEditor.GetXmlTest(test.TestTemplate));
                }

                velnezoNode.Add(testNode);
                document.Add(velnezoNode);
                document.Save(path + TestFileName);
            }
            catch
            {

            }
        }

        private static void SaveTransInfo_New(Transformer trans)
        {
            try
            {
                string path = TransPath(trans);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var document = new XDocument();
                var velnezoNode = new XElement("VelnezoAppData");
                var transNode = new XElement("TransInfo");

                transNode.Add(new XAttribute("version", "1"));
                transNode.Add(new XElement("Manufacturer", trans.Manufacturer));
                transNode.Add(new XElement("SerialNo", trans.SerialNo));
                transNode.Add(new XElement("Year", trans.Year));
                transNode.Add(new XElement("Location", trans.Location));
                if (trans.TransType != null)
                    transNode.Add(new XElement("Type", trans.TransType.Index));

                velnezoNode.Add(transNode);
                document.Add(velnezoNode);
                document.Save(path + TransFileName);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Save transformer info
        /// </summary>
        /// <param name="trans">Transformer</param>
        public static void SaveTransInfo(Transformer trans)
        {
            try
            {
                string path = TransPath(trans);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var document = new XDocument();
                var velnezoNode = new XElement("VelnezoAppData");
                var transNode = new XElement("TransInfo");

                // The layout must match LoadTrans: VelnezoAppData/TransInfo with version "1". Name
                // is not written because it comes from the folder name.
                transNode.Add(new XAttribute("version", "1"));
                transNode.Add(new XElement("Manufacturer", trans.Manufacturer));
                transNode.Add(new XElement("SerialNo", trans.SerialNo));
                transNode.Add(new XElement("Year", trans.Year));
                transNode.Add(new XElement("Location", trans.Location));
                if (trans.TransType != null)
                    transNode.Add(new XElement("Type", trans.TransType.Index));

                velnezoNode.Add(transNode);
                document.Add(velnezoNode);
                document.Save(path + TransFileName);
            }
            catch
            {

            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Date string format
        /// </summary>
        public const string DateStringFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// Transformers in base directory
        /// </summary>
        public static ObservableCollection<Transformer> Transformers = new ObservableCollection<Transformer>();
        #endregion
    }
}
