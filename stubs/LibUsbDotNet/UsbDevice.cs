// Stands in for LibUsbDotNet's UsbDevice: the instrument stand-in on 127.0.0.1:VELNEZO_DEVICE_PORT (default 5021) is the one USB device; nothing listening means no device.
using System;
using System.Net.Sockets;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
        bool ResetDevice();
    }

    public class UsbDevice : IUsbDevice, IDisposable
    {
        private const int DefaultPort = 5021;
        private readonly TcpClient _link;

        private UsbDevice(TcpClient link)
        {
            _link = link;
        }

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("VELNEZO_DEVICE_PORT"), out var p) ? p : DefaultPort;
            var link = new TcpClient { NoDelay = true };
            try
            {
                link.Connect("127.0.0.1", port);
                return new UsbDevice(link);
            }
            catch (SocketException)
            {
                link.Dispose();
                return null;
            }
        }

        public static void Exit() { }

        public UsbDeviceInfo Info { get; } = new UsbDeviceInfo(new UsbDeviceDescriptor(1));

        /// <summary>
        /// These descriptors are fixed, not read from the device as LibUsbDotNet does: one
        /// interface with endpoints 0x81 and 0x02, each with 64-byte packets.
        /// </summary>
        public UsbConfigInfo[] Configs { get; } =
        {
            new UsbConfigInfo(new UsbInterfaceInfo(new UsbEndpointInfo(new UsbEndpointDescriptor(0x81, 64)), new UsbEndpointInfo(new UsbEndpointDescriptor(0x02, 64))))
        };

        public bool IsOpen => _link.Connected;

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize)
        {
            return new UsbEndpointReader(_link.GetStream(), readBufferSize);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID)
        {
            return new UsbEndpointWriter(_link.GetStream());
        }

        /// <summary>
        /// These only report whether the link is connected and change nothing.
        /// </summary>
        public bool SetConfiguration(byte config) => IsOpen;
        public bool ClaimInterface(int interfaceID) => IsOpen;
        public bool ReleaseInterface(int interfaceID) => IsOpen;
        public bool ResetDevice() => IsOpen;

        public bool Close()
        {
            _link.Close();
            return true;
        }

        public void Dispose()
        {
            _link.Dispose();
        }
    }
}
