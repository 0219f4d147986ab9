/*
 * Configures the base reader for a variant whose converter treats data as VLF and reports no
 * frequency table. It overrides calibration with the same stop, read, edit sensitivity, recompute
 * CRC, write, apply and restart sequence.
 */
namespace JalvaRel.IO.F73
{
    using JalvaRel.Data.CDMv2;
    using static JalvaRel.Data.Extensions;
    using Modbus.Custom;
    public class Filterpd6153045OnlineReader : Cdm6153045OnlineReader
    {
        /// <summary>
        /// Both flags are set through the base properties, which forward them to the converter held
        /// in `Tools`.
        /// </summary>
        public Filterpd6153045OnlineReader()
        {
            FrequencyTableAvailable = false;
            IsVLF = true;
        }

        /// <summary>
        /// Same stop, read-modify-write and restart sequence as the base method, with `Start` in
        /// `finally` so a failure still restarts acquisition.
        /// </summary>
        public override void Calibrate(double ncVFactor, int channel)
        {
            lock (_lock)
                try
                {
                    Stop();
                    var rc = Master.ReadHoldingRegisters(SlaveAddress, 32000, 4);
                    var query = new F73Data(1, 0, 0, 0, new byte[0]);
                    var responce = Function73Reader.ReadComplexConfig(SlaveAddress, Master, query, rc, null);
                    var setup = JalvaRel.Data.Extensions.Deserialize<stSetup>(responce);
                    setup.PDSetupInfo.ChannelSetup[channel].ChannelSensitivity = (float)ncVFactor;
                    setup.CalculateCrc();
                    Function73Reader.WriteComplexConfig(SlaveAddress, Master, setup.Serialize(), out uint num, false, 2);
                    Function73Reader.ApplyComplexConfig(SlaveAddress, Master, num, 0, false, 3);
                }
                finally
                {
                    Start();
                }
        }
    }
}
