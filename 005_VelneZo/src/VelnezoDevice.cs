/*
 * Base class for a measuring device reached over an HTTP REST API or over Modbus, chosen on each
 * call from the ConnectionType setting. Each operation builds a fresh communication strategy.
 * Subclasses supply only the device-specific pieces: an empty measure, the byte-to-header and
 * byte-to-data converters, and the Modbus scaling of start parameters, which the Modbus strategy
 * receives as delegates. StartMeasure or RepeatMeasure first require the previous run to be
 * finished and clear stored results, and ReadMeasure then fetches results, optionally reconciled
 * with a measure held by a Measurement. Status queries swallow exceptions and return default
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using VelneZo.interfaces;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using ProtocolType = VelneZo.interfaces.ProtocolType;
using VelneZo.Protocols.RestApi;
using Newtonsoft.Json;

namespace VelneZo {
    public abstract class VelnezoDevice {
        /// <summary>
        /// Backing field shared by DeviceType and DeviceTypeStr; GetVelnezoHeader and
        /// GetVelnezoValue switch on it to pick the measure layout.
        /// </summary>
        private VelnezoDevices deviceType;

        public int StartTimeout = 1000;
        public int ReadTimeout = 3000;
        /// <summary>
        /// Shared Modbus connector: every direct register access opens a connection from it inside
        /// a using block, and the Modbus strategy receives the same instance.
        /// </summary>
        protected interfaces.IModbusConnector _modbusConnector = new Abstraction.ModbusImplement();
        /// <summary>
        /// The REST client gets the IP address setting once, when the object is constructed, so a
        /// later change of that setting does not reach an existing device object.
        /// </summary>
        protected VelnezoApiCmnd _VelnezoRestAPI = new VelnezoApiCmnd(Properties.Settings.Default.IPAddr);

        public VelnezoDevice(VelnezoDevices DeviceType) {
            this.deviceType = DeviceType;
        }

        public VelnezoDevices DeviceType {
            get => deviceType;
            set {
                if (value != deviceType) {
                    deviceType = value;
                }
            }
        }

        public string DeviceTypeStr {
            // Returns the member name, for example "VelneZo7", or null if the field holds a value
            // that is not a defined member.
            get => Enum.GetName(typeof(VelnezoDevices), this.deviceType);
            set {
                if (value != null) {
                    // When the string does not parse, TryParse sets the field to the enum's
                    // default value, so an unknown name replaces the previous type rather than
                    // leaving it in place.
                    Enum.TryParse(value, out this.deviceType);
                }
            }
        }

        /// <summary>
        /// Any device type not listed maps to VelneZo6.
        /// </summary>
        public DataType DataType => DeviceType switch {
            VelnezoDevices.VelneZo6 => DataType.VelneZo6,
            VelnezoDevices.VelneZo7 => DataType.VelneZo7,
            _ => DataType.VelneZo6,
        };

        /// <summary>
        /// A new strategy is built on every call, so a change of the ConnectionType setting takes
        /// effect on the next operation. "HTTP" picks the REST strategy, which parses JSON through
        /// ParseMeasureFromJSON for the current type; any other value picks Modbus with this
        /// class's accessors and converters as delegates.
        /// </summary>
        private interfaces.IVelnezoCommunication getCommunicationStrategy() {
            return Properties.Settings.Default.ConnectionType switch {
                "HTTP" => new Abstraction.StrategyHTTP(_VelnezoRestAPI, ParseMeasureFromJSON, this.DeviceType),
                _ => new Abstraction.StrategyModbus(
                        _modbusConnector,
                        GetVelnezoHeader,
                        GetNewMeasure,
                        GetVelnezoValue,
                        ConvertHeaderFromBytes,
                        ConvertDataFromBytes),
            };
        }

        //Get Battery info
        public VelnezoBatteryInfo GetBatteryInfo() {
            try {
                var comm = getCommunicationStrategy();
                var result = comm.GetBattaryInfo();

                // A missing reply, or one shorter than two words (status and level), yields a
                // default info object instead of an error.
                if (result == null || result.Length < 2) return new VelnezoBatteryInfo();

                // Status and level both zero mark the reading as invalid. This check must come
                // before the bit decoding, which would otherwise report status 0 as charged.
                if (result[0] == 0 && result[1] == 0) {
                    return new VelnezoBatteryInfo() {
                        IsInvalid = true,
                    };
                }

                var batteryInfo = new VelnezoBatteryInfo() {
                    Value = result[1],
                };

                // Only the low three bits of the status word are decoded (bit 0 is the lowest bit
                // on a little-endian machine). A value of 1 or 2 means charging, 4 means error and
                // 0 means charged, while 3, 5, 6 or 7 set none of the flags.
                var bits = new BitArray(BitConverter.GetBytes(result[0]));

                batteryInfo.IsCharging = (bits[0] && !bits[1] && !bits[2]) || (!bits[0] && bits[1] && !bits[2]);
                batteryInfo.IsError = (!bits[0] && !bits[1] && bits[2]);
                batteryInfo.IsCharged = (!bits[0] && !bits[1] && !bits[2]);

                return batteryInfo;
            } catch {
                return new VelnezoBatteryInfo();
            }
        }

        //Get Device Config Status
        public UInt16 GetDeviceConfig() {
            try {
                // Reads one holding register from unit 1 directly over Modbus, whatever the
                // ConnectionType setting says; any exception gives 0.
                using (var master = _modbusConnector.Connect()) {

                    ushort[] registers = master.ReadHoldingRegisters(1, VelnezoModbusRegister.DeviceConfig, 1);
                    if (registers != null && registers.Length < 1) return 0;
                    return registers[0];
                }
            } catch {
                return 0;
            }
        }

        //Get measurement Errors
        public UInt16 GetMeasurementErrors() {
            try {
                // Unlike GetDeviceConfig, this goes through the current strategy and so follows
                // the ConnectionType setting. The first returned word is the error value, and any
                // exception gives 0.
                var comm = getCommunicationStrategy();
                //Read DataRegisters
                var registers = comm.GetMeasureError();
                if (registers != null && registers.Length < 1) return 0;
                return registers[0];
            } catch {
                return 0;
            }
        }

        //Get device state
        public VelnezoHardState GetMeasurementStage() {
            try {
                // Read directly over Modbus from unit 1. The raw register is cast without a range
                // check, so an unknown value becomes an unnamed enum value rather than NONE.
                using (var master = _modbusConnector.Connect()) {
                    var registers = master.ReadHoldingRegisters(1, VelnezoModbusRegister.CurrentMeasurementStage, 1);
                    if (registers == null || registers.Length < 1) return VelnezoHardState.NONE;
                    return (VelnezoHardState)registers[0];
                }
            } catch {
                return VelnezoHardState.NONE;
            }
        }

        /// <summary>
        /// Supplied by subclasses and handed to the Modbus strategy, together with the header and
        /// value accessors and the byte converters.
        /// </summary>
        public abstract object GetNewMeasure();

        public abstract List<String> GetListErrors();

        //Stop Measurement
        public void StopMeasurement() {

            getCommunicationStrategy().MeasureStop();
        }

        //Measure is finished
        public bool MeasureIsFinished(bool isStarted = false) {
            // The flag goes straight to the strategy; StartMeasure and RepeatMeasure pass true
            // here as their busy check before starting.
            return getCommunicationStrategy().IsMeasureFinished(isStarted);
        }

        //Clear last results
        public void ClearLastData() {
            getCommunicationStrategy().ClearLastData();
        }

        //Start VelneZo F7 measurement
        public void StartMeasureWithSettings(double startFr, double stopFr, UInt16 pd, double volt, UInt16 options) {
            getCommunicationStrategy().StartMeasureWithSettings(startFr, stopFr, pd, volt, options);
        }

        public void StartQuick() {
            // Only "USB" sends the start command, by writing 1 to the start control register of
            // unit 1 without sending any settings. Other values apart from HTTP return without
            // doing anything, even though getCommunicationStrategy treats every non-HTTP value as
            // Modbus.
            switch (Properties.Settings.Default.ConnectionType) {
                case "USB": {
                        using (var master = _modbusConnector.Connect()) {
                            master.WriteSingleRegister(1, VelnezoModbusRegister.ControlCommandStart, 1); // Запуск измерения
                        }
                        break;
                    }
                case "HTTP": {
                        throw new Exception("TODO: Add restApi quick measure start");
                    }
                default: return;
            }
        }

        public String ReadState() {
            var comm = getCommunicationStrategy();
            return comm.ReadState();
        }

        /// <summary>
        /// VelneZo7 expects a Velnezo7Measure. Every other type expects a Velnezo6Measure. Passing the
        /// other kind makes 'as' yield null and the member access throw.
        /// </summary>
        private interfaces.IVelnezoHeader GetVelnezoHeader(object Measure) {
 
            switch (deviceType) {
                case VelnezoDevices.VelneZo7: return (Measure as Velnezo7Measure).header;
                default: break;
            }
            return (Measure as Velnezo6Measure).header;
        }

        /// <summary>
        /// Same dispatch on deviceType as GetVelnezoHeader, returning the first entry of the
        /// measure's data array.
        /// </summary>
        private interfaces.IVelnezoValue GetVelnezoValue(object Measure) {

            switch (deviceType) {
                case VelnezoDevices.VelneZo7: return (Measure as Velnezo7Measure).data[0];
                default: break;
            }
            return (Measure as Velnezo6Measure).data[0];
        }

        /// <summary>
        /// Чтение локальных данных
        /// </summary>

        public virtual object ReadMeasure() {
            // Delegates to the current strategy; the overload below builds on this result.
            var comm = getCommunicationStrategy();
            return comm.ReadMeasure();
        }

        public virtual object ReadMeasure(Measurement measurement) {
            var localMeasure = ReadMeasure();

            // A null local read gives null even when measurement.Data exists, while a missing
            // measurement.Data returns the local read unchanged.
            if (localMeasure == null) return null;

            var fdaMeasure = measurement.Data;

            if (fdaMeasure == null) return localMeasure;

            // Both headers are read through this object's deviceType, so both measures must have
            // the layout that type expects.
            var lmh = GetVelnezoHeader(localMeasure);
            var fmh = GetVelnezoHeader(fdaMeasure);

            // The DT values must match, or the other measure's DT must be 0, before point counts
            // decide, and the local measure wins only with strictly more points. For example, DT
            // 100 and 100 with counts 50 and 40 gives the local measure, counts 40 and 40 give
            // measurement.Data, and DT 100 against 120 gives null.
            if (lmh.GetDT() == fmh.GetDT() || fmh.GetDT() == 0) {
                if (lmh.GetCountPoint() > fmh.GetCountPoint()) {
                    return localMeasure;
                } else {
                    return fdaMeasure;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Expects a START object with F0, FN, Voltage, PD and Options, and a RESULTS object with
        /// DT, CountPoint and a Values array. The deviceType parameter, not the field, picks the
        /// layout.
        /// </summary>
        public virtual object ParseMeasureFromJSON(JObject json, VelnezoDevices deviceType) {
            if (json == null) return null;

            var resultsStructName = "RESULTS";
            var valuesStructName = "Values";
            var startStructName = "START";

            var F0 = (double)json[startStructName]?["F0"];
            var FN = (double)json[startStructName]?["FN"];
            var voltage = (double)json[startStructName]?["Voltage"];
            var pd = (ushort)json[startStructName]?["PD"];
            var options = (ushort)json[startStructName]?["Options"];

            var DT = (uint)json[resultsStructName]?["DT"];
            var CountPoint = (uint)json[resultsStructName]?["CountPoint"];

            switch (deviceType) {
                case VelnezoDevices.VelneZo6: {
                        var measure = new Velnezo6Measure();
                        measure.header.Command.Options = options;
                        measure.header.Command.F0 = F0;
                        measure.header.Command.FN = FN;
                        measure.header.Command.PD = pd;
                        measure.header.Command.Voltage = voltage;
                        measure.header.DT = DT;
                        measure.header.CountPoint = CountPoint;
                        // The CRC is computed over the header bytes after every other header field
                        // is set, so any new header assignment must go above this line or the
                        // checksum will not cover it.
                        measure.header.CRC = Utilities.CRC_Jalvarel(Utilities.GetBytes(measure.header), measure.header.Lenght());

                        var values = json[resultsStructName]?[valuesStructName] as JArray;
                        // Points beyond the length of the measure's data array are ignored; for
                        // example, 120 JSON values into 100 entries fill only entries 0 to 99.
                        for (int i = 0; i < Math.Min(values.Count, measure.data.Length); i++) {
                            measure.data[i].Freq = (double)values[i]["Freq"];
                            var Re = values[i]["Re"] as JArray;
                            var Im = values[i]["Im"] as JArray;

                            // The sample arrays are sized from the JSON, so each point can carry
                            // its own number of samples.
                            measure.data[i].Re = new double[Re.Count];
                            measure.data[i].Im = new double[Im.Count];

                            for (int j = 0; j < Math.Min(Re.Count, measure.data[i].Re.Length); j++) {
                                measure.data[i].Re[j] = (double)Re[j];
                                measure.data[i].Im[j] = (double)Im[j];
                            }

                            measure.data[i].CalibrationRe = (double)values[i]["CalibrationRe"];
                            measure.data[i].CalibrationIm = (double)values[i]["CalibrationIm"];
                            measure.data[i].DT = (uint)values[i]["DT"];

                        }

                        return measure;
                    }
                case VelnezoDevices.VelneZo7: {
                        var measure = new Velnezo7Measure();

                        measure.header.DT = DT;
                        measure.header.CountPoint = CountPoint;
                        measure.header.Command.Options = options;
                        measure.header.Command.F0 = F0;
                        measure.header.Command.FN = FN;
                        measure.header.Command.PD = pd;
                        measure.header.Command.Voltage = voltage;
                        // VelneZo7 results carry their own F0 and FN alongside the START command
                        // values.
                        measure.header.F0 = (double)json[resultsStructName]?["F0"];
                        measure.header.FN = (double)json[resultsStructName]?["FN"];
                        measure.header.Skip45_55Hz = (uint)json[resultsStructName]?["Skip45_55Hz"];

                        var values = json[resultsStructName]?[valuesStructName] as JArray;
                        // Same bound as the VelneZo6 branch: JSON values past the end of the data
                        // array are ignored.
                        for (int i = 0; i < Math.Min(values.Count, measure.data.Length); i++) {
                            measure.data[i].Freq = (double)values[i]["Freq"];
                            var Re = values[i]["Re"] as JArray;
                            var Im = values[i]["Im"] as JArray;
                            var CalibrationRe = values[i]["CalibrationRe"] as JArray;
                            var CalibrationIm = values[i]["CalibrationIm"] as JArray;
                            var Ampl = values[i]["Ampl"] as JArray;
                            var Phase = values[i]["Phase"] as JArray;
                            var R = values[i]["R"] as JArray;
                            var C = values[i]["C"] as JArray;

                            // Every per-point array, including Im, calibration, amplitude, phase,
                            // R and C, is sized from the Re count, and the loop below indexes them
                            // all by that count.
                            measure.data[i].Vector = new TVelnezo7DoubleComplex[Re.Count];
                            measure.data[i].Calibration = new TVelnezo7DoubleComplex[Re.Count];
                            measure.data[i].Ampl = new double[Re.Count];
                            measure.data[i].Phase = new double[Re.Count];
                            measure.data[i].R = new double[Re.Count];
                            measure.data[i].C = new double[Re.Count];

                            for (int j = 0; j < Re.Count; j++) {
                                measure.data[i].Vector[j].re = (double)Re[j];
                                measure.data[i].Vector[j].im = (double)Im[j];
                                measure.data[i].Calibration[j].re = (double)CalibrationRe[j];
                                measure.data[i].Calibration[j].im = (double)CalibrationIm[j];
                                measure.data[i].Ampl[j] = (double)Ampl[j];
                                measure.data[i].Phase[j] = (double)Phase[j];
                                measure.data[i].R[j] = (double)R[j];
                                measure.data[i].C[j] = (double)C[j];
                            }

                            measure.data[i].DT = (uint)values[i]["DT"];
                        }

                        return measure;
                    }
            }

            // Device types other than VelneZo6 and VelneZo7 give null.
            return null;
        }

        public virtual bool StartMeasure(double startFr, double stopFr, UInt16 pd, double volt, UInt16 options) {
            // If a measurement is still running, this returns false without clearing or starting
            // anything.
            if (!MeasureIsFinished(true)) return false;

            ClearLastData();

            // Only the Modbus path rescales frequencies and voltage through the subclass's
            // ApplyMultiplier; the HTTP path sends the values as given.
            if (getCommunicationStrategy().Protocol == ProtocolType.Modbus) {
                var param = ApplyMultiplier(startFr, stopFr, volt);
                startFr = param.Item1;
                stopFr = param.Item2;
                volt = param.Item3;
            }

            StartMeasureWithSettings(startFr, stopFr, pd, volt, options);
            return true;
        }

        public virtual bool RepeatMeasure() {
            if (!MeasureIsFinished(true)) return false;

            ClearLastData();
            // Unlike StartMeasure, no new settings are sent; StartQuick only issues the start
            // command.
            StartQuick();
            return true;
        }

        /// <summary>
        /// Both converters are handed to the Modbus strategy to fill a measure object from raw
        /// bytes; data_shift is passed through unchanged.
        /// </summary>
        public abstract void ConvertHeaderFromBytes(object measure, byte[] arr);
        public abstract void ConvertDataFromBytes(object measure, byte[] arr, int data_shift);
        /// <summary>
        /// The tuple order is start frequency, stop frequency, voltage, which is how StartMeasure
        /// unpacks it into Item1, Item2 and Item3.
        /// </summary>
        public abstract (double, double, double) ApplyMultiplier(double startFr, double stopFr, double volt);
    }
}
