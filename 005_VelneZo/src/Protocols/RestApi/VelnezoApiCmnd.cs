/*
 * Turns device operations into REST calls and reads their JSON replies. Status, type and result
 * readers each do one GET and pick fields out of the parsed JObject, using a default when a field
 * is missing. Start, stop and clear each send a PUT and retry up to three times. The base address
 * always gets a port, and by default the client is built on host:port plus "/api".
 */
using Newtonsoft.Json.Linq;
using System;

namespace VelneZo.Protocols.RestApi
{
    public class VelnezoApiCmnd
    {
        /// <summary>
        /// Every request goes through this client; it is either built from the address or passed in
        /// for use as is.
        /// </summary>
        readonly VelneZo.interfaces.IRestApiClient restApiClient;

        public const string DefPort = ":80";
        public const string ApiVer = "v1";

        public const string DefPath = "/api";
        public const string DeviceType = "/device";
        /// <summary>
        /// Resource paths are built from ApiVer at compile time, so "/v1/status", "/v1/start" and
        /// so on change together if ApiVer changes.
        /// </summary>
        public const string DeviceStatus = "/" + ApiVer + "/status";
        public const string MeasStart = "/" + ApiVer + "/start";
        public const string MeasStop = "/" + ApiVer + "/stop";
        public const string MeasClear = "/" + ApiVer + "/clear";
        public const string MeasResults = "/" + ApiVer + "/results";
        private readonly string addr = string.Empty;
        
        public VelnezoApiCmnd(string addr)
        {
            
            this.addr = addr;
            if (!IsPortInAddr(this.addr))
            {
                this.addr += DefPort;
            }
            this.restApiClient = new RestApiClient(this.addr + DefPath);
        }

        /// <summary>
        /// Normalizes the address the same way, but uses the given client instead of building one
        /// from it.
        /// </summary>
        public VelnezoApiCmnd(string addr, VelneZo.interfaces.IRestApiClient client)
        {

            this.addr = addr;
            if (!IsPortInAddr(this.addr))
            {
                this.addr += DefPort;
            }
            this.restApiClient = client;
        }

        private bool IsPortInAddr(string addr)
        {
            // Any colon counts as a port, so an address that already contains one is left as it
            // is.
            return addr.Contains(":");
        }

        //Information Requests
        public string ReadDeviceType()
        {
            string responseFromServer = this.restApiClient.GetData(DeviceType);
            // Missing DEVICE or field keys give empty strings.
            // {"DEVICE":{"DEVICETYPE":"X","VER":"1.2"}} yields "DEVICETYPE X 1.2".
            JObject json = JObject.Parse(responseFromServer);
            string type = (string)json["DEVICE"]?["DEVICETYPE"] ?? string.Empty;
            string ver = (string)json["DEVICE"]?["VER"] ?? string.Empty;

            return "DEVICETYPE" + " " + type + " " + ver;
        }

        public ushort[] ReadBattaryInfo()
        {
            // Returns two values from the status reply: index 0 is CHARGESTATUS and index 1 is
            // CHARGELEVEL, each 0 when absent.
            ushort[] res = new ushort[2];
            string responseFromServer = this.restApiClient.GetData(DeviceStatus);
            JObject json = JObject.Parse(responseFromServer);
            // The ?? 0 only covers a missing key; the present token is then converted to ushort,
            // so a number outside 0..65535 cannot be stored.
            ushort chargeStatus = (ushort)(json["STATUS"]?["CHARGESTATUS"] ?? 0);
            ushort level = (ushort)(json["STATUS"]?["CHARGELEVEL"] ?? 0);
            res[0] = chargeStatus;
            res[1] = level;

            return res;
        }

        public ushort[] GetMeasureError()
        {
            // A one-element array holding STATUS.ERROR, or 0 when the key is absent.
            ushort[] res = new ushort[1];
            string responseFromServer = this.restApiClient.GetData(DeviceStatus);
            JObject json = JObject.Parse(responseFromServer);
            res[0] = (ushort)(json["STATUS"]?["ERROR"] ?? 0);

            return res;
        }

        public ushort GetMeasureState()
        {
            string responseFromServer = this.restApiClient.GetData(DeviceStatus);
            JObject json = JObject.Parse(responseFromServer);

            // A missing STATE reads as 0, the same value that GetMeasureInfo shows as OFF.
            return (ushort)(json["STATUS"]?["STATE"] ?? 0);
        }

        public string GetMeasureInfo()
        {
            string responseFromServer = this.restApiClient.GetData(DeviceStatus);
            JObject json = JObject.Parse(responseFromServer);
            string res = string.Empty;
            // A missing STATE defaults to ushort.MaxValue, not 0, so it is not reported as OFF.
            // Only 0, 2, 4 and 6 have words; any other state leaves the text empty.
            ushort state = (ushort)(json["STATUS"]?["STATE"] ?? ushort.MaxValue);
            switch (state)
            {
                case 0:
                    res += "OFF";
                    break;
                case 2:
                    res += "INIT";
                    break;
                case 4:
                    res += "STARTED";
                    break;
                case 6:
                    res += "ERRORS";
                    break;
                default:
                    break;
            }
            // These keys are mixed-case, unlike the upper-case STATUS fields. JObject lookup is
            // case-sensitive, so the device must send exactly these names.
            string freq = (string)(json["STATUS"]?["Freq"] ?? string.Empty);
            string complete = (string)(json["STATUS"]?["Completed"] ?? string.Empty);
            string remaining = (string)(json["STATUS"]?["Remaining"] ?? string.Empty);
            // Only fields that are present are appended, each after a comma. STATE 4 with Freq
            // "1000", Completed "10" and no Remaining gives "STARTED,1000,10". With an unknown
            // state the result starts with a comma, as in ",1000".
            if (freq != string.Empty)
            {
                res = res + "," + freq;
            }
            if (complete != string.Empty)
            {
                res = res + "," + complete;
            }
            if (remaining != string.Empty)
            {
                res = res + "," + remaining;
            }
            return res;
        }

        public JObject MeasureResults()
        {
            string responseFromServer = this.restApiClient.GetData(MeasResults);

            // Returns the whole results document without checking its fields; callers read it
            // themselves.
            return JObject.Parse(responseFromServer);
        }

        //Measurement Commands
        public void MeasureStart(double startFr, double stopFr, ushort pd, double volt, ushort options) 
        {
            // Serialized as {"Measure":{"StartFr":…,"StopFr":…,"Volt":…,"PD":…,"Options":…}}, with
            // the JSON names taken from the anonymous type's properties.
            var body = new { Measure = new { StartFr = startFr, StopFr = stopFr, Volt = volt, PD = pd, Options = options } };
            // Tries at most three times and stops at the first non-null reply. A null reply comes
            // from a 401, 404, 405 or 406 status. Other error statuses throw inside PutData and
            // end the loop at once, with no retry.
            for (int i = 0; i < 3; i++)
            {
                if (this.restApiClient.PutData(MeasStart, body) != null)
                {
                    return;
                }
            }
            throw new Exception("VelnezoApiCmn.cs->MeasureStart: Не удалось запустить измерение!");
        }

        public void MeasureStop()
        {
            // Same three-try loop as MeasureStart, with no body.
            for (int i = 0; i < 3; i++)
            {
                if (this.restApiClient.PutData(MeasStop, null) != null)
                {
                    return;
                }
            }
            throw new Exception("VelnezoApiCmn.cs->MeasureStop: Не удалось остановить измерение!");
        }

        public void MeasureClear()
        {
            // Same three-try loop with no body, sent to the clear path.
            for (int i = 0; i < 3; i++)
            {
                if (this.restApiClient.PutData(MeasClear, null) != null)
                {
                    return;
                }
            }
            throw new Exception("VelnezoApiCmn.cs->MeasureStop: Не удалось остановить измерение!");
        }
    }
}
