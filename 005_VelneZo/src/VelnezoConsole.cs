#region USING
using System;
using System.Collections.Generic;
using System.Collections;
using VelneZo.interfaces;
using VelneZo.Properties;
using VelneZo.Abstraction;
using JalvaRel.IO.F73;
using System.Linq;
using System.Text;
using Modbus.Message;
using VelneZo.Protocols.RestApi;
#endregion

namespace VelneZo
{
    /// <summary>
    /// modbus method for working with VelneZo6
    /// </summary>
    public static class VelnezoConsole
    {
        /// <summary>
        /// Every method opens its own connection with Connect() and disposes it at the end of its
        /// using block, so nothing stays connected between calls. All requests address unit 1.
        /// </summary>
        private static IModbusConnector _modbusConnector = new ModbusImplement();

        #region MODBUS_6_METHODS

        /// <summary>
        /// Gets the battery info
        /// </summary>
        public static Velnezo6BatteryInfo GetBatteryInfo()
        {
            try
            {
                using (var master = _modbusConnector.Connect())
                {
                    // Register 48 holds charge-state bits and register 49 the level. A failed or
                    // short read, or any exception, returns default, which differs from the
                    // IsInvalid result given when both registers are zero.
                    ushort[] tmp = master.ReadHoldingRegisters(1, Velnezo6ModbusRegister.ChargeStatus, 2);

                    if (tmp == null || tmp.Length < 2)
                    {
                        return default(Velnezo6BatteryInfo);
                    }
                    if (tmp[0] == 0 && tmp[1] == 0)
                    {
                        return new Velnezo6BatteryInfo() {IsInvalid = true};
                    }

                    var bInfo = new Velnezo6BatteryInfo() {Value = tmp[1]};
                    // BitConverter yields the low byte first on little-endian hosts and BitArray
                    // numbers bits from the low bit of the first byte, so index n is bit n of
                    // register 48.
                    var bArr = new BitArray(BitConverter.GetBytes(tmp[0]));
                    // Charging means exactly one of CHARGE1 and CHARGE2 is set with CHARGE3 clear.
                    // Error means only CHARGE3 is set, and charged means none are. Other
                    // combinations leave all three flags false.
                    bInfo.IsCharging = (bArr[(int) Velnezo6.BatteryType.BAT_CHARGE1] && !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE2] &&
                                        !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE3])
                                       || (!bArr[(int) Velnezo6.BatteryType.BAT_CHARGE1] && bArr[(int) Velnezo6.BatteryType.BAT_CHARGE2] &&
                                           !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE3]);
                    bInfo.IsError = !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE1] && !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE2] &&
                                    bArr[(int) Velnezo6.BatteryType.BAT_CHARGE3];
                    bInfo.IsCharged = !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE1] && !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE2] &&
                                      !bArr[(int) Velnezo6.BatteryType.BAT_CHARGE3];

                    return bInfo;
                }
            }
            catch
            {
                return default(Velnezo6BatteryInfo);
            }
        }

        /// <summary>
        /// Gets the device configuration register
        /// </summary>
        public static ushort GetDeviceConfig()
        {
            try
            {
                using (var master = _modbusConnector.Connect())
                {
                    ushort[] tmp = master.ReadHoldingRegisters(1, Velnezo6ModbusRegister.DeviceConfig, 1);

                    // Every failure path, including an exception, returns 0, so a zero result
                    // cannot be told apart from a failed read.
                    if (tmp != null && tmp.Length < 1)
                    {
                        return 0;
                    }

                    return tmp[0];
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the measurement errors
        /// </summary>
        ///  <returns>Returns binary coded 16-bit data.</returns>
        private static ushort GetMeasurementErrors()
        {
            try
            {
                using (var master = _modbusConnector.Connect())
                {
                    // Register 1603 holds the error bits that GetListErrors decodes. A failed read
                    // returns 0, which reads as no errors.
                    ushort[] tmp = master.ReadHoldingRegisters(1, Velnezo6ModbusRegister.MeasurementError, 1);

                    if (tmp != null && tmp.Length < 1)
                    {
                        return 0;
                    }

                    return tmp[0];
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the measurement stage
        /// </summary>
        public static Velnezo6HardState GetMeasurementStage()
        {
            try
            {
                using (var master = _modbusConnector.Connect())
                {
                    ushort[] tmp = master.ReadHoldingRegisters(1, Velnezo6ModbusRegister.CurrentMeasurementStage, 1);

                    if (tmp == null || tmp.Length < 1)
                    {
                        return Velnezo6HardState.NONE;
                    }

                    // A value with no matching Velnezo6HardState member is still returned as its raw
                    // number.
                    return (Velnezo6HardState) tmp[0];
                }
            }
            catch
            {
                return Velnezo6HardState.NONE;
            }
        }
        /// <summary>
        /// Stops the measurement.
        /// </summary>
        public static void StopMeasurement()
        {
            using (var master = _modbusConnector.Connect())
            {
                // There is no try block here, so connection and write failures reach the caller.
                master.WriteSingleRegister(1, Velnezo6ModbusRegister.ControlCommandStop, 1);
            }
        }

        /// <summary>
        ///  measurements operation checks
        /// </summary>
        public static bool MeasureIsFinished(bool isStarted = false)
        {
            using (var master = _modbusConnector.Connect())
            {
                // Reads registers 1602 to 1604. tmp[0] is 1602, and tmp[2] is the stage register
                // 1604 that GetMeasurementStage reads. Finished means 1602 equals 1 and the stage
                // is neither error nor busy measuring.
                ushort[] tmp = master.ReadHoldingRegisters(1, Velnezo6ModbusRegister.ControlCommandStop, 3);

                if (tmp == null || tmp.Length < 3)
                {
                    return false;
                }

                // With isStarted set, a busy-measuring stage throws instead of returning false.
                if (isStarted && tmp[2] == (int)Velnezo6HardState.STARTED)
                {
                    throw new Exception(Resources.DeviceInMeasure);
                }

                return tmp[0] == 1 && tmp[2] != (int) Velnezo6HardState.ERROR && tmp[2] != (int)Velnezo6HardState.STARTED ? true : false;
            }
        }

        /// <summary>
        /// erases the measurement buffer in the device
        /// </summary>
        public static void ClearLastData()
        {
            using (var master = _modbusConnector.Connect())
            {
                master.WriteSingleRegister(1, Velnezo6ModbusRegister.ControlCommandClear, 1);
            }
        }

        /// <summary>
        /// Starts the measurement with settings.
        /// </summary>
        /// <param name="startFr">The start frequency.</param>
        /// <param name="stopFr">The stop frequency.</param>
        /// <param name="pd">The points per decade.</param>
        /// <param name="volt">The output voltage.</param>
        /// <param name="options">The options.</param>
        private static void StartMeasureWithSettings(double startFr, double stopFr, ushort pd, double volt, ushort options)
        {
            using (var master = _modbusConnector.Connect())
            {
                // Frequencies go out in hundredths of a hertz as 32-bit values, low word first,
                // with any fraction truncated. 20 MHz becomes 2,000,000,000 = 0x77359400, sent as
                // 0x9400 then 0x7735. 20 Hz becomes 2000 and 0.
                uint _f0 = (uint) (startFr * 100);
                uint _fn = (uint) (stopFr * 100);

                var settings = new ushort[10];
                settings[0] = (ushort) (_f0 & 0xFFFF);
                settings[1] = (ushort) ((_f0 >> 0x10) & 0xFFFF); //hi
                settings[2] = (ushort) (_fn & 0xFFFF);
                settings[3] = (ushort) ((_fn >> 0x10) & 0xFFFF); //hi

                settings[4] = pd;
                // Voltage is sent in hundredths of a volt, truncated: 10 V becomes 1000.
                settings[5] = (ushort) (volt * 100);

                settings[6] = options;
                settings[7] = 0;

                settings[8] = 0;
                // The 10-register block covers 1610 to 1619, so this 1 lands in register 1619, the
                // register StartQuick writes.
                settings[9] = 1;

                master.WriteMultipleRegisters(1, Velnezo6ModbusRegister.ControlCommandF0Low, settings);
            }
        }

        /// <summary>
        ///  performs measurement with settings from defaults
        /// </summary>
        private static void StartQuick()
        {
            using (var master = _modbusConnector.Connect())
            {
                master.WriteSingleRegister(1, Velnezo6ModbusRegister.ControlCommandStart, 1);
            }
        }
        #endregion

        #region F71

        /// <summary>
        /// execute modbus query without response
        /// </summary>
        private static void F71WithoutAnswer(string query)
        {
            using (var master = _modbusConnector.Connect())
            {
                // Encoding.ASCII turns any non-ASCII character into '?'.
                master.UserStrFunctionCode(1, Encoding.ASCII.GetBytes(query));
            }
        }

        /// <summary>
        /// execute modbus query with response
        /// </summary>
        private static string F71WithAnswer(string query)
        {
            using (var master = _modbusConnector.Connect())
            {
                UserStrFunctionData response = master.UserStrFunctionCode(1, Encoding.ASCII.GetBytes(query));

                // A missing reply and an empty reply both give an empty string.
                return response != null && response.CustomDataArray != null
                    ? Encoding.ASCII.GetString(response.CustomDataArray.ToArray())
                    : string.Empty;
            }
        }

        /// <summary>
        /// execute modbus query
        /// </summary>
        public static string F71(string query, Encoding encoding)
        {
            using (var master = _modbusConnector.Connect())
            {
                UserStrFunctionData response = master.UserStrFunctionCode(1, encoding.GetBytes(query));

                return response != null && response.CustomDataArray != null
                    ? encoding.GetString(response.CustomDataArray.ToArray())
                    : string.Empty;
            }
        }
        /// <summary>
        /// device firmware version request
        /// </summary>
        public static string ReadVersion()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.VER);
        }

        /// <summary>
        /// device type request
        /// </summary>
        public static string ReadDeviceType()
        {
            var result = string.Empty;
            // A ConnectionType other than USB or HTTP leaves result empty, and an empty string is
            // returned.
            switch (Properties.Settings.Default.ConnectionType)
            {
                case "USB":
                    result = F71WithAnswer(Velnezo6ModbusQueryF71.DEVICETYPE);
                    break;
                case "HTTP":
                    var velnezoApi = new VelnezoApiCmnd(Properties.Settings.Default.IPAddr);
                    result = velnezoApi.ReadDeviceType();
                    break;
            }

            if (result == string.Empty) return result;

            // The match is case-sensitive. For the reply "DEVICETYPE X;" the second
            // space-separated token is "X;", and its trailing ';' is stripped.
            if (result.Contains("DEVICETYPE"))
            {
                // "DEVICETYPE --> X"
                var parts = result.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2)
                    return parts[1].TrimEnd(';');
                return string.Empty;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// tracking measurement request
        /// </summary>
        public static string ReadBusy()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.BUSY);
        }

        /// <summary>
        /// error request
        /// </summary>
        public static string ReadError()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.ERROR);
        }

        /// <summary>
        /// battery charging state query
        /// </summary>
        public static string ReadChargeStatus()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.CHARGESTATUS);
        }

        /// <summary>
        /// battery charge level request
        /// </summary>
        public static string ReadChargeLevel()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.CHARGELEVEL);
        }

        /// <summary>
        /// removes measurement buffer in device
        /// </summary>
        public static void ClearLastMeasure()
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.CLEAR);
        }

        /// <summary>
        /// stops the measurement in device
        /// </summary>
        public static void StopMeasure()
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.STOP);
        }

        /// <summary>
        /// execute single measurement of one frequency
        /// </summary>
        /// <param name="freq">frequency in Hz from 2Hz to 20MHz</param>
        public static void RunSingleFreqBand(int freq)
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.SINGLE(freq));
        }

        /// <summary>
        ///  execute single measurement over a frequency range
        /// </summary>
        public static void RunSingleWithParam(int freqBegin, int freqEnd, int pd)
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.SINGLE(freqBegin, freqEnd, pd));
        }
        #endregion

        #region METHODS

        /// <summary>
        /// read data with headers from device only modbus
        /// </summary>
        public static Velnezo6Measure ReadMeasure()
        {
            try
            {
                var measureData = new Velnezo6Measure();
                using (var master = _modbusConnector.Connect())
                {
                    // The header has to be read first because its CountPoint sets how many bytes
                    // the data read requests. Any exception, including a short header or a CRC
                    // mismatch, makes the method return an empty Velnezo6Measure with CountPoint 0.
                    var headerBuffer = Function73Reader.CustomCommand(
                        1,
                        master,
                        0,
                        0,
                        (uint) measureData.header.Lenght(),
                        Velnezo6ModbusRegister.Func73_cmndReadOnlineRecord,
                        null);
                    measureData.ConvertHeaderFromBytes(headerBuffer);

                    if (measureData.header.CountPoint > 0)
                    {
                        // Velnezo6Value marshals to 64 bytes, so 100 points request 6400 bytes.
                        var dataLenght =  measureData.header.CountPoint * (uint)measureData.data[0].Lenght();
                        var dataBuffer = Function73Reader.CustomCommand(
                            1,
                            master,
                            0,
                            0,
                            dataLenght,
                            Velnezo6ModbusRegister.Func73_cmndReadOnlineTable,
                            null);
                        measureData.ConvertDataFromBytes(dataBuffer, 0);
                    }                        
                }

                return measureData;
            }
            catch
            {
                return new Velnezo6Measure();
            }
        }

        /// <summary>
        /// read errors
        /// </summary>
        public static List<string> GetListErrors()
        {
            // Only bits 0 to 4 and 8 to 9 map to messages, and other bits are ignored. A failed
            // register read gives 0 and an empty list.
            var tmp = GetMeasurementErrors();
            var result = new List<string>();

            if ((tmp & 0x0001) > 0)
            {
                result.Add(Resources.DevErr_LoadingCalibr);
            }

            if ((tmp & 0x0002) > 0)
            {
                result.Add(Resources.DevErr_AlteraLoad);
            }

            if ((tmp & 0x0004) > 0)
            {
                result.Add(Resources.DevErr_AlteraVer);
            }

            if ((tmp & 0x0008) > 0)
            {
                result.Add(Resources.DevErr_AlteraVerUpd);
            }

            if ((tmp & 0x0010) > 0)
            {
                result.Add(Resources.DevErr_AlteraVerRestart);
            }

            if ((tmp & 0x0100) > 0)
                result.Add(Resources.DevErr_RefConnect1);

            if ((tmp & 0x0200) > 0)
                result.Add(Resources.DevErr_MeasConnect2);

            return result;
        }

        /// <summary>
        /// данные измерений в структуру
        /// </summary>
        public static void ConvertHeaderFromBytes(this Velnezo6Measure measure, byte[] arr)
        {
            // Lenght() depends only on the type, so it works on the still-default header before
            // parsing.
            if (arr.Length < measure.header.Lenght())
                throw new ArgumentException("Not enough data!");
            Velnezo6Header hdr = Utilities.FromBytes<Velnezo6Header>(arr);
            //CRC
            if (hdr.CRC != Utilities.CRC_Jalvarel(arr, measure.header.Lenght()))
            {
                // The header is reset to default before throwing, so a header with a mismatched
                // CRC never stays in measure.
                measure.header = new Velnezo6Header();
                throw new ArgumentException("Did't match CRC!");
            }

            measure.header = hdr;
        }

        public static void ConvertDataFromBytes(this Velnezo6Measure measure, byte[] arr, int data_shift)
        {
            uint data_len = (uint) measure.data[0].Lenght();

            var subArr = new byte[data_len];
            uint point_cnt = measure.header.CountPoint;

            // data_shift is the byte offset of the first record, and no CRC is checked on this
            // data. A buffer shorter than data_shift + CountPoint × 64 bytes makes BlockCopy
            // throw.
            for (int i = 0, ishift = data_shift; i < point_cnt; i++, ishift += (int) data_len)
            {
                System.Buffer.BlockCopy(arr, ishift, subArr, 0, (int) data_len);
                measure.data[i] = Utilities.FromBytes<Velnezo6Value>(subArr);
            }
        }

        /// <summary>
        /// запуск измерения с указанными параметрами 
        /// </summary>
        /// <param name="startFr">
        /// задает минимальное измеряемое значение частоты в Гц 
        /// диапазоном значений от 2 до 20000000 Гц</param>
        /// <param name="stopFr">
        /// задает максимальное измеряемое значение частоты в Гц 
        /// диапазоном значений от 2 до 20000000 Гц</param>
        /// <param name="pd">
        /// задает количество точек измерения приходящихся на одну декаду 
        /// значения от 5 до 500</param>
        /// <param name="volt">задает выходное напряжение в вольтах 
        /// диапазон значений от 0.05 до 10</param>
        /// <param name="options">
        /// Добавочные параметры измерения 
        /// 0x0002 - предварительно разгрузить цепь
        /// 0x0004 - выполнять измерения с дополнительным усилением
        /// дополнительного усиления на частотах &lt; 10 Гц
        /// 0x0008 - выполнять измерения с использованием режима
        /// непрерывного сканирования номиналов усиления в зависимости от измеренного импеданса во время сканирования частот 
        /// (временно не работает)</param>
        public static bool StartMeasure(double startFr = Velnezo6GlConst.DEF_MIN_FREQ_RANGE,
            double stopFr = Velnezo6GlConst.MAX_FREQ_RANGE, ushort pd = Velnezo6GlConst.DEF_COUNTPOINTD,
            double volt = Velnezo6GlConst.MAX_VOLTAGE, ushort options = 0)
        {
            // A device that is busy measuring throws here. Any other unfinished state returns
            // false with nothing sent.
            if (!MeasureIsFinished(true)) return false;
            // The device buffer is cleared before the new settings are written and the sweep
            // starts.
            ClearLastData();
            StartMeasureWithSettings(startFr, stopFr, pd, volt, options);
            return true;
        }

        /// <summary>
        /// quick measurement with settings in device
        /// </summary>
        public static bool RepeatMeasure()
        {
            if (!MeasureIsFinished(true)) return false;
            ClearLastData();
            StartQuick();
            return true;
        }
        #endregion
    }
}
