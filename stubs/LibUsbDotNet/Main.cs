// Stands in for LibUsbDotNet.Main and the descriptor types 004 reads: device finder, endpoint ids, error codes, endpoint data events.
using System;

namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        /// <summary>
        /// Both ids are dropped, so every finder opens the same device. LibUsbDotNet's finder
        /// matches devices on them.
        /// </summary>
        public UsbDeviceFinder(int vid, int pid) { }
    }

    public enum ReadEndpointID : byte { Ep01 = 0x81 }

    public enum WriteEndpointID : byte { Ep02 = 0x02 }

    public enum ErrorCode { None, Error }

    public class EndpointDataEventArgs : EventArgs
    {
        public EndpointDataEventArgs(byte[] buffer, int count)
        {
            Buffer = buffer;
            Count = count;
        }

        public byte[] Buffer { get; }
        public int Count { get; }
    }

    public record UsbDeviceDescriptor(byte Protocol);
    public record UsbDeviceInfo(UsbDeviceDescriptor Descriptor);
    public record UsbEndpointDescriptor(byte EndpointID, short MaxPacketSize);
    public record UsbEndpointInfo(UsbEndpointDescriptor Descriptor);
    public record UsbInterfaceInfo(params UsbEndpointInfo[] EndpointInfoList);
    public record UsbConfigInfo(params UsbInterfaceInfo[] InterfaceInfoList);
}
