// Stands in for the VelneZo-SFRA instrument: its registers, text commands, memory blocks and sweep, kept as one state machine.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VelneZoDevice
{
    internal class DeviceException : Exception
    {
        public DeviceException(byte code) : base($"Modbus exception {code}") { Code = code; }
        public byte Code { get; }
    }

    internal record Point(double Freq, double[] Re, double[] Im, uint DT);

    public class Instrument
    {
        public const string DeviceType = "VelneZo-SFRA", Version = "1.00";
        private const ushort ChargeStatus = 0, ChargeLevel = 85, Config = 0;
        private const int StageOk = 1, StageStarted = 4, StageEnd = 5, MaxPoints = 4000, HeaderRead = 0x8060, TableRead = 0x8070;

        public int PointMs = 20;
        public ushort Errors = 0;

        private readonly object _lock = new object();
        private readonly ushort[] _settings = new ushort[10];
        private readonly Stopwatch _watch = new Stopwatch();
        private double[] _freqs;
        private double _f0, _fn, _volt;
        private ushort _pd, _options;
        private uint _dt;
        private int? _done;
        private int _stage = StageOk;
        private UsbLink _usb;
        private RestServer _http;

        public Instrument()
        {
            Settings(20, 2e6, 100, 10, 0);
        }

        public int UsbPort => _usb.Port;
        public int HttpPort => _http.Port;

        public void Start(int usbPort = 0, int httpPort = 0)
        {
            _usb = new UsbLink(this, usbPort);
            _http = new RestServer(this, httpPort);
        }

        public void Stop()
        {
            _usb?.Dispose();
            _http?.Dispose();
        }

        private int Count => _freqs == null ? 0 : _done ?? (PointMs <= 0 ? _freqs.Length : Math.Min(_freqs.Length, (int)(_watch.ElapsedMilliseconds / PointMs)));

        private bool Running => Update() == StageStarted;

        private int Update()
        {
            if (_stage == StageStarted && Count == _freqs.Length)
                Finish();
            return _stage;
        }

        private void Finish()
        {
            _done = Count;
            _stage = StageEnd;
        }

        public int ReadRegister(int address)
        {
            lock (_lock)
            {
                Update();
                return address switch
                {
                    48 => ChargeStatus,
                    49 => ChargeLevel,
                    50 => Config,
                    1602 => _stage == StageStarted ? 0 : 1,
                    1603 => Errors,
                    1604 => _stage,
                    >= 1610 and <= 1619 => _settings[address - 1610],
                    _ => throw new DeviceException(2),
                };
            }
        }

        public void WriteRegister(int address, ushort value)
        {
            lock (_lock)
            {
                Update();
                if (address >= 1610 && address <= 1619)
                    _settings[address - 1610] = value;
                else if (address != 1602 && address != 1607)
                    throw new DeviceException(2);
                if (value != 1)
                    return;
                if (address == 1602 && _stage == StageStarted)
                    Finish();
                else if (address == 1607)
                    (_freqs, _done, _stage) = (null, null, StageOk);
                else if (address == 1619)
                    StartSweep();
            }
        }

        public void StartWith(double f0, double fn, ushort pd, double volt, ushort options)
        {
            lock (_lock)
            {
                Update();
                Settings(f0, fn, pd, volt, options);
                StartSweep();
            }
        }

        private void Settings(double f0, double fn, ushort pd, double volt, ushort options)
        {
            uint f0c = (uint)(f0 * 100), fnc = (uint)(fn * 100);
            new ushort[] { (ushort)f0c, (ushort)(f0c >> 16), (ushort)fnc, (ushort)(fnc >> 16), pd, (ushort)(volt * 100), options }.CopyTo(_settings, 0);
        }

        private void StartSweep()
        {
            _settings[9] = 0;
            double f0 = (uint)(_settings[0] | _settings[1] << 16) / 100.0, fn = (uint)(_settings[2] | _settings[3] << 16) / 100.0;
            ushort pd = _settings[4], options = _settings[6];
            if (_stage == StageStarted)
                throw new DeviceException(6);
            if (f0 <= 0 || fn <= 0 || pd == 0)
                throw new DeviceException(3);
            double lo = Math.Min(f0, fn), hi = Math.Max(f0, fn);
            int n = Math.Min(MaxPoints, (int)Math.Floor(pd * Math.Log10(hi / lo) + 1e-9) + 1);
            var freqs = Enumerable.Range(0, n).Select(i => (options & 1) != 0
                ? (n == 1 ? lo : lo + i * (hi - lo) / (n - 1))
                : lo * Math.Pow(10, (double)i / pd));
            _freqs = ((options & 2) != 0 ? freqs.Reverse() : freqs).ToArray();
            (_f0, _fn, _pd, _volt, _options) = (f0, fn, pd, _settings[5] / 100.0, options);
            _dt = Math.Max(_dt + 1, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            _done = null;
            _stage = StageStarted;
            _watch.Restart();
        }

        private Point PointAt(int i)
        {
            double x = _freqs[i] / 10e3;
            var h = 1 / new System.Numerics.Complex(1 - x * x, x / 2);
            return new Point(_freqs[i], new[] { _volt, _volt * h.Real }, new[] { 0, _volt * h.Imaginary }, (uint)((i + 1) * PointMs));
        }

        public string Command(string text)
        {
            var parts = text.Trim().TrimEnd(';').Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (_lock)
            {
                int count = Count;
                switch (parts.FirstOrDefault()?.ToUpperInvariant())
                {
                    case "DEVICETYPE": return $"DEVICETYPE {DeviceType};";
                    case "VER": return $"VER {Version};";
                    case "BUSY": return $"BUSY {(Running ? 1 : 0)};";
                    case "ERROR": return $"ERROR {Errors};";
                    case "CHARGESTATUS": return $"CHARGESTATUS {ChargeStatus};";
                    case "CHARGELEVEL": return $"CHARGELEVEL {ChargeLevel};";
                    case "STATE": return Running ? $"STARTED,{Current(count)},{count}" : "OFF";
                    case "CLEAR": WriteRegister(1607, 1); return text;
                    case "STOP": WriteRegister(1602, 1); return text;
                    case "SINGLE" when (parts.Length == 2 || parts.Length == 4) && parts.Skip(1).All(a => double.TryParse(a, CultureInfo.InvariantCulture, out _)):
                        var f = parts.Skip(1).Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                        StartWith(f[0], f.Length > 1 ? f[1] : f[0], (ushort)(f.Length > 1 ? f[2] : 1), _settings[5] / 100.0, _settings[6]);
                        return text;
                    default: return $"ERROR unknown command {text}";
                }
            }
        }

        public byte[] ReadBlock(int command, int arg1, int arg2, int offset, int length)
        {
            if (arg1 != 0 || arg2 != 0)
                throw new DeviceException(3);
            lock (_lock)
            {
                Update();
                var block = command switch
                {
                    HeaderRead => Header(),
                    TableRead => Table(),
                    _ => throw new DeviceException(2),
                };
                offset = Math.Min(offset, block.Length);
                return block[offset..Math.Min(block.Length, offset + length)];
            }
        }

        private byte[] Header()
        {
            var bytes = new byte[512];
            var w = new BinaryWriter(new MemoryStream(bytes));
            w.Seek(4, SeekOrigin.Begin);
            w.Write(_freqs == null ? 0 : _dt);
            w.Seek(16, SeekOrigin.Begin);
            w.Write(_f0); w.Write(_fn); w.Write(_volt); w.Write((uint)_pd); w.Write((uint)_options);
            w.Seek(72, SeekOrigin.Begin);
            w.Write((uint)Count);
            ushort crc = 0xAAAA;
            foreach (var b in bytes)
                crc = (ushort)((crc << 1 | crc >> 15) ^ b);
            BitConverter.TryWriteBytes(bytes.AsSpan(510), crc);
            return bytes;
        }

        private byte[] Table()
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            for (int i = 0; i < Count; i++)
            {
                var p = PointAt(i);
                w.Write(p.Freq); w.Write(p.Re[0]); w.Write(p.Re[1]); w.Write(p.Im[0]); w.Write(p.Im[1]);
                w.Write(0.0); w.Write(0.0); w.Write(p.DT); w.Write(0u);
            }
            return stream.ToArray();
        }

        public object Status()
        {
            lock (_lock)
            {
                int count = Count;
                bool running = Running;
                return new
                {
                    STATUS = running
                        ? (object)new { CHARGESTATUS = ChargeStatus, CHARGELEVEL = ChargeLevel, ERROR = Errors, STATE = StageStarted, Freq = Current(count), Completed = count.ToString(), Remaining = (_freqs.Length - count).ToString() }
                        : new { CHARGESTATUS = ChargeStatus, CHARGELEVEL = ChargeLevel, ERROR = Errors, STATE = 0 },
                };
            }
        }

        private string Current(int count) => _freqs[Math.Min(count, _freqs.Length - 1)].ToString("0.###", CultureInfo.InvariantCulture);

        public object Results()
        {
            lock (_lock)
            {
                Update();
                var values = Enumerable.Range(0, Count).Select(PointAt).Select(p => new { p.Freq, p.Re, p.Im, CalibrationRe = 0.0, CalibrationIm = 0.0, p.DT }).ToArray();
                return new
                {
                    START = new { F0 = _f0, FN = _fn, Voltage = _volt, PD = _pd, Options = _options },
                    RESULTS = new { DT = _freqs == null ? 0 : _dt, CountPoint = values.Length, Values = values },
                };
            }
        }
    }
}
