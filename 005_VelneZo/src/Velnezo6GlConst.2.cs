namespace VelneZo
{
    /// <summary>
    /// Заголовочный файл со всеми константами.
    /// </summary>
    public class Velnezo6GlConst
    {
        /// <summary>
        /// Количество каналов
        /// </summary>
        public const int CHANNELS = 2;
        /// <summary>
        /// Размер буфера данных
        /// </summary>
        public const int CHANNEL_LEN = 8192;
        /// <summary>
        /// Минимальный порог амплитуды
        /// </summary>
        public const double MIN_AMPL_VAL = 1e-7;
        /// <summary>
        /// Пороговый уровень амплитуды
        /// </summary>
        public const double MIN_AMPL = -140.0;
        /// <summary>
        /// Точность частоты
        /// </summary>
        public const double EPS_FREQ = 1e-5;

        // FRD

        /// <summary>
        /// Минимальный диапазон FRD
        /// </summary>
        public const double MIN_FREQ_RANGE = 200e-3;
        /// <summary>
        /// Максимальный диапазон FRD
        /// </summary>
        public const double MAX_FREQ_RANGE = 20000e3;
        /// <summary>
        /// Количество точек на декаду
        /// </summary>
        public const int MIN_COUNTPOINTD = 5;
        /// <summary>
        /// Количество точек на декаду
        /// </summary>
        public const int MAX_COUNTPOINTD = 500;
        /// <summary>
        /// Максимальное количество декад
        /// </summary>
        public const int MAX_COUNTD = 8;

        /// <summary>
        /// Стандартный FРD диапазон: минимальная частота
        /// </summary>
        public const double DEF_MIN_FREQ_RANGE = 20;
        /// <summary>
        /// Стандартный FРD диапазон: максимальная частота
        /// </summary>
        public const double DEF_MAX_FREQ_RANGE = 2000e3;
        /// <summary>
        /// Стандартное количество точек
        /// </summary>
        public const int DEF_COUNTPOINTD = 100;

        /// <summary>
        /// Максимальный уровень амплитуды.
        /// </summary>
        public const double MAX_VOLTAGE = 10;

        /// <summary>
        /// Минимальный уровень амплитуды.
        /// </summary>
        public const double MIN_VOLTAGE = 0.05;
        
        /// <summary>
        /// Максимальное количество точек в SFRA
        /// </summary>
        public const int MAX_COUNT_SFRA = 4000;
    }
}
