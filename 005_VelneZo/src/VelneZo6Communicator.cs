/*
 * Talks to the VelneZo6 device over Modbus RTU through a USB adapter, opening a fresh connection
 * through Connect for every call and disposing it when the call ends. Plain holding-register reads
 * and writes cover battery, configuration, error bits, measurement stage, stop, clear and start.
 * ASCII commands go through the custom F71 string function. Measurement results come back as byte
 * blocks through Function73Reader and are decoded into Velnezo6Measure by the two Convert
 * extension methods. Starting a measurement is a fixed sequence: MeasureIsFinished(true), then
 * ClearLastData, then either the full settings write or the quick-start register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WeltaRel;
using Modbus.Device;
using Modbus.IO;
using Modbus.Message;
using JalvaRel.IO.F73;
using JalvaRel.IO.F71;
using JalvaRel.Commands;
using System.Collections;
using VelneZo.Properties;

namespace VelneZo
{
    public static class VelneZo6Communicator
    {
        public const string DeviceType = "VelneZo6";
        public const int StartTimeout = 1000;
        public const int ReadTimeout = 250;

        /// <summary>
        /// Every request in this class goes to Modbus slave 1.
        /// </summary>
        private const byte slaveAddress = 1;

        /// <summary>
        /// Wraps the adapter's UsbOpenException in a plain Exception carrying the localized
        /// W_UsbPortNotOpen text; other failures pass through unchanged.
        /// </summary>
        static ModbusMaster Connect()
        {
            try
            {
                return ModbusSerialMaster.CreateRtu(new USBAdapter());
            }
            catch (UsbOpenException)
            {
                throw new Exception(Resources.W_UsbPortNotOpen);
            }
        }

        /// <summary>
        /// Читает текущий уровень заряда и статус зарядки от внутреннего источника питания.
        /// </summary>
        /// <returns>Состояние батареи</returns>
        public static Velnezo6BatteryInfo GetBatteryInfo()
        {
            try
            {
                // Reads two registers starting at 48. answer[0] is a status word whose low three
                // bits are decoded below, and answer[1] is copied as the charge Value.
                using (ModbusMaster master = Connect())
                {
                    // считывание регистров с состоянием и уровнем заряда батареи
                    ushort[] answer = master.ReadHoldingRegisters(slaveAddress, 48, 2);

                    // Проверяем, есть ли в ответе значение в остальных регистрах
                    if (answer == null || answer.Length < 2)
                    {
                        return new Velnezo6BatteryInfo();
                    }

                    // Both registers being zero is reported as IsInvalid rather than as a charged
                    // battery with level 0.
                    if (answer[0] == 0 && answer[1] == 0)
                    {
                        return new Velnezo6BatteryInfo() { IsInvalid = true };
                    }

                    var battInfo = new Velnezo6BatteryInfo() { Value = answer[1] };
                    // BitConverter gives the word's bytes in machine order, so on a little-endian
                    // host batteryStateId[0..2] are bits 0–2 of the status word.
                    var batteryStateId = new BitArray(BitConverter.GetBytes(answer[0]));

                    // Worked cases for the low three bits: status 1 or 2 sets IsCharging, 4 sets
                    // IsError, and 0 sets IsCharged, which is reachable only with a non-zero Value
                    // because both-zero returned above. Any other mix, such as 3, leaves all three
                    // flags false, and higher bits are ignored.
                    battInfo.IsCharging = batteryStateId[0] && !batteryStateId[1] && !batteryStateId[2] ||
                                          !batteryStateId[0] && batteryStateId[1] && !batteryStateId[2];
                    battInfo.IsError = !batteryStateId[0] && !batteryStateId[1] && batteryStateId[2];
                    battInfo.IsCharged = !batteryStateId[0] && !batteryStateId[1] && !batteryStateId[2];

                    return battInfo;
                }
            }
            catch
            {
                // read error
            }

            // Reached after any exception, including a failed Connect. It returns the same default
            // object as a short reply does.
            return new Velnezo6BatteryInfo();
        }


        /// <summary>
        /// Читает состояние конфигурации устройства.
        /// </summary>
        public static ushort GetDeviceConfig()
        {
            try
            {
                // Reads the single register 50. Any exception ends in the 0 below, so 0 also
                // stands for a failed read.
                using (ModbusMaster master = Connect())
                {
                    // считывание регистров конфигурации устройства
                    ushort[] answer = master.ReadHoldingRegisters(slaveAddress, 50, 1);

                    // Проверяем, есть ли в ответе значение в этом регистре
                    if (answer != null && answer.Length < 1)
                    {
                        return 0;
                    }

                    return answer[0];
                }
            }
            catch
            {
                // read error
            }

            return 0;
        }

        /// <summary>
        /// Получает код последней ошибки измерения.
        /// </summary>
        private static ushort GetMeasurementErrors()
        {
            try
            {
                // Reads register 1603, a bit mask that GetListErrors turns into messages. A
                // failure returns 0, which GetListErrors shows as no errors.
                using (ModbusMaster master = Connect())
                {
                    ushort[] answer = master.ReadHoldingRegisters(slaveAddress, 1603, 1);

                    if (answer != null && answer.Length < 1)
                    {
                        return 0;
                    }

                    return answer[0];
                }
            }
            catch
            {
                // something wrong
            }

            return 0;
        }

        /// <summary>
        /// Прочитать состояние автомата измерения
        /// </summary>
        public static Velnezo6HardState GetMeasurementStage()
        {
            try
            {
                using (ModbusMaster master = Connect())
                {
                    // Register 1604 holds the stage; a short reply or any failure gives NONE.
                    ushort[] answer = master.ReadHoldingRegisters(slaveAddress, 1604, 1);

                    if (answer == null || answer.Length < 1)
                    {
                        return Velnezo6HardState.NONE;
                    }

                    // The raw value is cast without a range check, so a number with no named
                    // Velnezo6HardState member still comes back as that number.
                    return (Velnezo6HardState)answer[0];
                }
            }
            catch
            {
                // something wrong
            }

            return Velnezo6HardState.NONE;
        }

        /// <summary>
        /// Остановить текущее измерение.
        /// </summary>
        public static void StopMeasurement()
        {
            // Writes 1 to register 1602. Unlike the reads there is no catch, so a missing adapter
            // surfaces as the W_UsbPortNotOpen exception.
            using (ModbusMaster master = Connect())
            {
                master.WriteSingleRegister(slaveAddress, 1602, 1);
            }
        }

        /// <summary>
        /// Проверить завершено ли измерение.
        /// </summary>
        /// <param name="isStarted"></param>
        public static bool MeasureIsFinished(bool isStarted = false)
        {
            using (ModbusMaster master = Connect())
            {
                // One request covers registers 1602–1604: answer[0] is 1602, the register
                // StopMeasurement writes; answer[1] is 1603, the error mask; answer[2] is 1604,
                // the stage.
                ushort[] answer = master.ReadHoldingRegisters(slaveAddress, 1602, 3);

                if (answer == null || answer.Length < 3)
                {
                    return false;
                }

                // StartMeasure and RepeatMeasure pass isStarted, which turns stage 4 into an
                // exception instead of a plain "not finished".
                if (isStarted && answer[2] == 4)
                {
                    throw new Exception(Resources.DeviceInMeasure);
                }

                // Examples: [1, x, 3] gives true, while [1, x, 2] and [0, x, 3] give false. [1, x,
                // 4] returns false only when isStarted is false, because otherwise the throw above
                // fires first.
                return answer[0] == 1 && answer[2] != 2 && 
                    answer[2] != 4;
            }
        }

        /// <summary>
        /// Очищает регистр последнего измерения.
        /// </summary>
        public static void ClearLastData()
        {
            // Writes 1 to register 1607. StartMeasure and RepeatMeasure call this between the idle
            // check and the start.
            using (ModbusMaster master = Connect())
            {
                master.WriteSingleRegister(slaveAddress, 1607, 1);
            }
        }
        
        /// <summary>
        /// Начинает новое измерение с выставленными параметрами.
        /// </summary>
        static void StartMeasureWithSettings(double startFr, double stopFr, ushort pd, double volt, ushort options)
        {
            using (ModbusMaster master = Connect())
            {
                // Frequencies are scaled by 100 and truncated to uint, so 20 becomes 2000 and
                // 20000e3 becomes 2,000,000,000 (0x77359400). The scaled value must fit its target
                // type: at most 42,949,672.95 for a frequency and 655.35 for volt.
                var startFactor = (uint)(startFr * 100);
                var stopFactor = (uint)(stopFr * 100);

                var data = new ushort[10];
                // Each 32-bit factor is sent low word first; for example, the stop factor
                // 0x77359400 goes out as 0x9400 and then 0x7735.
                data[0] = (ushort)(startFactor & 0xffff);
                data[1] = (ushort)((startFactor >> 16) & 0xffff);
                data[2] = (ushort)(stopFactor & 0xffff);
                data[3] = (ushort)((stopFactor >> 16) & 0xffff);
                data[4] = pd;
                data[5] = (ushort)(volt * 100);
                data[6] = options;
                data[7] = 0;
                data[8] = 0;
                // The ten words fill registers 1610–1619, so this final 1 lands in 1619, the
                // register StartQuick writes. data[7] and data[8] zero registers 1617 and 1618.
                data[9] = 1;

                master.WriteMultipleRegisters(slaveAddress, 1610, data);
            }
        }

        /// <summary>
        /// Запуск измерения с последними выставленными параметрами (QUICK)
        /// </summary>
        static void StartQuick()
        {
            using (ModbusMaster master = Connect())
            {
                // Only register 1619 is written here; registers 1610–1618 are not sent.
                master.WriteSingleRegister(slaveAddress, 1619, 1);
            }
        }

        /// <summary>
        /// Отправить команду по FUNC 71
        /// </summary>
        static void F71WithoutAnswer(string query)
        {
            using (ModbusMaster master = Connect())
            {
                // The reply returned by UserStrFunctionCode is discarded.
                master.UserStrFunctionCode(slaveAddress, Encoding.ASCII.GetBytes(query));
            }
        }

        /// <summary>
        /// Отправить команду по FUNC 71 и получить ответ
        /// </summary>
        static string F71WithAnswer(string query)
        {
            using (ModbusMaster master = Connect())
            {
                UserStrFunctionData rcvData = master.UserStrFunctionCode(slaveAddress, Encoding.ASCII.GetBytes(query));

                if (rcvData != null && rcvData.CustomDataArray != null)
                {
                    // Only CustomDataArray is decoded. A null reply or null data gives
                    // string.Empty, which is the case ReadDeviceType checks first.
                    return Encoding.ASCII.GetString(rcvData.CustomDataArray.ToArray());
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Отправить команду по FUNC 71 и получить ответ
        /// </summary>
        public static string F71(string query, Encoding encoding)
        {
            using (ModbusMaster master = Connect())
            {
                // The caller's encoding is used both for the query bytes and for decoding the
                // reply.
                UserStrFunctionData rcvData = master.UserStrFunctionCode(slaveAddress, encoding.GetBytes(query));

                if (rcvData != null && rcvData.CustomDataArray != null)
                {
                    return encoding.GetString(rcvData.CustomDataArray.ToArray());
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Читает версию прошивки.
        /// </summary>
        public static string ReadVersion()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.VER);
        }

        /// <summary>
        /// Читает тип устройства.
        /// </summary>
        public static string ReadDeviceType()
        {
            var deviceType = F71WithAnswer(Velnezo6ModbusQueryF71.DEVICETYPE);

            if (deviceType == string.Empty)
            {
                return deviceType;
            }

            // For example, the reply "DEVICETYPE VelneZo6;" splits on spaces into two parts, and
            // trimming ';' from the second gives "VelneZo6". A reply without the keyword, or with
            // only one token, gives string.Empty.
            if (deviceType.Contains("DEVICETYPE"))
            {
                var arr = deviceType.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (arr.Length >= 2)
                {
                    return arr[1].TrimEnd(new[] { ';' });
                }

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Узнать занято ли устройство.
        /// </summary>
        public static string ReadBusy()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.BUSY);
        }

        /// <summary>
        /// Читает код ошибки.
        /// </summary>
        public static string ReadError()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.ERROR);
        }

        /// <summary>
        /// Достает состояние батареи.
        /// </summary>
        public static string ReadChargeStatus()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.CHARGESTATUS);
        }

        /// <summary>
        /// Достает уровень питания.
        /// </summary>
        public static string ReadChargeLevel()
        {
            return F71WithAnswer(Velnezo6ModbusQueryF71.CHARGELEVEL);
        }

        /// <summary>
        /// Очищает регистр последнего измерения.
        /// </summary>
        public static void ClearLastMeasure()
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.CLEAR);
        }

        /// <summary>
        /// Остановить текущее измерение.
        /// </summary>
        public static void StopMeasure()
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.STOP);
        }

        /// <summary>
        /// Однополосный тест.
        /// </summary>
        public static void RunSingleFreqBand(int freq)
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.SINGLE(freq));
        }

        /// <summary>
        /// Однополосный тест с параметрами.
        /// </summary>
        public static void RunSingleWithParam(int freqBegin, int freqEnd, int pd)
        {
            F71WithoutAnswer(Velnezo6ModbusQueryF71.SINGLE(freqBegin, freqEnd, pd));
        }

        /// <summary>
        /// Читает результаты измерения.
        /// </summary>
        public static Velnezo6Measure ReadMeasure()
        {
            try
            {
                Velnezo6Measure measure = new Velnezo6Measure();

                using (ModbusMaster master = Connect())
                {
                    // The first block read takes Lenght() header bytes from address 0x8060.
                    // ConvertHeaderFromBytes then decodes them and throws on a short block or a
                    // CRC mismatch.
                    byte[] headerBytes = Function73Reader.CustomCommand(slaveAddress, master, 0, 0, (uint)measure.header.Lenght(), 0x8060, null);

                    ConvertHeaderFromBytes(measure, headerBytes);

                    if (measure.header.CountPoint > 0)
                    {
                        // The data size is CountPoint times one Velnezo6Value record; for example,
                        // 100 points of a 64-byte record request 6400 bytes from 0x8070.
                        uint freq_size = measure.header.CountPoint * (uint)measure.data[0].Lenght();
                        byte[] valueBytes = Function73Reader.CustomCommand(slaveAddress, master, 0, 0, freq_size, 0x8070, null);

                        // Points start at offset 0 of the second block. More than 4000 points
                        // overflow the fixed data array, and that, like every other failure here,
                        // ends in the catch.
                        ConvertDataFromBytes(measure, valueBytes,0);
                    }
                }

                return measure;
            }
            catch
            {
                // something wrong
            }

            // Any failure discards the partly filled measure and returns a new one with a default
            // header, so CountPoint is 0.
            return new Velnezo6Measure();
        }

        public static List<string> GetListErrors()
        {
            // Bits 0–4, 8 and 9 each add one message, and other bits are ignored. For example, err
            // = 259 (256+2+1) yields LoadingCalibr, AlteraLoad and RefConnect1, in that order; a
            // failed read gives 0 and an empty list.
            var err = GetMeasurementErrors();
            var list = new List<string>();

            if ((err & 1) > 0)
            {
                list.Add(Resources.DevErr_LoadingCalibr);
            }

            if ((err & 2) > 0)
            {
                list.Add(Resources.DevErr_AlteraLoad);
            }

            if ((err & 4) > 0)
            {
                list.Add(Resources.DevErr_AlteraVer);
            }

            if ((err & 8) > 0)
            {
                list.Add(Resources.DevErr_AlteraVerUpd);
            }

            if ((err & 16) > 0)
            {
                list.Add(Resources.DevErr_AlteraVerRestart);
            }

            if ((err & 256) > 0)
            {
                list.Add(Resources.DevErr_RefConnect1);
            }

            if ((err & 512) > 0)
            {
                list.Add(Resources.DevErr_MeasConnect2);
            }

            return list;
        }

        /// <summary>
        /// Конвертирует массив байтов в заголовок измерения.
        /// </summary>
        /// <param name="measure">Измерение.</param>
        /// <param name="arr">Массив байтов.</param>
        public static void ConvertHeaderFromBytes(this Velnezo6Measure measure, byte[] arr)
        {
            // Precondition: the block holds at least one marshaled Velnezo6Header; extra bytes are
            // allowed.
            if (arr.Length < measure.header.Lenght())
            {
                throw new ArgumentException("Not enough data!");
            }

            var header = Utilities.FromBytes<Velnezo6Header>(arr);

            // Utilities.CRC_Jalvarel computes the CRC over Lenght() bytes of the block, and the
            // result must equal the CRC field just decoded. On a mismatch the measure gets a
            // default header before the throw, so CountPoint reads 0.
            if (header.CRC != Utilities.CRC_Jalvarel(arr, measure.header.Lenght()))
            {
                measure.header = new Velnezo6Header();
                throw new ArgumentException("Did't match CRC!");
            }

            measure.header = header;
        }

        /// <summary>
        /// Конвертирует массив байтов в значение измерения.
        /// </summary>
        /// <param name="measure">Измерение.</param>
        /// <param name="arr">Массив байтов.</param>
        public static void ConvertDataFromBytes(this Velnezo6Measure measure, byte[] arr, int data_shift)
        {
            // Relies on header.CountPoint already being set, so ConvertHeaderFromBytes must run
            // first. With a 64-byte record and data_shift 0, point i is copied from bytes 64·i
            // through 64·i+63.
            int len = measure.data[0].Lenght();
            
            var count = measure.header.CountPoint;

            byte[] dataBytes = new byte[len];

            for (int i = 0, shift = data_shift; i < count; i++, shift += len)
            {
                // One dataBytes buffer is reused for every point. BlockCopy throws if arr is
                // shorter than data_shift + count·len.
                Buffer.BlockCopy(arr, shift, dataBytes, 0, len);
                measure.data[i] = Utilities.FromBytes<Velnezo6Value>(dataBytes);
            }
        }

        /// <summary>
        /// Запуск измерения с указанными параметрами.
        /// </summary>
        /// <param name="startFr">F0.</param>
        /// <param name="stopFr">FN.</param>
        /// <param name="pd">Точек на декаду.</param>
        /// <param name="volt">Напряжение.</param>
        /// <param name="options">Опции.</param>
        /// <returns>Получилось ли запустить измерение.</returns>
        public static bool StartMeasure(double startFr = Velnezo6GlConst.DEF_MIN_FREQ_RANGE, double stopFr = Velnezo6GlConst.MAX_FREQ_RANGE,
            ushort pd = Velnezo6GlConst.DEF_COUNTPOINTD, double volt = Velnezo6GlConst.MAX_VOLTAGE, ushort options = 0)
        {
            // Check if device isn't busy!
            if (!MeasureIsFinished(true))
            {
                // False means the device was not idle. Stage 4 throws instead, and connection
                // errors also propagate to the caller.
                return false;
            }

            // And clear it!
            ClearLastData();

            // Each of the three steps opens its own connection. True only means the settings block
            // was written without an exception.
            StartMeasureWithSettings(startFr, stopFr, pd, volt, options);

            return true;
        }

        /// <summary>
        /// Запуск измерения (QUICK)
        /// </summary>
        /// <returns>Получилось ли запустить измерение.</returns>
        public static bool RepeatMeasure()
        {
            // Check if device isn't busy!
            if (!MeasureIsFinished(true))
            {
                return false;
            }

            // And clear it!
            ClearLastData();

            // Uses the same guard and clear as StartMeasure, but starts through register 1619
            // alone.
            StartQuick();

            return true;
        }
    }
}
