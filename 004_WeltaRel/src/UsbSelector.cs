/*
 * A static ActiveWatch gates construction: it is restarted after every Read and when a Protocol 1
 * device is opened, and stopped on Dispose. While it has been running under 5 seconds, a new
 * selector is refused with UsbOpenException. Construction, under a static lock, disposes any
 * previous transport before opening the device by vendor and product ID. Transfers are forwarded
 * to Source, the chosen IDRUsb.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace WeltaRel
{
    /// <summary>
    /// Opens the instrument and picks the transfer mode: Protocol 1 or forceDirect gives
    /// MisaTiaDirect, otherwise MisaTiaOriginal. Only one device is held at a time.
    /// </summary>
    public class UsbSelector : IDisposable
    {
        /// <summary>
        /// Most recently opened transport across all selectors; the next constructor disposes and
        /// replaces it.
        /// </summary>
        private static IDRUsb CurrentUsb { get; set; }

        public UsbSelector(bool forceDirect = false)
        {
            lock (staticInitLock)
            {
                // E.g. if a Read finished 2 s ago through an undisposed selector, the watch shows
                // about 2000 ms and this throws. After that selector's Dispose the watch is
                // stopped, and opening proceeds.
                if (ActiveWatch.IsRunning && ActiveWatch.ElapsedMilliseconds < 5000)
                {
                    throw new UsbOpenException();
                }

                if (CurrentUsb != null)
                {
                    if (CurrentUsb.IsDisposed)
                    {
                        CurrentUsb = null;
                    }
                    else
                    {
                        CurrentUsb.Dispose();
                        CurrentUsb = null;
                    }
                }

                var usb = UsbDevice.OpenUsbDevice(UsbFinder);

                if (usb == null)
                {
                    throw new UsbOpenException();
                }
                else
                {
                    // The protocol field of the device descriptor decides the transport.
                    if (usb.Info.Descriptor.Protocol == 1)
                    {
                        this.Source = new MisaTiaDirect(usb);
                    }
                    else
                    {
                        if (forceDirect)
                        {
                            this.Source = new MisaTiaDirect(usb);
                            // Returning here skips ActiveWatch.Restart below, so only the
                            // Protocol 1 path restarts the watch.
                            CurrentUsb = this.Source;
                            return;
                        }
                        else
                        {
                            this.Source = new MisaTiaOriginal(usb, true);
                            CurrentUsb = this.Source;
                            return;
                        }
                    }
                }

                ActiveWatch.Restart();

                CurrentUsb = this.Source;
            }
        }

        public bool ResetEnabled { get => Source.ResetEnabled; set => Source.ResetEnabled = value; }

        public int? FrameLimit => Source?.FrameLimit;

        public IDRUsb CreateUsb()
        {
            return null;
        }

        private static UsbDeviceFinder UsbFinder = new UsbDeviceFinder(VSUsbConstants.VC_USB_VID, VSUsbConstants.VC_USB_PID);
        private static object staticInitLock = new object();
        public static Stopwatch ActiveWatch { get; } = new Stopwatch();

        /// <summary>
        /// Opens a temporary selector on a pool thread, asks its device to reset and disposes it.
        /// Every failure is swallowed, including the 5-second refusal.
        /// </summary>
        public static async Task Restart(bool forceDirect = false)
        {
            await Task.Run(new Action(() =>
            {
                try
                {
                    using (var tmp = new UsbSelector(forceDirect))
                    {
                        tmp.Source?.RestartDevice();
                    }
                }
                catch { }
            }));

        }

        public IDRUsb Source { get; private set; } = null;

        /// <summary>
        /// Also true when construction never assigned Source.
        /// </summary>
        public bool IsDisposed { get => Source == null || Source.IsDisposed; }

        public static bool DeviceExists()
        {
            try
            {
                var device = UsbDevice.OpenUsbDevice(UsbFinder);
                if (device == null)
                {
                    return false;
                }
                device.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void ClearReadStream()
        {
            Source.ClearReceiveStream();
        }

        public int Write(byte[] buffer, int offset, int count, int timeout = 500)
        {
            return Source.Write(buffer, offset, count, timeout);
        }

        /// <summary>
        /// Restarts ActiveWatch even when the read times out, so every Read attempt reopens the
        /// 5-second window.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeout = 5000)
        {
            try
            {
                return Source.Read(buffer, offset, count, timeout);
            }
            finally
            {
                ActiveWatch.Restart();
            }
        }

        /// <summary>
        /// Stops the shared watch no matter which selector started it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Source?.Dispose();
            }
            finally
            {
                lock (staticInitLock)
                {
                    ActiveWatch.Stop();
                }
            }
        }
    }

}
