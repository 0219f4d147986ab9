namespace VelneZo {
    // Запросы
    public class VelnezoModbusQueryF71 {
        /// <summary>
        /// Запрос версии
        /// </summary>
        public const string VER = "VER ?;";
        /// <summary>
        /// Запрос типа устройства
        /// </summary>
        public const string DEVICETYPE = "DEVICETYPE ?;";
        /// <summary>
        /// Запрос состояния устройства
        /// </summary>
        public const string BUSY = "BUSY ?;";
        /// <summary>
        /// Ответ на проверку BUSY ?; если устройство свободно
        /// </summary>
        public const string BUSY_RESPONSE = "BUSY 0";
        /// <summary>
        /// Запрос кода ошибки
        /// </summary>
        public const string ERROR = "ERROR ?;";
        /// <summary>
        /// Запрос состояния зарядки устройства
        /// </summary>
        public const string CHARGESTATUS = "CHARGESTATUS ?;";
        /// <summary>
        /// Запрос уровня зарядки
        /// </summary>
        public const string CHARGELEVEL = "CHARGELEVEL ?;";
        /// <summary>
        /// Запрос состояния прибора
        /// </summary>
        public const string STATE = "STATE ?;";
        /// <summary>
        /// Сброс результатов
        /// </summary>
        public const string CLEAR = "CLEAR;";
        /// <summary>
        /// Запрос прервать
        /// </summary>
        public const string STOP = "STOP;";
        /// <summary>
        /// Однократный запуск
        /// </summary>
        /// <param name="freqBegin">F0</param>
        /// <param name="freqEnd">FN</param>
        /// <param name="pd">PD</param>
        public static string SINGLE(int freqBegin, int freqEnd, int pd) => $"SINGLE {freqBegin} {freqEnd} {pd};";
        /// <summary>
        /// Single-frequency form: one argument with no end frequency or PD, so SINGLE(1000) gives
        /// "SINGLE 1000;". Like every command string here it ends with ';'. BUSY_RESPONSE is the
        /// only string without one, because it is a reply that is compared against, not a command.
        /// </summary>
        public static string SINGLE(int freq) => $"SINGLE {freq};";
    }
}
