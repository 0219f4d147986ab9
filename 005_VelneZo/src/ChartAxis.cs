// One chart axis (X at the bottom, Y on the left; linear or logarithmic) that Get() turns into an OxyPlot axis.
using System.ComponentModel;
using OxyPlot.Axes;

namespace VelneZo
{
    public class ChartAxis
    {
        public enum AxisType { X, Y }

        public AxisType Type { get; set; }
        public string Title { get; set; }
        public string Unit { get; set; }

        private bool m_IsLog;
        public bool IsLog
        {
            get { return m_IsLog; }
            set
            {
                if (m_IsLog != value)
                {
                    m_IsLog = value;
                    AxisChanged?.Invoke(this, new PropertyChangedEventArgs("IsLog"));
                }
            }
        }

        public event PropertyChangedEventHandler AxisChanged;

        public Axis Get()
        {
            Axis axis = IsLog ? new LogarithmicAxis() : new LinearAxis();
            axis.Position = Type == AxisType.X ? AxisPosition.Bottom : AxisPosition.Left;
            axis.Title = Title;
            axis.Unit = Unit;
            return axis;
        }
    }
}
