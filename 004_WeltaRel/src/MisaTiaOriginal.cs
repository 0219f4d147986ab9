/*
 * Drives the USB device from one background thread that both sends and receives. Write only parks
 * a copy of the request in _sendBuffer and resets the output cursors. Loop picks the request up,
 * optionally flushes stale input, sends it in packet-sized chunks, reads the reply into readBuffer
 * and appends it to outputBuffer. Read publishes the number of bytes it wants in _requested and
 * polls outputBuffer, and Loop uses that figure to keep topping up a partial reply. Init and
 * Dispose share a static lock, and the loop holds another static lock, so only one instance's loop
 * runs at a time.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using LibUsbDotNet;
using LibUsbDotNet.Main;


namespace WeltaRel
{
    public class MisaTiaOriginal : IDRUsb
    {
        /// <summary>
        /// Capacity of readBuffer and outputBuffer, and the cut-off for gathering one reply.
        /// </summary>
        private const int BUF_SIZE = 131072;

        public bool ResetEnabled { get; set; } = true;

        public UsbDevice MisaTiaDevice;
        private UsbEndpointReader reader;
        private UsbEndpointWriter writer;
        private Thread _readThread;
        private readonly object _readLock = new object();
        private bool _isDisposed;
        private byte[] _sendBuffer;
        private static UsbDeviceFinder UsbFinder = new UsbDeviceFinder(VSUsbConstants.VC_USB_VID, VSUsbConstants.VC_USB_PID);
        private static object staticInitLock = new object();
        /// <summary>
        /// Max packet size of endpoint 0x81, found in Init and used as the size of each read
        /// transfer.
        /// </summary>
        private int maxReadSize = -1;
        /// <summary>
        /// Max packet size of endpoint 0x02; SendChunks pads every chunk to this length.
        /// </summary>
        private int maxWtiteSize = -1;
        private byte[] readBuffer = new byte[BUF_SIZE];
        private byte[] outputBuffer = new byte[BUF_SIZE];
        /// <summary>
        /// Append cursor into outputBuffer; Read treats the bytes from outputBufferReadPosition up
        /// to here as available.
        /// </summary>
        private int outputBufferPosition = 0;
        private int outputBufferReadPosition = 0;
        /// <summary>
        /// Bytes the current Read is waiting for. It is 0 when no Read is waiting, which stops
        /// top-up reads in Loop.
        /// </summary>
        private int _requested = 0;

        /// <summary>
        /// fixedUsbReceive picks the receive strategy: flush before each send and read until the
        /// requested count, rather than reading until a short packet.
        /// </summary>
        public MisaTiaOriginal(UsbDevice device, bool fixedUsbReceive = true)
        {
            FixedUsbReceive = fixedUsbReceive;

            Init(device);
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        public static bool DeviceExists()
        {
            try
            {
                var device = UsbDevice.OpenUsbDevice(UsbFinder);
                device?.Close();
                return device != null;
            }
            catch
            {
                return false;
            }
        }

        public void RestartDevice()
        {

            try
            {
                (MisaTiaDevice as IUsbDevice)?.ResetDevice();
            }
            catch { }
        }

        public UsbDevice Device { get => MisaTiaDevice; }
        public bool FixedUsbReceive { get; private set; }

        /// <summary>
        /// All instances run this one at a time under staticInitLock. It scans every configuration,
        /// interface and endpoint for the packet sizes of IN endpoint 0x81 and OUT endpoint 0x02.
        /// It then claims interface 0, opens the endpoints and starts the background thread.
        /// </summary>
        private void Init(UsbDevice device)
        {
            lock (staticInitLock)
            {
                // Resets the buffer cursors and _requested; stale input still waiting on the
                // device is not touched.
                ClearReceiveStream();

                MisaTiaDevice = device;

                if (MisaTiaDevice == null)
                {
                    throw new UsbOpenException();
                }

                foreach (var config in MisaTiaDevice.Configs)
                {
                    foreach (var @interface in config.InterfaceInfoList)
                    {
                        foreach (var end in @interface.EndpointInfoList)
                        {
                            if (end.Descriptor.EndpointID == 0x81)
                            {
                                maxReadSize = end.Descriptor.MaxPacketSize;
                            }

                            if (end.Descriptor.EndpointID == 0x02)
                            {
                                maxWtiteSize = end.Descriptor.MaxPacketSize;
                            }
                        }
                    }
                }

                if (MisaTiaDevice is IUsbDevice wholeUsbDevice)
                {
                    // Select config #1
                    wholeUsbDevice.SetConfiguration(1);

                    // Claim interface #0.
                    if (!wholeUsbDevice.ClaimInterface(0))
                    {
                        // Dispose takes staticInitLock, which this thread holds, so the pooled
                        // task can only proceed once the throw below releases the lock.
                        Task.Factory.StartNew(new Action(Dispose));

                        throw new UsbOpenException();
                    }
                }

                //Линукс не поддерживает сборку пакетов с количеством больше 16383 байт
                if (maxReadSize <= 64)
                {
                    FrameLimit = 16383;
                }

                reader = MisaTiaDevice.OpenEndpointReader(ReadEndpointID.Ep01, maxReadSize);
                writer = MisaTiaDevice.OpenEndpointWriter(WriteEndpointID.Ep02);

                // A background thread, so it does not keep the process alive; it ends when
                // _isDisposed is set or a send fails.
                _readThread = new Thread(Loop) { IsBackground = true, Priority = ThreadPriority.BelowNormal };

                _readThread.Start();
            }
        }

        public int? FrameLimit { get; private set; } = null;

        /// <summary>
        /// On each pass the loop takes a pending request, sends it and reads the reply. Without a
        /// send, it either tops up a short reply (FixedUsbReceive only) or sleeps 5 ms.
        /// </summary>
        private void Loop()
        {
            try
            {
                // The lock is static, so a second instance's loop blocks here until the first loop
                // exits.
                lock (staticReadLock)
                {
                    // Per-transfer read timeout in milliseconds.
                    int readTimeout = 1000;

                    while (!_isDisposed)
                    {
                        try
                        {
                            ErrorCode ec = ErrorCode.None;

                            bool hasSend = false;

                            byte[] sendBuffer = null;

                            // The copy is taken under _sendLock so Write cannot swap the array
                            // mid-copy. _sendBuffer is cleared even if copying fails, so each
                            // request is picked up only once.
                            if (_sendBuffer != null)
                            {
                                try
                                {
                                    lock (_sendLock)
                                    {
                                        sendBuffer = new byte[_sendBuffer.Length];
                                        _sendBuffer.CopyTo(sendBuffer, 0);
                                    }
                                }
                                finally
                                {
                                    _sendBuffer = null;
                                }
                            }

                            if (sendBuffer != null)
                            {
                                //Вот это место спорное, наличие цикла.
                                if (FixedUsbReceive)
                                {
                                    //Очистить старый хвост ответов, если таковые есть
                                    reader.ReadFlush();
                                }

                                // On a send failure the thread ends; this loop does not restart
                                // the instance.
                                if (SendChunks(sendBuffer))
                                {
                                    hasSend = true;
                                }
                                else
                                {
                                    return;
                                }
                            }

                            // True only when part of a reply is already buffered but is shorter
                            // than the pending Read asked for. E.g. outputBufferPosition 64, read
                            // cursor 0 and _requested 200 give true.
                            bool needRead = outputBufferPosition > 0 && outputBufferPosition - outputBufferReadPosition < _requested;

                            if (hasSend || FixedUsbReceive && needRead)
                            {
                                int currentBufferPosition = 0;
                                int totalReaded = 0;

                                // Gathers packets into readBuffer from 0; totalReaded and
                                // currentBufferPosition always grow together.
                                while (ec == ErrorCode.None)
                                {
                                    if (_isDisposed)
                                    {
                                        return;
                                    }

                                    // In top-up mode the condition is checked again before each
                                    // transfer, and reading stops once buffered plus newly read
                                    // bytes cover _requested.
                                    if (FixedUsbReceive && !hasSend)
                                    {
                                        needRead = outputBufferPosition > 0 && outputBufferPosition - outputBufferReadPosition < _requested;

                                        if (!needRead || outputBufferPosition - outputBufferReadPosition + currentBufferPosition >= _requested)
                                        {
                                            break;
                                        }
                                    }

                                    // Reads up to one packet at offset totalReaded, with a 1000 ms
                                    // timeout.
                                    ec = reader.Transfer(readBuffer, totalReaded, maxReadSize, readTimeout, out int readed);

                                    // Stops gathering once the total passes BUF_SIZE (131072); the
                                    // packet just read is not counted.
                                    if (totalReaded > BUF_SIZE)
                                    {
                                        break;
                                    }

                                    totalReaded += readed;
                                    currentBufferPosition += readed;

                                    //Линукс не поддерживает сборку пакетов с количеством больше 16383 байт
                                    if (ec != ErrorCode.None || readed == 0 || readed < maxReadSize)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // With FixedUsbReceive, full packets continue until the
                                        // bytes read in this pass reach _requested. E.g. with
                                        // 64-byte packets and _requested 200, reading stops after
                                        // the fourth packet (256 bytes).
                                        if (FixedUsbReceive)
                                        {
                                            if (currentBufferPosition >= _requested)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // Without FixedUsbReceive, full packets fall through to here,
                                    // and the loop keeps reading until a short packet, an error or
                                    // the size cut-off.
                                    if (!FixedUsbReceive && (ec != ErrorCode.None || readed == 0 || readed < maxReadSize))
                                    {
                                        break;
                                    }
                                }

                                // Published under _readLock so Read never copies from outputBuffer
                                // while it is being extended.
                                if (currentBufferPosition > 0)
                                {
                                    lock (_readLock)
                                    {
                                        Buffer.BlockCopy(readBuffer, 0, outputBuffer, outputBufferPosition, currentBufferPosition);
                                        outputBufferPosition += currentBufferPosition;
                                    }
                                }
                            }
                            else
                            {
                                // Idle pass: there is nothing to send and nothing to top up.
                                Thread.Sleep(5);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // An abort ends the loop at once. Other exceptions fall to the empty
                            // catch below and the loop continues, which is how an interrupt from
                            // Dispose reaches the _isDisposed check.
                            return;
                        }
                        catch { }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Drops any pending request when the thread is aborted.
                _sendBuffer = null;
            }
            catch { }
        }

        /// <summary>
        /// Splits the request into maxWtiteSize packets and sends each as a full-length array, so
        /// the last one is zero-padded. E.g. 150 bytes with 64-byte packets gives three 64-byte
        /// transfers, the last holding 22 data bytes and 42 zeros. A failed transfer (200 ms
        /// timeout) returns false; when ResetEnabled is set, it also resets the device and disposes
        /// the instance on a pooled task.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool SendChunks(byte[] bytesToSend)
        {
            int sendOffset = 0;

            while (sendOffset < bytesToSend.Length)
            {
                var bufferLen = maxWtiteSize;
                var ch = new byte[bufferLen];

                Buffer.BlockCopy(bytesToSend, sendOffset, ch, 0, Math.Min(ch.Length, bytesToSend.Length - sendOffset));

                if (_isDisposed)
                {
                    return false;
                }

                var ec = writer.Transfer(ch, 0, ch.Length, 200, out int ByteTransferred);

                if (ec != ErrorCode.None)
                {
                    if (MisaTiaDevice is IUsbDevice wholeUsbDevice && ResetEnabled)
                    {
                        wholeUsbDevice.ResetDevice();

                        Task.Factory.StartNew(new Action(Dispose));
                    }

                    return false;
                }

                // Advances by a whole packet, so the final partial chunk ends the loop.
                sendOffset += bufferLen;
            }

            return true;
        }

        /// <summary>
        /// Only moves the cursors; outputBuffer contents stay until they are overwritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClearReceiveStream()
        {
            try
            {
                outputBufferReadPosition = 0;
                outputBufferPosition = 0;
                _requested = 0;
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte[] Copy(byte[] buffer, int offset, int count)
        {
            var _Buffer = new byte[count];

            Buffer.BlockCopy(buffer, offset, _Buffer, 0, count);

            return _Buffer;
        }

        private object _sendLock = new object();

        /// <summary>
        /// Returns count at once, without waiting for the transfer. The actual send happens later
        /// on the loop thread, and a send failure is not reported here.
        /// </summary>
        public int Write(byte[] buffer, int offset, int count, int timeout = 500)
        {
            var _Buffer = Copy(buffer, offset, count);

            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(MisaTiaDirect));
            }

            lock (_sendLock)
            {
                // Each request discards any unread part of the previous reply.
                outputBufferReadPosition = 0;
                outputBufferPosition = 0;
                _sendBuffer = _Buffer;
            }

            return count;
        }

        private static readonly object staticReadLock = new object();

        /// <summary>
        /// Waits in 1 ms steps until count unread bytes sit in outputBuffer, then copies them out
        /// and advances the read cursor. E.g. with 100 bytes buffered and two Reads of 60, the
        /// first returns bytes 0-59. The second waits for the loop to top up, and times out if
        /// fewer than 120 bytes have arrived in total.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int timeout = 5000)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(MisaTiaDirect));
            }

            // Tells the loop how many bytes to top up while this call waits.
            _requested = count;

            var timer = new Stopwatch();
            timer.Start();

            while (timer.ElapsedMilliseconds < timeout)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(MisaTiaDirect));
                }

                if (outputBufferPosition > 0 && outputBufferPosition - outputBufferReadPosition >= count)
                {
                    _requested = 0;
                    break;
                }

                Thread.Sleep(1);
            }

            // Cleared before copying so the loop stops top-up reads even when this call times out.
            _requested = 0;

            lock (_readLock)
            {
                if (outputBufferPosition > 0 && outputBufferPosition - outputBufferReadPosition >= count)
                {
                    Buffer.BlockCopy(outputBuffer, outputBufferReadPosition, buffer, offset, count);

                    outputBufferReadPosition += count;

                    return count;
                }
            }

            throw new TimeoutException();
        }


        /// <summary>
        /// Marks the instance disposed and interrupts the loop thread. Then, under staticInitLock,
        /// it drops the buffers, disposes the endpoints, releases interface 0 if the device is open
        /// and disposes the device. Errors are swallowed and Release always runs.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _isDisposed = true;

                TryAbortThread(_readThread);

                lock (staticInitLock)
                {
                    readBuffer = null;
                    outputBuffer = null;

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
                        }

                        MisaTiaDevice?.Dispose();
                        MisaTiaDevice = null;
                    }
                }

            }
            catch { }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Library-wide UsbDevice.Exit, called on every Dispose.
        /// </summary>
        private static void Release()
        {
            try
            {
                UsbDevice.Exit();
            }
            catch { }
        }

        /// <summary>
        /// Thread.Interrupt takes effect when the thread next sleeps, waits or joins; the loop's
        /// catch-all then lets it reach the _isDisposed check.
        /// </summary>
        private static void TryAbortThread(Thread thread)
        {
            try
            {
                thread?.Interrupt();
            }
            catch { }
        }
    }
}
