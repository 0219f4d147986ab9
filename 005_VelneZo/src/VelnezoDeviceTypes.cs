using System.ComponentModel;

namespace VelneZo
{
    /// <summary>
    /// Unknown is kept at 255, clear of the device numbers that grow from 0.
    /// </summary>
    public enum VelnezoDevices : byte { VelneZo6, VelneZo7, LF100 = VelneZo7, Unknown = 255 }

    /// <summary>
    /// State of VelneZo measurement device
    /// </summary>
    public enum VelnezoMeasureState
    {
        MeasureMode = 0,//Устройство в режиме измерения
        Stopped,//Устройство остановлено
    }

    /// <summary>
    /// Status of device
    /// </summary>
    public enum VelnezoHardState
    {
        [Description("Unknown state")]
        NONE = 0,
        OK = 0x00000001,//Нормальная работа
        INIT = 0x00000002,//Инициализация
        SLEEP = 0x00000003,//Отключение питания
        STARTED = 0x00000004,//Начало измерения
        END = 0x00000005,//Окончание измерения
        ERROR = 0x00000006,//Ошибка
    }

    public struct VelnezoBatteryInfo
    {
        public ushort Value;
        public bool IsInvalid;
        public bool IsCharging;
        public bool IsCharged;
        public bool IsError;
    }
}
