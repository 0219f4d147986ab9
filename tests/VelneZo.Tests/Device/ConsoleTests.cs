// Device detection, status poll and F71 console against the stand-in on loopback.
using System;
using System.Text;
using VelneZo.Properties;
using VelneZoDevice;
using Xunit;

namespace VelneZo.Tests.Device
{
    /// <summary>
    /// Every StandInTests class joins this collection. They all rewrite Settings.Default and the
    /// VELNEZO_DEVICE_PORT environment variable, which are process-wide, so the collection is kept
    /// from running alongside other collections.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection { }

    // Starts the stand-in on free loopback ports and points the program's settings at it.
    [Collection("Device")]
    public abstract class StandInTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so each test gets its own
        /// Instrument and ports.
        /// </summary>
        protected readonly Instrument _device;

        /// <summary>
        /// The ports are read only after Start. The USB path finds its port through the environment
        /// variable, while the HTTP path finds it through Settings.Default.IPAddr.
        /// </summary>
        protected StandInTests(int pointMs)
        {
            _device = new Instrument { PointMs = pointMs };
            _device.Start();
            Environment.SetEnvironmentVariable("VELNEZO_DEVICE_PORT", _device.UsbPort.ToString());
            Settings.Default.IPAddr = "127.0.0.1:" + _device.HttpPort;
        }

        /// <summary>
        /// Reload drops the in-memory setting changes (IPAddr, ConnectionType, WorkingDirectory) so
        /// the next test starts from the saved values.
        /// </summary>
        public void Dispose()
        {
            _device.Stop();
            Settings.Default.Reload();
        }
    }

    /// <summary>
    /// At 20 ms per point, the status and console queries are answered without a long measurement
    /// in the way.
    /// </summary>
    public class ConsoleTests : StandInTests
    {
        public ConsoleTests() : base(20) { }

        /// <summary>
        /// The Theory runs twice, once per connection type, and both runs must reach the same
        /// Instrument and get the same type and battery level.
        /// </summary>
        [Theory, InlineData("USB"), InlineData("HTTP")]
        public void StatusPollFindsTheDeviceAndItsBattery(string connection)
        {
            Settings.Default.ConnectionType = connection;
            Assert.Equal("VelneZo-SFRA", VelnezoConsole.ReadDeviceType());
            // The battery is read through VelneZo6Device and VelnezoConsole.GetBatteryInfo; both
            // must report level 85.
            var battery = new VelneZo6Device(VelnezoDevices.VelneZo6).GetBatteryInfo();
            Assert.True(battery.IsCharged);
            Assert.Equal(85, battery.Value);
        }

        [Fact]
        public void DeviceInfoSearchAndConsoleCommand()
        {
            Settings.Default.ConnectionType = "USB";
            Assert.Equal("VelneZo-SFRA", VelnezoConsole.ReadDeviceType());
            Assert.Equal("VER 1.00;", VelnezoConsole.ReadVersion());
            Assert.Equal(85, VelnezoConsole.GetBatteryInfo().Value);
            // F71 sends the raw command text and returns the device's reply text. The query
            // "CHARGELEVEL ?;" is answered with the same level of 85.
            Assert.Equal("CHARGELEVEL 85;", VelnezoConsole.F71("CHARGELEVEL ?;", Encoding.ASCII));
        }

        [Fact]
        public void WithNoDeviceTheProgramSeesPortNotOpen()
        {
            Settings.Default.ConnectionType = "USB";
            // With the Instrument stopped, the USB read throws an InvalidOperationException whose
            // Source is "Modbus". GetBatteryInfo instead swallows the failure and returns the
            // default value.
            _device.Stop();
            var ex = Assert.Throws<InvalidOperationException>(() => VelnezoConsole.ReadDeviceType());
            Assert.True(ex.Source == "Modbus" && ex.Message.Contains("Port not open"));
            Assert.Equal(default, VelnezoConsole.GetBatteryInfo());
        }
    }
}
