// The VelneZo7 (LF) device: its measure object, byte converters, Modbus scaling and error list.
using System;
using System.Collections.Generic;

namespace VelneZo
{
    public class VelneZo7Device : VelnezoDevice
    {
        public VelneZo7Device(VelnezoDevices DeviceType) : base(DeviceType) { }

        public override object GetNewMeasure() => new Velnezo7Measure();

        public override List<string> GetListErrors() => VelneZo6Device.ErrorList(GetMeasurementErrors());

        public override void ConvertHeaderFromBytes(object measure, byte[] arr)
        {
            var m = (Velnezo7Measure)measure;
            if (arr.Length < m.header.Lenght())
                throw new ArgumentException("Not enough data!");
            var hdr = Utilities.FromBytes<Velnezo7Header>(arr);
            if (hdr.CRC != Utilities.CRC_Jalvarel(arr, m.header.Lenght()))
                throw new ArgumentException("Did't match CRC!");
            m.header = hdr;
        }

        public override void ConvertDataFromBytes(object measure, byte[] arr, int data_shift)
        {
            var m = (Velnezo7Measure)measure;
            int len = m.data[0].Lenght();
            for (int i = 0, at = data_shift; i < m.header.CountPoint; i++, at += len)
                m.data[i] = Utilities.FromBytes<Velnezo7Value>(arr[at..(at + len)]);
        }

        public override (double, double, double) ApplyMultiplier(double startFr, double stopFr, double volt) =>
            (startFr * 10000, stopFr * 10000, volt * 100);
    }
}
