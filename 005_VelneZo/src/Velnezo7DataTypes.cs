namespace VelneZo
{
    /// <summary>
    /// Structure for complex number
    /// </summary>
    public struct TVelnezo7DoubleComplex
    {
        public double re;  // Действительная
        public double im;  // Мнимая
    };

    public enum MeasureOption
    {
        Channel_1_Grounded = 8,
        Channel_2_Grounded = 16,
    }

    /// <summary>
    /// Options flags of command
    /// </summary>
    public enum Velnezo7CmdOptionFlag
    {

        LINEAR = 0x00, /// Scale type for measurements
        HIGHTOLOW = 0x01, /// Direction of frequency scan
        SINGLEFREQ = 0x02, /// Flag for frequency set equal to F0
        GND_Ch1 = 0x03, /// Grounding channel 1
        GND_Ch2 = 0x04,  /// Grounding channel 2
        CALIBRATION = 0x05  /// Set calibration mode for VelneZo 7
    }
    /// <summary>
    /// Error flags of VelneZo
    /// </summary>
    public enum Velnezo7ErrorFlag
    {
        LoadCalib = 0x0000, //Ошибка загрузки калибровочных значений
        AlteraLoad = 0x0001, //Ошибка загрузки прошивки сопроцессора
        AlteraVer = 0x0002, //Ошибка версии прошивки сопроцессора
        AlteraVerUpd = 0x0003, //Ошибка обновления прошивки сопроцессора
        AlteraVerRestart = 0x0004, //Ошибка перезагрузки прошивки сопроцессора
        RefConnect1 = 0x0008, //Ошибка подключения рефферентных электродов к каналу 1
        MeasConnect2 = 0x0009, //Ошибка подключения измерительных электродов к каналу 2
        HardErrorParams = 0x000A, //Ошибка отсутствует регулировка Rерф. калибровка устройств не выполнена невозможно выполнить измерения низкой частоты.
    }
}
