namespace VelneZo
{
    /// <summary>
    /// constants for working with VelneZo6
    /// </summary>
    public class Velnezo6GlConst
    {
        /// <summary>
        /// amount of data channels
        /// </summary>
        public const int CHANNELS = 2;

        /// <summary>
        /// maximum number of points of one channel for all frequency bands
        /// </summary>
        public const int CHANNEL_LEN = 8192;

        /// <summary>
        /// this is the amplitude value used to indicate the minimum magnitude.If the value of the magnitude is below this
        /// value, then -140 dB is displayed
        /// </summary>
        public const double MIN_AMPL_VAL = 1e-7;

        /// <summary>
        /// minimum amplitude for display
        /// </summary>
        public const double MIN_AMPL = -140;

        /// <summary>
        /// this value is used to compare frequencies when defining a new range when
        /// collecting data from several connected devices
        /// </summary>
        public const double EPS_FREQ = 1e-5;

        /// <summary>
        /// minimum frequency
        /// </summary>
        public const double MIN_FREQ_RANGE = 2;

        /// <summary>
        /// maximum frequency
        /// </summary>
        public const double MAX_FREQ_RANGE = 20000000;

        /// <summary>
        /// minimum number of points to measure per decade
        /// </summary>
        public const int MIN_COUNTPOINTD = 5;

        /// <summary>
        /// maximum number of point to measure per decade
        /// </summary>
        public const int MAX_COUNTPOINTD = 500;

        /// <summary>
        /// maximum number of decades
        /// </summary>
        public const int MAX_COUNTD = 8;

        /// <summary>
        /// default minimum measuring frequency
        /// </summary>
        public const double DEF_MIN_FREQ_RANGE = 20;

        /// <summary>
        /// default max measuring frequency
        /// </summary>
        public const double DEF_MAX_FREQ_RANGE = 2000000;

        /// <summary>
        /// default number of points per decade
        /// </summary>
        public const int DEF_COUNTPOINTD = 100;

        /// <summary>
        /// max output voltage
        /// </summary>
        public const double MAX_VOLTAGE = 10.0;

        /// <summary>
        /// min output voltage
        /// </summary>
        public const double MIN_VOLTAGE = 0.05;
        /// <summary>
        /// Equals MAX_COUNTD × MAX_COUNTPOINTD, 8 × 500. Velnezo6Measure allocates this many values
        /// and ConvertDataFromBytes fills header.CountPoint of them, so a device reporting more
        /// than 4000 points throws IndexOutOfRangeException, which ReadMeasure turns into an empty
        /// result.
        /// </summary>
        public const int MAX_COUNT_SFRA = 4000;
    }
}
