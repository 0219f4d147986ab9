using System;
using System.Linq;
using System.Text;
using JalvaRel.IO.F73;
using Modbus;
using Modbus.Device;
using VelneZoDevice;
using WeltaRel;
using Xunit;

namespace VelneZo.Tests.Device
{
    public class UsbLinkTests : StandInTests
    {
        public UsbLinkTests() : base(0) { }

        private static ModbusMaster Connect() => ModbusSerialMaster.CreateRtu(new USBAdapter { ReadTimeout = 100 });

        [Fact]
        public void RegistersAndTextCommandsGoThroughTheUsbAdapter()
        {
            using var master = Connect();
            Assert.Equal(new ushort[] { 0, 85 }, master.ReadHoldingRegisters(1, 48, 2));
            var answer = master.UserStrFunctionCode(1, Encoding.ASCII.GetBytes("DEVICETYPE ?;")).CustomDataArray.ToArray();
            Assert.Equal("DEVICETYPE VelneZo-SFRA;", Encoding.ASCII.GetString(answer));
        }

        [Fact]
        public void StartedSweepIsReadBackInChunksWithFunction73()
        {
            using var master = Connect();
            master.WriteMultipleRegisters(1, 1610, new ushort[] { 2000, 0, 0xC200, 0x0BEB, 500, 1000, 0, 0, 0, 1 });
            Assert.Equal(new ushort[] { 1, 0, 5 }, master.ReadHoldingRegisters(1, 1602, 3));

            var header = Function73Reader.CustomCommand(1, master, 0, 0, 512, 0x8060);
            Assert.Equal(2501u, BitConverter.ToUInt32(header, 72));
            var table = Function73Reader.CustomCommand(1, master, 0, 0, 2501 * 64, 0x8070);
            Assert.Equal(2501 * 64, table.Length);
            Assert.All(new[] { 0, 1234, 2500 }, i => Assert.Equal(20 * Math.Pow(10, i / 500.0), BitConverter.ToDouble(table, i * 64), 6));
        }

        [Fact]
        public void BadRegisterIsASlaveExceptionAndNoDeviceIsPortNotOpen()
        {
            using (var master = Connect())
                Assert.Equal(2, Assert.Throws<SlaveException>(() => master.ReadHoldingRegisters(1, 1000, 1)).SlaveExceptionCode);

            _device.Stop();
            using (var master = Connect())
            {
                var ex = Assert.Throws<InvalidOperationException>(() => master.ReadHoldingRegisters(1, 48, 2));
                Assert.Equal("Modbus", ex.Source);
                Assert.Contains("Port not open", ex.Message);
            }
        }
    }
}
