namespace VelneZo
{
    /// <summary>
    /// command strings for communication with VelneZo-6 over modbus
    /// </summary>
    public static class Velnezo6ModbusQueryF71
    {
        /// <summary>
        /// Queries ending in '?' go through F71WithAnswer and return a reply string. CLEAR, STOP
        /// and SINGLE go through F71WithoutAnswer, which drops the reply. Every command ends with
        /// ';'.
        /// </summary>
        public const string VER = "VER ?;";
        public const string DEVICETYPE = "DEVICETYPE ?;";
        public const string BUSY = "BUSY ?;";
        public const string BUSY_RESPONSE = "BUSY 0";
        public const string ERROR = "ERROR ?;";
        public const string CHARGESTATUS = "CHARGESTATUS ?;";
        public const string CHARGELEVEL = "CHARGELEVEL ?;";
        public const string CLEAR = "CLEAR;";
        public const string STOP = "STOP;";

        /// <summary>
        ///  execute measurement with specifying frequency range and number of points per decade. It is recommended to use this command, it is compatible with Altera commands from the USB
        /// </summary>
        /// <param name="freqBegin">frequency in Hz from 2Hz to 20MHz</param>
        /// <param name="freqEnd">frequency in Hz from 2Hz to 20MHz</param>
        /// <param name="pd">count points per decade 5-500</param>
        public static string SINGLE(int freqBegin, int freqEnd, int pd) =>
            string.Format("SINGLE {0} {1} {2};", freqBegin, freqEnd, pd);
        /// <summary>
        /// single measurement with specifying frequency. It is recommended to use this command, it is compatible with Altera commands from the USB
        /// </summary>
        /// <param name="freq">frequency in Hz from 2Hz to 20MHz</param>
        public static string SINGLE(int freq) =>
            string.Format("SINGLE {0};", freq);
    }
}
