// Stands in for LibUsbDotNet's endpoint reader and writer: endpoint 0x02 bytes go out on the TCP link, endpoint 0x81 bytes come back from it.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbEndpointBase : IDisposable
    {
        protected UsbEndpointBase(NetworkStream link)
        {
            Link = link;
        }

        protected NetworkStream Link { get; }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(NetworkStream link) : base(link) { }

        public ErrorCode Transfer(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                Link.WriteTimeout = timeout;
                Link.Write(buffer, offset, count);
                transferLength = count;
                return ErrorCode.None;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // A timed-out read or write also arrives as an IOException and gives
                // ErrorCode.Error. LibUsbDotNet reports timeouts as ErrorCode.IoTimedOut.
                return ErrorCode.Error;
            }
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        private readonly int _packetSize;
        private Thread _pump;

        internal UsbEndpointReader(NetworkStream link, int readBufferSize) : base(link)
        {
            _packetSize = readBufferSize;
        }

        public event EventHandler<EndpointDataEventArgs> DataReceived;

        public bool DataReceivedEnabled
        {
            get => _pump != null;
            set
            {
                if (value && _pump == null)
                {
                    _pump = new Thread(Pump) { IsBackground = true };
                    _pump.Start();
                }
                else if (!value)
                    _pump = null;
            }
        }

        private void Pump()
        {
            var packet = new byte[_packetSize];
            try
            {
                int count;
                while (_pump != null && (count = Link.Read(packet, 0, packet.Length)) > 0)
                    DataReceived?.Invoke(this, new EndpointDataEventArgs(packet, count));
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
        }

        public ErrorCode Transfer(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                Link.ReadTimeout = timeout;
                transferLength = Link.Read(buffer, offset, count);
                return ErrorCode.None;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                return ErrorCode.Error;
            }
        }

        public ErrorCode ReadFlush()
        {
            var discard = new byte[_packetSize];
            while (Link.DataAvailable)
                Link.Read(discard, 0, discard.Length);
            return ErrorCode.None;
        }

        public override void Dispose()
        {
            _pump = null;
            base.Dispose();
        }
    }
}
