/*
 * Device dialog with a console box that sends the line under the caret when Enter is pressed and
 * prints the reply, and a search button that shows device type, version and battery charge. The
 * console send runs on a pool task. The root panel is disabled on Enter and enabled again once
 * AppendLine's dispatched callback runs or an empty line is skipped. Each console line is sent
 * through VelnezoConsole.F71 with the chosen encoding, ASCII by default or code page 1251. A
 * Modbus "Port not open" error is replaced by a localized message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalvaRel.CommonControlos;

namespace VelneZo
{
    /// <summary>
    /// Логика взаимодействия для DeviceInfoWindow.xaml
    /// </summary>
    public partial class DeviceInfoWindow : Window, INotifyPropertyChanged
    {
        #region props

        /// <summary>
        /// StartSend reads the backing field, so a new value applies to the next console line sent.
        /// </summary>
        public Encoding Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region p. events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region fields

        /// <summary>
        /// Command strings offered as input hints in the console box; assigned once in the
        /// constructor.
        /// </summary>
        private List<string> m_Velnezo6ConsoleCmds = new List<string>
        {
            "VER ?;",
            "DEVICETYPE ?;",
            "BUSY ?;",
            "ERROR ?;",
            "CHARGESTATUS ?;",
            "CHARGELEVEL ?;",
            "CLEAR;",
            "STOP;",
            "SINGLE"
        };

        /// <summary>
        /// The default must be the same instance that FillEncodingList adds, so the combo box can
        /// select it.
        /// </summary>
        private Encoding _selected = Encoding.ASCII;

        #endregion

        public DeviceInfoWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it fills cmbEncoding.
            FillEncodingList();

            consoleBox.HintSource = m_Velnezo6ConsoleCmds;
        }

        private void FillEncodingList()

        {
            List<Encoding> list = new List<Encoding>();
            try
            {
                list.Add(Encoding.ASCII);
                // GetEncoding(1251) needs the code-pages provider registered first; if either call
                // throws, the exception is swallowed and the list holds only ASCII.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                list.Add(Encoding.GetEncoding(1251));
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs in finally so the combo box gets a list and the current encoding is
                // selected even when adding 1251 failed.
                cmbEncoding.ItemsSource = list;
                cmbEncoding.SelectedItem = this.Selected;
            }
        }

        private void AppendLine(string text)
        {
            // AppendLine is called from the worker task, so the UI update goes through the
            // dispatcher at Background priority with the text passed as the argument.
            Dispatcher.BeginInvoke(new Action<string>(s =>
            {
                // The reply is wrapped in newlines, e.g. "OK" becomes newline, "OK", newline, so
                // it sits on its own line and typing resumes on a fresh line.
                consoleBox.AppendText(string.Format("{0}{1}{0}", Environment.NewLine, s));
                root.IsEnabled = true;

                consoleBox.Focus();
                // A caret index past the end is clamped to the text length, which puts the caret
                // after the last reply.
                consoleBox.CaretIndex = Int32.MaxValue;

            }), System.Windows.Threading.DispatcherPriority.Background, text);
        }

        /// <summary>
        /// Runs on a pool thread; state carries the console line as an object.
        /// </summary>
        private void StartSend(object state)
        {
            try
            {
                if (string.IsNullOrEmpty(state.ToString()))
                {
                    // Nothing is sent for an empty line, but the panel disabled on Enter must
                    // still be enabled, and from this thread only through the dispatcher.
                    Dispatcher.BeginInvoke(new Action(() => root.IsEnabled = true));
                    return;
                }

                AppendLine(VelnezoConsole.F71(state.ToString(), this._selected));
            }
            catch (InvalidOperationException ex)
            {
                // Only an error whose Source is "Modbus" and whose message contains "Port not
                // open" gets the localized text; any other message is printed as is.
                if (ex.Source == "Modbus" && ex.Message.Contains("Port not open"))
                {
                    AppendLine(Properties.Resources.W_UsbPortNotOpen);
                }
                else
                {
                    AppendLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                AppendLine(ex.Message);
            }
        }



        #region el. events

        private void ConsoleBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                root.IsEnabled = false;
                try
                {
                    // The line under the caret is sent, not necessarily the last line; GetLineText
                    // keeps the line break, which is stripped.
                    int lineNumber = consoleBox.GetLineIndexFromCharacterIndex(consoleBox.CaretIndex);
                    string line = consoleBox.GetLineText(lineNumber).Replace(Environment.NewLine, string.Empty);

                    // The line is passed as the task state, so StartSend gets it as an object.
                    System.Threading.Tasks.Task.Factory.StartNew((t) =>
                    {
                        StartSend(t);
                    },
                    line);

                }
                catch (Exception ex)
                {
                    // Covers only reading the line and starting the task; errors inside the task
                    // are handled by StartSend.
                    AppendLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Device reads run synchronously on the UI thread, so the window waits for them.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string name = VelnezoConsole.ReadDeviceType();
                // An empty device type counts as no connection, and version and battery are not
                // queried.
                if (name == string.Empty)
                {
                    tbInfo.Text = Properties.Resources.W_UsbPortNotOpen;
                    return;
                }

                tbInfo.Text = name + " " + VelnezoConsole.ReadVersion();

                var batteryInfo = VelnezoConsole.GetBatteryInfo();
                // The battery value is appended as a percentage after the device name and version.
                tbInfo.Text += " (" + Properties.Resources.BatteryCharge + " " + batteryInfo.Value.ToString() + "%)";
            }
            catch (InvalidOperationException ex)
            {
                if (ex.Source == "Modbus" && ex.Message.Contains("Port not open"))
                {
                    tbInfo.Text = Properties.Resources.W_UsbPortNotOpen;
                }
                else
                {
                    MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

    }
}
