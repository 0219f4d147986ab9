/*
 * Loads a per-culture catalogue of parameter descriptions (titles, types, groups, flags and enum
 * choices) from an XML file and answers lookups by parameter name. Deserialization fills each
 * culture's Parameters list, and FromFileOrDefaultAndIndex then builds that culture's Index
 * dictionary. Lookups depend on that step because the Index is not part of the XML.
 * InitFromBaseDirectory loads the file named by NAME from the entry assembly's folder into the
 * static Default. A lookup picks a culture by exact name, then by main language, then falls back
 * to a culture with no name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using netExtensionLib.Xml;

namespace netExtensionLib.Dataset
{
    public class MultipurposeDatasetInfo
    {

        public static void InitFromBaseDirectory()
        {
            var info = new FileInfo(Assembly.GetEntryAssembly().Location);
            Default = FromFileOrDefaultAndIndex(Path.Combine(info.Directory.FullName, MultipurposeDatasetInfo.NAME));
        }


        #region .: GLOBAL :.


        public static string GetBaseDir()
        {
            var info = new FileInfo(Assembly.GetEntryAssembly().Location);
            return info.Directory.FullName;
        }

        public static MultipurposeDatasetInfo Default { get; set; }


        public static MultipurposeDatasetInfo FromFileOrDefaultAndIndex(string path)
        {
            var info = FromFileOrDefault(path);

            foreach (var culture in info.Cultures)
            {
                // TryAdd keeps the first of several parameters that share a Name and ignores the
                // later ones.
                culture.Index.Clear();
                foreach (var param in culture.Parameters)
                    culture.Index.TryAdd(param.Name, param);
            }

            return info;
        }


        public static MultipurposeDatasetInfo FromFileOrDefault(string path)
        {
            try
            {
                // A missing file, or any exception while reading or deserializing, gives an empty
                // instance with no cultures, so every lookup on it returns null.
                return File.Exists(path) ? SerializationExtension.FileDeserializeAs<MultipurposeDatasetInfo>(path) : new MultipurposeDatasetInfo();
            }
            catch { return new MultipurposeDatasetInfo(); }
        }

        public const string NAME = "mps-parameter-info.xml";

        #endregion


        public List<MultipurposeDatasetCultire> Cultures { get; set; } = new List<MultipurposeDatasetCultire>();

        /// <summary>
        /// Getting infor by culture
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        public MultipurposeDatasetCultire ByCulture(string cultureMain, string culture = null)
        {
            // Example: cultureMain "ru" and culture "ru-RU" try "ru-RU", then "ru", then an entry
            // whose culture attribute is null or empty, and give null if none match. A null or
            // empty culture skips the first step.
            MultipurposeDatasetCultire result = null;

            if (!string.IsNullOrEmpty(culture))
                result = Cultures.FirstOrDefault(c => c.Culture == culture);

            // by main
            if (result == null)
                result = Cultures.FirstOrDefault(c => c.Culture == cultureMain);


            // by empty
            if (result == null)
                result = Cultures.FirstOrDefault(c => string.IsNullOrEmpty(c.Culture));

 
            return result;
        }

        public string GetTitle(string cultureMain, string culture, string name)
        {
            return GetInfo(cultureMain, culture, name)?.Title;
        }



        public MultipurposeDatasetParameterInfo GetInfo(string cultureMain, string culture, string name)
        {
            var cult = ByCulture(cultureMain, culture);
            // Only the Index is searched, so an instance loaded without FromFileOrDefaultAndIndex
            // finds no names.
            return cult != null && cult.Index.TryGetValue(name, out var data) ? data : null;
        }

        public string ByName(string name)
        {
            // Both the two-letter language and the full culture name come from the calling thread,
            // so the result depends on which thread asks.
            return GetTitle(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, 
                Thread.CurrentThread.CurrentCulture.Name, name);
        }

        public MultipurposeDatasetParameterInfo InfoByName(string name)
        {
            return GetInfo(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, 
                Thread.CurrentThread.CurrentCulture.Name, name);
        }
    }

    public class MultipurposeDatasetCultire
    {
        [XmlAttribute("culture")]
        public string Culture { get; set; }

        public List<MultipurposeDatasetParameterInfo> Parameters { get; set; } = new List<MultipurposeDatasetParameterInfo>();


        /// <summary>
        /// Filled from Parameters by FromFileOrDefaultAndIndex; not serialized.
        /// </summary>
        [XmlIgnore]
        public ConcurrentDictionary<string, MultipurposeDatasetParameterInfo> Index { get; } = new ConcurrentDictionary<string, MultipurposeDatasetParameterInfo>();
    }


    public class MultipurposeDatasetParameterInfo
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("type")]
        public byte Type { get; set; }

        [XmlAttribute("group")]
        public string Group { get; set; }

        [XmlAttribute("hidden")]
        public bool IsHidden { get; set; }


        [XmlAttribute("bit")]
        public bool IsBoolean { get; set; }

        [XmlAttribute("text")]
        public bool IsText { get; set; }


        [XmlAttribute("readonly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Reinterprets the stored byte as a DeviceDataType value with no range check.
        /// </summary>
        [XmlIgnore]
        public DeviceDataType ActualType => (DeviceDataType)Type;



        public List<MultipurposeDatasetEnum> Enum { get; set; } = new List<MultipurposeDatasetEnum>();

        [XmlIgnore]
        public bool IsEnum => Enum.Count > 0;


    }

    public class MultipurposeDatasetEnum
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }


}
