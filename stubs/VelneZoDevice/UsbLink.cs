// Stands in for the instrument's USB port: Modbus RTU frames for slave 1 over a loopback TCP link (stubs/LibUsbDotNet is the other end).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VelneZoDevice
{
    internal sealed class UsbLink : IDisposable
    {
        private const byte Slave = 1;
        private readonly Instrument _device;
        private readonly TcpListener _listener;

        public UsbLink(Instrument device, int port)
        {
            _device = device;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Dispose() => _listener.Stop();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    int first;
                    // This stub drops bytes other than address 1 one at a time and takes each
                    // frame's length from its function code, whereas Modbus RTU on a serial line
                    // ends a frame with a silence of at least 3.5 character times.
                    while ((first = stream.ReadByte()) >= 0)
                    {
                        if (first != Slave)
                            continue;
                        var request = ReadFrame(stream);
                        if (request.Length == 2)
                            while (client.Available > 0)
                                stream.ReadByte();
                        else if (Crc(request, request.Length - 2) != BitConverter.ToUInt16(request, request.Length - 2))
                            continue;
                        var response = Answer(request);
                        stream.Write(response, 0, response.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadFrame(Stream stream)
        {
            var head = new byte[8];
            head[0] = Slave;
            head[1] = Read(stream, head, 1, 1)[1];
            int length = head[1] switch
            {
                0x03 or 0x06 => 8,
                0x10 => 9 + Read(stream, head, 2, 5)[6],
                71 or 73 => 6 + BitConverter.ToUInt16(Read(stream, head, 2, 2), 2),
                _ => 0,
            };
            if (length == 0)
                return head[..2];
            var frame = new byte[length];
            Array.Copy(head, frame, Math.Min(8, length));
            int known = head[1] == 0x10 ? 7 : head[1] >= 71 ? 4 : 2;
            Read(stream, frame, known, length - known);
            return frame;
        }

        private static byte[] Read(Stream stream, byte[] buffer, int offset, int count)
        {
            stream.ReadExactly(buffer, offset, count);
            return buffer;
        }

        private byte[] Answer(byte[] q)
        {
            byte[] pdu;
            try
            {
                if (q.Length < 8)
                    throw new DeviceException(1);
                int address = q[2] << 8 | q[3], value = q[4] << 8 | q[5];
                switch (q[1])
                {
                    case 0x03:
                        if (value < 1 || value > 125)
                            throw new DeviceException(3);
                        pdu = new byte[1 + 2 * value];
                        pdu[0] = (byte)(2 * value);
                        for (int i = 0; i < value; i++)
                        {
                            var r = _device.ReadRegister(address + i);
                            (pdu[1 + 2 * i], pdu[2 + 2 * i]) = ((byte)(r >> 8), (byte)r);
                        }
                        break;
                    case 0x06:
                        _device.WriteRegister(address, (ushort)value);
                        pdu = q[2..6];
                        break;
                    case 0x10:
                        if (value < 1 || value > 123 || q[6] != 2 * value)
                            throw new DeviceException(3);
                        for (int i = 0; i < value; i++)
                            _device.WriteRegister(address + i, (ushort)(q[7 + 2 * i] << 8 | q[8 + 2 * i]));
                        pdu = q[2..6];
                        break;
                    case 71:
                        pdu = WithLength(Encoding.ASCII.GetBytes(_device.Command(Encoding.ASCII.GetString(q, 4, q.Length - 6))));
                        break;
                    case 73:
                        if (q.Length != 18)
                            throw new DeviceException(3);
                        pdu = WithLength(_device.ReadBlock(BitConverter.ToUInt16(q, 4), BitConverter.ToUInt16(q, 6), BitConverter.ToUInt16(q, 8), BitConverter.ToInt32(q, 10), BitConverter.ToUInt16(q, 14)));
                        break;
                    default:
                        throw new DeviceException(1);
                }
            }
            catch (DeviceException ex)
            {
                return Frame((byte)(q[1] | 0x80), new[] { ex.Code });
            }
            return Frame(q[1], pdu);
        }

        private static byte[] WithLength(byte[] data)
        {
            var pdu = new byte[data.Length + 2];
            BitConverter.TryWriteBytes(pdu.AsSpan(), (ushort)data.Length);
            data.CopyTo(pdu, 2);
            return pdu;
        }

        private static byte[] Frame(byte function, byte[] pdu)
        {
            var frame = new byte[pdu.Length + 4];
            frame[0] = Slave;
            frame[1] = function;
            pdu.CopyTo(frame, 2);
            BitConverter.TryWriteBytes(frame.AsSpan(frame.Length - 2), Crc(frame, frame.Length - 2));
            return frame;
        }

        private static ushort Crc(byte[] frame, int length)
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
    }
}
