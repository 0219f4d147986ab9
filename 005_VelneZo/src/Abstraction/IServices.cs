/*
 * Delegate shapes from which StrategyModbus is assembled: one creates a measure object, two read
 * its header and value views, two fill it from raw reply bytes, plus a JSON parser keyed by device
 * type.
 */
using VelneZo.interfaces;

namespace VelneZo.Abstraction
{
    public delegate void ConvertHeaderFromBytes(object Measure, byte[] answer);
    public delegate void ConvertDataFromBytes(object Measure, byte[] answer, int dataShift);
    public delegate object GetMeasure();
    public delegate IVelnezoHeader GetVelnezoHeader(object Measure);
    public delegate IVelnezoValue GetVelnezoValue(object Measure);
    public delegate object JSONParser(Newtonsoft.Json.Linq.JObject getJson, VelnezoDevices deviceType);
}
