// Measurements (start, poll, read, stop, repeat, download) through VelneZo6Device against the stand-in.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VelneZo.Properties;
using VelneZoDevice;
using Xunit;

namespace VelneZo.Tests.Device
{
    /// <summary>
    /// At 1 ms per point, a full sweep ends quickly. The tests that need a measurement still
    /// running raise PointMs to 50 before starting one.
    /// </summary>
    public class MeasurementTests : StandInTests
    {
        public MeasurementTests() : base(1) { }

        /// <summary>
        /// ConnectionType is set before the device object is built, so each VelneZo6Device uses the
        /// transport requested by the test.
        /// </summary>
        private static VelneZo6Device Device(string connection)
        {
            Settings.Default.ConnectionType = connection;
            return new VelneZo6Device(VelnezoDevices.VelneZo6);
        }

        // As MainWindow.ReadData: poll the state until the device reports the end, then read once more.
        private static Velnezo6Measure ReadToEnd(VelnezoDevice device)
        {
            // While polling, the state text must never contain "Error". The read after the loop
            // returns the finished measurement, which is cast to Velnezo6Measure.
            while (!device.MeasureIsFinished(false))
            {
                Assert.DoesNotContain("Error", device.ReadState());
                Thread.Sleep(20);
            }
            return (Velnezo6Measure)device.ReadMeasure();
        }

        // As MainWindow.StartMeasureAsync and ReadData: the measurement is added to its test, filled while
        // the device measures, saved as .msfr, and loads back with its points at the requested frequencies.
        [Theory, InlineData("USB"), InlineData("HTTP")]
        public void MeasurementIsSavedAsMsfrAtTheRequestedFrequencies(string connection)
        {
            Settings.Default.WorkingDirectory = Directory.CreateTempSubdirectory().FullName;
            var test = new TransTest { Folder = "test", Owner = new Transformer { Name = "T1" } };
            var device = Device(connection);
            // Here the third argument acts as points per decade. From 100 to 100000 at 10 points
            // gives 3 × 10 + 1 = 31 frequencies, 100·10^(i/10), as checked below.
            Assert.True(device.StartMeasure(100, 100000, 10, 2, 0));
            var measurement = new Measurement(DateTime.Now, device.DataType);
            // The measurement is attached to its test before any data arrives, so TestPath(test)
            // locates the folder that SaveVelnezoMeasure writes to.
            TreeEditor.AddMeasure(test, measurement);
            // finished is taken before each read, so one more ReadMeasure runs after the device
            // reports the end. That last read picks up the final points. A null result means there
            // is nothing new this pass.
            for (bool finished = false; !finished;)
            {
                finished = device.MeasureIsFinished(false);
                var data = device.ReadMeasure(measurement);
                if (data != null) measurement.UpdateData(data);
            }
            TreeEditor.SaveVelnezoMeasure(measurement);
            var file = TreeEditor.TestPath(test) + "\\" + measurement.FileName;
            var loaded = ConverterVelnezo6.ImportNew(file);
            File.Delete(file);

            // The frequencies are rounded to 6 places because Math.Pow and the file round trip
            // leave tiny floating-point differences.
            Assert.Equal(Enumerable.Range(0, 31).Select(i => Math.Round(100 * Math.Pow(10, i / 10.0), 6)), loaded.GetSignal().Select(p => Math.Round(p.Freq, 6)));
            // Setting two bits in Errors must yield exactly two messages, in the order asserted.
            _device.Errors = 0x0201;
            Assert.Equal(new[] { Resources.DevErr_LoadingCalibr, Resources.DevErr_MeasConnect2 }, device.GetListErrors());
        }

        [Fact]
        public void StopEndsARunningMeasurement()
        {
            // PointMs is set before the start, so this sweep runs at 50 ms per point and is still
            // running after 300 ms.
            _device.PointMs = 50;
            var device = Device("USB");
            Assert.True(device.StartMeasure(20, 2000000, 100, 10, 0));
            Thread.Sleep(300);
            Assert.False(device.MeasureIsFinished(false));
            device.StopMeasurement();
            // Stopped early, the read-back measurement holds at least one point but no more than
            // 100.
            Assert.InRange(ReadToEnd(device).header.CountPoint, 1u, 100u);
        }

        [Fact]
        public void StartWhileMeasuringGivesTheDeviceInMeasureMessage()
        {
            _device.PointMs = 50;
            var device = Device("USB");
            Assert.True(device.StartMeasure(20, 2000000, 100, 10, 0));
            // A second start during a running measurement throws a plain Exception whose message
            // contains Resources.DeviceInMeasure.
            Assert.Contains(Resources.DeviceInMeasure, Assert.Throws<Exception>(() => device.StartMeasure(20, 2000000, 100, 10, 0)).Message);
        }

        [Fact]
        public void RepeatRunsAgainWithTheStoredSettings()
        {
            var device = Device("USB");
            Assert.True(device.StartMeasure(1000, 10000, 5, 1, 2));
            var first = ReadToEnd(device);
            // RepeatMeasure reuses the settings from the previous start. The new run carries a
            // different timestamp in DT.
            Assert.True(device.RepeatMeasure());
            var again = ReadToEnd(device);

            Assert.NotEqual(first.header.DT, again.header.DT);
            // One decade at 5 points per decade gives six frequencies spaced by 10^0.2. They come
            // back from 10000 down to 1000, for example 10^3.8 ≈ 6309.573.
            Assert.Equal(new[] { 10000, 6309.573, 3981.072, 2511.886, 1584.893, 1000 }, again.data.Take(6).Select(p => Math.Round(p.Freq, 3)));
        }

        [Fact]
        public void DownloadOverHttpGivesTheLastMeasurementReadOverUsb()
        {
            var usb = Device("USB");
            Assert.True(usb.StartMeasure(20, 2000000, 60, 0.5, 0));
            var measured = ReadToEnd(usb);
            // The HTTP device is never started. ReadToEnd on it downloads the last measurement,
            // which must match the USB one in timestamp, point count and values at index 290 to 9
            // decimals.
            var downloaded = ReadToEnd(Device("HTTP"));

            Assert.Equal(measured.header.DT, downloaded.header.DT);
            Assert.Equal(measured.header.CountPoint, downloaded.header.CountPoint);
            Assert.Equal(measured.data[290].Phase, downloaded.data[290].Phase, 9);
            Assert.Equal(measured.data[290].Imp, downloaded.data[290].Imp, 9);
        }
    }
}
