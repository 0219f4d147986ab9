/*
 * Data types for the humidity calculation: a measured point that sorts by frequency, a holder that
 * keeps a point in log10 form and converts it back, and a bindable result object whose main
 * outputs notify listeners when they change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelneZo
{
    public class MeasurePoint : IComparable<MeasurePoint>
    {
        public double Ampl { get; private set; }
        public double Freq { get; private set; }
        public double Phase { get; private set; }
        public double Imp { get; private set; }
        public double Tg { get; private set; }
        public double C { get; private set; }


        /// <summary>
        /// This constructor leaves Tg and C at 0; only the six-argument constructor sets them.
        /// </summary>
        public MeasurePoint(double ampl, double freq, double phase, double imp)
        {
            this.Ampl = ampl;
            this.Freq = freq;
            this.Phase = phase;
            this.Imp = imp;
        }

        public MeasurePoint(double ampl, double freq, double phase, double imp, double tg, double c)
            : this(ampl, freq, phase, imp)
        {
            this.Tg = tg;
            this.C = c;
        }

        /// <summary>
        /// A Freq of exactly 0 sorts before every other value, including negative ones such as
        /// log10 frequencies below 1. All other points are ordered by Freq ascending.
        /// </summary>
        public int CompareTo(MeasurePoint other)
        {
            if (this.Freq == 0 && other.Freq == 0)
                return 0;
            else if (this.Freq == 0)
                return -1;
            else if (other.Freq == 0)
                return 1;
            else
                return (this.Freq.CompareTo(other.Freq));
        }
    }

    public class HmInfoPoint
    {
        /// <summary>
        /// Представление точки в логарифмах
        /// </summary>
        public MeasurePoint PLog { get; set; }

        /// <summary>
        /// Представление точки в линейном виде
        /// </summary>
        public MeasurePoint PLine { get { return new MeasurePoint(PLog.Ampl, Math.Pow(10, PLog.Freq), PLog.Phase, PLog.Imp, Math.Pow(10, PLog.Tg), PLog.C); } }

        /// <summary>
        /// PLog starts as an all-zero point, so PLine can be read at once and gives Freq and Tg of
        /// 1. PLine raises Freq and Tg back with 10^x, so PLog Freq 2 and Tg −3 give 100 and 0.001.
        /// C is copied as it is.
        /// </summary>
        public HmInfoPoint()
        {
            PLog = new MeasurePoint(0, 0, 0, 0, 0, 0);
        }
    }

    public class HumidityPoint
    {
        public HmInfoPoint P1 { get; set; }
        public HmInfoPoint P2 { get; set; }
        public HmInfoPoint ExtraP { get; set; }
        /// <summary>
        /// All three points are created here, so none of them is null after construction.
        /// </summary>
        public HumidityPoint ()
	    {
            P1 = new HmInfoPoint();
            P2 = new HmInfoPoint();
            ExtraP = new HmInfoPoint();
	    }
    }

    public class HumidityInfoCs:INotifyPropertyChanged
    {
        double _Humidity;

        public double Humidity 
        {
            get { return _Humidity; }
            // Setting an equal value raises no event. Only Humidity, Tg50Hz20 and Cap50Hz notify;
            // the other properties change without an event.
            set { if (value != _Humidity) { _Humidity = value; OnPropertyChange(); } }
        }

        public double CalcHumidity { get; set; }

        public double dTg_dFreq { get; set; }

        public double b { get; set; }

        public HmInfoPoint FreqPoint { get; set; }

        public float Tenv { get; set; }

        public string ErrorMessage { get; set; }

        public double Tg50Hz { get; set; }

        private double _Tg50Hz20;

        public double Tg50Hz20 
        {
            get { return _Tg50Hz20; }
            set { if (value != _Tg50Hz20) { _Tg50Hz20 = value; OnPropertyChange(); } }
        }

        private double _Cap50Hz;

        public double Cap50Hz 
        {
            get { return _Cap50Hz; }
            set { if (value != _Cap50Hz) { _Cap50Hz = value; OnPropertyChange(); } }
        }

        public HumidityInfoCs() 
        { 
            // Assigning 0 here raises no event, because the field already holds 0.
            Humidity = 0;
            Tenv = 0;
            ErrorMessage = string.Empty;
            FreqPoint = new HmInfoPoint();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass nothing
        /// explicitly. With no subscribers, nothing is raised.
        /// </summary>
        public void OnPropertyChange([CallerMemberName]string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
