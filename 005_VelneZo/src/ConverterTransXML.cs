/*
 * Converts lists of transformer test templates to and from an XML file with XmlSerializer, using
 * XMLTransformerListFile, CommonTransformer and CmnTransTest as the on-disk shape. Export turns
 * enums into their names, phase lists into comma-separated text, image paths into bare file names
 * and the device into "LF" or "SFRA". Import reverses each step, rebuilds image paths under the
 * Images folder and replaces names with localized resource strings where the type is known. Both
 * directions share static fields: Import stores the file name and the default templates, which
 * version migration then hands to ExportXML to overwrite an older file with the defaults.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace VelneZo
{
    public class ConverterTransXML
    {
        #region SP fields

        /// <summary>
        /// Computed once, when the type is first used, from the working directory at that moment;
        /// the trailing backslash lets a bare file name be appended directly.
        /// </summary>
        private static string m_ImagePath = Directory.GetCurrentDirectory() + @"\Images\";
        public const string Extension = ".xml";
        /// <summary>
        /// Written into every exported file, and Import compares a file's version to this text
        /// exactly.
        /// </summary>
        public const string Version = "1.2";
        //Версия 1.0 - язык версии 7
        //Версия 1.1 - добавили язык версии 8
        //Версия 1.2 - обратная совместимость с версией 6 через указание устройства испытания

        private static string m_fileName = string.Empty;
        /// <summary>
        /// Holds the last exported list, or the list being built or returned by Import.
        /// </summary>
        private static ObservableCollection<TransTemplate> m_transTemplates = new ObservableCollection<TransTemplate>();
        /// <summary>
        /// Set only by Import and read by SolveVersionProblems, so migration uses the defaults from
        /// the latest Import call.
        /// </summary>
        private static ObservableCollection<TransTemplate> m_defaultTransTemplates = new ObservableCollection<TransTemplate>();
        
        #endregion

        #region SP methods
        /// <summary>
        /// Joins phase names with ", ", so two phases give "first, second"; an empty list gives an
        /// empty string, which ConvertStrToShortGnd turns back into an empty list.
        /// </summary>
        private static string ConvertShortGndToStr(ObservableCollection<TransPhaseID> phases)
        {
            string result = string.Empty;
            for (int i = 0; i < phases.Count; i++)
            {
                result += Enum.GetName(typeof(TransPhaseID), phases[i]);
                if (i != (phases.Count - 1)) result += ", ";
            }
            return result;
        }

        /// <summary>
        /// An empty string means no phases; any other text is split on commas and each piece parsed
        /// as a TransPhaseID name, so an unknown name makes Enum.Parse throw and the whole import
        /// fails.
        /// </summary>
        private static ObservableCollection<TransPhaseID> ConvertStrToShortGnd(string str)
        {
            ObservableCollection<TransPhaseID> result = new ObservableCollection<TransPhaseID>();
            if (str.Length == 0) return result;

            string[] vals = str.Split(',');
            foreach (string val in vals)
            {
                result.Add((TransPhaseID)Enum.Parse(typeof(TransPhaseID), val));
            }
            return result;
        }

        /// <summary>
        /// Stores the name and list in the shared fields, flattens every template and its tests
        /// into serializable objects, then writes them to the file.
        /// </summary>
        public static void ExportXML(string fileName, ObservableCollection<TransTemplate> transTemplates)
        {
            m_fileName = fileName;
            m_transTemplates = transTemplates;
            // CreateText below creates the file, or overwrites it if it exists.
            FileInfo myFile = new FileInfo(m_fileName);
            XMLTransformerListFile exportForm = new XMLTransformerListFile();
            
            //Задаём информацию в формате XML, что будем экспортировать
            exportForm.Version = Version;
            // Count is the number of tests written as text, next to the list itself.
            exportForm.Transformers = new List<CommonTransformer>();
            foreach (TransTemplate tt in m_transTemplates)
            {
                var transformer = new CommonTransformer()
                {
                    Type = Enum.GetName(typeof(TransTypeIndex), tt.Index),
                    Name = tt.Name,
                    ImgPath = Path.GetFileName(tt.ImgPath),  
                    TestsList = new CmnTransTests() 
                    { 
                        Tests = new List<CmnTransTest>(),
                        Count = tt.Tests.Count.ToString()
                    }
                };
                // Each test keeps its order; shorted and grounded phases become text lists.
                foreach (MeasureTestTemplate cg in tt.Tests)
                {
                    string grounded = ConvertShortGndToStr(cg.Grounded);
                    string shorted = ConvertShortGndToStr(cg.Shorted);

                    transformer.TestsList.Tests.Add(new CmnTransTest()
                    {
                        Input = Enum.GetName(typeof(TransPhaseID), cg.Input),
                        Output = Enum.GetName(typeof(TransPhaseID), cg.Output),
                        TestType = Enum.GetName(typeof(TestTypeIndex), cg.TestType),
                        ShortedList = shorted,
                        GroundedList = grounded,
                        IsNecessary = cg.IsNecessary ? "true" : "false",
                        Img = Path.GetFileName(cg.ImgPath), //IS_DEPRECATED!!
                        DeviceType = cg.DeviceType == VelnezoDevices.VelneZo7 ? "LF" : "SFRA", //compatibility with VelneZo 6
                        Name = cg.Name
                    });
                }
                exportForm.Transformers.Add(transformer);
            }

            // The writer is disposed by the using block, which flushes the XML to disk.
            using (StreamWriter sw = myFile.CreateText())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XMLTransformerListFile));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix mapped to an empty namespace keeps the serializer from adding
                // its default namespace declarations to the root element.
                ns.Add("", "");
                serializer.Serialize(sw, exportForm, ns);
            }
        }

        /// <summary>
        /// Files of version 1.0 or 1.1 are not read but overwritten in the current format with the
        /// default templates, so their contents are lost; any other version, including a missing
        /// one, returns false.
        /// </summary>
        private static bool SolveVersionProblems(XMLTransformerListFile importedFile)
        {
            switch(importedFile.Version)
            {
                case "1.0": //добавлена версия 7 и 8, все имена и изображения остались прежними
                case "1.1": //добавлена версия 6, локализация имен и изображений в файле
                    // Relies on m_fileName and m_defaultTransTemplates having been set by Import
                    // just before.
                    ExportXML(m_fileName, m_defaultTransTemplates);
                    return true;
                default: return false; //Не смогли обработать версию файла
            }
        }
        /// <summary>
        /// Gives the localized display name for known transformer types; for three-phase types it
        /// joins a base name, the winding letters and a lag text, so P3_W2_Dy1 yields the P3_W2
        /// resource, " D-Y ", then the Lag30 resource. Any type not listed keeps the name read from
        /// the file.
        /// </summary>
        private static string Localizator(TransTypeIndex typeIndex, string defaultName)
        {
            switch (typeIndex)
            {
                //-----------------------------------
                case TransTypeIndex.P1_AutoWithTertiary:
                    return Properties.Resources.Trans_P1_AutoWithTertiary;
                case TransTypeIndex.P1_AutoWithTertiary_NotForLoading:
                    return Properties.Resources.Trans_P1_AutoWithTertiary_NotForLoading;
                case TransTypeIndex.P1_AutoWithoutTertiary:
                    return Properties.Resources.Trans_P1_AutoWithoutTertiary;
                case TransTypeIndex.P1_W2:
                    return Properties.Resources.Trans_P1_W2;
                case TransTypeIndex.P1_W3:
                    return Properties.Resources.Trans_P1_W3;
                //-----------------------------------
                case TransTypeIndex.P3_AutoWithTertiary:
                    return Properties.Resources.Trans_P3_AutoWithTertiary;
                case TransTypeIndex.P3_AutoWithTertiary_NotForLoading:
                    return Properties.Resources.Trans_P3_AutoWithTertiary_NotForLoading;
                case TransTypeIndex.P3_AutoWithoutTertiary:
                    return Properties.Resources.Trans_P3_AutoWithoutTertiary;
                case TransTypeIndex.P3_W2_Dy1:
                    return Properties.Resources.Trans_P3_W2 + " D-Y " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W2_Yd11:
                    return Properties.Resources.Trans_P3_W2 + " Y-D " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W2_Dd0:
                    return Properties.Resources.Trans_P3_W2 + " D-D " + Properties.Resources.Trans_Lag0;
                case TransTypeIndex.P3_W2_Yy0:
                    return Properties.Resources.Trans_P3_W2 + " Y-Y " + Properties.Resources.Trans_Lag0;
                case TransTypeIndex.P3_W3_Dd0d0:
                    return Properties.Resources.Trans_P3_W3 + " D-D-D " + Properties.Resources.Trans_Lag0;
                case TransTypeIndex.P3_W3_Dd0y1:
                    return Properties.Resources.Trans_P3_W3 + " D-D-Y " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W3_Dy1d0:
                    return Properties.Resources.Trans_P3_W3 + " D-Y-D " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W3_Dy1y1:
                    return Properties.Resources.Trans_P3_W3 + " D-Y-Y " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W3_Yy0y0:
                    return Properties.Resources.Trans_P3_W3 + " Y-Y-Y " + Properties.Resources.Trans_Lag0;
                case TransTypeIndex.P3_W3_Yy0d11:
                    return Properties.Resources.Trans_P3_W3 + " Y-Y-D " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W3_Yd11y0:
                    return Properties.Resources.Trans_P3_W3 + " Y-D-Y " + Properties.Resources.Trans_Lag30;
                case TransTypeIndex.P3_W3_Yd11d11:
                    return Properties.Resources.Trans_P3_W3 + " Y-D-D " + Properties.Resources.Trans_Lag30;
                //-----------------------------------
                case TransTypeIndex.LF_PIN:
                    return Properties.Resources.Trans_As_SinglePin;
                case TransTypeIndex.LF_W2:
                    return Properties.Resources.Trans_W2_LF;
                case TransTypeIndex.LF_W3:
                    return Properties.Resources.Trans_W3_LF;
                //-----------------------------------
                default:
                    return defaultName;

            }
        }

        /// <summary>
        /// Only the LF_USER test type gets a resource name; every other test keeps its name from
        /// the file.
        /// </summary>
        private static string Localizator(TestTypeIndex testType, string defaultName)
        {
            if (testType == TestTypeIndex.LF_USER)
                return Properties.Resources.UserShema;
            else
                return defaultName;
        }

        /// <summary>
        /// Reads the file, then returns either the parsed templates or, for a migratable older
        /// version, the default collection itself rather than a copy.
        /// </summary>
        public static ObservableCollection<TransTemplate> Import(string fileName, ObservableCollection<TransTemplate> defaultTransTemplates)
        {
            m_fileName = fileName;
            // A fresh collection, so the caller's earlier exported list is not changed by this
            // import.
            m_transTemplates = new ObservableCollection<TransTemplate>();
            m_defaultTransTemplates = defaultTransTemplates;
            XMLTransformerListFile importedFile;

            using (StreamReader sr = new StreamReader(m_fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XMLTransformerListFile));
                // Событие, возникающее при обнаружении неизвестных элементов XML-файла.
                serializer.UnknownNode += new XmlNodeEventHandler(Serializer_UnknownNode);
                // Событие, возникающее, при обнаружении неизвестных атрибутов XML-файла.
                serializer.UnknownAttribute += new XmlAttributeEventHandler(Serializer_UnknownAttribute);
                // Unknown elements and attributes only reach the handlers below and do not stop
                // deserialization.
                importedFile = (XMLTransformerListFile)serializer.Deserialize(sr);
            }

            // Any difference in the version text, even in formatting, takes the migration path.
            if(importedFile.Version!= Version)
            {
                if (SolveVersionProblems(importedFile) == true)
                {
                    // The returned object is the same instance the caller passed as
                    // defaultTransTemplates.
                    m_transTemplates = m_defaultTransTemplates;
                }
                else
                {
                    // Raised for versions SolveVersionProblems does not accept.
                    throw new NotImplementedException("Can't migrate to new version");
                }
            }
            else
            {
                foreach (CommonTransformer tt in importedFile.Transformers)
                {
                    // The file stores only the image name, so the path is rebuilt under the Images
                    // folder.
                    string ImgPath = m_ImagePath + tt.ImgPath;
                    // An unknown type name makes Enum.Parse throw, ending the import with no
                    // partial result.
                    TransTypeIndex type = (TransTypeIndex)Enum.Parse(typeof(TransTypeIndex), tt.Type);

                    TransTemplate transformer = new TransTemplate(
                        type,
                        Localizator(type, tt.Name),
                        ImgPath)
                    { //For VelneZo 6 & old version support
                        Tests = new ObservableCollection<MeasureTestTemplate>()
                    };
                    
                    // Tests are read in file order and get their phase lists back from the
                    // comma-separated text.
                    foreach (CmnTransTest cg in tt.TestsList.Tests)
                    {
                        ObservableCollection<TransPhaseID> grounded = ConvertStrToShortGnd(cg.GroundedList);
                        ObservableCollection<TransPhaseID> shorted = ConvertStrToShortGnd(cg.ShortedList);
                        // Only the exact text "LF" maps to VelneZo7, and any other value, including
                        // a missing one, becomes VelneZo6. This mirrors the export, which writes
                        // "LF" for VelneZo7 and "SFRA" for every other device.
                        VelnezoDevices devType = cg.DeviceType == "LF" ? VelnezoDevices.VelneZo7 : VelnezoDevices.VelneZo6;

                        // The test type is parsed here to choose the name, and again below for the
                        // TestType property.
                        transformer.Tests.Add(new MeasureTestTemplate(devType, Localizator((TestTypeIndex)Enum.Parse(typeof(TestTypeIndex), cg.TestType), cg.Name))
                        {
                            Input = (TransPhaseID)Enum.Parse(typeof(TransPhaseID), cg.Input),
                            Output = (TransPhaseID)Enum.Parse(typeof(TransPhaseID), cg.Output),
                            TestType = (TestTypeIndex)Enum.Parse(typeof(TestTypeIndex), cg.TestType),
                            Shorted = shorted,
                            Grounded = grounded,
                            IsNecessary = cg.IsNecessary == "true" ? true : false,
                            ImgPath = m_ImagePath + cg.Img, //IS_DEPRECATED!!
                        });
                    }
                    // The template is added after all its tests, so a failure in any test leaves
                    // it out.
                    m_transTemplates.Add(transformer);
                }
            }

            // For a current-version file this is the new collection built above.
            return m_transTemplates;
        }

        // Обработка ошибок, возникающих при обнаружении неизвестного атрибута XML-файла.
        private static void Serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            // Writes the attribute name and value to the console; deserialization then goes on.
            System.Xml.XmlAttribute attr = e.Attr;
            Console.WriteLine("Unknown attribute " + attr.Name + "=´" + attr.Value + "´");
        }
        // Обработка ошибок, возникающих при обнаружении неизвестных элементов.
        private static void Serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            // Writes the node name and text to the console, tab-separated, and deserialization
            // goes on.
            Console.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
        }
        #endregion
    }
}
