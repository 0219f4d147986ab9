// Starts the VelneZo-SFRA stand-in: `dotnet run --project stubs/VelneZoDevice [usbPort] [httpPort] [pointMs]`.
using System;
using System.Threading;

namespace VelneZoDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int Setting(int index, string name, int fallback) =>
                int.TryParse(args.Length > index ? args[index] : Environment.GetEnvironmentVariable(name), out var value) ? value : fallback;

            var device = new Instrument { PointMs = Setting(2, "VELNEZO_POINT_MS", 20) };
            device.Start(Setting(0, "VELNEZO_DEVICE_PORT", 5021), Setting(1, "VELNEZO_HTTP_PORT", 5080));
            Console.WriteLine($"{Instrument.DeviceType} stand-in: USB link 127.0.0.1:{device.UsbPort}, REST API http://127.0.0.1:{device.HttpPort}/api (Ctrl+C stops)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            device.Stop();
        }
    }
}
