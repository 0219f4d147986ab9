// Stands in for NModbus4's Modbus.Device: an RTU master (CRC-16, functions 0x03, 0x06, 0x10; user functions 71/73 framed [slave][fc][length u16 LE][data][crc] both ways) over an IStreamResource.
using System;
using System.IO;
using Modbus.Data;
using Modbus.IO;
using Modbus.Message;

namespace Modbus.Device
{
    public abstract class ModbusDevice : IDisposable
    {
        protected ModbusDevice(IStreamResource resource)
        {
            Resource = resource;
        }

        protected IStreamResource Resource { get; }

        public void Dispose()
        {
            Resource?.Dispose();
        }
    }

    public abstract class ModbusMaster : ModbusDevice
    {
        private const int Retries = 3;

        protected ModbusMaster(IStreamResource resource) : base(resource) { }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // numberOfPoints is not range-checked here. NModbus4 rejects counts outside 1 to 125
            // with an ArgumentException.
            var response = Execute(slaveAddress, 0x03, RegisterCollection.ToBytes(new[] { startAddress, numberOfPoints }));
            return RegisterCollection.FromBytes(response, 3, response[2] / 2);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            // The echoed register address and value are not compared with the request. NModbus4
            // checks that the response repeats them.
            Execute(slaveAddress, 0x06, RegisterCollection.ToBytes(new[] { registerAddress, value }));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var values = RegisterCollection.ToBytes(data);
            var pdu = new byte[5 + values.Length];
            RegisterCollection.ToBytes(new[] { startAddress, (ushort)data.Length }).CopyTo(pdu, 0);
            pdu[4] = (byte)values.Length;
            values.CopyTo(pdu, 5);
            // The echoed start address and register count are not checked either, whereas NModbus4
            // compares both with the request.
            Execute(slaveAddress, 0x10, pdu);
        }

        public UserStrFunctionData UserStrFunctionCode(byte slaveAddress, byte[] data)
        {
            return new UserStrFunctionData(CustomFunction(slaveAddress, 71, data));
        }

        public byte[] CustomFunction(byte slaveAddress, byte functionCode, byte[] data)
        {
            var pdu = new byte[2 + data.Length];
            pdu[0] = (byte)data.Length;
            pdu[1] = (byte)(data.Length >> 8);
            data.CopyTo(pdu, 2);
            var response = Execute(slaveAddress, functionCode, pdu);
            var result = new byte[response.Length - 6];
            Array.Copy(response, 4, result, 0, result.Length);
            return result;
        }

        private byte[] Execute(byte slaveAddress, byte functionCode, byte[] pdu)
        {
            if (Resource is IUsbAdapter usb && !usb.IsOpen)
                throw new InvalidOperationException("Port not open.");

            var frame = new byte[pdu.Length + 4];
            frame[0] = slaveAddress;
            frame[1] = functionCode;
            pdu.CopyTo(frame, 2);
            Crc.Append(frame);

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Resource.DiscardInBuffer();
                    Resource.Write(frame, 0, frame.Length);
                    return ReadResponse(slaveAddress, functionCode);
                }
                catch (Exception ex) when ((ex is TimeoutException || ex is IOException) && attempt < Retries)
                {
                }
            }
        }

        private byte[] ReadResponse(byte slaveAddress, byte functionCode)
        {
            var head = ReadExactly(4);
            int length = (head[1] & 0x80) != 0 ? 5
                : head[1] == 0x03 ? 5 + head[2]
                : head[1] == 0x06 || head[1] == 0x10 ? 8
                : 6 + (head[2] | head[3] << 8);
            var frame = new byte[length];
            head.CopyTo(frame, 0);
            ReadExactly(length - 4).CopyTo(frame, 4);

            if (!Crc.Check(frame))
                throw new IOException("Checksum failed.");
            if (frame[0] != slaveAddress || (frame[1] & 0x7F) != functionCode)
                throw new IOException("Response does not match the request.");
            if ((frame[1] & 0x80) != 0)
                throw new SlaveException(frame[1], frame[2]);
            return frame;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = Resource.Read(buffer, read, count - read)) == 0)
                    throw new IOException("Read resulted in 0 bytes returned.");
            return buffer;
        }
    }

    public class ModbusSerialMaster : ModbusMaster
    {
        private ModbusSerialMaster(IStreamResource resource) : base(resource) { }

        public static ModbusSerialMaster CreateRtu(IStreamResource streamResource)
        {
            return new ModbusSerialMaster(streamResource);
        }
    }

    internal static class Crc
    {
        public static ushort Compute(byte[] frame, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        public static void Append(byte[] frame)
        {
            var crc = Compute(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        public static bool Check(byte[] frame)
        {
            var crc = Compute(frame, frame.Length - 2);
            return frame[frame.Length - 2] == (byte)crc && frame[frame.Length - 1] == (byte)(crc >> 8);
        }
    }
}
