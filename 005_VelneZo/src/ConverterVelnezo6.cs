using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;

namespace VelneZo
{
    /// <summary>
    /// Reads and writes measurements either as the raw device block (.ms) or as an XML container
    /// (.msfr). The container holds the same block in hex plus a readable copy of the values.
    /// </summary>
    public class ConverterVelnezo6
    {
        public const string Extension = ".ms";
        public const string ExtensionNew = ".msfr";

        /// <summary>
        /// Writes the header bytes, then CountPoint data records back to back. Returns null when
        /// Data is null. Any Data that is not a Velnezo7Measure is read as a Velnezo6Measure.
        /// </summary>
        public static byte[] ConvertToBytes(Measurement measurement)
        {
            if (measurement.Data != null)
            {
                if(measurement.Data is Velnezo7Measure)
                {
                    var velnezo_7 = measurement.Data as Velnezo7Measure;
                    // The first record sets the record size, so data must hold at least one record
                    // even when CountPoint is 0. Example: a 100-byte header, 40-byte records and
                    // 500 points give 100 + 40 * 500 = 20100 bytes.
                    byte[] x = new byte[velnezo_7.header.Lenght() + velnezo_7.data[0].Lenght() * (int)velnezo_7.header.CountPoint];
                    byte[] h = Utilities.GetBytes(velnezo_7.header);
                    Array.Copy(h, 0, x, 0, h.Length);
                    for (int i = 0, j = h.Length; i < velnezo_7.header.CountPoint; i++)
                    {
                        byte[] d = Utilities.GetBytes(velnezo_7.data[i]);
                        Array.Copy(d, 0, x, j, d.Length);
                        // Offsets step by the first record's length, not d.Length. Every record
                        // must therefore serialize to the same size, or the copies overlap or run
                        // past the buffer.
                        j += velnezo_7.data[0].Lenght();
                    }
                    return x;
                }
                var velnezo_6 = measurement.Data as Velnezo6Measure;
                byte[] x1 = new byte[velnezo_6.header.Lenght() + velnezo_6.data[0].Lenght() * (int)velnezo_6.header.CountPoint];
                byte[] h1 = Utilities.GetBytes(velnezo_6.header);
                Array.Copy(h1, 0, x1, 0, h1.Length);
                for (int i = 0, j = h1.Length; i < velnezo_6.header.CountPoint; i++)
                {
                    byte[] d = Utilities.GetBytes(velnezo_6.data[i]);
                    Array.Copy(d, 0, x1, j, d.Length);
                    j += velnezo_6.data[0].Lenght();
                }
                return x1;
            }
           
            return null;
        }

        /// <summary>
        /// Data records start right after the header, at header.Lenght(). With no points only the
        /// header is parsed. The result is always tagged VelneZo6.
        /// </summary>
        private static Measurement ConvertToMeasurement(byte[] bytes, DateTime creationTime)
        {
            Velnezo6Measure fradaData = new Velnezo6Measure();
            VelnezoConsole.ConvertHeaderFromBytes(fradaData, bytes);
            if (fradaData.header.CountPoint > 0)
            {
                VelnezoConsole.ConvertDataFromBytes(fradaData, bytes, fradaData.header.Lenght()); ;
            }
            return new Measurement(creationTime, DataType.VelneZo6, fradaData);
        }

        /// <summary>
        /// Only VelneZo7 goes to the VelneZo7 device parser. Every other type, Unknown included, falls
        /// through to the VelneZo6 parser.
        /// </summary>
        private static Measurement ConvertToMeasurement(byte[] bytes, DateTime creationTime, DataType dataType)
        {
            if(dataType == DataType.VelneZo7)
            {
                var freData = new Velnezo7Measure();
                VelneZo7Device device = new VelneZo7Device(VelnezoDevices.VelneZo7);
                device.ConvertHeaderFromBytes(freData, bytes);
                if (freData.header.CountPoint > 0)
                {
                    device.ConvertDataFromBytes(freData, bytes, freData.header.Lenght()); ;
                }
                return new Measurement(creationTime, DataType.VelneZo7, freData);
            }
            else
            {
                return ConvertToMeasurement(bytes, creationTime);
            }
        }

        /// <summary>
        /// Any failure, including a measurement without data, is passed on to the caller, so the
        /// caller can tell whether the file was written.
        /// </summary>
        public static void Export(string fileName, Measurement measurement)
        {
            File.WriteAllBytes(fileName, ConvertToBytes(measurement));
        }

        /// <summary>
        /// The raw block holds no device type, so files read here always come back as VelneZo6.
        /// Returns null on any failure.
        /// </summary>
        public static Measurement Import(string fileName, DateTime creationTime)
        {
            try
            {
                return ConvertToMeasurement(File.ReadAllBytes(fileName), creationTime);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only VelneZo7 data gets a readable MeasureData element. The out element is assigned before
        /// anything can throw. A false result means it must not be used, whether the data is not
        /// VelneZo7 or building failed part way.
        /// </summary>
        private static bool IsAddedUserData(out XElement xeMeasureData,Measurement measurement)
        {
            xeMeasureData = new XElement("MeasureData");
            try
            {
                if (measurement.Data is Velnezo7Measure)
                {
                    var velnezo = measurement.Data as Velnezo7Measure;
                    XElement xeMeasurParam = new XElement("MeasureParameters");
                    xeMeasurParam.Add(new XElement("StartFreq", new XAttribute("value", XmlConvert.ToString(velnezo.header.Command.F0))));
                    xeMeasurParam.Add(new XElement("StopFreq", new XAttribute("value", XmlConvert.ToString(velnezo.header.Command.FN))));
                    xeMeasurParam.Add(new XElement("PD", new XAttribute("value", XmlConvert.ToString(velnezo.header.Command.PD))));
                    xeMeasurParam.Add(new XElement("Voltage", new XAttribute("value", XmlConvert.ToString(velnezo.header.Command.Voltage))));
                    xeMeasurParam.Add(new XElement("Options", new XAttribute("value", XmlConvert.ToString(velnezo.header.Command.Options))));
                    xeMeasurParam.Add(new XElement("CountPoint", new XAttribute("value", XmlConvert.ToString(velnezo.header.CountPoint))));
                    xeMeasurParam.Add(new XElement("Tenv", new XAttribute("value", XmlConvert.ToString(velnezo.header.Tenv))));
                    xeMeasurParam.Add(new XElement("Hm", new XAttribute("value", XmlConvert.ToString(velnezo.header.Hm))));
                    // Step and direction come from the measurement header's Options. Bit 0 gives
                    // Line and bit 1 gives HighToLow, so a value of 3 writes Line and HighToLow.
                    xeMeasurParam.Add(new XElement("freqStep", new XAttribute("value",
                        (velnezo.header.Command.Options & 0x1) > 0 ? "Line" : "Log")));
                    xeMeasurParam.Add(new XElement("freqDirection", new XAttribute("value",
                        (velnezo.header.Command.Options & 0x2) > 0 ? "HighToLow" : "LowToHigh")));

                    xeMeasurParam.Add(new XElement("ch1", new XAttribute("IsGrounded", measurement.IsChGrounded(1))));
                    xeMeasurParam.Add(new XElement("ch2", new XAttribute("IsGrounded", measurement.IsChGrounded(2))));
                    xeMeasureData.Add(xeMeasurParam);

                    // Channels 0 to 2 each get a Ch element that repeats every point with that
                    // channel's values. With CountPoint 0 no Ch element is written.
                    for (int ch = 0; ch < 3; ch++)
                    {
                        List<Velnezo7Value> valueList = new List<Velnezo7Value>();
                        for (int i = 0; i < velnezo.header.CountPoint; i++)
                        {
                            valueList.Add(velnezo.data[i]);
                        }
                        if (valueList.Count > 0)
                        {
                            XElement xeData = new XElement("Ch");
                            xeData.Add(new XAttribute("number", XmlConvert.ToString(ch)));
                            for (int i = 0; i < valueList.Count; i++)
                            {
                                var data = valueList[i];
                                XElement xePoint = new XElement("Point");
                                xePoint.Add(new XAttribute("Freq", XmlConvert.ToString(data.Freq)));
                                xePoint.Add(new XAttribute("Vector_Re", XmlConvert.ToString(data.Vector[ch].re)));
                                xePoint.Add(new XAttribute("Vector_Im", XmlConvert.ToString(data.Vector[ch].im)));

                                xePoint.Add(new XAttribute("Calibration_Re", XmlConvert.ToString(data.Calibration[ch].re)));
                                xePoint.Add(new XAttribute("Calibration_Im", XmlConvert.ToString(data.Calibration[ch].im)));
                                xePoint.Add(new XAttribute("Ampl", XmlConvert.ToString(data.Ampl[ch])));
                                xePoint.Add(new XAttribute("Phase", XmlConvert.ToString(data.Phase[ch])));
                                xePoint.Add(new XAttribute("R", XmlConvert.ToString(data.R[ch])));
                                xePoint.Add(new XAttribute("C", XmlConvert.ToString(data.C[ch])));
                                // Only channels 1 and 2 carry a Tg attribute.
                                switch (ch)
                                {
                                    case 1:
                                        xePoint.Add(new XAttribute("Tg", XmlConvert.ToString(data.Tg1)));
                                        break;
                                    case 2:
                                        xePoint.Add(new XAttribute("Tg", XmlConvert.ToString(data.Tg2)));
                                        break;
                                }                                
                                xeData.Add(xePoint);
                            }
                            xeMeasureData.Add(xeData);
                        }
                    }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ImportNew rebuilds the measurement from the Data element alone. MeasureData is an extra
        /// readable copy that is never read back. Errors are passed on to the caller.
        /// </summary>
        public static void ExportNew(string fileName, Measurement measurement)
        {
            string strDeviceType = "VelneZo6";
            XDocument xdoc = new XDocument();
            XElement xeRoot = new XElement("VelnezoAppData");

            XElement xeData = new XElement("MeasureInfo");

            xeData.Add(new XAttribute("version", "1"));

            if (measurement.Data is Velnezo7Measure)
            {
                strDeviceType = "VelneZo7";
            }
            
            xeData.Add(new XAttribute("deviceType", strDeviceType));

            // Fourteen digits, year down to second, with no separators.
            xeData.Add(new XElement("Date", measurement.CreationTime.ToString("yyyyMMddHHmmss")));


            xeData.Add(new XElement("Data", Utilities.ByteArrayToHexString(ConvertToBytes(measurement))));

            // When the description is omitted, ImportNew gives the measurement an empty
            // description.
            if (measurement.Description != string.Empty)
            {
                xeData.Add(new XElement("Description", measurement.Description));
            }

            // Replaced by the out value of IsAddedUserData below.
            XElement xeMeasureData = new XElement("MeasureData");

            if(IsAddedUserData(out xeMeasureData, measurement))
            {
                xeData.Add(xeMeasureData);
            }

            xeRoot.Add(xeData);
            xdoc.Add(xeRoot);
            xdoc.Save(fileName);
        }
        /// <summary>
        /// Returns null on any failure. The file needs /VelnezoAppData/MeasureInfo with version
        /// exactly "1", and Data and Date elements under it.
        /// </summary>
        public static Measurement ImportNew(string fileName)
        {
            try
            {
                DataType dataType = DataType.Unknown;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(fileName);

                XmlNode xNode = xmlDocument.SelectSingleNode("/VelnezoAppData/MeasureInfo");
                if (xNode == null)
                {
                    throw new Exception("Wrong data format!");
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


                // A missing deviceType leaves Unknown, which is then parsed as VelneZo6. An
                // unrecognised name becomes VelneZo6 here.
                XmlAttribute xaType = xNode.Attributes["deviceType"];

                if (xaType != null)
                {
                    if (!Enum.TryParse<DataType>(xaType.Value, out dataType))
                    {
                        dataType = DataType.VelneZo6;
                    }
                }

                string Description = xNode["Description"] != null ? xNode["Description"].InnerText : string.Empty;

                var measure = ConvertToMeasurement(Utilities.ConvertHexStringToByteArray(xNode["Data"].InnerText),
                        TreeEditor.ConvertStrToDT(xNode["Date"].InnerText), dataType);
                measure.Description = Description;
                return measure;
            }
            catch
            {
                return null;
            }
        }
    }
}
