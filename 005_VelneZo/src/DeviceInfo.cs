/*
 * Holds process-wide state about the connected device and the running measurement as static
 * properties that other code reads and writes. Two setters filter their input: an empty device
 * type, or a measurement state containing "Error", is ignored, so the last accepted value stays.
 * Getters turn the raw state string and the elapsed seconds into display text. CloseAllMsg closes
 * whichever of the three stored message boxes are set.
 */
using System;
using System.Linq;

namespace VelneZo
{
    public static class DeviceInfo
    {
        public static string ChrgLvl { get; set; }

        public static VelnezoBatteryInfo VelnezoBattery {get; set;}

        static string _DeviceType = string.Empty;
        public static string DeviceType 
        { 
            get
            {
                return _DeviceType;
            }
            set
            {
                // An empty string is dropped, so an empty reply leaves the last known type in
                // place.
                if (value!=string.Empty)
                    _DeviceType = value;
            }
        }

        public static VelnezoDevices VelnezoDevice { get; set; }

        public static string ConnectionState { get; set; }
        public static string DeviceState { get; set; }

        static string _StrMeasState = string.Empty;
        /// <summary>
        /// Состояние измерения/инициализации
        /// </summary>
        public static string StrMeasState
        {
            get
            {
                // The raw value is comma-separated: state word, frequency, count; fields after the
                // third are ignored. "STARTED,50,3" gives the localized in-progress text, a space,
                // the frequency label with "=50Hz ", then "(3)". An unknown state word is shown as
                // it is.
                var info = _StrMeasState.Split(',');
                var state = string.Empty; var freq = string.Empty; var count = string.Empty;
                for (int i = 0; i < info.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            switch (info[i])
                            {
                                case "STARTED":
                                    state = Properties.Resources.MeasureProcess;
                                    break;
                                case "OFF":
                                    state = Properties.Resources.MeasureEnded;
                                    break;
                                case "INIT":
                                    state = Properties.Resources.Initialization;
                                    break;
                                default:
                                    state = info[i];
                                    break;
                            }
                            break;
                        case 1:
                            freq = Properties.Resources.Freq + "=" + info[i] + "Hz ";
                            break;
                        case 2:
                            count = "(" + info[i] + ")";
                            break;
                        default:
                            break;
                    }
                }
                return state + " " + freq + count;
            }
            set
            {
                // A value containing "Error" is skipped, so the previous state keeps showing.
                if (!value.Contains("Error"))
                    _StrMeasState = value;
            }
        }

        /// <summary>
        /// Строка с информацией о длительности измерения
        /// </summary>
        public static string StrMeasTime 
        {
            get
            {
                    // Integer division splits the seconds. For 3725: h is 1, min is (3725 −
                    // 3600)/60 = 2 and sec is 5, shown as "1:02:05". Hours are neither padded nor
                    // capped.
                    var h = TimeFromMeasStart / 3600;
                    var min = (TimeFromMeasStart - h * 60 * 60) / 60;
                    var sec = TimeFromMeasStart - (h * 3600 + min * 60);
                    return Properties.Resources.TimeFromMeasStart + ": " + h.ToString() + ":" + min.ToString().PadLeft(2, '0') + ":" + sec.ToString().PadLeft(2, '0');
            }
        }
        /// <summary>
        /// Количество секунд с начала измерения
        /// </summary>
        public static int TimeFromMeasStart { get; set; }

        /// <summary>
        /// Информация корректна
        /// </summary>
        public static bool IsInfoValid { get; set; }

        public static bool StartMeasResult { get; set; }

        /// <summary>
        /// True only for a valid reading from a battery that is neither charging nor charged and is
        /// below 20. IsInfoValid is checked first, so VelnezoBattery is not read while the info is
        /// invalid.
        /// </summary>
        public static bool IsAlarmChrgLvl => IsInfoValid && !VelnezoBattery.IsInvalid && !VelnezoBattery.IsCharging && !VelnezoBattery.IsCharged && VelnezoBattery.Value < 20;
        public static bool IsChrgMessageShown { get; set; }
        public static bool IsMeasureEndShow { get; set; }
        public static bool IsMeasureStoppedShow { get; set; }
        public static bool IsNegTg50MsgShown { get; set; }
        public static VelnezoMsgBox MeasureEndMsg { get; set; }
        public static VelnezoMsgBox MeasureStoppedMsg { get; set; }
        public static VelnezoMsgBox NegativeTgMsg { get; set; }

        public static void CloseAllMsg()
        {
            // Each box is closed only if it is set. The properties keep their references
            // afterwards.
            MeasureEndMsg?.Close();
            MeasureStoppedMsg?.Close();
            NegativeTgMsg?.Close();
        }
    }
}
