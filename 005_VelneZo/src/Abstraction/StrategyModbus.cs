/*
 * Implements the device communication contract over Modbus, addressing unit 1 in every request.
 * Each method gets a master from the injected connector and disposes it before returning, so
 * nothing stays open between calls. ReadMeasure runs the injected delegates in a fixed order:
 * create a measure, fetch the header with a function-73 read sized by the header view, convert it,
 * then read the point count and fetch that many table records. Control methods write single
 * registers, or one ten-register block for the start settings.
 */
using Modbus.Device;
using System;
using System.Linq;
using System.Text;
using VelneZo.interfaces;
using JalvaRel.IO.F73;
using VelneZo.Properties;

namespace VelneZo.Abstraction
{
    public class StrategyModbus : IVelnezoCommunication
    {
        private readonly IModbusConnector _modbusConnector;
        private readonly GetVelnezoHeader _getVelnezoHeader;
        private readonly GetVelnezoValue _getVelnezoValue;
        private readonly ConvertHeaderFromBytes _convertHeader;
        private readonly ConvertDataFromBytes _convertData;
        private readonly GetMeasure _getNewMeasure;
        private readonly ProtocolType _protocolType = ProtocolType.Modbus;

        public StrategyModbus(IModbusConnector modbusConnector, GetVelnezoHeader getVelnezoHeader, GetMeasure getMeasure, GetVelnezoValue getVelnezoValue, ConvertHeaderFromBytes convertHeaderFromBytes, ConvertDataFromBytes convertDataFromBytes) 
        {
            _modbusConnector = modbusConnector;
            _getVelnezoHeader = getVelnezoHeader;
            _getVelnezoValue = getVelnezoValue;
            _getNewMeasure = getMeasure;
            _convertData = convertDataFromBytes;
            _convertHeader = convertHeaderFromBytes;
        }

        public ProtocolType Protocol => _protocolType;

        public void ClearLastData() 
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
                modbus.WriteSingleRegister(0x01, VelnezoModbusRegister.ControlCommandClear, 1);
        }

        /// <summary>
        /// Reads two registers from 48, charge status then charge value, and returns them raw
        /// without decoding.
        /// </summary>
        public ushort[] GetBattaryInfo()
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
                return modbus.ReadHoldingRegisters(0x01, VelnezoModbusRegister.ChargeStatus, 2);
        }
   
        public ushort[] GetMeasureError() 
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
                return modbus.ReadHoldingRegisters(0x01, VelnezoModbusRegister.MeasurementError, 1);
        }

        /// <summary>
        /// Reads stop, error and stage (1602..1604) in one request. Finished means the stop
        /// register holds 1 and the stage is neither INIT nor STARTED; a null or short reply counts
        /// as not finished. With isStarted set, a STARTED stage throws instead of returning.
        /// </summary>
        public bool IsMeasureFinished(bool isStarted = false)
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
            {
                var values = modbus.ReadHoldingRegisters(0x01, VelnezoModbusRegister.ControlCommandStop, 3);
                if (values == null || values.Length < 3)
                    return false;

                if(isStarted && values[2]==(int)VelnezoHardState.STARTED)
                    throw new Exception(Resources.DeviceInMeasure);
                
                return values[0] == 1 && values[2] != (int)VelnezoHardState.INIT && values[2] != (int)VelnezoHardState.STARTED;
            }
        }
        public void MeasureStop() 
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
                modbus.WriteSingleRegister(0x01, VelnezoModbusRegister.ControlCommandStop, 1);
        }

        /// <summary>
        /// Returns null, not an empty measure, when the converted header reports zero points; the
        /// finally block disposes the master on every exit, including exceptions thrown by the
        /// delegates.
        /// </summary>
        public object ReadMeasure()
        {
            var measure = _getNewMeasure.Invoke();
            var modbus = _modbusConnector.Connect();
            try
            {
                IVelnezoHeader header = _getVelnezoHeader.Invoke(measure);
                // This first header view only supplies the byte length to request; its fields are
                // not read yet.
                var answerHeader = Function73Reader.CustomCommand(0x01, modbus, 0, 0, (uint)header.Lenght(), VelnezoModbusRegister.Func73_cmndReadOnlineRecord);
                _convertHeader(measure, answerHeader);
                // Taken again after conversion, since the point count must come from the bytes
                // just received.
                header = _getVelnezoHeader.Invoke(measure);//заполним заголовок данными из массива

                if (header.GetCountPoint() <= 0)
                    return null;

                var value = _getVelnezoValue.Invoke(measure);
                // A uint product, e.g. 200 points of 16-byte records request 3200 bytes.
                uint curveDataLength = header.GetCountPoint() * (uint)value.Lenght();//нужный объём данных
                var answerData = Function73Reader.CustomCommand(0x01, modbus, 0, 0, curveDataLength, VelnezoModbusRegister.Func73_cmndReadOnlineTable);
                // Table bytes are converted starting at offset 0.
                _convertData(measure, answerData, 0);
                return measure;
            }
            finally
            {
                modbus?.Dispose();
            }
        }

        /// <summary>
        /// Sends the ASCII text command through a user-defined function code and decodes the
        /// returned custom data as ASCII; a null reply or null payload gives an empty string.
        /// </summary>
        public string ReadState()
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
            {
                var command_state = Encoding.ASCII.GetBytes("STATE ?;");//чтение состояния
                var data = modbus.UserStrFunctionCode(0x01, command_state);
                if (data != null && data.CustomDataArray!=null)
                    return Encoding.ASCII.GetString(data.CustomDataArray.ToArray());
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// The ten words land on registers 1610..1619: F0 and FN as low word then high word, then
        /// pd, voltage, options, two zeros for 1617 and 1618, and 1 in ControlCommandStart.
        /// Example: startFr 100000 is 0x186A0, written as 0x86A0 then 0x0001.
        /// </summary>
        public void StartMeasureWithSettings(double startFr, double stopFr, ushort pd, double volt, ushort options)
        {
            using (ModbusMaster modbus = _modbusConnector.Connect())
            {
                // Casting drops any fraction, e.g. 1000.9 becomes 1000; volt is truncated the same
                // way to a ushort.
                var F0 = (uint)startFr;//начальная 
                var FN = (uint)stopFr;//конечная   
                ushort[] values = new ushort[]
                {
                (ushort)(F0 & 0xFFFF),
                (ushort)((F0 >> 16) & 0xFFFF),
                (ushort)(FN & 0xFFFF),
                (ushort)((FN >> 16) & 0xFFFF),
                pd,
                (ushort)volt,
                options,
                0,//резерв
                0,//резерв
                1   //запуск измерения
                };
                modbus.WriteMultipleRegisters(0x01, VelnezoModbusRegister.ControlCommandF0Low, values);
            }
        }
    }
}
