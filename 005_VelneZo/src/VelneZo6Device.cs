// The VelneZo6 (SFRA) device: its measure object, byte converters, Modbus scaling and error list.
using System.Collections.Generic;
using VelneZo.Properties;

namespace VelneZo
{
    public class VelneZo6Device : VelnezoDevice
    {
        public VelneZo6Device(VelnezoDevices DeviceType) : base(DeviceType) { }

        public override object GetNewMeasure() => new Velnezo6Measure();

        public override List<string> GetListErrors() => ErrorList(GetMeasurementErrors());

        internal static List<string> ErrorList(ushort bits)
        {
            var result = new List<string>();
            string[] texts = { Resources.DevErr_LoadingCalibr, Resources.DevErr_AlteraLoad, Resources.DevErr_AlteraVer,
                Resources.DevErr_AlteraVerUpd, Resources.DevErr_AlteraVerRestart };
            for (int i = 0; i < texts.Length; i++)
                if ((bits & (1 << i)) > 0) result.Add(texts[i]);
            if ((bits & 0x0100) > 0) result.Add(Resources.DevErr_RefConnect1);
            if ((bits & 0x0200) > 0) result.Add(Resources.DevErr_MeasConnect2);
            return result;
        }

        public override void ConvertHeaderFromBytes(object measure, byte[] arr) =>
            VelnezoConsole.ConvertHeaderFromBytes((Velnezo6Measure)measure, arr);

        public override void ConvertDataFromBytes(object measure, byte[] arr, int data_shift) =>
            VelnezoConsole.ConvertDataFromBytes((Velnezo6Measure)measure, arr, data_shift);

        public override (double, double, double) ApplyMultiplier(double startFr, double stopFr, double volt) =>
            (startFr * 100, stopFr * 100, volt * 100);
    }
}
