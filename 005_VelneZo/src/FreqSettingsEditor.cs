/*
 * Keeps the user-defined frequency bands in CorrelationAnalysis.FrequencySettings persistent in an
 * XML file in the working directory. LoadFromFile appends the bands it reads and falls back to
 * DefaultFreqSettings when the file is missing or malformed. Only after that does it subscribe to
 * collection changes, so loading itself does not mark anything changed. A shared IsChanged flag is
 * set by handlers on the collection, on each band and on its criteria, and SaveToFile writes only
 * when it is set and only bands flagged IsUserSettings.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace VelneZo
{
    public static class FreqSettingsEditor
    {
        private static readonly string m_FileName = "VelnezoFreqSettings.xml";
        /// <summary>
        /// Set by any tracked change and by a failed load; SaveToFile skips writing while it is
        /// false.
        /// </summary>
        private static bool IsChanged = false;

        private static void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Bands added after LoadFromFile get this through the CollectionChanged handler; loaded
        /// bands call it directly because the collection handler is not yet attached at that point.
        /// </summary>
        private static void TrackChanges(this FrequencySettings settings)
        {
            settings.PropertyChanged += Item_PropertyChanged;
            foreach (var criteria in settings.Criterias)
            {
                criteria.PropertyChanged += Item_PropertyChanged;
            }
        }

        private static void FrequencySettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsChanged = true;
            // Removals carry no NewItems, but they still set the flag above.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as FrequencySettings).TrackChanges();
                }
            }
        }

        /// <summary>
        /// Numbers are written with the current culture and read with either decimal separator,
        /// so the file reads back under any number format.
        /// </summary>
        private static void ChangeCriteria(XmlNode xnCriteria, FrequencySettings settings)
        {
            // A missing Deformation element throws here, and GetSettings catches that and skips
            // the criterion. When no criterion is returned for the type, the node is ignored.
            var criteria = settings.DeformationCriteria(Utilities.ToEnum<DeformationType>(xnCriteria["Deformation"].InnerText));
            if (criteria == null)
                return;
            if (xnCriteria["MinValue"] != null)
            {
                // Replacing a comma with a point before the invariant parse reads "0,6" and "0.6"
                // alike as 0.6.
                criteria.MinValue = Convert.ToDouble(xnCriteria["MinValue"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            if (xnCriteria["MaxValue"] != null)
            {
                criteria.MaxValue = Convert.ToDouble(xnCriteria["MaxValue"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
        }

        private static FrequencySettings GetSettings(XmlNode xnSettings)
        {
            var settings = new FrequencySettings(xnSettings["Name"].InnerText, xnSettings["Abbreviation"].InnerText,
                Convert.ToDouble(xnSettings["MinFreq"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture),
                Convert.ToDouble(xnSettings["MaxFreq"].InnerText.Replace(',', '.'), CultureInfo.InvariantCulture))
            {
                // Bands read from the file are flagged as user bands so that SaveToFile writes
                // them back.
                IsUserSettings = true
            };
            // Each criterion is applied on its own, so a bad one leaves only that criterion at its
            // constructor value while the rest still load.
            foreach (XmlNode xnCriteria in xnSettings.SelectNodes("Criterias/Criteria"))
            {
                try
                {
                    ChangeCriteria(xnCriteria, settings);
                }
                catch
                { }
            }
            settings.TrackChanges();
            return settings;
        }

        public static void LoadFromFile()
        {
            if (m_FileName == String.Empty)
            {
                CorrelationAnalysis.FrequencySettings.CollectionChanged += FrequencySettings_CollectionChanged;
                return;
            }
            try
            {
                // An empty WorkingDirectory leaves a bare file name, which is resolved against the
                // process's current directory.
                var path = (Properties.Settings.Default.WorkingDirectory == String.Empty ? String.Empty : Properties.Settings.Default.WorkingDirectory + @"\") + m_FileName;
                XmlDocument xml = new XmlDocument();
                // A null resolver stops the document from fetching external resources such as DTDs
                // while loading.
                xml.XmlResolver = null;
                xml.Load(path);
                XmlNode xnRoot = xml.SelectSingleNode("/VelnezoAppData/FreqSettings");
                if (xnRoot == null)
                    throw new Exception("Wrong data format!");
                var xaVersion = xnRoot.Attributes["version"];
                if (xaVersion == null)
                    throw new Exception("Wrong data format!");

                // Only format version "1" is accepted; a wrong root, a missing attribute or
                // another version all fall through to the defaults below.
                if (xaVersion.Value != "1")
                    throw new Exception("Wrong data format!");

                foreach (XmlNode xnSettings in xnRoot.SelectNodes("Settings"))
                {
                    // A malformed Settings node is dropped alone without discarding the others.
                    try
                    {
                        CorrelationAnalysis.FrequencySettings.Add(GetSettings(xnSettings));
                    }
                    catch
                    { }
                }
            }
            catch
            {
                // Any failure to open or parse the file resets the collection to the three default
                // bands and sets the flag, so the next SaveToFile call goes ahead.
                CorrelationAnalysis.DefaultFreqSettings();
                IsChanged = true;
            }
            // Subscribed last so that the Adds made while loading do not set IsChanged.
            CorrelationAnalysis.FrequencySettings.CollectionChanged += FrequencySettings_CollectionChanged;
        }

        private static XElement GetXmlCriteria(InterpretationCriteria criteria)
        {
            var xeRoot = new XElement("Criteria");
            xeRoot.Add(new XElement("Deformation", criteria.Deformation.Type));
            if (criteria.MinValue.HasValue)
            {
                // Nullable bounds are written only when set, and ToString uses the current
                // culture, which ChangeCriteria's comma handling allows for on reading.
                xeRoot.Add(new XElement("MinValue", criteria.MinValue.ToString()));
            }
            if (criteria.MaxValue.HasValue)
            {
                xeRoot.Add(new XElement("MaxValue", criteria.MaxValue.ToString()));
            }
            return xeRoot;
        }

        private static XElement GetXmlSettings(FrequencySettings settings)
        {
            XElement xeRoot = new XElement("Settings");
            xeRoot.Add(new XElement("Name", settings.Name));
            xeRoot.Add(new XElement("Abbreviation", settings.Abbreviation));
            // Frequencies are written in the current culture; GetSettings reads them back with the
            // same comma-to-point conversion.
            xeRoot.Add(new XElement("MinFreq", settings.MinFreq.ToString()));
            xeRoot.Add(new XElement("MaxFreq", settings.MaxFreq.ToString()));

            XElement xeNode = new XElement("Criterias");
            foreach (var criteria in settings.Criterias)
            {
                xeNode.Add(GetXmlCriteria(criteria));
            }
            xeRoot.Add(xeNode);

            return xeRoot;
        }

        // Сохранение настроек анализатора
        public static void SaveToFile()
        {
            // Nothing is written unless a tracked change or a failed load has set the flag.
            if (!IsChanged)
                return;
            if (m_FileName == String.Empty)
            {
                return;
            }
            try
            {
                var path = (Properties.Settings.Default.WorkingDirectory == String.Empty ? String.Empty : Properties.Settings.Default.WorkingDirectory + @"\") + m_FileName;
                XDocument xml = new XDocument();
                XElement xeRoot = new XElement("VelnezoAppData");
                XElement xeNode = new XElement("FreqSettings");

                xeNode.Add(new XAttribute("version", "1"));

                // Only IsUserSettings bands are saved; all others are left out.
                foreach (var settings in CorrelationAnalysis.FrequencySettings.Where(arg => arg.IsUserSettings))
                {
                    xeNode.Add(GetXmlSettings(settings));
                }
                xeRoot.Add(xeNode);
                xml.Add(xeRoot);
                // Errors while saving are caught and ignored here, and the caller is not told.
                xml.Save(path);
            }
            catch
            { }
        }
    }
}
