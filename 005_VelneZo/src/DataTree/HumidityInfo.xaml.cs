using System.Windows;

namespace VelneZo.DataTree
{
    /// <summary>
    /// Interaction logic for HumidityInfo.xaml
    /// </summary>
    public partial class HumidityInfo : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HumidityInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="humidityInfo"> Humidity info </param>
        public HumidityInfo(HumidityInfoCs humidityInfo) : this()
        {
            // Each label keeps its caption from the XAML and has the value appended after it.
            k_lbl.Content += $" {humidityInfo.DTg_dFreq}";
            b_lbl.Content += $" {humidityInfo.B}";
            // The frequency of the minimum tg is shown as a linear value and also as its log-scale
            // counterpart.
            freqTgMin_lbl.Content += $" {humidityInfo.FreqPoint.PLine.Freq} Hz (log: {humidityInfo.FreqPoint.PLog.Freq})";
            Tenv_lbl.Content += $" {humidityInfo.Tenv} °C";
            Hm_lbl.Content += $" {humidityInfo.CalcHumidity} %";
            Tg50Hz_lbl.Content += $" {humidityInfo.Tg50Hz}";
            Error_lbl.Content += $" {humidityInfo.ErrorMessage}";
        }

        /// <summary>
        ///  Button save click
        /// </summary>
        /// <param name="sender"> Sender </param>
        /// <param name="e"> Event info </param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, so the Close call that
            // follows matters only when the window was opened modelessly. In that case setting
            // DialogResult throws before Close is reached.
            this.DialogResult = true;
            this.Close();
        }
    }
}
