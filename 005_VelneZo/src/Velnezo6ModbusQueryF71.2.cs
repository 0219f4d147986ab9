namespace VelneZo
{
    /// <summary>
    /// Протокол связи по Modbus F71
    /// </summary>
    public static class Velnezo6ModbusQueryF71
    {
        /// <summary>
        /// Получить версию прошивки
        /// </summary>
        public const string VER = "VER ?;";
        /// <summary>
        /// Получить информацию о типе прибора
        /// </summary>
        public const string DEVICETYPE = "DEVICETYPE ?;";
        /// <summary>
        /// Прибор занят измерением?
        /// </summary>
        public const string BUSY = "BUSY ?;";
        /// <summary>
        /// Ответ прибора - прибор не занят измерением
        /// </summary>
        public const string BUSY_RESPONSE = "BUSY 0";
        /// <summary>
        /// Получить код ошибки
        /// </summary>
        public const string ERROR = "ERROR ?;";
        /// <summary>
        /// Получить состояние зарядки батареи
        /// </summary>
        public const string CHARGESTATUS = "CHARGESTATUS ?;";
        /// <summary>
        /// Получить уровень зарядки батареи
        /// </summary>
        public const string CHARGELEVEL = "CHARGELEVEL ?;";
        /// <summary>
        /// Очистить данные последнего измерения
        /// </summary>
        public const string CLEAR = "CLEAR;";
        /// <summary>
        /// Остановить текущее измерение
        /// </summary>
        public const string STOP = "STOP;";

        /// <summary>
        /// Режим измерения SINGLE с параметрами
        /// </summary>
        public static string SINGLE(int freqBegin, int freqEnd, int pd)
        {
            // Text commands sent over user function 71; each ends with ';' and arguments are
            // separated by spaces, for example SINGLE 100 2000 50 gives "SINGLE 100 2000 50;".
            return string.Format("SINGLE {0} {1} {2};", freqBegin, freqEnd, pd);
        }

        /// <summary>
        /// Режим измерения SINGLE с параметрами
        /// </summary>
        public static string SINGLE(int freq)
        {
            return string.Format("SINGLE {0};", freq);
        }
    }
}
