// Stands in for NModbus4's Modbus.Message, Modbus.Data and Modbus.SlaveException: function 71's text answer, register packing, slave exceptions.
using System;
using System.Collections.Generic;

namespace Modbus.Message
{
    public class UserStrFunctionData
    {
        public UserStrFunctionData(byte[] data)
        {
            CustomDataArray = data;
        }

        public IEnumerable<byte> CustomDataArray { get; }
    }
}

namespace Modbus.Data
{
    /// <summary>
    /// NModbus4's RegisterCollection is a Collection&lt;ushort&gt; that gives its bytes through
    /// NetworkBytes. This stub keeps only static conversions, packing each register big-endian,
    /// high byte first.
    /// </summary>
    internal static class RegisterCollection
    {
        public static byte[] ToBytes(ushort[] registers)
        {
            var bytes = new byte[registers.Length * 2];
            for (int i = 0; i < registers.Length; i++)
            {
                bytes[2 * i] = (byte)(registers[i] >> 8);
                bytes[2 * i + 1] = (byte)registers[i];
            }
            return bytes;
        }

        public static ushort[] FromBytes(byte[] bytes, int offset, int count)
        {
            var registers = new ushort[count];
            for (int i = 0; i < count; i++)
                registers[i] = (ushort)(bytes[offset + 2 * i] << 8 | bytes[offset + 2 * i + 1]);
            return registers;
        }
    }
}

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte exceptionCode)
            : base($"Function code {functionCode & 0x7F}: slave exception code {exceptionCode}.")
        {
            SlaveExceptionCode = exceptionCode;
        }

        public byte SlaveExceptionCode { get; }
    }
}
