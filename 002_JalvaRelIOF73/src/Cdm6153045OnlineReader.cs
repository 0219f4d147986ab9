/*
 * Drives a partial-discharge device over Modbus: starting and stopping acquisition with text
 * commands, calibrating a channel, reading and selecting channel groups, and loading or writing
 * per-channel digital filters. Every device exchange is taken under the shared `_lock`, so these
 * calls never interleave on the one `Master`. A missing `Master` is rebuilt through `Callback`.
 * `Setup`, `IsVLF` and `FrequencyTableAvailable` pass straight through to the
 * `CDM6153045MonitoringDataConverter` held in `Tools`.
 */
namespace JalvaRel.IO.F73
{
    using JalvaRel.Data.CDMv2;
    using static JalvaRel.Data.Extensions;
    using Extensions.Info;
    using IO;
    using IO.F73;
    using Modbus;
    using Modbus.Custom;
    using Modbus.Device;
    using Modbus.Message;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    public class Cdm6153045OnlineReader : DefaultMonitoringDataReader,
        IMonitoringDataReaderGroup, IMonitoringDataReaderCalibration, IMonitoringDataReaderDigitalFilter
    {
        /// <summary>
        /// Returns the folder that holds the entry assembly's file, taken from its `Location`.
        /// </summary>
        public static string GetBaseDir()
        {
            var ass = Assembly.GetEntryAssembly().Location;
            var fi = new FileInfo(ass);
            return fi.Directory.FullName;
        }

        internal override DefaultMonitoringDataConverter Tools { get; } = new CDM6153045MonitoringDataConverter();
        /// <summary>
        /// cdm6153045 partial discharge
        /// </summary>
        public Cdm6153045OnlineReader()
        {
            // Sets the `TdrControl` time step to 25 for every reader of this type.
            TdrControl.Dt = 25;
        }

        public stSetup? Setup => (Tools as CDM6153045MonitoringDataConverter)?.Setup;
        public bool IsVLF { get => (Tools as CDM6153045MonitoringDataConverter)?.IsVLF ?? false; set { if (Tools is CDM6153045MonitoringDataConverter t) t.IsVLF = value; } }
        public bool FrequencyTableAvailable { get => (Tools as CDM6153045MonitoringDataConverter).FrequencyTableAvailable; set { if (Tools is CDM6153045MonitoringDataConverter t) t.FrequencyTableAvailable = value; } }
        public override IMonitoringDataReaderGain Gain { get => null; }

        public DataReaderGroupCollection CurrentGroupSettings { get; set; }
        /// <summary>
        /// Changes one channel's sensitivity in the stored device setup and keeps the rest of the
        /// setup as read. Acquisition is stopped for the read-modify-write, and the `finally`
        /// restarts it even when a step throws.
        /// </summary>
        public virtual void Calibrate(double ncVFactor, int channel)
        {
            lock (_lock)
                try
                {
                    Stop();
                    // These four registers are passed to `ReadComplexConfig` along with the query.
                    var rc = Master.ReadHoldingRegisters(SlaveAddress, 32000, 4);
                    var query = new F73Data(1, 0, 0, 0, new byte[0]);
                    var responce = Function73Reader.ReadComplexConfig(SlaveAddress, Master, query, rc, null);
                    var setup = JalvaRel.Data.Extensions.Deserialize<stSetup>(responce);
                    setup.PDSetupInfo.ChannelSetup[channel].ChannelSensitivity = (float)ncVFactor;
                    // The CRC is recomputed only after the sensitivity is changed, so it covers
                    // the edited bytes.
                    setup.CalculateCrc();
                    Function73Reader.WriteComplexConfig(SlaveAddress, Master, setup.Serialize(), out uint num, false, 2);
                    // Applies the configuration that was just written, using the `num` returned by
                    // `WriteComplexConfig`.
                    Function73Reader.ApplyComplexConfig(SlaveAddress, Master, num, 0, false, 3);
                }
                finally
                {
                    Start();
                }
        }
        /// <summary>
        /// Read interval
        /// </summary>
        protected override int ReadInterval => 100;
        /// <summary>
        /// CanStop
        /// </summary>
        /// <returns></returns>
        protected override bool CanStop() => true;
        /// <summary>
        /// Send stop command
        /// </summary>
        /// <returns></returns>
        protected override bool SendStop()
        {
            lock (_lock)
                try
                {
                    // Reports success only when the device's text reply contains "stop", ignoring
                    // case. A null `Master`, a null reply or any exception gives false.
                    var tx = Master?.UserStrFunctionCode(SlaveAddress, Encoding.ASCII.GetBytes("STOP;"));
                    if (tx == null) return false;
                    if (!Encoding.ASCII.GetString(tx.CustomDataArray.ToArray()).ToLowerInvariant().Contains("stop")) return false;
                    return true;
                }
                catch
                {
                    return false;
                }
        }
        /// <summary>
        /// Send start command
        /// </summary>
        /// <returns></returns>
        protected override bool SendStart()
        {
            // Clears the converter's cached setup before each start.
            if (Tools is CDM6153045MonitoringDataConverter t) t.Setup = null;
            lock (_lock)
            try
            {
                if (Master == null) Master = Callback?.Invoke();
                var tx = Master.UserStrFunctionCode(SlaveAddress, Encoding.ASCII.GetBytes("SINGLE 2;"));
                if (tx == null) return false;
                // The reply must echo "single 2", ignoring case, or the start counts as failed.
                if (!Encoding.ASCII.GetString(tx.CustomDataArray.ToArray()).ToLowerInvariant().Contains("single 2")) return false;
                byte i;
                // Polls register 41 up to 40 times, 200 ms apart, until it reads 2 or 3. Any other
                // value adds 50 ms, so the wait gives up after about 8 to 10 s and returns false.
                for (i = 0; i < 40; i++)
                {
                    Thread.Sleep(200);
                    var sc = Master.ReadHoldingRegisters(SlaveAddress, 41, 1);
                    if (sc != null && sc.Length != 0)
                        if (sc[0] == 2 || sc[0] == 3)
                        {
                            // After the device reports the ready state, waits a further second
                            // before reporting success.
                            Thread.Sleep(1000);
                            return true;
                        }
                        else
                            Thread.Sleep(50);
                }
                return false;
            }
            catch (Exception ex)
            {
                OutDebugMessage(ex);
                return false;
            }
        }
        /// <summary>
        /// Получить настройки групп
        /// </summary>
        /// <returns></returns>
        public virtual DataReaderGroupCollection GetGroupSettings()
        {
            lock (_lock)
            {
                if (Master == null) Master = Callback?.Invoke();
                var dic = new DataReaderGroupCollection();
                ushort[] sc = null;
                // Makes up to three attempts. An empty reply disposes the master and builds a new
                // one through `Callback`, and an exception waits one second before the next try.
                for (var i = 0; i < 3; i++)
                    try
                    {
                        sc = Master.ReadHoldingRegisters(SlaveAddress, 31000, 2);
                        if (sc.Length != 0) break;
                        ((ModbusDevice)Master)?.Dispose();
                        Master = Callback?.Invoke();
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                    }
                // Register 31000 holds the group count and 31001 holds the selected group, counted
                // from 1 and stored here from 0.
                var groupsNumber = sc[0];
                dic.SelectedGroupId = sc[1] - 1;
                ushort regAdr = 0;
                for (ushort i = 0; i < groupsNumber; i++)
                {
                    // Each group takes six consecutive registers from 31002, so group 2 starts at
                    // 31014.
                    sc = Master.ReadHoldingRegisters(SlaveAddress, (ushort)(31002 + regAdr), 6);
                    if (sc.Length == 0) throw new Exception("Can't read registers!");
                    var rc = new short[sc.Length];
                    // Reinterprets the raw register words as signed values. For example, 0xFFFD
                    // becomes -3.
                    Buffer.BlockCopy(sc, 0, rc, 0, rc.Length * 2);
                    var grp = new DataReaderGroup(i);
                    for (uint j = 0; j < rc.Length; j++)
                        if (rc[j] != 0)
                            grp.Channels.Add(j, new DataReaderChannel((uint)Math.Abs(rc[j]) - 1, rc[j] < 0));
                    dic.Groups.Add(i, grp);
                    regAdr += 6;
                }
                return dic;
            }
        }
        public void SetGroupId(int groupId)
        {
            lock (_lock)
            {
                Thread.Sleep(50);
                // Writes the group number counted from 1, then polls register 9944 every 50 ms
                // until it reads positive, for at most 40 tries or about 2 s.
                Master.WriteSingleRegister(SlaveAddress, 31001, (ushort)(groupId + 1));
                for (var ii = 0; ii < 40; ++ii)
                {
                    Thread.Sleep(50);
                    var res = Master.ReadHoldingRegisters(SlaveAddress, 9944, 1);
                    if (res.Length == 0)
                        continue;
                    if (res[0] <= 0)
                        continue;
                    break;
                }
                // The group settings are refreshed even if the poll ran out.
                CurrentGroupSettings = GetGroupSettings();
            }
        }
        #region IMonitoringDataReaderDigitalFilter

        public DigitalFilterSettings LoadFilter(int channel)
        {
            lock (_lock)
            {
                try
                {
                    // Writing the channel number, counted from 1, to register 10101 selects which
                    // filter the following read returns.
                    Master.WriteSingleRegister(SlaveAddress, 10101, (ushort)(channel + 1));
                    var res = new DigitalFilterSettings();
                    var rx = Master.ReadHoldingRegisters(SlaveAddress, 10101, 6);
                    res.FilterType = (FirFilterType)rx[1];
                    // The device stores frequencies in kHz, so a register value of 50 gives F1 =
                    // 50000.
                    res.F1 = rx[2] * 1000;
                    res.F2 = rx[3] * 1000;
                    return res;
                }
                catch
                {
                    // Any Modbus error results in null rather than an exception.
                    return null;
                }
            }
        }

        public bool ApplyFilter(DigitalFilterSettings settings)
        {
            lock (_lock)
                try
                {
                    // Builds a 13-register block at 10101: channel counted from 1, type, F1 and F2
                    // in kHz, tap count, DC gain, then the taps from slot 6. At most 7 taps fit,
                    // so more than that throws and the method returns false. Unused slots stay
                    // zero.
                    var rx = new ushort[13];
                    rx[0] = (ushort)(settings.Channel + 1);
                    rx[1] = (ushort)settings.FilterType;
                    // Dividing by 1000 and casting truncates, so 12500 Hz is sent as 12.
                    rx[2] = (ushort)(settings.F1/1000f);
                    rx[3] = (ushort)(settings.F2/1000f);
                    rx[4] = (ushort)settings.Taps.Length;
                    rx[5] = settings.DCGain;
                    for (var i = 0; i < settings.Taps.Length; i++) rx[6 + i] = settings.Taps[i];
                    Master.WriteMultipleRegisters(SlaveAddress, 10101, rx);
                    // Writing the channel to 10121 follows the block write, which puts the filter
                    // into effect.
                    Master.WriteSingleRegister(SlaveAddress, 10121, rx[0]);
                    return true;
                }
                catch
                {
                    return false;
                }
        }
        #endregion        
    }
}
