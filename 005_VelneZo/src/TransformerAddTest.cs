/*
 * Describes, for XmlSerializer, the XML layout of a transformer list. A TransformerList root
 * element has a version attribute and repeated Transformer elements. Each Transformer has Type,
 * Name and ImgPath child elements and a Tests element. Tests holds a count attribute and repeated
 * Test elements, and every Test stores its data as string attributes.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace VelneZo
{
    [XmlRoot("Test")]
    public class CmnTransTest
    {
        [XmlAttribute("Input")]
        public string Input { get; set; }
        [XmlAttribute("Output")]
        public string Output { get; set; }
        [XmlAttribute("TestType")]
        public string TestType { get; set; }
        [XmlAttribute("Shorted")]
        public string ShortedList { get; set; }
        [XmlAttribute("Grounded")]
        public string GroundedList { get; set; }
        [XmlAttribute("IsNecessary")]
        public string IsNecessary { get; set; }
        [XmlAttribute("ImgPath")]
        public string Img { get; set; }
        [XmlAttribute("DeviceType")]
        public string DeviceType { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }

    [XmlRoot("Test")]
    public class CmnTransTests
    {
        [XmlAttribute("count")]
        public string Count { get; set; }
        /// <summary>
        /// XmlElement on a list writes each test as its own Test element directly inside Tests,
        /// with no wrapper element. The count attribute is a separate string and is not derived
        /// from this list.
        /// </summary>
        [XmlElement("Test")]
        public List<CmnTransTest> Tests { get; set; }
    }

    [XmlRoot("Transformer")]
    public class CommonTransformer
    {
        [XmlElement("Type")]
        public string Type { get; set; }
        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("ImgPath")]
        public string ImgPath { get; set; }

        [XmlElement("Tests")]
        public CmnTransTests TestsList { get; set; }
    }

    [XmlRoot("TransformerList")]
    public class XMLTransformerListFile
    {
        [XmlAttribute("version")]
        public string Version { get; set; }
        [XmlElement("Transformer")]
        public List<CommonTransformer> Transformers{ get; set; }
    }
}
