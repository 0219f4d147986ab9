// A chart's description (title, axes, visibility, height ratio) that ChartFunctions builds an OxyPlot model from.
using System.ComponentModel;

namespace VelneZo
{
    public class ChartView
    {
        public string Title { get; set; }
        public ChartAxis AxisX { get; set; }
        public ChartAxis AxisY { get; set; }
        public double HKoef { get; set; } = 1;

        private bool m_Visible = true;
        public bool Visible
        {
            get { return m_Visible; }
            set
            {
                if (m_Visible != value)
                {
                    m_Visible = value;
                    VisibleChanged?.Invoke(this, new PropertyChangedEventArgs("Visible"));
                }
            }
        }

        public event PropertyChangedEventHandler VisibleChanged;
    }
}
