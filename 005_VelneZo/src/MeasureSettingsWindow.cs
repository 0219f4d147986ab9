/*
 * Lets the user edit and store sweep settings for a measurement: start and stop frequency, points
 * per decade, voltage, and sweep mode and direction, plus input grounding, temperature and
 * humidity for VelneZo7. The DataType given to the constructor picks which group of stored
 * settings fills the boxes and which controls are visible. On save, CheckData tests every box
 * against the limits for that type. The public properties then re-parse the text and write it back
 * to the same settings group, the settings are saved and the dialog returns true.
 */
namespace VelneZo;

using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для MeasureSettingsWindow.xaml
/// </summary>
public partial class MeasureSettingsWindow : Window
{
    /// <summary>
    /// Keeps its default value when the parameterless constructor is used. Options, the limits and
    /// saving then take their non-VelneZo7 paths.
    /// </summary>
    private DataType dataType;

    /// <summary>
    /// Each of these properties re-parses its text box on every read, so a read throws if the text
    /// is not a number. BtnSave_Click reads them only after CheckData has accepted the same text.
    /// </summary>
    public double StartFreq => Convert.ToDouble(tbStartFreq.Text);
    public double StoptFreq => Convert.ToDouble(tbStopFreq.Text);
    //	Количество точек измерения
    public ushort PD => Convert.ToUInt16(tbPD.Text);
    public double Voltage => Convert.ToDouble(tbVoltage.Text);
    //	Температура
    public Single Tenv => Single.Parse(tbTenv.Text);
    //	Влажность
    public Single Hm => Single.Parse(tbHm.Text);
    public string Comment => tbComment.Text;

    //	Опции измерения
    public ushort Options
    {
        get
        {
            // Example for VelneZo7: linear mode on, low-to-high direction, channel 1 grounded and
            // channel 2 not gives 1 | 16 = 17. The same choices for another model give 1.
            ushort Option = 0;
            //	Линейный/Логарифмический
            if (rbModeIsLinear.IsChecked == true) Option |= Linear;
            //	Направление измерения
            if (rbHighToLow.IsChecked == true) Option |= HightToLow;

            // Bits 8 and 16 are added only for VelneZo7, so options saved for any other model never
            // carry them.
            if (dataType == DataType.VelneZo7)
            {
                //	Заземление входных клемм
                if (cbCh1Gnd.IsChecked == false) Option |= 8;
                if (cbCh2Gnd.IsChecked == false) Option |= 16;
            }

            return Option;
        }
    }

    // Линейный/Логарифмический
    private ushort Linear
    {
        get
        {
            // Both branches give the same bit, so bit 1 means linear sweep for every model, just
            // as bit 2 below means high-to-low.
            switch (dataType)
            {
                case DataType.VelneZo6: //	FRA
                    return 1;
                case DataType.VelneZo7: //	LFFRA
                default:
                    return 1;
            }
        }
    }

    // Направление измерения
    private ushort HightToLow
    {
        get
        {
            switch (dataType)
            {
                case DataType.VelneZo6: //	FRA
                    return 2;
                case DataType.VelneZo7: //	LFFRA
                default:
                    return 2;
            }
        }
    }

    public MeasureSettingsWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor first so the XAML controls exist before they are
    /// filled.
    /// </summary>
    public MeasureSettingsWindow(DataType dataType) : this()
    {
        this.dataType = dataType;
        // VelneZo7 reads the LF_ settings group; any other type reads, and later writes, the SFRA_
        // group.
        if (dataType == DataType.VelneZo7)
        {
            tbStartFreq.Text = Properties.Settings.Default.LF_DvcStartFr.ToString();
            tbStopFreq.Text = Properties.Settings.Default.LF_DvcStopFr.ToString();
            tbPD.Text = Properties.Settings.Default.LF_DvcPD.ToString();
            // The mode and direction radios that follow are switched on only when their bit is
            // present, so a cleared bit keeps whichever radio the XAML selects by default.
            tbVoltage.Text = Properties.Settings.Default.LF_DvcU.ToString();

            // Линейный/Логарифмический
            if ((Properties.Settings.Default.LF_DvcOptions & Linear) > 0) rbModeIsLinear.IsChecked = true;
            // Направление измерения
            if ((Properties.Settings.Default.LF_DvcOptions & HightToLow) > 0) rbHighToLow.IsChecked = true;

            cbCh1Gnd.Visibility = Visibility.Visible;
            cbCh2Gnd.Visibility = Visibility.Visible;

            //	Заземление входных клемм
            cbCh1Gnd.IsChecked = !((Properties.Settings.Default.LF_DvcOptions & 8) > 0);
            // A set bit means the channel is not grounded, so each box is the inverse of its bit:
            // stored options 17 leave channel 1 checked and channel 2 unchecked.
            cbCh2Gnd.IsChecked = !((Properties.Settings.Default.LF_DvcOptions & 16) > 0);

            lblHm.Visibility = Visibility.Visible;
            lblTenv.Visibility = Visibility.Visible;

            tbHm.Visibility = Visibility.Visible;
            tbTenv.Visibility = Visibility.Visible;
        }
        else
        {
            tbStartFreq.Text = Properties.Settings.Default.SFRA_DvcStartFr.ToString();
            tbStopFreq.Text = Properties.Settings.Default.SFRA_DvcStopFr.ToString();
            tbPD.Text = Properties.Settings.Default.SFRA_DvcPD.ToString();
            tbVoltage.Text = Properties.Settings.Default.SFRA_DvcU.ToString();

            // Линейный/Логарифмический
            if ((Properties.Settings.Default.SFRA_DvcOptions & Linear) > 0) rbModeIsLinear.IsChecked = true;
            // Направление измерения
            if ((Properties.Settings.Default.SFRA_DvcOptions & HightToLow) > 0) rbHighToLow.IsChecked = true;

            // Hidden rather than Collapsed keeps the space of these controls in the layout.
            cbCh1Gnd.Visibility = Visibility.Hidden;
            cbCh2Gnd.Visibility = Visibility.Hidden;
            lblHm.Visibility = Visibility.Hidden;
            lblTenv.Visibility = Visibility.Hidden;

            tbHm.Visibility = Visibility.Hidden;
            tbTenv.Visibility = Visibility.Hidden;
        }
        //	Влажность и температура при измерении
        tbHm.Text = Properties.Settings.Default.StgHm.ToString();
        tbTenv.Text = Properties.Settings.Default.StgTenv.ToString();
    }

    //	Проверка входных данных
    private bool CheckData(
        double minFreq,
        double maxFreq,
        double maxVolt,
        double minVolt,
        int minPointsPerDecade,
        int maxPointsPerDecade,
        DataType dataType)
    {
        // Checks run in a fixed order and stop at the first failure, showing one warning: the
        // number format of start, stop, voltage, points, temperature and humidity, then frequency
        // range, points range, grounding and voltage range.
        double startFreq;
        double stopFreq;
        uint PD;
        double volt;

        try
        {
            startFreq = Convert.ToDouble(tbStartFreq.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.StartFreq + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        try
        {
            stopFreq = Convert.ToDouble(tbStopFreq.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.StopFreq + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        try
        {
            volt = Convert.ToDouble(tbVoltage.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.Voltage + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        try
        {
            // Negative text such as "-5" throws OverflowException and "1.5" throws
            // FormatException, so both are reported as not a number rather than as out of range.
            PD = Convert.ToUInt32(tbPD.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.PD + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        try
        {
            // Parsed only to check the format; the value is discarded. The box is filled for every
            // model, including the one where it is hidden.
            Convert.ToDouble(tbTenv.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.Tenv + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        try
        {
            Convert.ToDouble(tbHm.Text);
        }
        catch
        {
            MessageBox.Show(Properties.Resources.Tenv + " " + Properties.Resources.W_NumNotFound, Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        // Example for VelneZo7: a start of 0.00005 Hz fails as below 0.0001, and a stop of 2000 Hz
        // fails as above 1000.
        if ((startFreq < minFreq) ||
            (startFreq > maxFreq) ||
            (stopFreq < minFreq) ||
            (stopFreq > maxFreq))
        {
            MessageBox.Show(Properties.Resources.W_FrRange + " " + Properties.Resources.From + " " +
                Convert.ToString(minFreq) + " " + Properties.Resources.Hz + " " +
                Properties.Resources.To + " " + Convert.ToString(maxFreq) + " " + Properties.Resources.Hz + "!", Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        // PD is uint and the limits are int, so both sides widen to long and the comparison is
        // exact.
        if ((PD < minPointsPerDecade) ||
            (PD > maxPointsPerDecade))
        {
            MessageBox.Show(Properties.Resources.W_PDRange + " " + Properties.Resources.From + " " +
                Convert.ToString(minPointsPerDecade) + " " + Properties.Resources.To + " " +
                Convert.ToString(maxPointsPerDecade) + "!", Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        // The parameter decides here, not the field. The grounding check rejects the case where
        // both boxes are cleared, which would set both bits 8 and 16 in Options.
        if (dataType == DataType.VelneZo7)
        {
            //	Если оба канала заземлены
            if (cbCh1Gnd.IsChecked == false && cbCh2Gnd.IsChecked == false)
            {
                MessageBox.Show(Properties.Resources.W_AllChannelsAreGrounded, Properties.Resources.Attention,
                MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        // The overload takes maxVolt before minVolt, so callers must pass the upper voltage limit
        // as the third argument.
        if ((volt < minVolt) ||
            (volt > maxVolt))
        {
            MessageBox.Show(Properties.Resources.W_VRange + " " + Properties.Resources.From + " " +
                Convert.ToString(minVolt) + " " + Properties.Resources.To + " " +
                Convert.ToString(maxVolt) + "!", Properties.Resources.Attention,
            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks the limit set for the type; any value other than VelneZo7 is validated as VelneZo6.
    /// </summary>
    private bool CheckData(DataType dataType)
    {
        switch (dataType)
        {
            case DataType.VelneZo7:
                // VelneZo7 limits: 0.0001–1000 Hz, 0.05–100 V, 1–50 points. Every other model uses
                // 20 Hz–2 MHz, 0.05–10 V, 5–500 points.
                return CheckData(0.0001, 1000d, 100d, 0.05, 1, 50, DataType.VelneZo7);
            default:
                return CheckData(Velnezo6GlConst.DEF_MIN_FREQ_RANGE, Velnezo6GlConst.DEF_MAX_FREQ_RANGE, Velnezo6GlConst.MAX_VOLTAGE, Velnezo6GlConst.MIN_VOLTAGE, Velnezo6GlConst.MIN_COUNTPOINTD, Velnezo6GlConst.MAX_COUNTPOINTD, DataType.VelneZo6);
        }
    }

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is written unless every check passes; on failure the window stays open after the
        // warning.
        if (CheckData(dataType))
        {
            if (this.dataType == DataType.VelneZo7)
            {
                Properties.Settings.Default.LF_DvcStartFr = StartFreq;
                Properties.Settings.Default.LF_DvcStopFr = StoptFreq;
                // The PD property converts to ushort, which holds any count that passed the points
                // range check.
                Properties.Settings.Default.LF_DvcPD = PD;
                // Voltage is parsed directly here instead of through the Voltage property; both
                // conversions give the same value.
                Properties.Settings.Default.LF_DvcU = Convert.ToDouble(tbVoltage.Text);
                Properties.Settings.Default.LF_DvcOptions = Options;
                Properties.Settings.Default.StgTenv = Tenv;
                Properties.Settings.Default.StgHm = Hm;
            }
            else
            {
                // Tenv and Hm are not stored on this branch, so the shared settings keep their
                // previous values.
                Properties.Settings.Default.SFRA_DvcStartFr = StartFreq;
                Properties.Settings.Default.SFRA_DvcStopFr = StoptFreq;
                Properties.Settings.Default.SFRA_DvcPD = PD;
                Properties.Settings.Default.SFRA_DvcU = Convert.ToDouble(tbVoltage.Text);
                Properties.Settings.Default.SFRA_DvcOptions = Options;
            }
            // Persisting here means the next window opened for the same type starts from these
            // values.
            Properties.Settings.Default.Save();

            // Setting DialogResult to true tells a ShowDialog caller that the settings were saved.
            DialogResult = true;
            Close();
        }
    }


    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        // Closing without setting DialogResult makes ShowDialog return false, and no setting is
        // changed.
        Close();
    }

    
}
