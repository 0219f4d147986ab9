/*
 * Reads and writes a frequency-response measurement as XML. The XML* classes mirror the element
 * tree: ExportXML fills them and runs XmlSerializer, and Import deserializes into them. Export
 * writes a similar layout by hand with string concatenation, without the DETC,
 * TransformerTemperature, FluidFilled and LenghtOfUnshieldedConnection elements. Both exports read
 * the owning test through null-conditional chains, so a measurement without an owner still gives a
 * file with empty fields. Import turns the Date and Time text into a DateTime and the Point
 * attributes into MeasurePoint values, and returns them in a ResultXFRA tagged DataType.Import.
 * ConverterTools looks at a different XML layout, rooted at VelnezoAppData, to choose a device
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using JalvaRel;

namespace VelneZo
{
    /// <summary>
    /// All values are kept as text. When this code writes them, Date is yyyy-MM-dd and Time is
    /// hours, a literal 'h', then minutes. Import splits both strings back into numbers.
    /// </summary>
    [XmlRoot("Transformer")]
    public class XMLTransformer
    {
        [XmlAttribute("identifier")]
        public string identifier { get; set; }

        [XmlElement("Date")]
        public string Date { get; set; }
        [XmlElement("Time")]
        public string Time { get; set; }
        [XmlElement("Manufacturer")]
        public string Manufacturer { get; set; }
        [XmlElement("SerialNumber")]
        public string SerialNumber { get; set; }
    }
    /// <summary>
    /// Serialized as a single element with three attributes and no content.
    /// </summary>
    [XmlRoot("MeasuringEquipment")]
    public class XMLMeasuringEquipment
    {
        [XmlAttribute("manufacturer")]
        public string manufacturer { get; set; }
        [XmlAttribute("instrument")]
        public string instrument { get; set; }
        [XmlAttribute("serial")]
        public string serial { get; set; }
    }
    /// <summary>
    /// The unit goes in an attribute and the number in the element text, so the output looks like
    /// &lt;PeakVoltage unit="V"&gt;0&lt;/PeakVoltage&gt;.
    /// </summary>
    [XmlRoot("PeakVoltage")]
    public class XMLPeakVoltage
    {
        [XmlAttribute("unit")]
        public string unit { get; set; }
        [XmlText]
        public string voltage { get; set; }
    }
    /// <summary>
    /// Both exports put "NONE" in the from attribute and the tap position in the element text.
    /// </summary>
    [XmlRoot("OLTC")]
    public class XMLOLTC
    {
        [XmlAttribute("from")]
        public string from { get; set; }
        [XmlText]
        public string to { get; set; }
    }
    [XmlRoot("TransformerTemperature")]
    public class XMLTransformerTemperature
    {
        [XmlAttribute("unit")]
        public string unit { get; set; }
        [XmlText]
        public string value { get; set; }
    }
    /// <summary>
    /// XmlSerializer matches element names exactly, so this spelling must stay as it is in the
    /// files being read. Changing the string here would stop existing files from mapping onto this
    /// class.
    /// </summary>
    [XmlRoot("LenghtOfUnshieldedConnection")]
    public class XMLLenghtOfUnshieldedConnection
    {
        [XmlAttribute("unit")]
        public string unit { get; set; }
        [XmlText]
        public string value { get; set; }
    }
    [XmlRoot("MeasurementSetup")]
    public class XMLMeasurementSetup
    {
        [XmlElement("MeasuringEquipment")]
        public XMLMeasuringEquipment MeasuringEquipment { get; set; }
        [XmlElement("PeakVoltage")]
        public XMLPeakVoltage PeakVoltage { get; set; }
        [XmlElement("ReferenceTerminal")]
        public string ReferenceTerminal { get; set; }
        [XmlElement("ResponseTerminal")]
        public string ResponseTerminal { get; set; }
        [XmlElement("ConnectedTerminals")]
        public string ConnectedTerminals { get; set; }
        [XmlElement("EarthedTerminals")]
        public string EarthedTerminals { get; set; }
        [XmlElement("OLTC")]
        public XMLOLTC OLTC { get; set; }
        /// <summary>
        /// The serializer uses the attribute's name, so this property reads and writes the DETC
        /// element even though the property is named DECT.
        /// </summary>
        [XmlElement("DETC")]
        public string DECT { get; set; }
        [XmlElement("TransformerTemperature")]
        public XMLTransformerTemperature TransformerTemperature { get; set; }
        [XmlElement("FluidFilled")]
        public string FluidFilled { get; set; }
        [XmlElement("LenghtOfUnshieldedConnection")]
        public XMLLenghtOfUnshieldedConnection LenghtOfUnshieldedConnection { get; set; }
        [XmlElement("Comments")]
        public string Comments { get; set; }
    }
    /// <summary>
    /// All three numbers stay as strings. Import parses them and accepts either a comma or a dot as
    /// the decimal separator.
    /// </summary>
    [XmlRoot("MeasurePoint")]
    public class XMLMeasurePoint
    {
        [XmlAttribute("frequency")]
        public string frequency { get; set; }
        [XmlAttribute("amplitude")]
        public string amplitude { get; set; }
        [XmlAttribute("phase")]
        public string phase { get; set; }
    }
    [XmlRoot("MeasurementResult")]
    public class XMLMeasurementResult
    {
        /// <summary>
        /// XmlElement on a list writes each item as a repeated &lt;Point&gt; directly under
        /// MeasurementResult, with no wrapping element.
        /// </summary>
        [XmlElement("Point")]
        public List<XMLMeasurePoint> Point { get; set; }
    }
    /// <summary>
    /// Root type handed to XmlSerializer in ExportXML and Import.
    /// </summary>
    [XmlRoot("IECFraFile")]
    public class IECFraFile
    {
        [XmlAttribute("version")]
        public string version { get; set; }
        [XmlElement("Transformer")]
        public XMLTransformer Transformer { get; set; }
        [XmlElement("MeasurementSetup")]
        public XMLMeasurementSetup MeasurementSetup { get; set; }
        [XmlElement("MeasurementResult")]
        public XMLMeasurementResult MeasurementResult { get; set; }
    }
    public class ConverterIECFra
    {
        /// <summary>
        /// Reads the application setting on every access and casts it to TestNameTypeIndex. The
        /// value controls how terminal and measurement names are written into the setup elements.
        /// </summary>
        private static TestNameTypeIndex DefaultLabeling
        {
            get
            {
                return (TestNameTypeIndex)Properties.Settings.Default.DefaultLabeling;
            }
        }
        /// <summary>
        /// Appears only in the version attribute. Import does not check it.
        /// </summary>
        public const string Extension = ".xml";
        public const string Version = "1.0";

        /// <summary>
        /// Writes the file line by line. Values are concatenated straight into the markup, and a
        /// null from a ?. chain becomes an empty string, so a missing owner gives empty elements
        /// rather than an exception.
        /// </summary>
        public static void Export(string fileName, Measurement measurement)
        {
            TransTest T = measurement.Owner;
            double U = 0;
            FileInfo fi = new FileInfo(fileName);

            // Only VelneZo6 data supplies a voltage; every other type writes a peak voltage of 0.
            // The instrument is written as VelneZo6 either way.
            if (measurement.Type == DataType.VelneZo6)
            {
                // When Type is VelneZo6, Data is cast directly to Velnezo6Measure, and the peak
                // voltage is taken from the header command.
                U = ((Velnezo6Measure)measurement.Data).header.Command.Voltage;
            }

            using (StreamWriter sw = fi.CreateText())
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sw.WriteLine("<IECFraFile version = \"" + Version + "\">");
                sw.WriteLine("<Transformer identifier=\"" + T?.Name + "\">");
                sw.WriteLine("<Date>" + measurement.CreationTime.ToString("yyyy-MM-dd") + "</Date>");
                // A creation time of 14:05 is written as "14h05". Import splits on 'h' to read it
                // back.
                sw.WriteLine("<Time>" + measurement.CreationTime.ToString("HH") + "h" + measurement.CreationTime.ToString("mm") + "</Time>");
                sw.WriteLine("<Manufacturer>" + T?.Owner?.Manufacturer + "</Manufacturer>");
                sw.WriteLine("<SerialNumber>" + T?.Owner?.SerialNo + "</SerialNumber>");
                sw.WriteLine("</Transformer >");
                sw.WriteLine("<MeasurementSetup>");

                sw.WriteLine("<MeasuringEquipment manufacturer = \"Jalvarel\" instrument = \"VelneZo6\" serial = \"NO\"/>");
                // The en-US culture keeps a dot as the decimal separator whatever the machine
                // locale is, so 2.5 never comes out as "2,5".
                sw.WriteLine("<PeakVoltage unit=\"V\" >" + U.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "</PeakVoltage>");
                sw.WriteLine("<ReferenceTerminal>" + T?.TestTemplate?.InputToString(DefaultLabeling) + "</ReferenceTerminal>");
                sw.WriteLine("<ResponseTerminal>" + T?.TestTemplate?.OutputToString(DefaultLabeling) + "</ResponseTerminal>");
                sw.WriteLine("<ConnectedTerminals>" + T?.TestTemplate?.GetShortedTerminals(DefaultLabeling) + "</ConnectedTerminals>");
                sw.WriteLine("<EarthedTerminals>" + T?.TestTemplate?.GetGroundedTerminals(DefaultLabeling) + "</EarthedTerminals>");
                sw.WriteLine("<OLTC from=\"NONE\">" + T?.TapPosition + "</OLTC>");
                sw.WriteLine("<Comments>" + T?.Description + "</Comments>");
                sw.WriteLine("</MeasurementSetup>");
                sw.WriteLine("<MeasurementResult>");

                // Writes one Point per signal entry, in the order GetSignal returns them, with a
                // tab between the attributes.
                foreach (MeasurePoint oneMeasuringDot in measurement.GetSignal())
                {
                    sw.WriteLine("<Point frequency=\"" + oneMeasuringDot.Freq.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\"" +
                        "\tamplitude=\"" + oneMeasuringDot.Ampl.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\"" +
                        "\tphase=\"" + oneMeasuringDot.Phase.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\"/>");
                }
                sw.WriteLine("</MeasurementResult>");
                sw.WriteLine("</IECFraFile>");
            }
        }

        /// <summary>
        /// Builds the object tree and lets XmlSerializer write it. Unlike Export, this writes the
        /// DETC, temperature, fluid and cable-length elements, with empty values.
        /// </summary>
        public static void ExportXML(string fileName, Measurement measurement)
        {
            TransTest T = measurement.Owner;
            double U = 0;
            FileInfo fi = new FileInfo(fileName);
            IECFraFile obj = new IECFraFile();

            if (measurement.Type == DataType.VelneZo6)
            {
                U = ((Velnezo6Measure)measurement.Data).header.Command.Voltage;
            }

            obj.version = Version;
            obj.Transformer = new XMLTransformer();
            // A non-null TestTemplate implies T is not null. With a template, the identifier is
            // the template's measurement name. Otherwise it is the test name, or null when there
            // is no owner.
            if (T?.TestTemplate != null)
            {
                obj.Transformer.identifier = T?.TestTemplate.MeasureToString(DefaultLabeling);
            }
            else
            {
                obj.Transformer.identifier = T?.Name;
            }
            obj.Transformer.Date = measurement.CreationTime.ToString("yyyy-MM-dd");
            obj.Transformer.Time = measurement.CreationTime.ToString("HH") + "h" + measurement.CreationTime.ToString("mm");
            obj.Transformer.Manufacturer = T?.Owner?.Manufacturer;
            obj.Transformer.SerialNumber = T?.Owner?.SerialNo;

            obj.MeasurementSetup = new XMLMeasurementSetup();
            obj.MeasurementSetup.MeasuringEquipment = new XMLMeasuringEquipment();
            obj.MeasurementSetup.MeasuringEquipment.manufacturer = "Jalvarel";
            obj.MeasurementSetup.MeasuringEquipment.instrument = "VelneZo6";
            obj.MeasurementSetup.MeasuringEquipment.serial = "NO";
            obj.MeasurementSetup.PeakVoltage = new XMLPeakVoltage();
            obj.MeasurementSetup.PeakVoltage.unit = "V";
            obj.MeasurementSetup.PeakVoltage.voltage = U.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            obj.MeasurementSetup.ReferenceTerminal = T?.TestTemplate?.InputToString(DefaultLabeling);
            obj.MeasurementSetup.ResponseTerminal = T?.TestTemplate?.OutputToString(DefaultLabeling);
            obj.MeasurementSetup.ConnectedTerminals = T?.TestTemplate?.GetShortedTerminals(DefaultLabeling);
            obj.MeasurementSetup.EarthedTerminals = T?.TestTemplate?.GetGroundedTerminals(DefaultLabeling);
            obj.MeasurementSetup.OLTC = new XMLOLTC();
            obj.MeasurementSetup.OLTC.from = "NONE";
            obj.MeasurementSetup.OLTC.to = T?.TapPosition;
            // Empty strings serialize as empty elements, so these placeholders always appear.
            // Properties left null, such as Comments when there is no description, are left out of
            // the output.
            obj.MeasurementSetup.DECT = "";
            obj.MeasurementSetup.TransformerTemperature = new XMLTransformerTemperature();
            obj.MeasurementSetup.TransformerTemperature.unit = "°C";
            obj.MeasurementSetup.TransformerTemperature.value = "";
            obj.MeasurementSetup.FluidFilled = "";
            obj.MeasurementSetup.LenghtOfUnshieldedConnection = new XMLLenghtOfUnshieldedConnection();
            obj.MeasurementSetup.LenghtOfUnshieldedConnection.unit = "mm";
            obj.MeasurementSetup.LenghtOfUnshieldedConnection.value = "";
            obj.MeasurementSetup.Comments = T?.Description;

            obj.MeasurementResult = new XMLMeasurementResult();
            obj.MeasurementResult.Point = new List<XMLMeasurePoint>();
            // Points are added in the order GetSignal returns them, each number formatted with the
            // en-US culture.
            foreach (MeasurePoint oneMeasuringDot in measurement.GetSignal())
            {
                obj.MeasurementResult.Point.Add(new XMLMeasurePoint()
                {
                    amplitude = oneMeasuringDot.Ampl.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                    frequency = oneMeasuringDot.Freq.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                    phase = oneMeasuringDot.Phase.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"))
                });
            }
            // CreateText creates the file or overwrites it, and writes UTF-8.
            using (StreamWriter sw = fi.CreateText())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IECFraFile));
                XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                // Adding an empty prefix mapped to an empty namespace stops the serializer from
                // putting xsi and xsd namespace declarations on the root element.
                xsn.Add("", "");


                serializer.Serialize(sw, obj, xsn);
            }
        }

        /// <summary>
        /// Nothing is caught here. A missing file, malformed XML, a missing Transformer,
        /// MeasurementSetup or MeasurementResult, or an unparsable number all throw to the caller.
        /// </summary>
        public static ResultXFRA Import(string fileName)
        {
            ResultXFRA result = new ResultXFRA();

            result.FileName = fileName;

            IECFraFile file;

            using (var stream = new StreamReader(fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IECFraFile));
                file = (IECFraFile)serializer.Deserialize(stream);
            }

            // These start at zero. If the date text does not split into exactly three parts, year,
            // month and day stay 0, and the DateTime constructor at the end throws.
            int year = 0, month = 0, day = 0, Hour = 0, Minute = 0, Second = 0;

            result.Identifier = file.Transformer.identifier;
            result.TransManufacturer = file.Transformer.Manufacturer;
            result.TransSerialNo = file.Transformer.SerialNumber;
            
            string data = file.Transformer.Date;
            // Text that splits into three parts but holds non-numeric pieces makes Convert.ToInt32
            // throw a FormatException.
            string[] subs = data.Split('-');
            if (subs.Length == 3)
            {
                year = Convert.ToInt32(subs[0]);
                month = Convert.ToInt32(subs[1]);
                day = Convert.ToInt32(subs[2]);
            }

            data = file.Transformer.Time;
            // Two forms are accepted. "14h05" gives hour 14, minute 5 and second 0, and "14:05:30"
            // gives 14, 5 and 30. Any other form leaves all three at 0, which is midnight, without
            // an error.
            subs = data.Split('h');
            if (subs.Length == 2)
            {
                Hour = Convert.ToInt32(subs[0]);
                Minute = Convert.ToInt32(subs[1]);
            }
            else
            {
                subs = data.Split(':');
                if(subs.Length == 3)
                {
                    Hour = Convert.ToInt32(subs[0]);
                    Minute = Convert.ToInt32(subs[1]);
                    Second = Convert.ToInt32(subs[2]);
                }
            }

            // A MeasurementSetup without Comments leaves TestComment null, replacing the
            // empty-string default.
            result.TestComment = file.MeasurementSetup.Comments;
            var points = new List<MeasurePoint>();

            foreach (var p in file.MeasurementResult.Point)
            {
                double A = 0, F = 0, P = 0;
                // Replacing commas before an invariant parse makes "1,5" and "1.5" both read as
                // 1.5. A missing attribute gives a null string here and throws.
                F = Convert.ToDouble(p.frequency.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                A = Convert.ToDouble(p.amplitude.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                P = Convert.ToDouble(p.phase.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                // The constructor takes amplitude, frequency, phase and then 0, which is not the
                // attribute order. Keep this argument order if the call is changed.
                points.Add(new MeasurePoint(A, F, P, 0));
            }

            // The test time and the measurement's creation time are built from the same parsed
            // fields, so they are always equal.
            result.TestTime = new DateTime(year, month, day, Hour, Minute, Second);

            // The measurement is tagged DataType.Import rather than a device type, and it wraps
            // the parsed point list.
            result.Measurement = new Measurement(new DateTime(year, month, day, Hour, Minute, Second), DataType.Import, points);
            return result;
        }
    }
    /// <summary>
    /// Holds the device-type detection used to choose a parser for VelnezoAppData XML files.
    /// </summary>
    public static class ConverterTools
    {
        /// <summary>
        /// XML without MeasureInfo, or with a missing or unknown deviceType, gives VelneZo6. A file
        /// that does not load as XML, or has a version other than "1", gives Unknown. The
        /// deviceType match is case-sensitive.
        /// </summary>
        public static DataType GetMeasureDataType(string filePath)
        {
            // The bare catch turns every exception into Unknown, including the explicit version
            // checks below and any load failure.
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(filePath);

                // A well-formed XML file without this node, for example one written by ExportXML,
                // is reported as VelneZo6.
                XmlNode xNode = xmlDocument.SelectSingleNode("/VelnezoAppData/MeasureInfo");
                if (xNode == null)
                {
                    return DataType.VelneZo6;
                }

                XmlAttribute xaVersion = xNode.Attributes["version"];
                if (xaVersion == null)
                {
                    throw new Exception("Wrong data format!");
                }

                if (xaVersion.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }

                XmlAttribute xaType = xNode.Attributes["deviceType"];
                if (xaType == null)
                {
                    return DataType.VelneZo6;
                }
                var ddType = xaType.Value.ToString();
                switch (ddType)
                {
                    case ("VelneZo6"):
                        {
                            return DataType.VelneZo6;
                        }
                    case ("VelneZo7"):
                        {
                            return DataType.VelneZo7;
                        }
                    default:
                        {
                            return DataType.VelneZo6;
                        }
                }
            }
            catch
            {
                return DataType.Unknown;
            }
        }
    }
    /// <summary>
    /// Holds what Import reads from a file. The string fields start empty and TestTime starts at
    /// DateTime.MinValue, so any field Import does not set keeps these values.
    /// </summary>
    public class ResultXFRA
    {
        /// <summary>
        /// Stays null until Import assigns the parsed measurement.
        /// </summary>
        public Measurement Measurement;
        public string FileName = string.Empty;
        public string TransManufacturer = string.Empty;
        public string TransSerialNo = string.Empty;
        public string Identifier = string.Empty;
        public DateTime TestTime = DateTime.MinValue;
        public string TestComment = string.Empty;
    }
}
