// Stands in for NModbus4's Modbus.IO: the stream a master talks through, and the USB adapter contracts 004 implements.
using System;

namespace Modbus.IO
{
    public interface IStreamResource : IDisposable
    {
        void DiscardInBuffer();
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }

    public interface IStreamResourceReconnect
    {
    }

    public interface IStreamResourceDeviceReset
    {
    }

    public interface IUsbAdapter
    {
        bool IsOpen { get; }
    }
}
