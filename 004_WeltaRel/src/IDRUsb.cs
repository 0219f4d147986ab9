/*
 * Contract shared by the USB transports: raw byte Write and timed Read against a receive buffer,
 * plus device reset, buffer clearing and disposal state.
 */
using System;

namespace WeltaRel
{
    public interface IDRUsb : IDisposable
    {
        bool IsDisposed { get; }
        void RestartDevice();
        void ClearReceiveStream();
        int Read(byte[] buffer, int offset, int count, int timeout = 5000);
        int Write(byte[] buffer, int offset, int count, int timeout = 500);
        int? FrameLimit { get; }
        bool ResetEnabled { get; set; }
    }
}
