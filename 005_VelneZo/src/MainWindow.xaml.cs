/*
 * Keeps a tree of transformers, their tests and the measurements under each test, and drives a
 * connected measuring instrument to record new measurements into it. A five-second timer polls the
 * instrument type and battery. A run pauses that poll through skipUpdDeviceInfoFlag, checks the
 * connection, starts the instrument with retries, then reads results on a worker thread until the
 * instrument reports the end, while a one-second timer updates the elapsed-time status.
 * lastMeasure marks a run in progress: while it is set, new runs are refused and Stop only raises
 * needStopMeasure for the read loop. Tree expansion state is stored as JSON in the settings on
 * close and reapplied after each tree load.
 */
using Newtonsoft.Json;
using Odyssey.Controls;
using Odyssey.Controls.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.IO;
using JalvaRel.IO;
using System.Threading;
using JalvaRel.FileHelper;
using System.Globalization;
using System.Windows.Shell;
using Microsoft.Win32;
using CustomControls.WPF.Theme.Silver;

namespace VelneZo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
    {
		/// <summary>
		/// Culture names offered in the language menu, in menu order; each is turned into a
		/// CultureInfo to get the native-language header of its menu item, so each entry must be a
		/// valid culture name.
		/// </summary>
		static readonly string[] languages = { "ru", "en", };

		/// <summary>
		/// The measurement being recorded, or null when idle. StartMeasureAsync and
		/// DownloadMeasureAsync set it only after the device accepts the run, ReadData fills it
		/// from a worker thread, and their finally blocks clear it. While it is non-null, new runs
		/// are refused and StopMeasure only raises a request.
		/// </summary>
		Measurement lastMeasure = null;
		/// <summary>
		/// Stop request shared between the UI thread and the ReadData loop: StopMeasure sets it,
		/// ReadData sends the stop command on every pass while it is set and clears it once the
		/// device reports the run finished.
		/// </summary>
		bool needStopMeasure = false;

        /// <summary>
        /// Polls connection and battery every five seconds; its tick handler stops it while working
        /// so ticks never overlap, and restarts it in finally.
        /// </summary>
        private readonly DispatcherTimer deviceInfoUpdTimer = new DispatcherTimer();
		/// <summary>
		/// One-second tick during a run, started just before ReadData and stopped right after it;
		/// it only advances the elapsed time shown in the status line.
		/// </summary>
		private readonly DispatcherTimer measureUpdTimer = new DispatcherTimer();

		/// <summary>
		/// Expansion state of tree nodes keyed by node name, for transformers and tests in one map;
		/// a test that shares a name with a transformer or another test shares the first value
		/// stored under that name.
		/// </summary>
		private Dictionary<String, bool> dataTreeStateDict = new Dictionary<string, bool>();
		/// <summary>
		/// Read from the settings on every use; MILabeling_Checked writes it back as the int value
		/// of the enum.
		/// </summary>
		private TestNameTypeIndex DefaultLabeling => (TestNameTypeIndex)Properties.Settings.Default.DefaultLabeling;

		/// <summary>
		/// Upper limit on how many checked measurements BtnShowMeasure_Click plots together.
		/// </summary>
		const int MaxMeasureCount = 9;
		public ObservableCollection<Transformer> Transformers { get; set; }
		/// <summary>
		/// Driver for the connected instrument; null until UpdateConnectionState sees valid device
		/// info, then replaced whenever the reported device type changes.
		/// </summary>
		VelnezoDevice velnezoDevice = null;

		/// <summary>
		/// While true the periodic poll does no device work, so it does not query the instrument
		/// during a run or while a device-related dialog is open.
		/// </summary>
		bool skipUpdDeviceInfoFlag = false;

		/// <summary>
		/// The culture is set before InitializeComponent so the controls it creates pick up the
		/// localized resources and language metadata; the menus are filled afterwards because
		/// miLang and miTestLabeling only exist once the XAML has loaded.
		/// </summary>
		public MainWindow()
		{
			SetCulture(Properties.Settings.Default.DefaultLanguage);
			InitializeComponent();
			SkinManager.SkinId = SkinId.OfficeBlack;
			InitLanguageMenu();
			InitTestLabelingMenu();
			Transformers = TreeEditor.Transformers;
		}

		/// <summary>
		/// Sets the resource culture from the saved language and overrides the default Language of
		/// every FrameworkElement. OverrideMetadata may be called once per type per process, so a
		/// second call throws and lands in the message box; changing the language therefore goes
		/// through a restart.
		/// </summary>
		private void SetCulture(string culture)
		{
			try
			{
				if(!string.IsNullOrEmpty(culture))
					Properties.Resources.Culture = new CultureInfo(culture);
				
				// The element language is taken from CultureInfo.CurrentCulture, the thread
				// culture, not from the culture just assigned to the resources.
				FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		#region UI helpers
		/// <summary>
		/// Adds one checkable item per entry in languages, tagged with its culture name. The saved
		/// language is only coloured dark blue, not checked, so checking any item, the current one
		/// included, fires MILang_Checked and restarts the app. Any exception stops adding further
		/// items and is swallowed.
		/// </summary>
		private void InitLanguageMenu()
		{
			try
			{
				foreach(var lang in languages)
				{
					var culture = new CultureInfo(lang);
					var menuLang = new MenuItem
					{ Header = culture.NativeName, Tag = lang, IsCheckable = true };
					if(lang == Properties.Settings.Default.DefaultLanguage)
						menuLang.Foreground = Brushes.DarkBlue;

					Image img = new Image();
					ImageSourceConverter isc = new ImageSourceConverter();
					// A culture name with no case here gets an Image with no source as its icon.
					switch(lang)
					{
						case "en":
							img.Source = isc.ConvertFromString("pack://application:,,,/Images/en_flg.png") as ImageSource;
							break;
						case "ru":
							img.Source = isc.ConvertFromString("pack://application:,,,/Images/ru_flg.png") as ImageSource;
							break;
						case "zh":
							img.Source = isc.ConvertFromString("pack://application:,,,/Images/zh_flg.png") as ImageSource;
							break;
						case "zh-Hant":
							img.Source = isc.ConvertFromString("pack://application:,,,/Images/zh_flg.png") as ImageSource;
							break;
					}
					menuLang.Icon = img;
					menuLang.Checked += MILang_Checked;
					miLang.Items.Add(menuLang);
				}
			}
			catch { }
		}

		/// <summary>
		/// Builds a checkable labeling item whose Tag is the enum value; the item matching the
		/// saved setting starts checked. IsChecked is set before the Checked handler is attached,
		/// so this initial check does not run the handler and save the setting again.
		/// </summary>
		MenuItem InitTestLabelingMenuItem(TestNameTypeIndex id, string name)
		{
			var menuItem = new MenuItem()
			{ Header = name, Tag = id, IsCheckable = true };
			if((int)id == Properties.Settings.Default.DefaultLabeling)
			{
				menuItem.Foreground = Brushes.DarkBlue;
				menuItem.IsChecked = true;
			}
			menuItem.Checked += MILabeling_Checked;
			return menuItem;
		}
		/// <summary>
		/// Items appear in IEC, VDE, IEEE order; their headers are fixed strings rather than
		/// localized resources.
		/// </summary>
		private void InitTestLabelingMenu()
		{
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.IEC_CIGRE, "IEC"));
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.VDE_CIGRE, "VDE"));
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.IEEE, "IEEE"));
		}

		#endregion

		/// <summary>
		/// Rebuilds the expansion map from the top-level tree items and their Members, then stores
		/// it as JSON in the user settings. Only the first occurrence of a name is kept. A failure
		/// while walking the tree is reported, and the partly filled map is still saved by the
		/// second try block.
		/// </summary>
		private void SaveToDictionary()
		{
			try
			{
				dataTreeStateDict = new Dictionary<String, bool>();
				for(int i = 0; i < dataTree.Items.Count; i++)
				{
					// The loop over tests sits inside this check, so when a transformer name is
					// already in the map, none of that transformer's tests are recorded either.
					if(!dataTreeStateDict.ContainsKey(((Transformer)dataTree.Items[i]).Name))
					{
						dataTreeStateDict.Add(((Transformer)dataTree.Items[i]).Name, ((Transformer)dataTree.Items[i]).isExpanded);
						if(((Transformer)dataTree.Items[i]).Members != null)
						{
							if(((Transformer)dataTree.Items[i]).Members.Count > 0)
							{
								for(int j = 0; j < ((Transformer)dataTree.Items[i]).Members.Count; j++)
								{
									if(!dataTreeStateDict.ContainsKey(((Transformer)dataTree.Items[i]).Members[j].Name))
									{
										dataTreeStateDict.Add(((Transformer)dataTree.Items[i]).Members[j].Name,
															  ((Transformer)dataTree.Items[i]).Members[j].isExpanded);
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Build tree " + ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			try
			{
				//serialize 
				Properties.Settings.Default.TreeViewSettings = JsonConvert.SerializeObject(dataTreeStateDict);
				Properties.Settings.Default.Save();
			}
			catch(Exception ex)
			{
				MessageBox.Show("JSON export " + ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Applies saved expansion flags to transformers and their tests by name; nodes with no
		/// saved entry keep their current state. If the JSON yields null nothing is applied, and
		/// any exception is shown in a message box.
		/// </summary>
		private void RestoreFromDictionary()
		{
			try
			{
				dataTreeStateDict.Clear();
				//Restore dict
				dataTreeStateDict = JsonConvert.DeserializeObject<Dictionary<String, bool>>(Properties.Settings.Default.TreeViewSettings);

				if(dataTreeStateDict != null)
				{
					for(int i = 0; i < dataTree.Items.Count; i++)
					{
						if(dataTreeStateDict.ContainsKey(((Transformer)dataTree.Items[i]).Name))
						{
							((Transformer)dataTree.Items[i]).isExpanded = dataTreeStateDict[((Transformer)dataTree.Items[i]).Name];
						}
						if(((Transformer)dataTree.Items[i]).Members != null)
						{
							if(((Transformer)dataTree.Items[i]).Members.Count > 0)
							{
								for(int j = 0; j < ((Transformer)dataTree.Items[i]).Members.Count; j++)
								{
									if(dataTreeStateDict.ContainsKey(((Transformer)dataTree.Items[i]).Members[j].Name))
									{
										((Transformer)dataTree.Items[i]).Members[j].isExpanded = dataTreeStateDict[((Transformer)dataTree.Items[i]).Members[j].Name];
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("JSON export " + ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Called on a thread-pool task by ReloadTree, but the whole load is marshalled onto the UI
		/// thread with Dispatcher.Invoke, so the tree load and the indicator change happen there.
		/// The busy indicator is cleared on both paths; saved expansion is reapplied only after a
		/// successful load.
		/// </summary>
		private void LoadTree()
		{
			Dispatcher.Invoke(() =>
			{
				try
				{
					TreeEditor.LoadTree();
					simpleIndicator.IsBusy = false;
					RestoreFromDictionary();
				}
				catch(Exception ex)
				{
					simpleIndicator.IsBusy = false;
					MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			});
		}

		/// <summary>
		/// Closes the chart view, shows the busy indicator and queues LoadTree; it returns before
		/// the tree is loaded, so code right after a call must not rely on the new tree content.
		/// </summary>
		private void ReloadTree()
		{
			vctrlData.Close();
			simpleIndicator.IsBusy = true;
			Task.Factory.StartNew(LoadTree);
		}

		/// <summary>
		/// Starts a new copy of the current executable and then shuts this one down; shutting down
		/// closes this window, so Window_Closing still saves templates and tree state.
		/// </summary>
		private void RestartApp()
		{
			Process.Start(Environment.ProcessPath);
			Application.Current.Shutdown();
		}

		private delegate void UpdateStateInvoker(string value, string desc);
		/// <summary>
		/// Sets the left status text and its tooltip from any thread; off the UI thread it
		/// re-invokes itself synchronously at Background priority. Both an empty and a null desc
		/// end with no tooltip, the first through the empty check and the second by plain
		/// assignment.
		/// </summary>
		private void ShowState(string value, string desc)
		{
			if(!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateStateInvoker(ShowState), value, desc);
				return;
			}
			tbInfo.Text = value;
			if(desc == string.Empty)
			{
				tbInfo.ToolTip = null;
			}
			else
			{
				tbInfo.ToolTip = desc;
			}
		}

		private delegate void UpdateStatusInvoker(string value, bool isAlarm);
		/// <summary>
		/// Shows the device status text in red when isAlarm is true and in black otherwise; only a
		/// non-alarm call resets DeviceInfo.IsChrgMessageShown to false. Safe to call from the
		/// ReadData worker, since it re-invokes itself on the UI thread.
		/// </summary>
		private void ShowStatus(string value, bool isAlarm)
		{
			if(!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateStatusInvoker(ShowStatus), value, isAlarm);
				return;
			}
			tbDeviceInfo.Text = value;
			if(isAlarm)
			{
				tbDeviceInfo.Foreground = Brushes.Red;
			}
			else
			{
				tbDeviceInfo.Foreground = Brushes.Black;
				if(DeviceInfo.IsChrgMessageShown)
				{
					DeviceInfo.IsChrgMessageShown = false;
				}
			}
		}

		private delegate void UpdateChartInvoker();
		/// <summary>
		/// Redraws the chart with lastMeasure alone after each successful read; called from the
		/// ReadData worker, it blocks that worker until the redraw has run on the UI thread.
		/// </summary>
		private void UpdateChart()
		{
			if(!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateChartInvoker(UpdateChart));
				return;
			}
			vctrlData.ClearData();
			vctrlData.AddData(lastMeasure);

		}

		/// <summary>
		/// Unknown device types fall back to the VelneZo6 implementation.
		/// </summary>
		private VelnezoDevice CreateNewDevice(VelnezoDevices deviceType)
		{
			switch(deviceType)
			{
				case VelnezoDevices.VelneZo6:
					return new VelneZo6Device(deviceType);
				case VelnezoDevices.VelneZo7:
					return new VelneZo7Device(deviceType);
				default:
					return new VelneZo6Device(deviceType);
			}
		}

		/// <summary>
		/// ParseDeviceType and ConvertDeviceType map in opposite directions between the names the
		/// analyzer reports and the VelnezoDevices member names. Unknown names pass through
		/// unchanged.
		/// </summary>
		private string ParseDeviceType(string deviceType)
		{
			switch(deviceType)
			{
				case "VelneZo-SFRA":
					return "VelneZo6";
				case "VelneZo-LF":
					return "VelneZo7";
				default:
					return deviceType;
			}
		}

		/// <summary>
		/// Inverse of ParseDeviceType, used to turn the stored enum-style name back into the name
		/// placed in the status text.
		/// </summary>
		private string ConvertDeviceType(string deviceType)
		{
			switch(deviceType)
			{
				case "VelneZo6":
					return "VelneZo-SFRA";
				case "VelneZo7":
					return "VelneZo-LF";
				default:
					return deviceType;
			}
		}
		/// <summary>
		/// Polling loop for a running measurement, run on a worker thread. Each pass sends a
		/// pending stop or refreshes battery status, asks whether the run is finished, reads the
		/// state text, then reads measure data and merges it into lastMeasure. The loop ends when
		/// the device reports finished or after more than 10 failing passes in a row, then reports
		/// the outcome and saves the measurement if it holds data. An exception outside the
		/// per-pass try removes the measurement from the tree.
		/// </summary>
		private void ReadData()
		{
			// Consecutive failing passes; the eleventh failure in a row ends the loop as a
			// connection error.
			int errCounter = 0;
			try
			{
				bool finished = false;
				string readState = string.Empty;
				string errString = string.Empty;
                while(!finished)
                {
                    object readData;
                    try
					{
						if(needStopMeasure)
						{
							velnezoDevice.StopMeasurement();
						}
						else
						{
							// Battery status is refreshed only while no stop is pending, and
							// UpdateDeviceInfoTask can itself wait up to three StartTimeout pauses
							// when the device does not answer.
							UpdateDeviceInfoTask();
							if(DeviceInfo.IsInfoValid)
							{
								ShowStatus(DeviceInfo.DeviceState, DeviceInfo.IsAlarmChrgLvl);
							}
							else
							{
								ShowStatus(DeviceInfo.ConnectionState, DeviceInfo.IsAlarmChrgLvl);
							}
						}
						// Each pass waits ReadTimeout/12 before and after the finished check,
						// again after reading the state, and a full ReadTimeout after the data
						// read unless finished. With a ReadTimeout of 1200 ms a running pass
						// sleeps 100 + 100 + 100 + 1200 = 1500 ms plus the time of the device
						// calls.
						Thread.Sleep(velnezoDevice.ReadTimeout / 12);
						finished = velnezoDevice.MeasureIsFinished(false);

						Thread.Sleep(velnezoDevice.ReadTimeout / 12);
						// Once finished, the stop flag tells whether the run ended on request or
						// by itself; each path sets the flag that StartMeasureAsync later checks
						// to pick its closing message.
						if(finished)
						{
							if(needStopMeasure)
							{
								needStopMeasure = false;
								readState = Properties.Resources.MeasureStopped;
								DeviceInfo.IsMeasureStoppedShow = true;
							}
							else
							{
								readState = Properties.Resources.MeasureEnded;
								DeviceInfo.IsMeasureEndShow = true;
							}
						}
						else
						{
							readState = velnezoDevice.ReadState();
							Thread.Sleep(velnezoDevice.ReadTimeout / 12);
						}
						// An empty state keeps the previous state text, so the one-second tick
						// goes on showing it.
						if(readState != string.Empty)
							DeviceInfo.StrMeasState = readState;
						// Data is read on the final pass as well, so results available at the end
						// are merged before the loop exits.
						readData = velnezoDevice.ReadMeasure(lastMeasure);
						if(!finished)
						{
							Thread.Sleep(velnezoDevice.ReadTimeout);
						}
					}
					catch(Exception)
					{
						readData = null;
						errCounter++;
					}
					if(readData != null)
					{
						// VelneZo7 readings take ambient temperature and humidity from the
						// application settings, replacing the header values, before they are
						// merged into the measurement.
						if(DeviceInfo.VelnezoDevice == VelnezoDevices.VelneZo7 &&
							((Velnezo7Measure)readData) != null)
						{
							((Velnezo7Measure)readData).header.Tenv = Properties.Settings.Default.StgTenv;
							((Velnezo7Measure)readData).header.Hm = Properties.Settings.Default.StgHm;
						}
						// The error count resets only here, so a pass that returns null without
						// throwing neither adds to nor resets it.
						lastMeasure.UpdateData(readData);
						errCounter = 0;
						UpdateChart();
					}
					if(errCounter > 10)
					{
						finished = true;
					}
				}
				// Clearing the state text makes the one-second tick fall back to the first word of
				// the status line.
				DeviceInfo.StrMeasState = String.Empty;
				// More than 10 failures shows the connection error; otherwise the final state gets
				// either the device error list, one error per tooltip line, or the elapsed time.
				if(errCounter > 10)
				{
					readState = Properties.Resources.ErrorConnection;
					ShowState(readState, errString.TrimEnd(new char[] { '\n' }));
					MessageBox.Show(readState + " " +
						VelneZo.Properties.Resources.W_CheckDeviceConnection + VelneZo.Properties.Resources.W_TryDownloadLastMeas,
						Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else
				{
					List<string> errlist = velnezoDevice.GetListErrors();
					if(errlist.Count > 0)
					{
						readState = readState + " " + Properties.Resources.MeasureErrors;
						foreach(var item in errlist)
						{
							errString = errString + item + "\n";
						}
					}
					else
					{
						readState = readState + " " + DeviceInfo.StrMeasTime;
					}
					ShowState(readState, errString.TrimEnd(new char[] { '\n' }));
				}
				// Saved whether the run ended normally, was stopped or lost the connection,
				// provided some data was merged.
				if(lastMeasure != null && lastMeasure.Data != null)
				{
					TreeEditor.SaveVelnezoMeasure(lastMeasure);
				}
			}
			catch(Exception ex)
            {
				// Only failures outside the per-pass try reach here, for example while fetching
				// the device error list or saving the measurement.
				ShowState(Properties.Resources.ReadingBreak, ex.Message);
				if(lastMeasure != null)
				{
					TreeEditor.DeleteMeasure(lastMeasure);
				}
			}
		}

		/// <summary>
		/// Tries up to 20 times to start a run, with new settings or as a repeat of the device's
		/// previous settings, waiting StartTimeout/10 after each refusal or ordinary error; with a
		/// StartTimeout of 5000 ms that is up to 20 × 500 ms = 10 s of waiting. The outcome is left
		/// in DeviceInfo.StartMeasResult, which stays false if every attempt fails.
		/// </summary>
		private void StartMeasure(bool isNewSettings, double startFr, double stopFr, UInt16 pd, double volt, UInt16 options)
		{
			DeviceInfo.StartMeasResult = false;
			// попытки запустить измерения
			for (int i = 0; i < 20; i++)
			{
				try
				{
					if (isNewSettings)
					{
						DeviceInfo.StartMeasResult = velnezoDevice.StartMeasure(startFr, stopFr, pd, volt, options);
					}
					else
					{
						DeviceInfo.StartMeasResult = velnezoDevice.RepeatMeasure();
					}
					if (DeviceInfo.StartMeasResult == false)
					{ // если прибор не начал измерения - ждем
						Thread.Sleep(velnezoDevice.StartTimeout / 10);
					}
					else
					{
						break;
					}
				}
				catch (Exception ex)
				{		// если прибор не начал измерения - ждем
						// отловим ошибку что с прошлого раза не закончились измерения - идет измерения
					if (ex.Message.Contains(Properties.Resources.DeviceInMeasure))
					{
						// This runs inside Task.Run, so the question box is shown through
						// Dispatcher.Invoke, which blocks the worker until the user answers; the
						// attempts end whatever the answer, with StartMeasResult false.
						if (Dispatcher.Invoke(() => 
						MessageBox.Show(Properties.Resources.DeviceInMeasure + Properties.Resources.Q_StopMeasure, Title,
							MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes)
						{
							velnezoDevice.StopMeasurement();
							ShowState(Properties.Resources.MeasureStopped, String.Empty);
						}
						break;
					}
					else
					{
						Thread.Sleep(velnezoDevice.StartTimeout / 10);
					}
					DeviceInfo.StartMeasResult = false;
				}
			}
		}

		/// <summary>
		/// The device type and the template type must be identical; there is no mapping between
		/// compatible models.
		/// </summary>
		bool CheckDataTypeAndMeasureType(VelnezoDevices deviceType, VelnezoDevices measureType)
		{
			return deviceType == measureType;
		}

		/// <summary>
		/// Runs a measurement from the UI thread: refuse if a run is active or the test has no
		/// template, pause polling, check the connection on a worker, refresh the driver, verify
		/// its type against the template, optionally take settings from a dialog, start the device,
		/// then create and attach a new Measurement and await ReadData. The first two checks return
		/// before the try, so an active run's lastMeasure is left untouched; every later exit,
		/// including a cancelled dialog, goes through finally.
		/// </summary>
		private async void StartMeasureAsync(bool isNewSettings, TransTest test)
		{
			if(lastMeasure != null)
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_NeedStopMeasure);
				return;
			}
			if(test.TestTemplate == null)
			{
				MessageBox.Show("Выбранная измерительная схема имеет старый формат," +
					" пожалуйста создайте новую измерительную схему и повторите измерение", Properties.Resources.Attention,
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			try
			{
				// Set before any device call so the five-second poll stays away from the device
				// while this flow awaits.
				skipUpdDeviceInfoFlag = true;

				vctrlData.ClearData();

				// For a repeat run these values go to StartMeasure but are not used, because it
				// then calls RepeatMeasure with no arguments.
				double startFr = Velnezo6GlConst.DEF_MIN_FREQ_RANGE; double stopFr = Velnezo6GlConst.MAX_FREQ_RANGE; UInt16 pd = Velnezo6GlConst.DEF_COUNTPOINTD; double volt = Velnezo6GlConst.MAX_VOLTAGE; UInt16 options = 0;
				string comment = string.Empty;
				DeviceInfo.CloseAllMsg();
				ShowState(Properties.Resources.Connecting, null);

				// CheckDeviceConnectionTask throws after its third failed try; that exception
				// reaches the catch below, which shows its message.
				await Task.Run(CheckDeviceConnectionTask);
				
				// Runs on the UI thread after the await and may replace velnezoDevice with a new
				// driver when the reported type has changed.
				UpdateConnectionState();
				if(DeviceInfo.IsInfoValid)
				{
					// Any data type other than VelneZo7 is checked like VelneZo6. The analyzer type
					// must equal the type stored in the test template, so a test built for one
					// analyzer cannot be measured with the other.
					switch(velnezoDevice.DataType)
					{
						case DataType.VelneZo6:
						default:
							if(!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(Properties.Resources.W_MeasureToVelnezo6ButVelnezo7,
									Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
								throw new Exception(Properties.Resources.W_MeasureToVelnezo6ButVelnezo7);
							}
							break;
						case DataType.VelneZo7:
							if(!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(Properties.Resources.W_MeasureToVelnezo7ButVelnezo6,
									Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
								throw new Exception(Properties.Resources.W_MeasureToVelnezo7ButVelnezo6);
							}
							// VelneZo7 gets its own defaults, 1000 down to 0.0001 with pd 5, in
							// place of the 20 to 20000000, pd 100 values above.
							startFr = 1000; stopFr = 0.0001; pd = 5; volt = 10; options = 0;
							break;
					}

					if(isNewSettings)
					{
						var setWindow = new MeasureSettingsWindow(velnezoDevice.DataType);
						setWindow.Owner = this;
						var res = setWindow.ShowDialog();
						if(res == true)
						{
							startFr = setWindow.StartFreq;
							stopFr = setWindow.StoptFreq;
							pd = setWindow.PD;
							volt = setWindow.Voltage;
							options = setWindow.Options;
							comment = setWindow.Comment;
						}
						else
						{
							ShowState(string.Empty, null);
							return; // Выбранные настройки не подтверждены
						}
					}

					// StartMeasure sleeps between retries and may ask a question, so it runs on a
					// worker thread.
					await Task.Run(() => StartMeasure(isNewSettings, startFr, stopFr, pd, volt, options));
					if(DeviceInfo.StartMeasResult)
					{
						// The measurement is created only after the device accepted the run, so a
						// refused start leaves nothing in the tree; it is added to the test and
						// given chart checkboxes before reading starts.
						needStopMeasure = false;
						DateTime date = DateTime.Now;
						Measurement measure = new Measurement(date, velnezoDevice.DataType, null);
						measure.Description = comment;
						lastMeasure = measure;
						TreeEditor.AddMeasure(test, measure);
						vctrlData.PrepareChBoxes(lastMeasure);
						// Per-run flags are reset so values left over from the previous run cannot
						// trigger the end or stop messages of this one.
						DeviceInfo.TimeFromMeasStart = 0;
						DeviceInfo.IsNegTg50MsgShown = false;
						DeviceInfo.IsMeasureStoppedShow = false;
						DeviceInfo.IsMeasureEndShow = false;
						measureUpdTimer.Start();
						await Task.Run(ReadData);
						measureUpdTimer.Stop();
						// ReadData sets at most one of these two flags. The box is kept in
						// DeviceInfo, whose CloseAllMsg runs at the start of the next run, and
						// opened with Show.
						if(DeviceInfo.IsMeasureEndShow)
						{
							DeviceInfo.IsMeasureEndShow = false;
							var msgbx = new VelnezoMsgBox(Properties.Resources.Attention, Properties.Resources.MeasureEnded, VelnezoMsgBox.IconType.Info);
							DeviceInfo.MeasureEndMsg = msgbx;
							msgbx?.Show();
						}
						else if(DeviceInfo.IsMeasureStoppedShow)
						{
							DeviceInfo.IsMeasureStoppedShow = false;
							var msgbx = new VelnezoMsgBox(Properties.Resources.Attention, Properties.Resources.MeasureStopped, VelnezoMsgBox.IconType.Info);
							DeviceInfo.MeasureStoppedMsg = msgbx;
							msgbx?.Show();
						}
					}
					else
					{
						MessageBox.Show(Properties.Resources.MeasureNotStarted, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
						ShowState(Properties.Resources.MeasureNotStarted, string.Empty);
					}
				}
				else
                {
					MessageBox.Show(Properties.Resources.MeasureNotStarted, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(Properties.Resources.MeasureNotStarted, string.Empty);
				}
			}
			catch(Exception ex)
			{
				// An error whose text contains the device-busy message offers to stop the running
				// measurement; any other error is shown and the status line is cleared.
				if(ex.Message.Contains(Properties.Resources.DeviceInMeasure))
				{
					if(MessageBox.Show(Properties.Resources.DeviceInMeasure + Properties.Resources.Q_StopMeasure,
									   Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						velnezoDevice.StopMeasurement();
						ShowState(Properties.Resources.MeasureStopped, string.Empty);
					}
				}
				else
				{
					MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(string.Empty, string.Empty);
				}
			}
			finally
            {
				// Clearing lastMeasure re-enables new runs after success, failure or cancel; the
				// measurement itself stays in the tree unless ReadData removed it.
				lastMeasure = null;
				skipUpdDeviceInfoFlag = false;
			}
		}

		/// <summary>
		/// Reads the data held by the device into a new Measurement under the given test, with the
		/// same busy, connection and type checks as StartMeasureAsync but without starting a run:
		/// ReadData is called directly, so whatever the device's read calls return fills the new
		/// measurement. Afterwards duplicates among the test's other measurements can be replaced.
		/// </summary>
		private async void DownloadMeasureAsync(TransTest test)
		{
			if(lastMeasure != null)
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_NeedStopMeasure);
				return;
			}
			try
			{
				skipUpdDeviceInfoFlag = true;

				vctrlData.ClearData();

				ShowState(Properties.Resources.Connecting, null);

                await Task.Run(CheckDeviceConnectionTask);

				UpdateConnectionState();
				if(DeviceInfo.IsInfoValid)
				{
					switch(velnezoDevice.DataType)
					{
						case DataType.VelneZo6:
						default:
							if(!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(Properties.Resources.W_MeasureToVelnezo6ButVelnezo7,
									Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
								ShowState(string.Empty, null);
								throw new Exception(Properties.Resources.W_MeasureToVelnezo6ButVelnezo7);
							}
							break;
						case DataType.VelneZo7:
							if(!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(Properties.Resources.W_MeasureToVelnezo7ButVelnezo6,
									Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
								ShowState(string.Empty, null);
								throw new Exception(Properties.Resources.W_MeasureToVelnezo7ButVelnezo6);
							}
							break;
					}
					needStopMeasure = false;
					DateTime date = DateTime.Now;
					Measurement measure = new Measurement(date, velnezoDevice.DataType, null);
					lastMeasure = measure;
					TreeEditor.AddMeasure(test, measure);
					DeviceInfo.TimeFromMeasStart = 0;
					measureUpdTimer.Start();
					await Task.Run(ReadData);
					measureUpdTimer.Stop();
					// With data, other measurements of the same test whose header DT equals the
					// new one are offered for replacement; with no data the empty measurement is
					// removed from the tree.
					if(lastMeasure.Data != null)
					{
						if(test.Members.Count > 0 &&
							(lastMeasure.Type == DataType.VelneZo6 || lastMeasure.Type == DataType.VelneZo7))
						{
							// Both sides compare the DT field of the header of the type that
							// matches the new measurement.
							var curDataTime = lastMeasure.Type == DataType.VelneZo6 ?
								(lastMeasure.Data as Velnezo6Measure).header.DT : (lastMeasure.Data as Velnezo7Measure).header.DT;
							bool restart = true;
							// Deleting changes test.Members, which a running foreach cannot
							// survive, so each deletion breaks out and the scan starts again from
							// the first member.
							while(restart)
							{
								restart = false;
								foreach(var item in test.Members)
								{
									if(item.Data != null)
									{
										var itemDataTime = lastMeasure.Type == DataType.VelneZo6 ?
											(item.Data as Velnezo6Measure).header.DT : (item.Data as Velnezo7Measure).header.DT;
										// A member is kept when its time differs, when it is the
										// new measurement itself, or when the user does not answer
										// Yes; a member with null Data skips these checks and is
										// deleted without asking.
										if(itemDataTime != curDataTime ||
											item.Name == lastMeasure.Name ||
											MessageBox.Show(Properties.Resources.W_FindMeasIntree + item.Name +
												Properties.Resources.W_ReplaseIt, Properties.Resources.Attention,
												MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
										{
											continue;
										}
									}
									TreeEditor.DeleteMeasure(item);
									restart = true;
									break;
								}
							}
						}
					}
					else
					{
						TreeEditor.DeleteMeasure(lastMeasure);
					}
				}
				else
				{
					MessageBox.Show(Properties.Resources.MeasureNotStarted, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(Properties.Resources.MeasureNotStarted, string.Empty);
				}
			}
			catch(Exception ex)
			{
				if(ex.Message.Contains(Properties.Resources.DeviceInMeasure))
				{
					if(MessageBox.Show(Properties.Resources.DeviceInMeasure + Properties.Resources.Q_StopMeasure,
					Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						velnezoDevice.StopMeasurement();
						ShowState(Properties.Resources.MeasureStopped, string.Empty);
					}
				}
				else
				{
					MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(string.Empty, string.Empty);
				}
			}
			finally
			{
				lastMeasure = null;
				skipUpdDeviceInfoFlag = false;
			}
		}

		/// <summary>
		/// With no run recorded in this window the stop command goes straight to the device; during
		/// a run only needStopMeasure is set, so the stop is sent from the ReadData thread. Before
		/// any driver exists the call fails and the exception is shown.
		/// </summary>
		private void StopMeasure()
		{
			try
			{
				if(lastMeasure == null)
				{
					velnezoDevice.StopMeasurement();
				}
				else
                {
					needStopMeasure = true;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Startup order: carry user settings forward with Upgrade when UpgradeRequired is set,
		/// load default and user templates and frequency settings, start the async tree load, then
		/// start the five-second poll and run one poll immediately. The measurement timer is only
		/// configured here; the run flows start and stop it.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if(Properties.Settings.Default.UpgradeRequired)
			{
				Properties.Settings.Default.Upgrade();
				Properties.Settings.Default.UpgradeRequired = false;
				Properties.Settings.Default.Save();
			}
			TemplateEditor.LoadFromFileDefTemplates();
			TemplateEditor.LoadFromFile();
			TemplateEditor.AddOldTransTemplateSupport();
			FreqSettingsEditor.LoadFromFile();
			ReloadTree();

			deviceInfoUpdTimer.Tick += updateDeviceinfoTimerTick;
            deviceInfoUpdTimer.Interval = new TimeSpan(0, 0, 5);
            deviceInfoUpdTimer.Start();
			// The direct call shows a first status without waiting five seconds; the handler stops
			// and restarts the timer itself.
			updateDeviceinfoTimerTick(sender, e);

			measureUpdTimer.Tick += UpdateMeasureTimerTick;
			measureUpdTimer.Interval = new TimeSpan(0, 0, 1);
		}

		/// <summary>
		/// Asks the instrument for its type up to three times and, on success, stores the mapped
		/// name, the VelnezoDevices value and IsInfoValid = true in DeviceInfo. An empty reply, an
		/// unknown name or an exception each count as a failed try, and the third failing exception
		/// is rethrown with its message. A Modbus "Port not open" error throws the USB port message
		/// at once, without further tries.
		/// </summary>
		private void CheckDeviceConnectionTask()
		{
			int tryCounter = 0;
			while(tryCounter < 3)
			{
				try
				{
					string devType = VelnezoConsole.ReadDeviceType();
					// An empty reply retries immediately with no delay; the finally block still
					// runs on continue.
					if(devType != string.Empty)
					{
						DeviceInfo.DeviceType = ParseDeviceType(devType);
					}
					else
					{
						tryCounter++;
						continue;
					}
					VelnezoDevices velnezoDevice = VelnezoDevices.VelneZo6;
					// The reported type, after mapping by ParseDeviceType, must match a
					// VelnezoDevices member name; for example "VelneZo-SFRA" becomes "VelneZo6".
					if(Enum.TryParse(DeviceInfo.DeviceType, out velnezoDevice))
					{
						DeviceInfo.VelnezoDevice = velnezoDevice;
						DeviceInfo.IsInfoValid = true;
						break;
					}
					else
					{
						DeviceInfo.ConnectionState = Properties.Resources.W_DeviceIsNotConnected;
						DeviceInfo.IsInfoValid = false;
						tryCounter++;
					}
				}
				catch(Exception ex)
                {
					tryCounter++;
					DeviceInfo.IsInfoValid = false;
					if(ex.Source == "Modbus")
					{
						if(ex.Message.Contains("Port not open"))
							throw new Exception(Properties.Resources.W_UsbPortNotOpen);
					}
					if(tryCounter >= 3)
						throw new Exception(ex.Message);
				}
				finally
				{
					// When the third try has failed, the connection text is set to the
					// not-connected message, whichever path caused the failure.
					if(tryCounter >= 3)
					{
						DeviceInfo.ConnectionState = Properties.Resources.W_DeviceIsNotConnected;
					}
				}
			}
		}

		/// <summary>
		/// Reads battery data from velnezoDevice and builds DeviceInfo.DeviceState, trying up to
		/// three times with a StartTimeout pause after each failure. After three failures
		/// IsInfoValid is false and the connection text says not connected, so callers show
		/// ConnectionState instead of DeviceState. velnezoDevice must already be set.
		/// </summary>
		private void UpdateDeviceInfoTask()
		{
			int tryCounter = 0;
			while(tryCounter < 3)
			{
				try
				{
					DeviceInfo.VelnezoBattery = velnezoDevice.GetBatteryInfo();
					DeviceInfo.ChrgLvl = DeviceInfo.VelnezoBattery.Value.ToString();

					// An empty type falls back to the base name so the status never starts with a
					// bare bracket.
					string devType = ConvertDeviceType(DeviceInfo.DeviceType);
					if(devType == String.Empty)
					{
						devType = "VelneZo";
					}
					// The status reads like "VelneZo-SFRA (85%)", or shows the charging or charged
					// text in place of the percentage, with a power unit error appended. If the
					// battery data is invalid, only the device name is shown.
					if(!DeviceInfo.VelnezoBattery.IsInvalid)
					{
						if(DeviceInfo.VelnezoBattery.IsCharging)
						{
							DeviceInfo.DeviceState = devType + " (" + Properties.Resources.Charging + ")";
						}
						else if(DeviceInfo.VelnezoBattery.IsCharged)
						{
							DeviceInfo.DeviceState = devType + " (" + Properties.Resources.Charged + ")";
						}
						else
						{
							DeviceInfo.DeviceState = devType + " (" + DeviceInfo.ChrgLvl + "%)";
						}
						if(DeviceInfo.VelnezoBattery.IsError)
						{
							DeviceInfo.DeviceState = DeviceInfo.DeviceState + " Power unit error;";
						}
					}
					else
					{
						DeviceInfo.DeviceState = devType;
					}
					DeviceInfo.IsInfoValid = true;
				}
				catch(Exception)
				{
					DeviceInfo.IsInfoValid = false;
					tryCounter++;
					// With a StartTimeout of 2000 ms, three failures keep the calling worker busy
					// for about 6 s, which also stretches the ReadData pass that called it.
					Thread.Sleep(velnezoDevice.StartTimeout);
					continue;
				}
				break;
			}
			if(tryCounter >= 3)
			{
				DeviceInfo.ConnectionState = Properties.Resources.W_DeviceIsNotConnected;
			}
		}

		/// <summary>
		/// Called on the UI thread after each connection check. With valid info it creates the
		/// driver on first use or when the driver's DeviceTypeStr no longer equals the reported
		/// type; with invalid info it only shows the connection text and keeps the old driver.
		/// </summary>
		private void UpdateConnectionState()
		{
			if(DeviceInfo.IsInfoValid)
			{
				if(velnezoDevice != null)
				{
					if(velnezoDevice.DeviceTypeStr != DeviceInfo.DeviceType)
					{
						velnezoDevice = CreateNewDevice(DeviceInfo.VelnezoDevice);
					}
				}
				else
				{
					velnezoDevice = CreateNewDevice(DeviceInfo.VelnezoDevice);
				}
			}
			else
			{
				ShowStatus(DeviceInfo.ConnectionState, DeviceInfo.IsAlarmChrgLvl);
			}
		}

		/// <summary>
		/// Counts seconds since the run started and rewrites the status line with the elapsed time.
		/// With a device state text it shows that state, or the stopping text while a stop is
		/// pending; with no state it keeps only the first word of the current status, so a status
		/// "Ready now" becomes "Ready" followed by the new time text.
		/// </summary>
		private void UpdateMeasureTimerTick(Object sender, EventArgs e)
		{
			DeviceInfo.TimeFromMeasStart++;
			if(DeviceInfo.StrMeasState != string.Empty)
			{
				if(needStopMeasure)
				{
					ShowState(Properties.Resources.StoppingMeasure + DeviceInfo.StrMeasTime, null);
				}
				else
				{
					ShowState(DeviceInfo.StrMeasState + " " + DeviceInfo.StrMeasTime, null);
				}
			}
			else
			{
				string infoString = tbInfo.Text;
				if(infoString != string.Empty)
				{
					int spaceIndex = infoString.IndexOf(" ");
					if(spaceIndex >= 0)
						infoString = infoString.Remove(spaceIndex);
					ShowState(infoString + " " + DeviceInfo.StrMeasTime, null);
				}
				else
				{
					ShowState(Properties.Resources.Measure + " " + DeviceInfo.StrMeasTime, null);
				}
			}
		}

		/// <summary>
		/// Five-second poll: the timer is stopped so a slow poll cannot overlap the next tick,
		/// connection and battery are checked on worker threads unless skipUpdDeviceInfoFlag is
		/// set, and the result is shown. Any exception, such as the third failure from
		/// CheckDeviceConnectionTask, shows the connection text, and finally restarts the timer.
		/// </summary>
		private async void updateDeviceinfoTimerTick(Object sender, EventArgs e)
		{
			deviceInfoUpdTimer.Stop();
			try
			{
				if(!skipUpdDeviceInfoFlag)
				{
                    await Task.Run(CheckDeviceConnectionTask);
					UpdateConnectionState();

					// Battery data is read only once a driver exists; before the first valid
					// connection UpdateConnectionState has already shown the connection text.
					if(velnezoDevice != null)
					{
                        await Task.Run(UpdateDeviceInfoTask);
						if(DeviceInfo.IsInfoValid)
						{
							ShowStatus(DeviceInfo.DeviceState, DeviceInfo.IsAlarmChrgLvl);
						}
						else
						{
							ShowStatus(DeviceInfo.ConnectionState, DeviceInfo.IsAlarmChrgLvl);
						}
					}
				}
			}
			catch
			{
				ShowStatus(DeviceInfo.ConnectionState, DeviceInfo.IsAlarmChrgLvl);
			}
			finally
			{
				deviceInfoUpdTimer.Start();
			}
		}

		/// <summary>
		/// Saves templates, frequency settings and tree expansion on close; the expansion map is
		/// taken from the tree as it stands at that moment.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			TemplateEditor.SaveToFile();
			FreqSettingsEditor.SaveToFile();
			SaveToDictionary();
		}

		#region Define MenuItem and their event handlers
		/// <summary>
		/// Zips the item in the menu's DataContext into a file chosen by the user. The file name
		/// defaults to the transformer or test name, or for any other context to the current date
		/// and time, each passed through MakeValidFileName. The path and the item travel to the
		/// archiver as one Tuple, and the busy indicator is cleared in finally even when the dialog
		/// is cancelled.
		/// </summary>
		private async void MICreateArchive_Click(object sender, RoutedEventArgs e)
		{
			string initialFileName = Saver.MakeValidFileName(DateTime.Now.ToString());
			try
			{
				object data = ((MenuItem)sender).DataContext;
				if(data is Transformer)
				{
					initialFileName = Saver.MakeValidFileName(((Transformer)data).Name);
				}
				else if(data is TransTest)
				{
					initialFileName = Saver.MakeValidFileName(((TransTest)data).Name);
				}
				SaveFileDialog newArchiveDialog = new SaveFileDialog()
				{
					DefaultExt = ".zip",
					FileName = initialFileName,
					Filter = "ZIP (.zip)|*.zip"
				};
				if(newArchiveDialog.ShowDialog() == true)
				{
					simpleIndicator.IsBusy = true;
					var args = new Tuple<string, object>(newArchiveDialog.FileName, data);
					await Task.Run(() => Archiver.CreateArchiveAsync(args));
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				simpleIndicator.IsBusy = false;

			}
		}

		/// <summary>
		/// Unpacks a chosen zip through the archiver on a worker and reloads the tree only when the
		/// archiver returns true.
		/// </summary>
		private async void MIImportArchive_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
				{
					DefaultExt = ".zip",
					Filter = "ZIP (.zip)|*.zip"
				};
				if(dialog.ShowDialog() == true)
				{
					simpleIndicator.IsBusy = true;
					if(await Task.Run(() => Archiver.UnzipArchiveAsync(dialog.FileName)) == true)
					{
						ReloadTree();
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				simpleIndicator.IsBusy = false;

			}
		}

		private void MIExit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Visibility is true only when the routed event is Checked; any other event routed to
		/// these handlers hides the series.
		/// </summary>
		private void MIShowPhase_Checked(object sender, RoutedEventArgs e)
		{
			vctrlData.ChartPhaseVisible = e.RoutedEvent.Name == "Checked";
		}
		private void MIShowImp_Checked(object sender, RoutedEventArgs e)
		{
			vctrlData.ChartImpVisible = e.RoutedEvent.Name == "Checked";
		}

		/// <summary>
		/// Pauses polling while the settings dialog is open and afterwards restores the previous
		/// flag value, so opening it during a run does not resume polling early. The tree is
		/// reloaded only when the working directory changed; exceptions are ignored.
		/// </summary>
		private void MIOpenSettings_Click(object sender, RoutedEventArgs e)
		{
            string baseDir = Properties.Settings.Default.WorkingDirectory;
            var settingsWnd = new AppSettingsWnd();
			bool wasSkipping = skipUpdDeviceInfoFlag;
			skipUpdDeviceInfoFlag = true;
			try
			{
				settingsWnd.ShowDialog();
				if(baseDir != Properties.Settings.Default.WorkingDirectory)
				{
					ReloadTree();
				}
			}
			catch(Exception)
			{

			}
			finally
			{
				if(!wasSkipping)
					skipUpdDeviceInfoFlag = false;
			}
		}

		/// <summary>
		/// Same pause and restore of polling as the settings dialog, around the device info window.
		/// </summary>
		private void MIFindInstrument_Click(object sender, RoutedEventArgs e)
		{
			var findInstrumentWnd = new DeviceInfoWindow();
			bool wasSkipping = skipUpdDeviceInfoFlag;
			skipUpdDeviceInfoFlag = true;
			try
			{
				findInstrumentWnd.ShowDialog();
			}
			catch
			{

			}
			finally
			{
				if(!wasSkipping)
					skipUpdDeviceInfoFlag = false;
			}

		}

		/// <summary>
		/// Works as a radio group: the checked item turns dark blue, all others are unchecked and
		/// turned black, and its Tag enum is saved as an int. Unchecking the others raises no
		/// Checked event, so the handler runs once per click.
		/// </summary>
		private void MILabeling_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem parent = sender as MenuItem;
				if(parent != null)
				{
					parent.Foreground = Brushes.DarkBlue;
					foreach(MenuItem child in miTestLabeling.Items.OfType<MenuItem>().Where(m => m != parent))
					{
						child.IsChecked = false;
						child.Foreground = Brushes.Black;
					}
					Properties.Settings.Default.DefaultLabeling = (int)parent.Tag;
					Properties.Settings.Default.Save();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void MIAnalysisSettings_Click(object sender, RoutedEventArgs e)
		{
			CorrelationAnalysisWnd settingsWnd = new CorrelationAnalysisWnd();
			settingsWnd.ShowDialog();
		}

		/// <summary>
		/// Saves the chosen culture name and restarts, because SetCulture applies a language only
		/// at startup.
		/// </summary>
		private void MILang_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem parent = sender as MenuItem;
				if(parent != null)
				{
					foreach(MenuItem child in miLang.Items.OfType<MenuItem>().Where(m => m != parent))
					{
						child.IsChecked = false;
					}
					Properties.Settings.Default.DefaultLanguage = parent.Tag as string;
					Properties.Settings.Default.Save();
					RestartApp();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		/// <summary>
		/// Copies the examples bundled next to the executable into the working directory and, on
		/// success, refreshes the tree by raising the refresh button's click.
		/// </summary>
		private void MIimportExamplesFolder_Click(object sender, RoutedEventArgs e)
		{
			string SourceFolder = AppContext.BaseDirectory + @"Examples\SFRA";
			string TargetFolder = VelneZo.Properties.Settings.Default.WorkingDirectory;
			if(VelneZo.Utilities.CopyExamplesToOutDir(SourceFolder, TargetFolder))
			{
				RefreshTreeBtn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); ;
			}
		}

		private void MIAbout_Click(object sender, RoutedEventArgs e)
		{
			AboutWindow aboutWnd = new AboutWindow();
			aboutWnd.ShowDialog();
		}

		/// <summary>
		/// Copies the editor's fields onto the transformer and persists them; if either argument is
		/// null nothing happens.
		/// </summary>
		void SaveTransChanges(TransEditor transEditor, Transformer trans)
		{
			if(transEditor != null && trans != null)
			{
				trans.Name = transEditor.DisplayName;
				trans.Manufacturer = transEditor.Manufacturer;
				trans.SerialNo = transEditor.SerialNo;
				trans.Year = transEditor.Year;
				trans.Location = transEditor.Location;
				trans.TransType = transEditor.TransType;
				TreeEditor.SaveTransInfo(trans);
			}
		}
		/// <summary>
		/// A renamed transformer is renamed in storage first, and its fields are saved only when
		/// RenameTrans succeeds; if it returns false, none of the edits are kept.
		/// </summary>
		private void MITransEdit_Click(object sender, RoutedEventArgs e)
		{
			Transformer trans = ((MenuItem)sender).DataContext as Transformer;
			if(trans != null)
			{
				TransEditor transEditor = new TransEditor(TemplateEditor.TransTemplates, trans);
				if(transEditor.ShowDialog() == true)
				{ 
					if(trans.Name != transEditor.DisplayName)
					{
						if(TreeEditor.RenameTrans(trans.Name, transEditor.DisplayName))
						{
							SaveTransChanges(transEditor, trans);
						}
					}
					else
					{
						SaveTransChanges(transEditor, trans);
					}
				}
			}
		}

		/// <summary>
		/// A transformer without a type is refused with a message; each test returned by the dialog
		/// is added on its own.
		/// </summary>
		private void MIAddTest_Click(object sender, RoutedEventArgs e)
		{
			Transformer trans = ((MenuItem)sender).DataContext as Transformer;
			if(trans.TransType == null)
			{
				MessageBox.Show(Properties.Resources.W_SelectTransGroup);
				return;
			}
			TransTestEditor transTestWin = new TransTestEditor(trans, DefaultLabeling);
			if(transTestWin.ShowDialog() == true)
			{
				foreach(TransTest test in transTestWin.TransTest)
				{
					TreeEditor.AddTest(trans, test);
				}
			}
		}

		private void MIStartMeasure_Click(object sender, RoutedEventArgs e)
		{
			// true asks for new settings through the settings dialog; false repeats the device's
			// previous settings.
			StartMeasureAsync(true, (TransTest)((MenuItem)sender).DataContext);
		}

		private void MIRepeatMeasure_Click(object sender, RoutedEventArgs e)
		{
			StartMeasureAsync(false, (TransTest)((MenuItem)sender).DataContext);
		}

		private void MIStopMeasure_Click(object sender, RoutedEventArgs e)
		{
			StopMeasure();
		}

		/// <summary>
		/// Only measurements whose type is not VelneZo7 are exported to XFRA; VelneZo7 ones get an
		/// information message instead.
		/// </summary>
		private void MIExport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(((Measurement)((MenuItem)sender).DataContext).Type != DataType.VelneZo7)
				{
					string filter = "(*.xfra)|*.xfra";
					SaveFileDialog fileDialog = new SaveFileDialog() { Filter = filter };
					if(fileDialog.ShowDialog() == true)
					{
						ConverterXFRA.Export(fileDialog.FileName, (Measurement)((MenuItem)sender).DataContext);
					}
				}
				else
				{
					MessageBox.Show(Properties.Resources.W_CantExportVelnezo7Measure, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Suggests a file name from the test name, the template's input and output labels in the
		/// current labeling standard, the tap position or NO, and the creation time. For a test T1
		/// with labels H1 and X1, no tap position and a creation time of 14:05 the name is
		/// T1_H1_X1_NO_ followed by the date as yyyy-MM-dd and then _14h05.
		/// </summary>
		private void MIExportXML_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Measurement tempMeasurement = ((Measurement)((MenuItem)sender).DataContext);
				if(tempMeasurement.Type != DataType.VelneZo7)
				{
					string filter = "(*.xml)|*.xml";
					SaveFileDialog fileDialog = new SaveFileDialog() { Filter = filter };
					TransTest parentTest = ((Measurement)((MenuItem)sender).DataContext).Owner;
					string tapPosition = "NO";
					if(!string.IsNullOrEmpty(parentTest?.TapPosition)) tapPosition = parentTest?.TapPosition;

					var defaultFilename = (parentTest?.Name + "_" + parentTest.TestTemplate?.InputToString(DefaultLabeling)+
						"_" + parentTest.TestTemplate?.OutputToString(DefaultLabeling) + "_" + tapPosition + "_" +
						tempMeasurement.CreationTime.ToString("yyyy-MM-dd") + "_"+ tempMeasurement.CreationTime.ToString("HH") + "h" +
						tempMeasurement.CreationTime.ToString("mm"));
					fileDialog.FileName = defaultFilename;
					if(fileDialog.ShowDialog() == true)
					{
						ConverterIECFra.ExportXML(fileDialog.FileName, (Measurement)((MenuItem)sender).DataContext);
					}
				}
				else
				{
					MessageBox.Show(Properties.Resources.W_CantExportVelnezo7Measure, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Imports one or more XML files through ConverterIECFra. On a test node each measurement
		/// goes into that test; on a transformer node it goes into a test named from the file's
		/// identifier and short date; on the tree itself or with no context the parsed results go
		/// to SelectTransWnd, where the user picks the target. A failing file shows its own error
		/// and the remaining files still import.
		/// </summary>
		private void MIImportXML_Click(object sender, RoutedEventArgs e)
		{
			if(string.IsNullOrEmpty(VelneZo.Properties.Settings.Default.WorkingDirectory))
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_SelectWorkingDir, Title, MessageBoxButton.OK,
				MessageBoxImage.Exclamation);
				return;
			}
			object data = ((sender as FrameworkElement)?.DataContext);
			string filter = "(*.xml)|*.xml";
			OpenFileDialog fileDialog = new OpenFileDialog() { Filter = filter, Multiselect = true };
			if(fileDialog.ShowDialog() == true)
			{
				List<ResultXFRA> ResultBunch = new List<ResultXFRA>();
				for(int i = 0; i < fileDialog.FileNames.Length; i++)
				{
					try
					{
						ResultXFRA result = ConverterIECFra.Import(fileDialog.FileNames[i]);
						Measurement measure = result.Measurement;
						ResultBunch.Add(result);
						if(data is TransTest)
						{
							TreeEditor.AddMeasure((TransTest)data, measure);
							TreeEditor.ImportMeasureFile(fileDialog.FileNames[i], measure);

						}
						else if(data is Transformer)
						{
							Transformer parentTrans = (Transformer)data;
							string testName = result.Identifier + " " + result.TestTime.ToShortDateString();
							TransTest currentTest;
							try
							{
								// First throws when no test has that name, and the catch then
								// creates and adds it, so two files with the same identifier and
								// date land in one test.
								currentTest = parentTrans.Members.First(arg => arg.Name == testName);
							}
							catch
							{
								currentTest = new TransTest() { Name = testName, CreationTime = result.TestTime };
								TreeEditor.AddTest(parentTrans, currentTest);
							}
							TreeEditor.AddMeasure(currentTest, result.Measurement);
							TreeEditor.ImportMeasureFile(result.FileName, result.Measurement);
						}
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
				// Results are collected for every target, but only this case uses them.
				if(data == null || data is TreeView)
				{
					if(ResultBunch.Count > 0)
					{
						var wnd = new SelectTransWnd(this.Transformers, ResultBunch);
						wnd.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		/// Same flow as MIImportXML_Click but accepts both formats, chosen by extension: .xml goes
		/// to ConverterIECFra and every other extension, .xfra included, to ConverterXFRA.
		/// </summary>
		private void MIImport_Click(object sender, RoutedEventArgs e)
		{
			if(string.IsNullOrEmpty(VelneZo.Properties.Settings.Default.WorkingDirectory))
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_SelectWorkingDir, Title, MessageBoxButton.OK,
				MessageBoxImage.Exclamation);
				return;
			}
			object data = ((sender as FrameworkElement)?.DataContext);
			string filter = "(*.xfra,*.xml)|*.xfra;*.xml";
			OpenFileDialog fileDialog = new OpenFileDialog() { Filter = filter, Multiselect = true };
			if(fileDialog.ShowDialog() == true)
			{
				List<ResultXFRA> ResultBunch = new List<ResultXFRA>();
				for(int i = 0; i < fileDialog.FileNames.Length; i++)
				{
					try
					{
						ResultXFRA result = new ResultXFRA();
						var extension = Path.GetExtension(fileDialog.FileNames[i]);
						switch(extension)
						{
							case ".xfra":
							default:
								result = ConverterXFRA.Import(fileDialog.FileNames[i]);
								break;
							case ".xml":
								result = ConverterIECFra.Import(fileDialog.FileNames[i]);
								break;
						}

						Measurement measure = result.Measurement;
						ResultBunch.Add(result);
						if(data is TransTest)
						{
							TreeEditor.AddMeasure((TransTest)data, measure);
							TreeEditor.ImportMeasureFile(fileDialog.FileNames[i], measure);

						}
						else if(data is Transformer)
						{
							Transformer parentTrans = (Transformer)data;
							string testName = result.Identifier + " " + result.TestTime.ToShortDateString();
							TransTest currentTest;
							try
							{
								currentTest = parentTrans.Members.First(arg => arg.Name == testName);
							}
							catch
							{
								currentTest = new TransTest() { Name = testName, CreationTime = result.TestTime };
								TreeEditor.AddTest(parentTrans, currentTest);
							}
							TreeEditor.AddMeasure(currentTest, result.Measurement);
							TreeEditor.ImportMeasureFile(result.FileName, result.Measurement);
						}
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
				if(data == null || data is TreeView)
				{
					if(ResultBunch.Count > 0)
					{
						var wnd = new SelectTransWnd(this.Transformers, ResultBunch);
						wnd.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		/// Deletes the clicked node after confirmation, clearing the chart before any deletion.
		/// Transformers are deleted one at a time. For tests and measurements, with two or more
		/// checked siblings only the checked ones are deleted, so the clicked node goes only if it
		/// is itself checked.
		/// </summary>
		private void MIDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				object selData = dataTree.SelectedItem;
				object data = ((MenuItem)sender).DataContext;
				if(data is Transformer)
				{
					if(MessageBox.Show(Properties.Resources.Q_DeleteTrans + " " + ((Transformer)data).Name, Title,
						MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
					{
						vctrlData.ClearData();
						TreeEditor.DeleteTrans((Transformer)data);
					}
				}
				else if(data is TransTest)
				{
					// The prompt depends on how many siblings are checked. With one or none, the
					// single-item prompt for the clicked node is used. Otherwise all checked
					// siblings are deleted after confirmation.
					int itemCount = 0;
					var checkedTests = new List<TransTest>();
					foreach(var td in ((TransTest)data).Owner.Members)
					{
						if(ItemHelper.GetIsChecked(td) == true)
						{
							itemCount++;
							checkedTests.Add(td);
						}
					}
					if(itemCount <= 1)
					{
						if(MessageBox.Show(Properties.Resources.Q_DeleteTest + " " + ((TransTest)data).Name, Title,
							MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							TreeEditor.DeleteTest((TransTest)data);
						}
					}
					else
					{
						if(MessageBox.Show(Properties.Resources.Q_DeleteTests + " (" + itemCount + ")", Title,
							MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							foreach(var element in checkedTests)
							{
								TreeEditor.DeleteTest(element);
							}
						}
					}
				}
				else if(data is Measurement)
				{
					// Same checked-sibling rule as for tests, applied to the measurements of the
					// clicked measurement's owning test.
					int itemCount = 0;
					var checkedMeasurements = new List<Measurement>();
					foreach(var md in ((Measurement)data).Owner.Members)
					{
						if(ItemHelper.GetIsChecked(md) == true)
						{
							itemCount++;
							checkedMeasurements.Add(md);
						}
					}
					if(itemCount <= 1)
					{
						if(MessageBox.Show(Properties.Resources.Q_DeleteMeasure + " " + ((Measurement)data).Name, Title,
						MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							TreeEditor.DeleteMeasure((Measurement)data);
						}
					}
					else
					{
						if(MessageBox.Show(Properties.Resources.Q_DeleteMeasures + " (" + itemCount + ")", Title,
							MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							foreach(var element in checkedMeasurements)
							{
								TreeEditor.DeleteMeasure(element);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		#endregion Callbacks

		#region Define Control and their event handlers
		/// <summary>
		/// Requires a working directory; the new transformer gets only the fields filled in the
		/// editor and is handed to TreeEditor.AddTrans.
		/// </summary>
		private void BtnAddTrans_Click(object sender, RoutedEventArgs e)
		{
			if(string.IsNullOrEmpty(VelneZo.Properties.Settings.Default.WorkingDirectory))
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_SelectWorkingDir, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			try
			{
				TransEditor transEditor = new TransEditor(TemplateEditor.TransTemplates, null);
				if(transEditor.ShowDialog() == true)
				{
					TreeEditor.AddTrans(new Transformer()
					{
						Name = transEditor.DisplayName,
						Manufacturer = transEditor.Manufacturer,
						SerialNo = transEditor.SerialNo,
						Year = transEditor.Year,
						Location = transEditor.Location,
						TransType = transEditor.TransType,
					});
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void BtnRefreshAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ReloadTree();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
		
		private void BtnCollapseAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Collapses every node; the stored expansion map changes only at the next close.
				dataTree.SetExpansion(false);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void BtnStop_Click(object sender, RoutedEventArgs e)
		{
			StopMeasure();
		}
		
		/// <summary>
		/// Plots every checked measurement across the whole tree. All of them must share the type
		/// of the first; its type sets the chart checkboxes. More than MaxMeasureCount, for example
		/// 10 against the limit of 9, shows a warning and leaves the chart empty.
		/// </summary>
		private void BtnShowMeasure_Click(object sender, RoutedEventArgs e)
		{
			string testName = "";
			Boolean isEqual = true;
			List<Measurement> tempMeasurementsList = new List<Measurement>();
			foreach(Transformer trans in Transformers)
			{
				foreach(TransTest tst in trans.Members)
				{
					foreach(Measurement msr in tst.Members)
					{
						if(ItemHelper.GetIsChecked(msr) == true)
						{
							testName += (trans.Name + "." + tst.Name + "." + msr.Name + ", ");
							tempMeasurementsList.Add(msr);
						}
					}
				}
			}
			if(tempMeasurementsList.Count != 0)
			{
				DataType type = tempMeasurementsList[0].Type;
				foreach(var item in tempMeasurementsList)
				{
					if(item.Type != type)
					{
						isEqual = false;
						break;
					}
				}
			}
			if(isEqual)
			{
				// Each checked item adds "transformer.test.measurement, ", so after trimming the
				// trailing comma and space the text is empty only when nothing was checked.
				testName = testName.TrimEnd(new char[] { ',', ' ' });
				DeviceInfo.IsNegTg50MsgShown = true;
				vctrlData.ClearData();
				if(tempMeasurementsList.Count > 0)
				{
					vctrlData.PrepareChBoxes(tempMeasurementsList[0]);
				}
				if(testName == string.Empty)
				{
					tbInfo.Text = Properties.Resources.W_NoMeasureSelected;
				}
				else if(tempMeasurementsList.Count > MaxMeasureCount)
				{
					MessageBox.Show(Properties.Resources.W_NumberMeasures + " " + MaxMeasureCount.ToString() + "!",
						Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else
				{
					tbInfo.Text = Properties.Resources.Measures + ": " + tempMeasurementsList.Count.ToString();
					vctrlData.AddData(tempMeasurementsList);
				}
			}
			else
			{
				MessageBox.Show(Properties.Resources.W_DifferentTypesGraphicsSelected, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Opens the working directory in Explorer; if the setting names an existing file instead
		/// of a folder, Explorer gets /select so that file is highlighted.
		/// </summary>
		private void BtnNavigateTo_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string folder = VelneZo.Properties.Settings.Default.WorkingDirectory;
				if(!string.IsNullOrEmpty(folder))
				{
					var filepath = folder;
					if(File.Exists(folder))
					{
						filepath = "/select, " + folder;
					}
					Process.Start("explorer", filepath);
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Shows the template image of the clicked test, or of a measurement's owning test, and
		/// clears it when there is no template. When the stored image path does not exist, only its
		/// file name is looked up in the Images folder next to the executable, so a stored path
		/// ending in schema1.png is read as Images\schema1.png under the application folder.
		/// </summary>
		private void ShowInfo_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if(sender is System.Windows.Controls.CheckBox)
				{
					string imgFolder = AppDomain.CurrentDomain.BaseDirectory + "Images";

					object data = ((System.Windows.Controls.CheckBox)sender).DataContext;

					if(data is TransTest)
					{
						if(((TransTest)data).TestTemplate != null)
						{
							if(System.IO.File.Exists(((TransTest)data).TestTemplate.ImgPath) == false)
							{
								string temp = System.IO.Path.GetFileName(((TransTest)data).TestTemplate.ImgPath);
								temp = imgFolder + "\\" + temp;
								imShema.Source = Utilities.GetImage(temp);
							}
							else
							{
								imShema.Source = Utilities.GetImage(((TransTest)data).TestTemplate.ImgPath);
							}
						}
						else
						{
							imShema.Source = null;
						}
					}
					else if(data is Measurement && ((Measurement)data).Owner != null)
					{
						if(((Measurement)data).Owner.TestTemplate != null)
						{
							if(System.IO.File.Exists(((Measurement)data).Owner.TestTemplate.ImgPath) == false)
							{
								string temp = System.IO.Path.GetFileName(((Measurement)data).Owner.TestTemplate.ImgPath);
								temp = imgFolder + "\\" + temp;
								imShema.Source = Utilities.GetImage(temp);
							}
							else
							{
								imShema.Source = Utilities.GetImage(((Measurement)data).Owner.TestTemplate.ImgPath);
							}
						}
						else
						{
							imShema.Source = null;
						}
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Opens the info window only when the measurement has data and the window reports valid
		/// data; after a confirmed edit the measurement is saved and the chart is redrawn by
		/// raising the show button's click.
		/// </summary>
		private void MIShowInfoMeasure_Click(object sender, RoutedEventArgs e)
		{
			Measurement measureData = (Measurement)((MenuItem)sender).DataContext;
			if(measureData.Data != null)
			{
				try
				{
					VelneZo.DataTree.TransTestInfo TransTestInfoWin = new VelneZo.DataTree.TransTestInfo(measureData);
					TransTestInfoWin.Owner = this;
					if(TransTestInfoWin.IsDataValid)
					{
						if(TransTestInfoWin.ShowDialog() == true)
						{
							if(TransTestInfoWin.isMeasEdit)
							{
								TreeEditor.SaveVelnezoMeasure(TransTestInfoWin.measurement);
								btnShow.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
							}
						}
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			else
			{
				MessageBox.Show(VelneZo.Properties.Resources.W_NoMeasureData, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void MIDownloadMeasure_Click(object sender, RoutedEventArgs e)
		{
			DownloadMeasureAsync((TransTest)((MenuItem)sender).DataContext);
		}

		/// <summary>
		/// Clicking a transformer name shows its type's image, or clears it when the type has no
		/// image path; a transformer without a type leaves the current image.
		/// </summary>
		private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if(sender is System.Windows.Controls.TextBlock)
			{

				Transformer trans = ((TextBlock)sender).DataContext as Transformer;
				if(trans != null)
				{
					if(trans.TransType != null)
					{
						imShema.Source = trans.TransType.ImgPath != null ? Utilities.GetImage(trans.TransType.ImgPath) : null;
					}
				}
			}
		}

		private void ImShema_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ShemaWindow shemaWnd = new ShemaWindow(imShema.Source);
			shemaWnd.ShowDialog();
		}

		/// <summary>
		/// Toggles the image panel; the button text and tooltip then describe the next action
		/// rather than the current state.
		/// </summary>
		private void BtnCloseShow_Click(object sender, RoutedEventArgs e)
		{
			switch(imShema.Visibility)
			{
				case Visibility.Visible:
					{
						imShema.Visibility = Visibility.Collapsed;
						btnCloseShow.Content = "^";
						btnCloseShow.ToolTip = VelneZo.Properties.Resources.tt_ShowShema;
					}
					break;
				case Visibility.Collapsed:
					{
						imShema.Visibility = Visibility.Visible;
						btnCloseShow.Content = "v";
						btnCloseShow.ToolTip = VelneZo.Properties.Resources.tt_HideShema;
					}
					break;
			}
		}

		/// <summary>
		/// The combo index must follow the TestSortType order. The reload is skipped while
		/// vctrlData is still null, as it is before InitializeComponent has created it.
		/// </summary>
		private void CbShemaSortingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TreeEditor.SetShemaSortType((TestSortType)((ComboBox)sender).SelectedIndex);
			if(vctrlData != null)
			{
				ReloadTree();
			}
		}

		/// <summary>
		/// A right click on a checkbox shows the same image as the left-click handler.
		/// </summary>
		private void CheckBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			ShowInfo_Click(sender, e);
		}
		#endregion Callbacks


	}
}
