/*
 * Maps an XML document with root element IECFraFile for XmlSerializer. It carries a version
 * attribute, Transformer details, a MeasurementSetup and a MeasurementResult holding repeated
 * Point elements. Every value is kept as a string, so no numbers or dates are parsed or checked
 * during serialization. The XML names come from the attributes, not the property names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VelneZo
{
    /// <summary>
    /// Holds identifier as an attribute and Date, Time, Manufacturer and SerialNumber as child
    /// element text, all unparsed.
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
    /// XmlRoot applies only when a class is serialized as the root. Inside IECFraFile, the
    /// XmlElement name on each property decides the element name.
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
    /// The unit goes in an attribute and the voltage is the element's text.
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
    /// The from attribute sits beside the element text, and that text is what the property named to
    /// holds.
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
    /// The element name keeps the spelling shown, and files must use that exact spelling to bind.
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
        /// The property DECT maps to the element DETC; only the XML name matters when files are
        /// read or written.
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
    /// Frequency, amplitude and phase stay as attribute strings and are not converted.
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
        /// XmlElement on a list writes each entry as a repeated Point child, with no wrapping
        /// element.
        /// </summary>
        [XmlElement("Point")]
        public List<XMLMeasurePoint> Point { get; set; }
    }

    /// <summary>
    /// The version attribute is stored as given and is not checked.
    /// </summary>
    [XmlRoot("IECFraFile")]
    public class IECFraFile
    {
        [XmlAttribute("version")]
        public string version { get; set; }

        // transformer info
        [XmlElement("Transformer")]
        public XMLTransformer Transformer { get; set; }

        //Measuring Option
        [XmlElement("MeasurementSetup")]
        public XMLMeasurementSetup MeasurementSetup { get; set; }

        //Measure points
        [XmlElement("MeasurementResult")]
        public XMLMeasurementResult MeasurementResult { get; set; }
    }
}
