/*
 * Adapts the USB transport to the Modbus stream-resource interfaces. Each adapter holds a
 * UsbSelector and forwards writes, reads and buffer clears to it, mapping disposal and short
 * writes to TimeoutException. A static lock covers construction, writes, buffer clears, close and
 * connection probes across all adapters, while reads take no lock. The static HasConnected flag
 * records that an adapter opened the device and is cleared on Dispose. On Linux, TryReconnect can
 * replace the selector with a freshly opened one.
 */
using System;
using Modbus.IO;
using System.Threading;
using LibUsbDotNet;
using System.Runtime.InteropServices;

namespace WeltaRel
{
    public class USBAdapter : IStreamResourceReconnect, IStreamResource, IDisposable, IUsbAdapter, IStreamResourceDeviceReset
    {
        /// <summary>
        /// Shared by all adapters; lets ChechConnection skip probing.
        /// </summary>
        private static bool hasConnected = false;
        private static readonly object staticLock = new object();
        private UsbSelector _usb;

        public bool ForceDirect { get; }

        /// <summary>
        /// A UsbOpenException leaves the adapter constructed but closed, with HasConnected
        /// unchanged. Any other failure clears HasConnected and propagates.
        /// </summary>
        public USBAdapter(bool forceDirect)
        {
            ForceDirect = forceDirect;

            lock (staticLock)
            {
                try
                {
                    _usb = new UsbSelector(ForceDirect);
                    IsOpen = true;
                    HasConnected = true;
                }
                catch (UsbOpenException)
                {
                    IsOpen = false;
                }
                catch (Exception)
                {
                    HasConnected = false;
                    throw;
                }
            }
        }

        public USBAdapter() : this(false) { }

        public int? FrameLimit => _usb?.FrameLimit;

        /// <summary>
        /// Opening a UsbSelector disposes the transport it currently holds, so a probe made while
        /// HasConnected is false also closes that transport. A refusal inside UsbSelector's
        /// 5-second window also reads as false.
        /// </summary>
        public static bool ChechConnection(bool forceDirect = false)
        {
            if (HasConnected)
            {
                return true;
            }

            lock (staticLock)
            {
                try
                {
                    using (var usb = new UsbSelector(forceDirect))
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool HasConnected
        {
            get => hasConnected;
            private set
            {
                hasConnected = value;
            }
        }

        public int InfiniteTimeout => 0;

        /// <summary>
        /// Milliseconds passed to each Read.
        /// </summary>
        private int _readTimeout = 7000;

        public int ReadTimeout { get => _readTimeout; set => _readTimeout = value; }

        /// <summary>
        /// Milliseconds passed to each Write.
        /// </summary>
        private int _writeTimeout = 100;

        public int WriteTimeout { get => _writeTimeout; set => _writeTimeout = value; }

        public UsbSelector Source => _usb;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Disposes the selector and its transport, and marks the adapter closed even if that
        /// throws.
        /// </summary>
        public void Close()
        {
            lock (staticLock)
            {
                try
                {
                    _usb?.Dispose();
                }
                finally
                {
                    IsOpen = false;
                }
            }
        }

        public void DiscardInBuffer()
        {
            lock (staticLock)
            {
                _usb?.ClearReadStream();
            }
        }

        /// <summary>
        /// Does nothing when there is no selector or it is disposed. A short write count or a
        /// disposed transport becomes TimeoutException.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                lock (staticLock)
                {
                    if (_usb == null)
                    {
                        return;
                    }

                    if (_usb.IsDisposed)
                    {
                        return;
                    }

                    if (_usb.Write(buffer, offset, count, WriteTimeout) < count)
                    {
                        throw new TimeoutException();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                throw new TimeoutException();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Not under staticLock, so a read can wait for up to ReadTimeout while another thread
        /// writes. A missing or disposed selector fails at once with TimeoutException.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                if (_usb == null || _usb.IsDisposed)
                {
                    throw new TimeoutException();
                }

                return _usb.Read(buffer, offset, count, ReadTimeout);
            }
            catch (ObjectDisposedException)
            {
                throw new TimeoutException();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Acts only on Linux: it disposes the transport, shuts the library down, waits 2 s and
        /// opens a new selector. Any failure is swallowed, and the disposed selector then stays in
        /// place.
        /// </summary>
        public void TryReconnect()
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    _usb?.Dispose();
                    UsbDevice.Exit();
                    System.Threading.Thread.Sleep(2000);

                    _usb = new UsbSelector(ForceDirect);
                    IsOpen = true;
                    HasConnected = true;
                }
            }
            catch { }
        }

        public bool IsDisposed { get; set; }

        /// <summary>
        /// Reads false and ignores writes when there is no selector.
        /// </summary>
        public bool ResetEnabled { get => _usb?.ResetEnabled ?? false; set { if (_usb != null) _usb.ResetEnabled = value; } }

        /// <summary>
        /// HasConnected is cleared in every case, including when Close throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                IsDisposed = true;

                Close();
            }
            catch (Exception exc)
            {
                OutDebugMessage(exc);
            }
            finally
            {
                HasConnected = false;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Dispose();
            }
        }


        private static void OutDebugMessage(Exception exc)
        {
        }
    }
}
