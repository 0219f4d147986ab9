/*
 * Converts measurements between in-memory Measurement objects and two file forms. One is a raw
 * byte image made of a header followed by fixed-size point records. The other is an XML document
 * that embeds the same bytes as a hex string, along with a device type, a date and, for VelneZo7,
 * a readable copy of the values. Export and ExportNew both build their bytes with ConvertToBytes.
 * Import and ImportNew both rebuild a measurement through the private ConvertToMeasurement
 * overloads, and both return null on any failure instead of throwing.
 */
using JalvaRel.IO;
using JalvaRel.SharpSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;

namespace VelneZo
{
    public class ConverterVelnezo6
    {
        public const string Extension = ".ms";
        public const string ExtensionNew = ".msfr";

        /// <summary>
        /// Lays out the header at offset 0 and then each point at a fixed stride equal to the
        /// length of data[0]. For example, a 20-byte header, 16-byte points and CountPoint 3 give a
        /// 68-byte buffer with points at offsets 20, 36 and 52. The data array must hold at least
        /// one entry even when CountPoint is 0, because data[0] sizes the buffer.
        /// </summary>
        public static byte[] ConvertToBytes(Measurement measurement)
        {
            // Only a Velnezo7Measure takes this branch; every other Data value goes to the else
            // branch and is read as a Velnezo6Measure.
            if (measurement.Data is Velnezo7Measure)
            {
                Velnezo7Measure f7Data = measurement.Data as Velnezo7Measure;
                byte[] bytes;
                // The buffer size is the header length plus CountPoint copies of the first point's
                // length. The loop below fills it exactly.
                bytes = new byte[f7Data.header.Lenght() + f7Data.data[0].Lenght() * (int)f7Data.header.CountPoint];

                byte[] header = Utilities.GetBytes(f7Data.header);
                System.Array.Copy(header, 0, bytes, 0, header.Length);
                int ix = 0;
                int beg = header.Length;
                while (ix < f7Data.header.CountPoint)
                {
                    byte[] point = Utilities.GetBytes(f7Data.data[ix]);
                    System.Array.Copy(point, 0, bytes, beg, point.Length);
                    ix++;
                    // The offset advances by the first point's length, not by point.Length, so
                    // every record is taken to be the same size as data[0].
                    beg += f7Data.data[0].Lenght();
                }
                return bytes;
            }
            else
            {
                // The as cast yields null for any Data that is not a Velnezo6Measure.
                Velnezo6Measure _measure = measurement.Data as Velnezo6Measure;
                byte[] bytes;
                bytes = new byte[_measure.header.Lenght() + _measure.data[0].Lenght() * (int)_measure.header.CountPoint];

                byte[] header = Utilities.GetBytes(_measure.header);
                System.Array.Copy(header, 0, bytes, 0, header.Length);
                int ix = 0;
                int beg = header.Length;
                while (ix < _measure.header.CountPoint)
                {
                    byte[] point = Utilities.GetBytes(_measure.data[ix]);
                    System.Array.Copy(point, 0, bytes, beg, point.Length);
                    ix++;
                    beg += _measure.data[0].Lenght();
                }
                return bytes;
            }
        }

        /// <summary>
        /// The plain .ms format carries no device type, so it is always read as a VelneZo6
        /// measurement.
        /// </summary>
        private static Measurement ConvertToMeasurement(byte[] bytes, DateTime creationTime)
        {
            Velnezo6Measure _measure = new Velnezo6Measure();
            // The header is parsed first because CountPoint and the header length come from it.
            VelneZo6Communicator.ConvertHeaderFromBytes(_measure, bytes);
            // With no points, data parsing is skipped and only the header is filled.
            if (_measure.header.CountPoint > 0)
            {
                // Point data starts right after the header, at offset header.Lenght(), mirroring
                // the layout written by ConvertToBytes.
                VelneZo6Communicator.ConvertDataFromBytes(_measure, bytes, _measure.header.Lenght());
            }

            return new Measurement(creationTime, DataType.VelneZo6, _measure);
        }

        /// <summary>
        /// Chooses the parser by dataType. Only VelneZo7 uses the VelneZo7 device converters; every
        /// other value, including Unknown, falls through to the VelneZo6 overload.
        /// </summary>
        private static Measurement ConvertToMeasurement(byte[] bytes, DateTime creationTime, DataType dataType)
        {
            if (dataType == DataType.VelneZo7)
            {
                Velnezo7Measure _measure = new Velnezo7Measure();
                // A device object is created only to use its header and data converters on the
                // byte array.
                VelneZo7Device _device = new VelneZo7Device(VelnezoDevices.VelneZo7);
                _device.ConvertHeaderFromBytes(_measure, bytes);
                if (_measure.header.CountPoint > 0)
                {
                    _device.ConvertDataFromBytes(_measure, bytes, _measure.header.Lenght());
                }

                return new Measurement(creationTime, DataType.VelneZo7, _measure);
            }
            else
            {
                return ConvertToMeasurement(bytes, creationTime);
            }
        }

        public static void Export(string fileName, Measurement measurement)
        {
            // File.WriteAllBytes replaces any existing file, and exceptions are not caught here,
            // so write errors reach the caller.
            File.WriteAllBytes(fileName, ConvertToBytes(measurement));
        }

        /// <summary>
        /// The caller supplies creationTime, and the bytes are always parsed as VelneZo6. Any read
        /// or parse error returns null.
        /// </summary>
        public static Measurement Import(string fileName, DateTime creationTime)
        {
            try
            {
                byte[] bytes;
                bytes = File.ReadAllBytes(fileName);

                return ConvertToMeasurement(bytes, creationTime);
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Builds a readable XML copy of a VelneZo7 measurement. It returns false for other device
        /// types or on any error, and in that case the caller leaves the element out.
        /// </summary>
        private static bool IsAddedUserData(out XElement xeMeasureData, Measurement measurement)
        {
            xeMeasureData = new XElement("MeasureData");
            try
            {
                if (measurement.Data is Velnezo7Measure)
                {
                    Velnezo7Measure f7Measure = measurement.Data as Velnezo7Measure;
                    XElement xeResult = new XElement("MeasureParameters");
                    xeResult.Add(new XElement("StartFreq", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Command.F0))));
                    xeResult.Add(new XElement("StopFreq", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Command.FN))));
                    xeResult.Add(new XElement("PD", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Command.PD))));
                    xeResult.Add(new XElement("Voltage", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Command.Voltage))));
                    xeResult.Add(new XElement("Options", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Command.Options))));
                    xeResult.Add(new XElement("CountPoint", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.CountPoint))));
                    xeResult.Add(new XElement("Tenv", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Tenv))));
                    xeResult.Add(new XElement("Hm", new XAttribute("value", System.Xml.XmlConvert.ToString(f7Measure.header.Hm))));
                    // The step and direction are taken from the measurement's stored options.
                    xeResult.Add(new XElement("freqStep", new XAttribute("value", (f7Measure.header.Command.Options & 1) > 0 ? "Line" : "Log")));
                    // The bit with value 2 selects the sweep direction. For example, Options 3
                    // gives freqStep Line and freqDirection HighToLow, while Options 0 gives Log
                    // and LowToHigh.
                    xeResult.Add(new XElement("freqDirection", new XAttribute("value", (f7Measure.header.Command.Options & 2) > 0 ? "HighToLow" : "LowToHigh")));
                    xeResult.Add(new XElement("ch1", new XAttribute("IsGrounded", measurement.IsChGrounded(1))));
                    xeResult.Add(new XElement("ch2", new XAttribute("IsGrounded", measurement.IsChGrounded(2))));

                    xeMeasureData.Add(xeResult);

                    // Writes three Ch elements, numbered 0 to 2. Each one walks the same points,
                    // and ch picks the entry from each point's per-channel arrays.
                    for (int ch = 0; ch < 3; ch++)
                    {
                        List<Velnezo7Value> data = new List<Velnezo7Value>();
                        // Copies the first CountPoint points. If CountPoint is 0 the list stays
                        // empty, and no Ch element is written for that channel.
                        for (int ix = 0; ix < f7Measure.header.CountPoint; ix++)
                        {
                            data.Add(f7Measure.data[ix]);
                        }

                        if (data.Count > 0)
                        {
                            XElement xeResultCh = new XElement("Ch");
                            xeResultCh.Add(new XAttribute("number", System.Xml.XmlConvert.ToString(ch)));
                            for (int ix = 0; ix < data.Count; ix++)
                            {
                                Velnezo7Value point = data[ix];
                                XElement xePoint = new XElement("Point");
                                xePoint.Add(new XAttribute("Freq", System.Xml.XmlConvert.ToString(point.Freq)));
                                xePoint.Add(new XAttribute("Vector_Re", System.Xml.XmlConvert.ToString(point.Vector[ch].re)));
                                xePoint.Add(new XAttribute("Vector_Im", System.Xml.XmlConvert.ToString(point.Vector[ch].im)));
                                xePoint.Add(new XAttribute("Calibration_Re", System.Xml.XmlConvert.ToString(point.Calibration[ch].re)));
                                xePoint.Add(new XAttribute("Calibration_Im", System.Xml.XmlConvert.ToString(point.Calibration[ch].im)));
                                xePoint.Add(new XAttribute("Ampl", System.Xml.XmlConvert.ToString(point.Ampl[ch])));
                                xePoint.Add(new XAttribute("Phase", System.Xml.XmlConvert.ToString(point.Phase[ch])));
                                xePoint.Add(new XAttribute("R", System.Xml.XmlConvert.ToString(point.R[ch])));
                                xePoint.Add(new XAttribute("C", System.Xml.XmlConvert.ToString(point.C[ch])));
                                // Channel 0 gets no Tg attribute. Channel 1 writes Tg1 and channel
                                // 2 writes Tg2.
                                if (ch > 0) { xePoint.Add(new XAttribute("Tg", System.Xml.XmlConvert.ToString(ch == 1 ? point.Tg1 : point.Tg2))); }
                                xeResultCh.Add(xePoint);
                            }

                            xeMeasureData.Add(xeResultCh);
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
        /// Writes VelnezoAppData/MeasureInfo with version 1, a deviceType, a Date, the hex of the
        /// same bytes Export would write and, for VelneZo7 only, a MeasureData copy. ImportNew
        /// reads the version, deviceType, Date and Data back but ignores MeasureData.
        /// </summary>
        public static void ExportNew(string fileName, Measurement measurement)
        {
            string deviceType = "VelneZo6";
            XDocument xdDocument = new XDocument();
            XElement appNode = new XElement("VelnezoAppData");
            XElement xeMeasureInfo = new XElement("MeasureInfo");
            xeMeasureInfo.Add(new XAttribute("version", "1"));
            if (measurement.Data is Velnezo7Measure)
            {
                // The string matches the DataType name, so ImportNew's Enum.TryParse maps it back
                // to VelneZo7.
                deviceType = "VelneZo7";
            }
            xeMeasureInfo.Add(new XAttribute("deviceType", deviceType));
            // The 14-digit yyyyMMddHHmmss text is what ImportNew passes to
            // TreeEditor.ConvertStrToDT.
            xeMeasureInfo.Add(new XElement("Date", measurement.CreationTime.ToString("yyyyMMddHHmmss")));
            xeMeasureInfo.Add(new XElement("Data", Utilities.ByteArrayToHexString(ConvertToBytes(measurement))));
            XElement xeMeasureData = new XElement("MeasureData");
            // The element built on the previous line is replaced by the out parameter; only a true
            // result adds it to the document.
            if (IsAddedUserData(out xeMeasureData, measurement))
            {
                xeMeasureInfo.Add(xeMeasureData);
            }

            appNode.Add(xeMeasureInfo);
            xdDocument.Add(appNode);
            // Save overwrites an existing file. Errors are not caught, unlike in ImportNew.
            xdDocument.Save(fileName);
        }


        /// <summary>
        /// Returns null for any failure: an unreadable file, a missing MeasureInfo node, a version
        /// other than "1", or a missing Data or Date child, which throws when its InnerText is
        /// read.
        /// </summary>
        public static Measurement ImportNew(string fileName)
        {
            try
            {
                DataType deviceType = DataType.Unknown;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(fileName);
                // The path matches the layout written by ExportNew, where MeasureInfo sits
                // directly under the root.
                System.Xml.XmlNode node = doc.SelectSingleNode("/VelnezoAppData/MeasureInfo");
                if (node == null)
                {
                    throw new Exception("Wrong data format!");
                }
                System.Xml.XmlAttribute version = node.Attributes["version"];
                if (version == null)
                {
                    throw new Exception("Wrong data format!");
                }
                if (version.Value != "1")
                {
                    throw new Exception("Wrong data format!");
                }

                // A missing deviceType attribute leaves it Unknown, and an unparsable one falls
                // back to VelneZo6. In both cases the bytes are read as VelneZo6.
                System.Xml.XmlAttribute dType = node.Attributes["deviceType"];
                if (dType != null)
                {
                    if (!Enum.TryParse(dType.Value, out deviceType))
                    {
                        deviceType = DataType.VelneZo6;
                    }
                }
                // The hex text is decoded back into the byte image ConvertToBytes produced and
                // then parsed according to deviceType.
                return ConvertToMeasurement(
                Utilities.ConvertHexStringToByteArray(node["Data"].InnerText),
                TreeEditor.ConvertStrToDT(node["Date"].InnerText),
                    deviceType);
            }
            catch
            {
                return null;
            }
        }
    }
}
