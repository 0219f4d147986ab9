/*
 * Device-level types for two device generations: measure states, command option flags, hardware
 * states, error flag numbers, battery info structs, a complex value and Modbus register maps. Each
 * generation has its own holding-register map, and VelnezoModbusRegister aliases the VelneZo7 map
 * so the communication code uses one set of names. VelnezoHardState values are compared with raw
 * register contents in StrategyModbus, so their numeric order matters.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Newtonsoft.Json.Linq;
using Modbus.Device;
using VelneZo.Properties;

namespace VelneZo
{
	public enum Velnezo6MeasureState
	{
		MeasureMode,
		Stopped
	}

    public enum Velnezo6CmdOptionFlag
	{
		LINEAR,
		HIGHTOLOW,
		SINGLEFREQ
	}

	/// <summary>
	/// Shares values 0..2 with Velnezo6CmdOptionFlag and adds GND_Ch1 (3), GND_Ch2 (4) and
	/// CALIBRATION (5).
	/// </summary>
	public enum Velnezo7CmdOptionFlag
	{
		LINEAR,
		HIGHTOLOW,
		SINGLEFREQ,
		GND_Ch1,
		GND_Ch2,
        CALIBRATION
	}

    /// <summary>
    /// Same members and order as VelnezoHardState: NONE=0 up to ERROR=6.
    /// </summary>
    public enum Velnezo6HardState
	{
		/// <summary>
		/// NONE is the only member with a description attribute.
		/// </summary>
		[Description("Unknown state")]
		NONE,
		OK,
		INIT,
		SLEEP,
		STARTED,
		END,
		ERROR
	}

	/// <summary>
	/// No member takes 5, 6 or 7; RefConnect1 jumps straight to 8.
	/// </summary>
	public enum Velnezo7ErrorFlag
	{
		LoadCalib,
		AlteraLoad,
		AlteraVer,
		AlteraVerUpd,
		AlteraVerRestart,
		RefConnect1 = 8,
		MeasConnect2 = 9,
		HardErrorParams = 10
	}

    /// <summary>
    /// Same numbering as Velnezo7ErrorFlag, without HardErrorParams (10).
    /// </summary>
    public enum Velnezo6ErrorFlag
    {
        LoadCalib,
        AlteraLoad,
        AlteraVer,
        AlteraVerUpd,
        AlteraVerRestart,
        RefConnect1 = 8,
        MeasConnect2 = 9
    }

    /// <summary>
    /// Same fields as VelnezoBatteryInfo.
    /// </summary>
    public struct Velnezo6BatteryInfo
	{
		public ushort Value;
		public bool IsInvalid;
		public bool IsCharging;
		public bool IsCharged;
		public bool IsError;
	}

	/// <summary>
	/// Real and imaginary parts of one complex value.
	/// </summary>
	public struct TVelnezo7DoubleComplex
	{
		public double re;
		public double im;
	}

    public static class Velnezo6ModbusRegister
    {
        /// <summary>
        /// ChargeStatus and Charge both name 48, and ControlCommandF0Low and MeasureSettings both
        /// name 1610, so either name reaches the same register.
        /// </summary>
        public const int ChargeStatus = 48;
        public const int ChargeValue = 49;
        public const int DeviceConfig = 50; //Конфигурация устройства
        /// <summary>
        /// Stop, error and stage sit at 1602..1604 so IsMeasureFinished can read all three in one
        /// request.
        /// </summary>
        public const int ControlCommandStop = 1602;
        public const int MeasurementError = 1603;
        public const int CurrentMeasurementStage = 1604;
        public const int ControlCommandClear = 1607;
        /// <summary>
        /// F0 and FN each span two registers, low word at the lower address, matching the order
        /// StartMeasureWithSettings writes them.
        /// </summary>
        public const int ControlCommandF0Low = 1610;
        public const int ControlCommandF0High = 1611;
        public const int ControlCommandFNLow = 1612;
        public const int ControlCommandFNHigh = 1613;
        public const int ControlCommandPD = 1614;
        public const int ControlCommandVoltage = 1615;
        public const int ControlCommandOptions = 1616;  //Команды измерения
        public const int ControlCommandStart = 1619;
        public const int Func73Data = 32000;
        /// <summary>
        /// The two Func73 command addresses are passed to Function73Reader as the command selecting
        /// the header record or the data table, not read as holding registers.
        /// </summary>
        public const int Func73_cmndReadOnlineRecord = 32864;
        public const int Func73_cmndReadOnlineTable = 32880;

        //для новой прошивки
        public const int MeasureSettings = 1610;
        public const int Charge = 48;
    }

    /// <summary>
    /// Same map as Velnezo6ModbusRegister plus 1617 and 1618, which sit inside the ten-register block
    /// StartMeasureWithSettings writes.
    /// </summary>
    public static class Velnezo7ModbusRegister
    {
        public const int ChargeStatus = 48;
        public const int ChargeValue = 49;
        public const int DeviceConfig = 50; //Конфигурация устройства
        public const int ControlCommandStop = 1602;
        public const int MeasurementError = 1603;
        public const int CurrentMeasurementStage = 1604;
        public const int ControlCommandClear = 1607;
        public const int ControlCommandF0Low = 1610;
        public const int ControlCommandF0High = 1611;
        public const int ControlCommandFNLow = 1612;
        public const int ControlCommandFNHigh = 1613;
        public const int ControlCommandPD = 1614;
        public const int ControlCommandVoltage = 1615;
        public const int ControlCommandOptions = 1616;
        public const int rgChannel1RC = 1617;   //выбор канала 1 для расчета Хx/X0
        public const int rgChannel2RC = 1618;   //выбор канала 2 для расчета Хx/X0
        public const int ControlCommandStart = 1619;
        public const int Func73Data = 32000;
        public const int Func73_cmndReadOnlineRecord = 32864;
        public const int Func73_cmndReadOnlineTable = 32880;

        //для новой прошивки
        public const int MeasureSettings = 1610;
        public const int Charge = 48;
    }

    /// <summary>
    /// StrategyModbus reads every address from here, and all of them alias the VelneZo7 map. The two
    /// maps share every address they both define.
    /// </summary>
    public static class VelnezoModbusRegister
    {
        public const int ChargeStatus = Velnezo7ModbusRegister.ChargeStatus;
        public const int ChargeValue = Velnezo7ModbusRegister.ChargeValue;
        public const int DeviceConfig = Velnezo7ModbusRegister.DeviceConfig; //Конфигурация устройства
        public const int ControlCommandStop = Velnezo7ModbusRegister.ControlCommandStop;
        public const int MeasurementError = Velnezo7ModbusRegister.MeasurementError;
        public const int CurrentMeasurementStage = Velnezo7ModbusRegister.CurrentMeasurementStage;
        public const int ControlCommandClear = Velnezo7ModbusRegister.ControlCommandClear;
        public const int ControlCommandF0Low = Velnezo7ModbusRegister.ControlCommandF0Low;
        public const int ControlCommandF0High = Velnezo7ModbusRegister.ControlCommandF0High;
        public const int ControlCommandFNLow = Velnezo7ModbusRegister.ControlCommandFNLow;
        public const int ControlCommandFNHigh = Velnezo7ModbusRegister.ControlCommandFNHigh;
        public const int ControlCommandPD = Velnezo7ModbusRegister.ControlCommandPD;
        public const int ControlCommandVoltage = Velnezo7ModbusRegister.ControlCommandVoltage;
        public const int ControlCommandOptions = Velnezo7ModbusRegister.ControlCommandOptions;
        /// <summary>
        /// These two drop the rg prefix used in the VelneZo7 map.
        /// </summary>
        public const int Channel1RC = Velnezo7ModbusRegister.rgChannel1RC;   //выбор канала 1 для расчета Хx/X0
        public const int Channel2RC = Velnezo7ModbusRegister.rgChannel2RC;   //выбор канала 2 для расчета Хx/X0
        public const int ControlCommandStart = Velnezo7ModbusRegister.ControlCommandStart;
        public const int Func73Data = Velnezo7ModbusRegister.Func73Data;
        public const int Func73_cmndReadOnlineRecord = Velnezo7ModbusRegister.Func73_cmndReadOnlineRecord;
        public const int Func73_cmndReadOnlineTable = Velnezo7ModbusRegister.Func73_cmndReadOnlineTable;

        //для новой прошивки
        public const int MeasureSettings = Velnezo7ModbusRegister.MeasureSettings;
        public const int Charge = Velnezo7ModbusRegister.Charge;
    }
    
    /// <summary>
    /// GetBattaryInfo returns the two raw registers, not this struct.
    /// </summary>
    public struct VelnezoBatteryInfo
    {
        public ushort Value;
        public bool IsInvalid;
        public bool IsCharging;
        public bool IsCharged;
        public bool IsError;
    }

    public enum VelnezoMeasureState
    {
        MeasureMode,
        Stopped
    }

    /// <summary>
    /// IsMeasureFinished compares register 1604 with INIT (2) and STARTED (4), so reordering the
    /// members changes those comparisons.
    /// </summary>
    public enum VelnezoHardState
    {
        [Description("Unknown state")]
        NONE,
        OK,
        INIT,
        SLEEP,
        STARTED,
        END,
        ERROR
    }

    /// <summary>
    /// Unknown sits at 255, the largest byte value, apart from the device numbers 0 and 1.
    /// </summary>
    public enum VelnezoDevices : byte 
    {
        VelneZo6 = 0,
        VelneZo7 = 1,
        Unknown = 255
    }
}
