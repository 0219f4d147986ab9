/*
 * Talks to the USB device with synchronous writes and event-driven reads. Init claims interface 0,
 * hooks the endpoint reader's DataReceived event so each arriving packet is appended to
 * ReceiveStream, and opens the writer. Write sends a copy of the caller's bytes in one transfer,
 * and Read polls ReceiveStream until the requested count is buffered or the timeout passes. A
 * failed send can trigger ComplexRestart, which disposes this object and re-runs Init on a freshly
 * found device, so one instance can outlive several device handles.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace WeltaRel
{
    public class MisaTiaDirect : IDRUsb
    {
        private const int BUF_SIZE = 131072;
        public UsbDevice MisaTiaDevice;
        private UsbEndpointReader reader;
        private UsbEndpointWriter writer;
        /// <summary>
        /// Matches the device by vendor and product ID; it is static, so every instance looks up
        /// the same device.
        /// </summary>
        private static UsbDeviceFinder UsbFinder = new UsbDeviceFinder(VSUsbConstants.VC_USB_VID, VSUsbConstants.VC_USB_PID);
        public int? FrameLimit => null;
        private object _sendLock = new object();
        /// <summary>
        /// Milliseconds used as the transfer timeout in Send; Init raises it to 1000 on Linux.
        /// </summary>
        public int WriteDelay { get; private set; } = 500;
        /// <summary>
        /// When false, a failed send returns false instead of resetting the device; it is exposed
        /// through ResetEnabled.
        /// </summary>
        public bool CanResetDevice { get; private set; } = true;

        internal LockedStream ReceiveStream { get; private set; } = new LockedStream();

        public MisaTiaDirect(UsbDevice device)
        {
            Init(device);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Probes for the device by opening and immediately closing it; any exception counts as
        /// absent.
        /// </summary>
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

        /// <summary>
        /// Only asks the device to reset; errors are swallowed, and this object's endpoints are not
        /// reopened.
        /// </summary>
        public void RestartDevice()
        {

            try
            {
                (MisaTiaDevice as IUsbDevice)?.ResetDevice();
            }
            catch { }
        }

        /// <summary>
        /// ComplexRestart also calls this after Dispose, which is why it clears IsDisposed and
        /// rebuilds the receive stream before binding the new device.
        /// </summary>
        private void Init(UsbDevice device)
        {
            IsDisposed = false;
            // Dispose leaves ReceiveStream disposed, and ClearReceiveStream replaces it, so this
            // call must come before the reader starts raising events.
            ClearReceiveStream();

            MisaTiaDevice = device;

            if (MisaTiaDevice == null)
            {
                throw new UsbOpenException();
            }

            if (MisaTiaDevice is IUsbDevice wholeUsbDevice)
            {
                // Select config #1
                wholeUsbDevice.SetConfiguration(1);

                // Claim interface #0.
                if (!wholeUsbDevice.ClaimInterface(0))
                {
                    // Releases the endpoints and library state before reporting the failure, so
                    // the caller gets no usable object.
                    Dispose();

                    throw new UsbOpenException();
                }
            }

            // On Linux the send timeout becomes 1000 ms and automatic reset after a failed send is
            // turned off; the reader setup is the same on both branches.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                IsLinux = true;

                reader = MisaTiaDevice.OpenEndpointReader(ReadEndpointID.Ep01, 64);
                WriteDelay = 1000;
                CanResetDevice = false;
            }
            else
            {
                reader = MisaTiaDevice.OpenEndpointReader(ReadEndpointID.Ep01, 64);
            }

            // From here on, packets arrive on a library thread and land in ReceiveStream through
            // Reader_DataReceived.
            reader.DataReceivedEnabled = true;
            reader.DataReceived += Reader_DataReceived;

            writer = MisaTiaDevice.OpenEndpointWriter(WriteEndpointID.Ep02);
        }

        public bool IsLinux { get; private set; } = false;

        public bool ResetEnabled { get => CanResetDevice; set => CanResetDevice = value; }

        /// <summary>
        /// Runs on the reader's event thread; empty packets are ignored and write errors are
        /// swallowed so nothing is thrown back into the event source.
        /// </summary>
        private void Reader_DataReceived(object sender, EndpointDataEventArgs e)
        {
            try
            {
                if (e.Count > 0)
                {
                    ReceiveStream.Write(e.Buffer, 0, e.Count);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns false when disposed, when an endpoint is gone, or when the transfer fails and
        /// reset is off. With reset on, a failed transfer restarts the device and throws
        /// TimeoutException instead.
        /// </summary>
        private bool Send(byte[] bytesToSend)
        {
            if (IsDisposed)
            {
                return false;
            }

            if (reader.IsDisposed || writer.IsDisposed)
            {
                return false;
            }

            // One blocking transfer of the whole buffer, with WriteDelay as the timeout; the
            // caller's timeout is not used here.
            var ec = writer.Transfer(bytesToSend, 0, bytesToSend.Length, WriteDelay, out int ByteTransferred);

            // Checked again because Dispose may have run on another thread while the transfer was
            // blocking.
            if (IsDisposed)
            {
                return false;
            }

            if (ec != ErrorCode.None && CanResetDevice)
            {
                if (MisaTiaDevice is IUsbDevice wholeUsbDevice)
                {
                    // Whether or not the restart reopens the device, the current request is
                    // reported to the caller as a timeout.
                    ComplexRestart(wholeUsbDevice);

                    throw new TimeoutException();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the device, tears down this instance, waits 500 ms and then tries up to three
        /// times to find the device and Init it again, pausing 500 ms after each failure. Every
        /// exception is swallowed. If all attempts fail, the instance stays disposed and later
        /// Write calls throw ObjectDisposedException. E.g. a device found on the second attempt is
        /// back after roughly 500 + 500 ms of waiting.
        /// </summary>
        private void ComplexRestart(IUsbDevice oldDevice)
        {
            try
            {
                //Reset old device
                try
                {
                    oldDevice.ResetDevice();

                    // Marks the instance disposed and releases the interface, endpoints and
                    // library state before the re-open attempts.
                    Dispose();


                    System.Threading.Thread.Sleep(500);
                }
                finally // New device
                {
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            var usb = UsbDevice.OpenUsbDevice(UsbFinder);

                            if (usb != null)
                            {
                                Init(usb);
                                break;
                            }
                            else
                            {
                                // Treated like any other open failure: the catch disposes and
                                // waits before the next try.
                                throw new Exception();
                            }
                        }
                        catch
                        {
                            Dispose();
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Leaves an empty, undisposed receive stream whatever the outcome, dropping bytes
                // that arrived during the restart.
                ClearReceiveStream();
            }
        }

        /// <summary>
        /// Replaces a missing or disposed stream before flushing, so it also revives the buffer
        /// after Dispose.
        /// </summary>
        public void ClearReceiveStream()
        {
            try
            {
                if (ReceiveStream == null || ReceiveStream.IsDisposed)
                {
                    ReceiveStream = new LockedStream();
                }
                ReceiveStream.Flush();
            }
            catch { }
        }

        static byte[] Copy(byte[] buffer, int offset, int count)
        {
            byte[] _Buffer = new byte[count];
            Buffer.BlockCopy(buffer, offset, _Buffer, 0, count);
            return _Buffer;
        }


        /// <summary>
        /// Copies the requested slice so Send always transfers an exact-length array from offset 0.
        /// A failed send here becomes a TimeoutException in UsbAdapter.Write.
        /// </summary>
        public int Write(byte[] buffer, int offset, int count, int timeout = 500)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(MisaTiaDirect));
            }

            byte[] _Buffer = Copy(buffer, offset, count);

            // Returns count when Send succeeds and 0 when it reports failure.
            return Send(_Buffer) ? count : 0;
        }

        private static readonly object staticReadLock = new object();

        /// <summary>
        /// Waits in 1 ms steps until count unread bytes are buffered, and never returns a partial
        /// read. E.g. count 10 with only 6 buffered at the timeout throws TimeoutException and
        /// leaves those 6 for the next Read. The disposed check inside the loop ends the wait if
        /// another thread disposes the instance.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeout = 5000)
        {
            var timer = new Stopwatch();
            timer.Start();

            while (timer.ElapsedMilliseconds < timeout)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(MisaTiaDirect));
                }

                if (ReceiveStream.Length - ReceiveStream.Position >= count)
                {
                    break;
                }

                System.Threading.Thread.Sleep(1);
            }

            if (ReceiveStream.Length - ReceiveStream.Position < count)
            {
                throw new TimeoutException();
            }

            return ReceiveStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Marks the instance disposed first so Read and Send stop, disposes the receive stream,
        /// then stops and unhooks the reader's event and disposes the endpoints after a 50 ms
        /// pause. Interface 0 is released only while the device is still open. Errors are swallowed
        /// and Release always runs.
        /// </summary>
        public void Dispose()
        {
            try
            {
                IsDisposed = true;
                ReceiveStream.Dispose();

                if (reader != null)
                {
                    reader.DataReceivedEnabled = false;
                    reader.DataReceived -= Reader_DataReceived;
                }

                System.Threading.Thread.Sleep(50);

                reader?.Dispose();
                writer?.Dispose();

                reader = null;
                writer = null;

                if (MisaTiaDevice != null)
                {
                    if (MisaTiaDevice.IsOpen)
                    {
                        if (MisaTiaDevice is IUsbDevice wholeUsbDevice)
                        {
                            wholeUsbDevice.ReleaseInterface(0);
                        }

                        MisaTiaDevice.Close();
                        MisaTiaDevice.Dispose();
                    }

                    MisaTiaDevice = null;
                }
            }
            catch { }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// UsbDevice.Exit is a static, library-wide call, made here without checking whether other
        /// instances still hold devices.
        /// </summary>
        private static void Release()
        {
            try
            {
                UsbDevice.Exit();
            }
            catch { }
        }
    }
}
