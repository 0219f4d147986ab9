/*
 * Collects constant short string keys for dataset parameters, plus the number of the system
 * channel.
 */
namespace netExtensionLib.Dataset
{
    /// <summary>
    /// Nothing is created from this static holder. Parameters is nested and, though not static,
    /// holds only constants.
    /// </summary>
    public static class MultipurposeDatasetConst
    {
        /// <summary>
        /// Системный канал совпадает со значением unsigned short max
        /// </summary>
        public const ushort SystemChannel = 0xFFFF;
        /// <summary>
        /// Параметры
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Every key here is distinct, but several are prefixes of others: S of St and Sn, pd
            /// of pdr and pa of par. These keys differ only in their full text, so a new key must
            /// differ from all the others.
            /// </summary>
            public const string CYRIDOR_Dataset_P_ThresholdSettings = "t1";
            public const string CYRIDOR_Dataset_P_ConnectedSensorGroup = "g1";
            public const string CYRIDOR_Dataset_P_SerialNumber = "S";
            public const string CYRIDOR_Dataset_P_Modbus_Address = "Ma";
            /// <summary>
            /// Being const, these values are copied into any assembly that uses them at compile
            /// time, so changing one means rebuilding those assemblies.
            /// </summary>
            public const string CYRIDOR_Dataset_P_Modbus_Baudrate = "Mb";
            public const string CYRIDOR_Dataset_P_Modbus_Parity = "Mp";
            public const string CYRIDOR_Dataset_P_Modbus_DataBits = "Md";
            public const string CYRIDOR_Dataset_P_Modbus_StopBits = "Ms";
            public const string CYRIDOR_Dataset_P_Modbus_Protocol = "Mt";
            public const string CYRIDOR_Dataset_P_VelocityWarning = "Vw";
            public const string CYRIDOR_Dataset_P_VelocityAlarm = "Va";
            public const string CYRIDOR_Dataset_P_TemperatureAlarm = "Ta";
            public const string CYRIDOR_Dataset_P_SensorsTimeout = "St";
            /// <summary>
            /// Keys range from one letter, as in S, up to three, so code that stores them cannot
            /// assume a fixed width.
            /// </summary>
            public const string CYRIDOR_Dataset_P_Pin = "Pn";
            public const string CYRIDOR_Dataset_P_AES_Key = "Ke";
            public const string CYRIDOR_Dataset_P_MAC = "Mc";
            public const string CYRIDOR_Dataset_P_SensorName = "Sn";
            public const string CYRIDOR_Dataset_P_DeviceType = "Dt";
            public const string CYRIDOR_Dataset_P_Modbus_Start_Index = "Mi";
            public const string CYRIDOR_Dataset_P_kA = "kA";//коэффициент преобразования
            public const string CYRIDOR_Dataset_P_kB = "kB";
            public const string CYRIDOR_Dataset_P_ScanModeBT = "Bs";
            /// <summary>
            /// Ограничение интенсивности сигнала RSSI
            /// 
            /// </summary>
            public const string CYRIDOR_Dataset_P_RSSI = "Br";
            public const string CYRIDOR_Dataset_P_Scanned = "Bp";
            public const string CYRIDOR_Dataset_P_Decoded = "Bd";
            public const string CYRIDOR_Dataset_P_Interval = "Iv";
            public const string CYRIDOR_Dataset_P_AddrTempl_S = "At";
            public const string CYRIDOR_Dataset_P_ValTempl_S = "Vt";
            /// <summary>
            /// Параметры анализа PRPD
            /// </summary>
            public const string CYRIDOR_Dataset_P_PRPD_PhaseResolution = "ppr";
            public const string CYRIDOR_Dataset_P_PRPD_AmpResolution = "par";
            public const string CYRIDOR_Dataset_P_PRPD_Min = "pmi";
            public const string CYRIDOR_Dataset_P_PRPD_Max = "pma";
            public const string CYRIDOR_Dataset_P_PRPD_Frequency = "pfr";
            public const string CYRIDOR_Dataset_P_PRPD_Duration = "pdr";
            public const string CYRIDOR_Dataset_P_PRPD_Data = "pd";
            public const string CYRIDOR_Dataset_P_PRPD_Amp = "pa";
            /// <summary>
            /// Анализ выключателя
            /// </summary>
            public const string CYRIDOR_Dataset_P_NameSW_S = "nsw";
            public const string CYRIDOR_Dataset_P_IndexSW_S = "isw";
            public const string CYRIDOR_Dataset_P_TypeSW_S = "tsw";
            public const string CYRIDOR_Dataset_P_TypeMotor_S = "tmt";
            public const string CYRIDOR_Dataset_P_DateSw_S = "dsw";
            public const string CYRIDOR_Dataset_P_MechResurs_S = "mrs";
            public const string CYRIDOR_Dataset_P_SumPower_S = "irs";
            public const string CYRIDOR_Dataset_P_LastDoneCount_S = "lcs";
            public const string CYRIDOR_Dataset_P_TypeSinch_S = "tsh";
            public const string CYRIDOR_Dataset_P_DifTime_S = "dit";
            public const string CYRIDOR_Dataset_P_Sens1_S = "sn1";
            public const string CYRIDOR_Dataset_P_Sens2_S = "sn2";
            public const string CYRIDOR_Dataset_P_Sens3_S = "sn3";
            public const string CYRIDOR_Dataset_P_Sens4_S = "sn4";
            public const string CYRIDOR_Dataset_P_Sens5_S = "sn5";
            public const string CYRIDOR_Dataset_P_Sens6_S = "sn6";
            public const string CYRIDOR_Dataset_P_KoefTr1_S = "kt1";
            public const string CYRIDOR_Dataset_P_KoefTr2_S = "kt2";
            public const string CYRIDOR_Dataset_P_KoefTr3_S = "kt3";
        }
    }
}
