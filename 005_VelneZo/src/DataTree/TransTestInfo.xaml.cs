/*
 * Shows the stored sweep settings of one measurement in a read-only dialog. The constructor that
 * takes a Measurement copies the command header of a VelneZo 6 or VelneZo 7 record into the public
 * properties. It decodes step type and direction from bits of Options and appends each value to
 * the caption each label already carries from the XAML. VelneZo 7 records also fill the Tenv, Hm
 * and channel labels, which the VelneZo 6 branch hides. A caller reads IsDataValid after
 * construction and the dialog result after showing the window.
 */
using System;
using System.Linq;
using System.Windows;

namespace VelneZo.DataTree
{
    /// <summary>
    /// Interaction logic for TransTestInfo.xaml
    /// </summary>
    public partial class TransTestInfo:Window
    {
        /// <summary>
        /// Copied from the measurement header; they keep their default of zero for Import records,
        /// and Tenv and Hm stay zero for VelneZo 6 records.
        /// </summary>
        public double StartFreq { get; private set; }
        public double StopFreq { get; private set; }
        public uint PD { get; private set; }
        public double Voltage { get; private set; }
        public uint Options { get; private set; }
        public uint CountPoint { get; private set; }
        public float Tenv { get; private set; }
        public float Hm { get; private set; }

        /// <summary>
        /// False only when the measurement type reaches the default branch of the constructor;
        /// Import records count as valid even though nothing is read from them.
        /// </summary>
        public bool IsDataValid { get; private set; }
        public bool isMeasEdit;
        public Measurement measurement;

        /// <summary>
        /// Only builds the XAML, so every label keeps its plain caption.
        /// </summary>
        public TransTestInfo()
        {
            InitializeComponent();
        }
        public TransTestInfo(Measurement measurement):this()
        {
            string freqStep=string.Empty;
            string freqDirection=string.Empty;
            IsDataValid = true;
            this.measurement = measurement;
            switch (measurement.Type)
            {
                case DataType.VelneZo6:                 
                    Velnezo6Measure tmpdata = measurement.Data as Velnezo6Measure;
                    StartFreq = tmpdata.header.Command.F0;
                    StopFreq = tmpdata.header.Command.FN;
                    PD = tmpdata.header.Command.PD;
                    Voltage = tmpdata.header.Command.Voltage;
                    Options = tmpdata.header.Command.Options;
                    CountPoint = tmpdata.header.CountPoint;
                    //advanced settings from stored options
                    freqStep = ((Options & 0x0001) > 0) ? Properties.Resources.Line : Properties.Resources.Log;//lin or log
                    // Step type and direction come from the stored Options, so they show the
                    // settings used for the measurement.
                    freqDirection = ((Options & 0x0002) > 0) ? Properties.Resources.HighToLow : Properties.Resources.LowToHigh;//High - > Low or Low -> High        
                    Tenv_lbl.Visibility = Visibility.Collapsed;
                    Hm_lbl.Visibility = Visibility.Collapsed;
                    ChNum_lbl.Visibility = Visibility.Collapsed;
                    break;
                case DataType.Import:
                    break;
                case DataType.VelneZo7:
                    Velnezo7Measure data = measurement.Data as Velnezo7Measure;
                    StartFreq = data.header.Command.F0;
                    StopFreq = data.header.Command.FN;
                    PD = data.header.Command.PD;
                    Voltage = data.header.Command.Voltage;
                    Options = data.header.Command.Options;
                    CountPoint = data.header.CountPoint;
                    Tenv= data.header.Tenv;
                    Hm = data.header.Hm;
                    //advanced settings from stored options
                    freqStep = ((Options & 0x0001) > 0) ? Properties.Resources.Line : Properties.Resources.Log;//lin or log
                    // Same bit layout as the SFRA branch, read from the stored Options.
                    freqDirection = ((Options & 0x0002) > 0) ? Properties.Resources.HighToLow : Properties.Resources.LowToHigh;//High - > Low or Low -> High        
                    Tenv_lbl.Visibility = Visibility.Visible;
                    // Content is appended with +=, so the label shows its XAML caption followed by
                    // the value; a Tenv of 23.5 adds ': 23.5'.
                    Tenv_lbl.Content += ": " + Tenv.ToString();
                    Hm_lbl.Visibility = Visibility.Visible;
                    Hm_lbl.Content += ": " + Hm.ToString();
                    ChNum_lbl.Visibility = Visibility.Visible;
                    //if channel is not grounded
                    for (int ch=1;ch< 3;++ch)
                    {
                        if (!measurement.IsChGrounded(ch))
                        {
                            ChNum_lbl.Content += " " + ch.ToString();
                        }
                    }
                    break;
                default:
                    // Any other type, Unknown included, warns the user and marks the data invalid,
                    // but the window is still built.
                    MessageBox.Show(Properties.Resources.W_NoMeasureParameter, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    IsDataValid = false;
                    break;
            }
            //Writing data if device is valid
            if (measurement.Type != DataType.Import & measurement.Type != DataType.Unknown)
            {
                startFreq_lbl.Content += ": " + StartFreq.ToString();
                stopFreq_lbl.Content += ": " + StopFreq.ToString();
                pd_lbl.Content += ": " + PD.ToString();
                voltage_lbl.Content += ": " + Voltage.ToString();
                freqStep_lbl.Content += ": " + freqStep;
                freqDirection_lbl.Content += ": " + freqDirection;
                countPoint_lbl.Content += ": " + CountPoint.ToString();
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true lets a caller of ShowDialog tell this close apart from
            // closing through the window's close box, which yields false.
            this.DialogResult = true;
            this.Close();
        }
    }
}
