namespace VelneZo
{
    /// <summary>
    /// Same map as VelnezoModbusRegister; here the channel resistance registers carry the rg prefix.
    /// </summary>
    public static class Velnezo7ModbusRegister
    {
        public const int ChargeStatus = 0x0030; //Address of charging status register
        public const int ChargeValue = 0x0031; //Address of charge value register
        public const int DeviceConfig = 0x0032; //Address of device configuration register
        public const int ControlCommandStop = 0x0642; //Control command stop command register address
        public const int MeasurementError = 0x0643; //Measurement error register address
        public const int CurrentMeasurementStage = 0x0644; //Current measurement stage register address
        public const int ControlCommandClear = 0x0647; //Global control command clear register
        public const int ControlCommandF0Low = 0x064A; //Measurement start frequency F0L
        public const int ControlCommandF0High = 0x064B; //Measurement start frequency F0H
        public const int ControlCommandFNLow = 0x064C; //Measurement end frequency FNL
        public const int ControlCommandFNHigh = 0x064D; //Measurement end frequency FNH
        public const int ControlCommandPD = 0x064E; //Frequency partition density
        public const int ControlCommandVoltage = 0x064F; //Output voltage
        public const int ControlCommandOptions = 0x0650; //Options
        public const int rgChannel1RC = 0x0651;//Register for measure channel 1 resistance
        public const int rgChannel2RC = 0x0652;//Register for measure channel 2 resistance
        public const int ControlCommandStart = 0x0653; //Control Register start measurement
        public const int Func73Data = 0x7d00;// VelneZo 7 specific register data
        public const int Func73_cmndReadOnlineRecord = 0x8060; //VelneZo 7 specific command Read record
        public const int Func73_cmndReadOnlineTable = 0x8070; //VelneZo 7 specific command Read Table
        public const int MeasureSettings = 0x064A; //Start of measurement settings block
        public const int Charge = 0x0030; //Start of charge registers block
    }

}
