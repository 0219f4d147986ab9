using System.ComponentModel;

namespace VelneZo
{
    /// <summary>
    /// State of VelneZo measurement device
    /// </summary>
    public enum Velnezo6MeasureState
    {
        MeasureMode = 0,//Устройство в режиме измерения
        Stopped,//Устройство остановлено
    }

    /// <summary>
    /// Options flags of command
    /// </summary>
    public enum Velnezo6CmdOptionFlag
    {

        LINEAR = 0x00, /// Scale type for measurements
        HIGHTOLOW = 0x01, /// Direction of frequency scan
        SINGLEFREQ = 0x02, /// Flag for frequency set equal to F0
    }
    /// <summary>
    /// Error flags of VelneZo
    /// </summary>
    public enum Velnezo6ErrorFlag
    {
        LoadCalib = 0x0000, //Ошибка загрузки калибровочных значений
        AlteraLoad = 0x0001, //Ошибка загрузки прошивки сопроцессора
        AlteraVer = 0x0002, //Ошибка версии прошивки сопроцессора
        AlteraVerUpd = 0x0003, //Ошибка обновления прошивки сопроцессора
        AlteraVerRestart = 0x0004, //Ошибка перезагрузки прошивки сопроцессора
        RefConnect1 = 0x0008, //Ошибка подключения рефферентных электродов к каналу 1
        MeasConnect2 = 0x0009, //Ошибка подключения измерительных электродов к каналу 2
    }
    /// <summary>
    /// Status of device
    /// </summary>
    public enum Velnezo6HardState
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

    public static class Velnezo6
    {
        public enum BatteryType { BAT_CHARGE1, BAT_CHARGE2, BAT_CHARGE3 }
    }

    public struct Velnezo6BatteryInfo
    {
        public ushort Value;
        public bool IsInvalid;
        public bool IsCharging;
        public bool IsCharged;
        public bool IsError;
    }
}
