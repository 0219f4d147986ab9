// Reads a block of the device's memory with Modbus function 73 (request data: command, arg1, arg2 u16, offset u32, length u16, LE; answer: the block's bytes), in chunks that fit one USB frame.
using System;
using Modbus.Device;

namespace JalvaRel.IO.F73
{
    public static class Function73Reader
    {
        private const byte FunctionCode = 73;
        private const int ChunkSize = 16000;

        public static byte[] CustomCommand(byte slaveAddress, ModbusMaster master, int arg1, int arg2, uint byteLength, int command, Action<int> progress = null)
        {
            var result = new byte[byteLength];
            int read = 0;
            while (read < byteLength)
            {
                var length = (ushort)Math.Min(ChunkSize, byteLength - read);
                var request = new byte[12];
                BitConverter.TryWriteBytes(new Span<byte>(request, 0, 2), (ushort)command);
                BitConverter.TryWriteBytes(new Span<byte>(request, 2, 2), (ushort)arg1);
                BitConverter.TryWriteBytes(new Span<byte>(request, 4, 2), (ushort)arg2);
                BitConverter.TryWriteBytes(new Span<byte>(request, 6, 4), read);
                BitConverter.TryWriteBytes(new Span<byte>(request, 10, 2), length);
                var chunk = master.CustomFunction(slaveAddress, FunctionCode, request);
                chunk.CopyTo(result, read);
                read += chunk.Length;
                progress?.Invoke(read);
                if (chunk.Length < length)
                    return result[..read];
            }
            return result;
        }
    }
}
