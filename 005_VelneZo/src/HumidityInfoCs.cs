/*
 * Holds one channel's humidity result for data binding. Humidity, Tg50Hz20, Cap50Hz and
 * MeasureName raise PropertyChanged through OnPropertyChange only when set to a new value; NaN
 * numbers and an empty name are ignored and the old value is kept. The other members are plain
 * auto-properties that notify nobody, so bound views do not refresh when they change.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace VelneZo
{
    public class HumidityInfoCs : INotifyPropertyChanged
    {
        private double _Humidity;
        private double _Tg50Hz20;
        private double _Cap50Hz;
        private string _MeasureName;
        public double Humidity
        {
            get { return _Humidity; }
            set
            {
                // NaN is rejected first because NaN never equals anything, so it would otherwise
                // pass the inequality test and be stored and announced on every assignment.
                if (!Double.IsNaN(value) && (value != _Humidity))
                {
                    _Humidity = value;
                    OnPropertyChange();
                }

            }
        }
        public double CalcHumidity { get; set; }
        public double DTg_dFreq { get; set; }
        public double B { get; set; }
        public HmInfoPoint FreqPoint { get; set; }
        public float Tenv { get; set; }
        public string ErrorMessage { get; set; }
        public double Tg50Hz { get; set; }
        public int ChNum { get; private set; }
        public string MeasureName
        {
            get { return _MeasureName; }
            set
            {
                // Only the empty string is refused; null differs from string.Empty and so is
                // stored and announced.
                if (value != string.Empty)
                {
                    _MeasureName = value;
                    OnPropertyChange();
                }

            }
        }
        public double Tg50Hz20
        {
            get { return _Tg50Hz20; }
            set
            {
                if (!Double.IsNaN(value) && (value != _Tg50Hz20))
                {
                    _Tg50Hz20 = value;
                    OnPropertyChange();
                }

            }
        }
        public double Cap50Hz
        {
            get { return _Cap50Hz; }
            set
            {
                if (!Double.IsNaN(value) && (value != _Cap50Hz))
                {
                    _Cap50Hz = value;
                    OnPropertyChange();
                }

            }
        }

        public ChartSignal ChartSignal { get; set; }

        public HumidityInfoCs()
        {
            // The backing field already starts at 0, so this assignment changes nothing and raises
            // no event.
            this.Humidity = 0;
            this.Tenv = 0f;
            this.ErrorMessage = string.Empty;
            FreqPoint = new HmInfoPoint();
        }
        public HumidityInfoCs(int chNum, string measureName) : this()
        {
            this.ChNum = chNum;
            this.MeasureName = measureName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, e.g. "Cap50Hz" from the Cap50Hz
        /// setter; being public, any caller may raise a change for any name.
        /// </summary>
        public void OnPropertyChange([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

    }
}
