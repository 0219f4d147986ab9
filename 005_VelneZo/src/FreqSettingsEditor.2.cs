/*
 * Persists user-defined frequency settings to an XML file in the working directory. LoadFromFile
 * fills CorrelationAnalysis.FrequencySettings from the file and then subscribes to collection
 * changes. Each loaded or newly added entry, and its criteria, report property changes that set
 * IsChanged. SaveToFile writes only entries flagged IsUserSettings, and only when IsChanged is
 * set. LoadFromFile therefore has to run before editing starts, or later edits are not tracked.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VelneZo.Properties;

namespace VelneZo
{
    public static class FreqSettingsEditor
    {
        /// <summary>
        /// The file name is joined to Settings.Default.WorkingDirectory when both are built into a
        /// path.
        /// </summary>
        private static readonly string m_FileName = "VelnezoFreqSettings.xml";
        /// <summary>
        /// Set by the change handlers and by a failed load, and checked by SaveToFile.
        /// </summary>
        private static bool IsChanged = false;

        private static void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Subscribes the settings object and each criterion present at call time.
        /// </summary>
        private static void TrackChanges(this FrequencySettings settings)
        {
            settings.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            foreach (InterpretationCriteria criteria in settings.Criterias)
            {
                criteria.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            }
        }

        private static void FrequencySettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsChanged = true;

            if (e.NewItems != null)
            {
                // Each new item is cast to FrequencySettings to start tracking its property
                // changes.
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    (item as FrequencySettings).TrackChanges();
                }
            }
        }

        /// <summary>
        /// Updates an existing criterion chosen by deformation type and returns quietly if the
        /// settings have none for that type. An absent MinValue or MaxValue leaves the current
        /// value as it is. Commas are turned into dots before invariant parsing, so "1,5" and "1.5"
        /// both read as 1.5.
        /// </summary>
        private static void ChangeCriteria(XmlNode xnCriteria, FrequencySettings settings)
        {
            DeformationType dType = Utilities.ToEnum<DeformationType>(xnCriteria["Deformation"].InnerText);
            InterpretationCriteria criteria = settings.DeformationCriteria(dType);
            if (criteria == null)
            {
                return;
            }

            if (xnCriteria["MinValue"] != null)
            {
                criteria.MinValue = Convert.ToDouble(xnCriteria["MinValue"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture);
            }

            if (xnCriteria["MaxValue"] != null)
            {
                criteria.MaxValue = Convert.ToDouble(xnCriteria["MaxValue"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Name, Abbreviation, MinFreq and MaxFreq are required. A missing one throws, and
        /// LoadFromFile then skips that entry.
        /// </summary>
        private static FrequencySettings GetSettings(XmlNode xnSettings)
        {
            FrequencySettings settings = new FrequencySettings(
                xnSettings["Name"].InnerText,
                xnSettings["Abbreviation"].InnerText,
                Convert.ToDouble(xnSettings["MinFreq"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture),
                Convert.ToDouble(xnSettings["MaxFreq"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture),
                null, null, null, null, null, null, null, null)
            {
                // Loaded entries are flagged as user settings so that SaveToFile writes them back.
                IsUserSettings = true
            };

            XmlNodeList nodes = xnSettings.SelectNodes("Criterias/Criteria");
            foreach (XmlNode node in nodes)
            {
                // A malformed criterion is skipped on its own, without dropping the rest of the
                // entry.
                try
                {
                    ChangeCriteria(node, settings);
                }
                catch
                {
                }
            }

            // Tracking starts after the criteria are filled in, so loading them does not set
            // IsChanged.
            settings.TrackChanges();

            return settings;
        }

        public static void LoadFromFile()
        {
            // With no file name, it only hooks change tracking and loads nothing.
            if (m_FileName == string.Empty)
            {
                CorrelationAnalysis.FrequencySettings.CollectionChanged += new NotifyCollectionChangedEventHandler(FrequencySettings_CollectionChanged);
                return;
            }

            try
            {
                // Without a working directory, the bare file name resolves against the process's
                // current directory.
                string fileName = (Settings.Default.WorkingDirectory == string.Empty ? string.Empty : Settings.Default.WorkingDirectory + @"\") + m_FileName;
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNode appNode = doc.SelectSingleNode("/VelnezoAppData/FreqSettings");
                if (appNode == null)
                {
                    throw new Exception("Wrong data format!");
                }
                XmlAttribute version = appNode.Attributes["version"];
                if (version == null)
                {
                    throw new Exception("Wrong data format!");
                }
                if (version.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }

                XmlNodeList nodes = appNode.SelectNodes("Settings");
                // Each Settings child is added separately, and one bad entry does not stop the
                // others.
                foreach (XmlNode node in nodes)
                {
                    try
                    {
                        CorrelationAnalysis.FrequencySettings.Add(GetSettings(node));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // A missing or unreadable file, a wrong root or a version other than "1" restores
                // the defaults. IsChanged is set so the next SaveToFile writes a valid file.
                CorrelationAnalysis.DefaultFreqSettings();
                IsChanged = true;
            }

            // Subscribed only after loading, so the Add calls above do not set IsChanged.
            CorrelationAnalysis.FrequencySettings.CollectionChanged += new NotifyCollectionChangedEventHandler(FrequencySettings_CollectionChanged);
        }


        /// <summary>
        /// MinValue and MaxValue are written only when they have a value, matching ChangeCriteria,
        /// which leaves absent ones unchanged.
        /// </summary>
        private static XElement GetXmlCriteria(InterpretationCriteria criteria)
        {
            XElement xeCriteria = new XElement("Criteria");
            xeCriteria.Add(new XElement("Deformation", criteria.Deformation.Type));
            if (criteria.MinValue.HasValue)
            {
                // ToString uses the current culture and may write a decimal comma. Reading accepts
                // that because commas are replaced before parsing.
                xeCriteria.Add(new XElement("MinValue", criteria.MinValue.ToString()));
            }
            if (criteria.MaxValue.HasValue)
            {
                xeCriteria.Add(new XElement("MaxValue", criteria.MaxValue.ToString()));
            }

            return xeCriteria;
        }

        private static XElement GetXmlSettings(FrequencySettings settings)
        {
            XElement xeSettings = new XElement("Settings");

            xeSettings.Add(new XElement("Name", settings.Name));
            xeSettings.Add(new XElement("Abbreviation", settings.Abbreviation));
            xeSettings.Add(new XElement("MinFreq", settings.MinFreq.ToString()));
            // Frequencies are also written in the current culture and read back with the same
            // comma handling.
            xeSettings.Add(new XElement("MaxFreq", settings.MaxFreq.ToString()));

            XElement xeCriterias = new XElement("Criterias");
            foreach (InterpretationCriteria criteria in settings.Criterias)
            {
                xeCriterias.Add(GetXmlCriteria(criteria));
            }

            xeSettings.Add(xeCriterias);
            return xeSettings;
        }

        public static void SaveToFile()
        {
            // Does nothing unless something changed since start-up or a load failed.
            if (!IsChanged || m_FileName == string.Empty)
            {
                return;
            }

            try
            {
                string fileName = (Settings.Default.WorkingDirectory == string.Empty ? string.Empty : Settings.Default.WorkingDirectory + @"\") + m_FileName;

                XDocument xdDocument = new XDocument();
                XElement appNode = new XElement("VelnezoAppData");
                XElement xeFreqSettings = new XElement("FreqSettings");
                xeFreqSettings.Add(new XAttribute("version", "1"));

                // Built-in settings are not written, so the file holds only user entries.
                var userSettings = from x in CorrelationAnalysis.FrequencySettings
                                   where x.IsUserSettings == true
                                   select x;

                foreach (FrequencySettings settings in userSettings)
                {
                    xeFreqSettings.Add(GetXmlSettings(settings));
                }

                appNode.Add(xeFreqSettings);

                xdDocument.Add(appNode);
                // Overwrites the file. Any error is swallowed, and the settings are then left
                // unsaved with no notice.
                xdDocument.Save(fileName);

            }
            catch
            {
            }
        }
    }
}
