/*
 * Code-behind for the main window, which connects a tree of transformers, tests and measurements
 * to a measuring device and a chart control. The constructor and Window_Loaded build the language
 * and labeling menus, load templates, start the tree load and start a five-second device poll.
 * StartMeasureAsync and DownloadMeasureAsync run CheckDeviceConnectionTask, StartMeasure and
 * ReadData on worker threads and await them from the UI thread. While they run, lastMeasure is the
 * measurement being filled, needStopMeasure carries a stop request into the ReadData loop, and
 * btnShow is disabled, which also makes the poll skip its work. Tree expansion state is written to
 * settings as JSON on closing and read back after each tree load.
 */
using CustomControls.WPF.Theme.Silver;
using VelneZo.DataTree;
using Microsoft.Win32;
using Newtonsoft.Json;
using Odyssey.Controls;
using Odyssey.Controls.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using static VelneZo.Properties.Resources;
using static VelneZo.Properties.Settings;

namespace VelneZo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Поддерживаемые языки интерфейса
		/// </summary>
		static readonly string[] languages = { "ru", "en" };

		/// <summary>
		/// Последнее измерение
		/// </summary>
		private Measurement lastMeasure = null;

		/// <summary>
		/// Требуется ли остановка измерения
		/// </summary>
		private bool needStopMeasure = false;

		/// <summary>
		/// Polls the device every five seconds; updateDeviceinfoTimerTick stops it while its
		/// awaited work runs and starts it again at the end, so ticks never overlap.
		/// </summary>
		private DispatcherTimer deviceInfoUpdtimer = new DispatcherTimer();
		/// <summary>
		/// Ticks once a second, and only between MeasureUpdTimer.Start and Stop around an awaited
		/// ReadData; UpdateMeasureTimerTick advances the elapsed time shown in tbInfo.
		/// </summary>
		private DispatcherTimer MeasureUpdTimer = new DispatcherTimer();

		/// <summary>
		/// Размер, числа измерений
		/// </summary>
		private const int MaxMeasureCount = 9;

		/// <summary>
		/// Прибор
		/// </summary>
		private VelnezoDevice velnezoDevice;

		/// <summary>
		/// Node Name to expanded flag, for transformers and their tests together; both levels share
		/// one key space, and for duplicate names the first node wins. Persisted as JSON in
		/// Default.TreeViewSettings.
		/// </summary>
		Dictionary<string, bool> dataTreeStateDict = new Dictionary<string, bool>();
		/// <summary>
		/// Установленная схема соединений по умолчанию для новых испытаний
		/// </summary>
		private TestNameTypeIndex DefaultLabeling
		{
			get
			{
				// The setting holds the enum as an int; MILabeling_Checked writes it. The value
				// decides the labeling scheme passed to TransTestEditor and used in XML export
				// file names.
				return (TestNameTypeIndex)Default.DefaultLabeling;
			}
		}

		/// <summary>
		/// Дерево данных
		/// </summary>
		public ObservableCollection<Transformer> Transformers { get; set; }


		/// <summary>
		/// SetCulture runs before InitializeComponent so that resource strings and the WPF Language
		/// default are in place before any element of the window is created. Because
		/// OverrideMetadata on FrameworkElement.LanguageProperty succeeds only once per process, a
		/// language change is applied by restarting the application rather than by calling
		/// SetCulture again.
		/// </summary>
		public MainWindow()
		{
			
			SetCulture(Default.DefaultLanguage);
			InitializeComponent();
			SkinManager.SkinId = SkinId.Blue;
			InitLanguageMenu();
			InitTestLabelingMenu();

			// Transformers refers to the collection TreeEditor owns, so nodes TreeEditor adds or
			// removes appear here and in the tree bound to it.
			Transformers = TreeEditor.Transformers;
		}

		/// <summary>
		/// Установка локали
		/// </summary>
		private void SetCulture(string culture)
		{
			// Resources.Culture is set only for a non-empty name, and it selects which resource
			// strings are looked up. In both branches the WPF Language default is taken from the
			// thread's CultureInfo.CurrentCulture, which Resources.Culture does not change. An
			// unknown culture name or a second metadata override throws and is reported in a
			// message box.
			try
			{
				if (!string.IsNullOrEmpty(culture))
				{
					Properties.Resources.Culture = new System.Globalization.CultureInfo(culture);
					FrameworkElement.LanguageProperty.OverrideMetadata(
						typeof(FrameworkElement),
						new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
				}
				else
				{
					FrameworkElement.LanguageProperty.OverrideMetadata(
						typeof(FrameworkElement),
						new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Инициализация меню языков
		/// </summary>
		private void InitLanguageMenu()
		{
			// Builds one checkable item per entry of languages, in that order; an exception leaves
			// the menu with the items added so far and is not reported.
			try
			{
				foreach (var lang in languages)
				{
					// NativeName makes each language appear in its own language, for example
					// "русский" for "ru".
					var culture = new System.Globalization.CultureInfo(lang);
					var itm = new MenuItem
					{
						Header = culture.NativeName,
						Tag = lang,
						IsCheckable = true
					};
					// The saved language is only highlighted, not checked, so clicking it still
					// raises Checked and restarts the application.
					if (lang == Default.DefaultLanguage)
					{
						itm.Foreground = Brushes.DarkBlue;
					}
					var img = new Image();
					ImageSourceConverter imgConverter = new ImageSourceConverter();
					// Chooses a flag image by language code; a code with no case here leaves the
					// Image without a source.
					switch (lang)
					{
						case "en":
							img.Source = (ImageSource)imgConverter.ConvertFromString("pack://application:,,,/Images/en_flg.png");
							break;
						case "ru":
							img.Source = (ImageSource)imgConverter.ConvertFromString("pack://application:,,,/Images/ru_flg.png");
							break;
						case "zh":
						case "zh-Hant":
							img.Source = (ImageSource)imgConverter.ConvertFromString("pack://application:,,,/Images/zh_flg.png");
							break;
					}
					itm.Icon = img;
					itm.Checked += MILang_Checked;
					miLang.Items.Add(itm);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Tag carries the enum value that MILabeling_Checked saves. IsChecked is set before the
		/// Checked handler is attached, so marking the saved scheme at startup does not call
		/// MILabeling_Checked or write the settings.
		/// </summary>
		private MenuItem InitTestLabelingMenuItem(TestNameTypeIndex id, string name)
		{
			var itm = new MenuItem { Header = name, Tag = id, IsCheckable = true, };
			if ((int)id == Default.DefaultLabeling)
			{
				itm.Foreground = Brushes.DarkBlue;
				itm.IsChecked = true;
			}
			itm.Checked += MILabeling_Checked;
			return itm;
		}

		/// <summary>
		/// Инициализация меню маркировки испытаний
		/// </summary>
		private void InitTestLabelingMenu()
		{
			// The three items act as one radio group through MILabeling_Checked; their order here
			// is the menu order.
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.IEC_CIGRE, "IEC"));
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.VDE_CIGRE, "VDE"));
			miTestLabeling.Items.Add(InitTestLabelingMenuItem(TestNameTypeIndex.IEEE, "IEEE"));
		}

		/// <summary>
		/// Walks the two top levels of the tree (transformers and their tests) and records each
		/// node's isExpanded under its Name, then serializes the map and saves settings. Building
		/// and saving have separate try blocks, so a failure while walking still saves whatever was
		/// gathered.
		/// </summary>
		private void SaveToDictionary()
		{
			try
			{
				// A fresh map means nodes removed since the last save leave no entries behind.
				dataTreeStateDict = new Dictionary<string, bool>();
				for (int i = 0; i < dataTree.Items.Count; i++)
				{
					// A transformer whose name is already recorded is skipped together with all
					// its tests.
					if (!dataTreeStateDict.ContainsKey((dataTree.Items[i] as Transformer).Name))
					{
						dataTreeStateDict.Add((dataTree.Items[i] as Transformer).Name, (dataTree.Items[i] as Transformer).isExpanded);
						if ((dataTree.Items[i] as Transformer).Members != null && (dataTree.Items[i] as Transformer).Members.Count > 0)
						{
							for (int j = 0; j < (dataTree.Items[i] as Transformer).Members.Count; j++)
							{
								if (!dataTreeStateDict.ContainsKey((dataTree.Items[i] as Transformer).Members[j].Name))
								{
									dataTreeStateDict.Add((dataTree.Items[i] as Transformer).Members[j].Name, (dataTree.Items[i] as Transformer).Members[j].isExpanded);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Build tree " + e.Message, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			try
			{
				string dictionaryString = String.Empty;
				// The result is a flat JSON object such as {"T1":true,"Test A":false}.
				dictionaryString = JsonConvert.SerializeObject(dataTreeStateDict);
				Default.TreeViewSettings = dictionaryString;
				Default.Save();
			}
			catch (Exception e)
			{
				MessageBox.Show("JSON export " + e.Message, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Applies saved expansion flags to nodes whose Name has an entry; nodes without one keep
		/// their current state. Exceptions are not caught here and reach the catch in LoadTree.
		/// </summary>
		private void RestoreFromDictionary()
		{
			dataTreeStateDict.Clear();
			// A null result, when the setting holds no JSON object, skips the restore.
			dataTreeStateDict = JsonConvert.DeserializeObject<Dictionary<string, bool>>(Default.TreeViewSettings);
			if (dataTreeStateDict != null)
			{
				for (int i = 0; i < dataTree.Items.Count; i++)
				{
					if (dataTreeStateDict.ContainsKey((dataTree.Items[i] as Transformer).Name))
					{
						(dataTree.Items[i] as Transformer).isExpanded = dataTreeStateDict[(dataTree.Items[i] as Transformer).Name];
					}
					if ((dataTree.Items[i] as Transformer).Members != null && (dataTree.Items[i] as Transformer).Members.Count > 0)
					{
						for (int j = 0; j < (dataTree.Items[i] as Transformer).Members.Count; j++)
						{
							if (dataTreeStateDict.ContainsKey((dataTree.Items[i] as Transformer).Members[j].Name))
							{
								(dataTree.Items[i] as Transformer).Members[j].isExpanded = dataTreeStateDict[(dataTree.Items[i] as Transformer).Members[j].Name];
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Загрузка дерева
		/// </summary>
		private void LoadTree()
		{
			// Runs on a thread-pool task, but all the work is marshalled back to the UI thread
			// because it touches the tree and the busy indicator; the worker only waits for it.
			// The indicator is cleared on both the success and the error path.
			this.Dispatcher.Invoke(() =>
			  {
				  try
				  {
					  TreeEditor.LoadTree();
					  simpleIndicator.IsBusy = false;
					  // Expansion can be restored only after TreeEditor.LoadTree has created the
					  // items.
					  RestoreFromDictionary();
				  }
				  catch (Exception ex)
				  {
					  simpleIndicator.IsBusy = false;
					  MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
				  }
			  });
		}

		/// <summary>
		/// Перезагрузка дерева данных
		/// </summary>
		private void ReloadTree()
		{
			// Returns at once; the tree fills later when LoadTree's dispatched work runs, and the
			// busy indicator shows until then.
			vctrlData.Close();
			simpleIndicator.IsBusy = true;
			Task.Factory.StartNew(LoadTree);
		}

		/// <summary>
		/// Перезапуск приложения
		/// </summary>
		private void RestartApp()
		{
			// Starts a new process from the application's own executable and then shuts this one
			// down; MILang_Checked uses this because the culture is applied only in the
			// constructor.
			Process.Start(Application.ResourceAssembly.Location);
			Application.Current.Shutdown();
		}

		#region Обновление UI

		private delegate void UpdateStateInvoker(string value, string desc);
		private void ShowState(string value, string desc)
		{
			// ShowState is called from worker threads such as ReadData; off the UI thread it
			// re-invokes itself synchronously through the dispatcher at Background priority. An
			// empty or null desc leaves tbInfo without a tooltip.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateStateInvoker(ShowState), value, new object[] { desc });
				return;
			}
			tbInfo.Text = value;
			if (desc == string.Empty)
			{
				tbInfo.ToolTip = null;
				return;
			}
			tbInfo.ToolTip = desc;
		}

		private delegate void UpdateStatusInvoker(string value);
		private void ShowStatus(string value)
		{
			// Writes the device line (tbDeviceInfo), marshalling to the UI thread the same way as
			// ShowState.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateStatusInvoker(ShowStatus), value);
				return;
			}
			tbDeviceInfo.Text = value;
		}

		private delegate void UpdateChartInvoker();

		/// <summary>
		/// Redraws the chart with lastMeasure alone; ReadData calls it after each successful read
		/// so the curve grows while the measurement runs.
		/// </summary>
		private void UpdateChart()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(DispatcherPriority.Background, new UpdateChartInvoker(UpdateChart));
				return;
			}
			vctrlData.ClearData();
			vctrlData.AddData(lastMeasure);
		}

		#endregion

		/// <summary>
		/// Called by UpdateConnectionState when no device object exists yet or the connected device
		/// reports a different type.
		/// </summary>
		private VelnezoDevice CreateNewDevice(VelnezoDevices deviceType)
		{
			switch (deviceType)
			{
				case VelnezoDevices.VelneZo7:
					return new VelneZo7Device(deviceType);
				// Any type other than VelneZo7 gets the VelneZo6 implementation.
				case VelnezoDevices.VelneZo6:
				default:
					return new VelneZo6Device(deviceType);
			}
		}

		/// <summary>
		/// Maps the name reported by the device to the VelnezoDevices enum name. ConvertDeviceType
		/// maps it back for display. Unknown names pass through unchanged.
		/// </summary>
		private string ParseDeviceType(string deviceType)
		{
			// For example "VelneZo-LF" becomes "VelneZo7", which Enum.TryParse in
			// CheckDeviceConnectionTask then accepts as VelnezoDevices.VelneZo7.
			switch (deviceType)
			{
				case "VelneZo-SFRA": return "VelneZo6";
				case "VelneZo-LF": return "VelneZo7";
				default:
					return deviceType;
			}
		}

		/// <summary>
		/// Inverse of ParseDeviceType; UpdateDeviceInfoTask uses it to show "VelneZo6" as
		/// "VelneZo-SFRA" in the device line.
		/// </summary>
		private string ConvertDeviceType(string deviceType)
		{
			switch (deviceType)
			{
				case "VelneZo6": return "VelneZo-SFRA";
				case "VelneZo7": return "VelneZo-LF";
				default:
					return deviceType;
			}
		}

		#region Работа с измерениями

		/// <summary>
		/// Чтение данных
		/// </summary>
		private void ReadData()
		{
			// Runs on a worker thread. Each pass sends a stop or refreshes the device line, checks
			// for completion, reads the state text and then one block of data. With ReadTimeout of
			// 1200 a pass that is not yet finished sleeps 100 + 100 + 100 + 1200 = 1500 ms. Counts
			// consecutive failed passes; a successful read resets it.
			int errorCounter = 0;
			try
			{
				bool isMeasFinished = false;
				string st = string.Empty;
				string desc = string.Empty;
				while (!isMeasFinished)
				{
					object measValue;
					try
					{
						// While a stop is pending, StopMeasurement is sent on every pass until the
						// device reports that it has finished.
						if (needStopMeasure)
						{
							velnezoDevice.StopMeasurement();
						}
						else
						{
							// Besides the battery, this may sleep StartTimeout up to three times
							// when the device does not answer.
							UpdateDeviceInfoTask();

							if (DeviceInfo.IsInfoValid)
							{
								ShowStatus(DeviceInfo.DeviceState);
							}
							else
							{
								ShowStatus(DeviceInfo.ConnectionState);
							}
						}

						Thread.Sleep(velnezoDevice.ReadTimeout / 12);
						// Even after completion is reported, the same pass still reads data once
						// more, so the last block is collected before the loop ends.
						isMeasFinished = velnezoDevice.MeasureIsFinished(false);

						Thread.Sleep(velnezoDevice.ReadTimeout / 12);

						if (isMeasFinished)
						{
							if (needStopMeasure)
							{
								// The flag is cleared only here, so a later measurement starts
								// with no pending stop.
								needStopMeasure = false;
								st = MeasureStopped;
							}
							else
							{
								st = MeasureEnded;
							}
						}
						else
						{
							st = velnezoDevice.ReadState();
							Thread.Sleep(velnezoDevice.ReadTimeout / 12);
						}

						// An empty state is not stored, so UpdateMeasureTimerTick keeps showing
						// the previous text.
						if (st != string.Empty)
						{
							DeviceInfo.StrMeasState = st;
						}

						measValue = velnezoDevice.ReadMeasure(lastMeasure);

						Thread.Sleep(velnezoDevice.ReadTimeout);
					}
					catch
					{
						// Any exception from the device calls in this pass counts as one failure.
						measValue = null;

						errorCounter++;
					}

					// A null value without an exception neither resets nor advances errorCounter.
					if (measValue != null)
					{
						// VelneZo7 results get Tenv and Hm from the settings before being merged
						// into the measurement.
						if (DeviceInfo.VelnezoDevice == VelnezoDevices.VelneZo7 && measValue as Velnezo7Measure != null)
						{
							(measValue as Velnezo7Measure).header.Tenv = Default.StgTenv;
							(measValue as Velnezo7Measure).header.Hm = Default.StgHm;
						}
						// Merges the new block into the measurement being filled, and the chart is
						// redrawn from it.
						lastMeasure.UpdateData(measValue);
						errorCounter = 0;
						UpdateChart();
					}

					// More than 10 means 11 failed passes in a row end the loop.
					if (errorCounter > 10)
					{
						isMeasFinished = true;
					}
				}

				// Clearing the state makes UpdateMeasureTimerTick fall back to the text already in
				// tbInfo.
				DeviceInfo.StrMeasState = string.Empty;
				if (errorCounter > 10)
				{
					st = ErrorConnection;
					ShowState(st, desc.TrimEnd('\n'));
					MessageBox.Show(st + " " + W_CheckDeviceConnection + W_TryDownloadLastMeas, Attention, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				else
				{
					// The final text is the end or stop status plus either an errors label, with
					// the list in the tooltip, or the elapsed time; errors "E1" and "E2" give the
					// tooltip "E1\nE2" after TrimEnd.
					var LstrErrors = velnezoDevice.GetListErrors();
					if (LstrErrors.Count > 0)
					{
						st += " " + MeasureErrors;
						foreach (var currStr in LstrErrors)
						{
							desc += currStr + "\n";
						}
					}
					else
					{
						st += " " + DeviceInfo.StrMeasTime;
					}
					ShowState(st, desc.TrimEnd('\n'));
				}

				// Only a measurement that received data is saved through TreeEditor.
				if (lastMeasure != null && lastMeasure.Data != null)
				{
					TreeEditor.SaveVelnezoMeasure(lastMeasure);
				}
			}
			catch (Exception e)
			{
				// An exception outside the per-pass handling shows ReadingBreak with the message
				// as tooltip and removes the measurement from the tree.
				ShowState(ReadingBreak, e.Message);
				if (lastMeasure != null)
				{
					TreeEditor.DeleteMeasure(lastMeasure);
				}
			}
		}

		/// <summary>
		/// Выполнение измерения
		/// </summary>
		private void StartMeasure(bool isNewSettings, double startFr, double stopFr, ushort pd, double volt, ushort options)
		{
			// Runs on a worker thread and reports only through DeviceInfo.StartMeasResult. Makes
			// up to 20 attempts and sleeps StartTimeout / 10 after each refusal or exception; with
			// StartTimeout 5000 that is 500 ms between attempts, about 10 s in all.
			DeviceInfo.StartMeasResult = false;
			int i = 0;
			while (i < 20)
			{
				try
				{
					if (isNewSettings)
					{
						DeviceInfo.StartMeasResult = velnezoDevice.StartMeasure(startFr, stopFr, pd, volt, options);
					}
					else
					{
						// A repeat ignores the frequency, pd, voltage and options arguments and
						// uses the device's previous settings.
						DeviceInfo.StartMeasResult = velnezoDevice.RepeatMeasure();
					}

					if (!DeviceInfo.StartMeasResult)
					{
						Thread.Sleep(velnezoDevice.StartTimeout / 10);
						i++;
					}
					else
					{
						break;
					}
				}
				catch (Exception e)
				{
					// The busy case is recognised by the resource text in the exception message.
					// The question box goes through the dispatcher because this runs off the UI
					// thread, and the loop ends whatever the answer, leaving StartMeasResult
					// false.
					if (e.Message.Contains(DeviceInMeasure))
					{
						MessageBoxResult resBox = this.Dispatcher.Invoke(() =>
						{
							return MessageBox.Show(DeviceInMeasure + Q_StopMeasure, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
						});

						
						if (resBox == MessageBoxResult.Yes)
						{
							velnezoDevice.StopMeasurement();
							ShowState(MeasureStopped, string.Empty);
						}
						break;
					}
					else
					{
						Thread.Sleep(velnezoDevice.StartTimeout / 10);
						i++;
						DeviceInfo.StartMeasResult = false;
					}
				}
			}
		}

		/// <summary>
		/// Compares the connected device's type with the type the test's template was made for;
		/// both measurement paths refuse on a mismatch.
		/// </summary>
		private bool CheckDataTypeAndMeasureType(VelnezoDevices deviceType, VelnezoDevices measureType)
		{
			return deviceType == measureType;
		}

		/// <summary>
		/// Запуск измерения
		/// </summary>
		private async void StartMeasureAsync(bool isNewSettings, TransTest test)
		{
			// A non-null lastMeasure means a measurement or download is still running, so a second
			// one is refused.
			if (lastMeasure != null)
			{
				MessageBox.Show(W_NeedStopMeasure);
				return;
			}

			// Tests without a template cannot give the device type needed for the check below, so
			// they are rejected before any device access.
			if(test.TestTemplate == null)
			{
				MessageBox.Show("Выбранная измерительная схема имеет старый формат, пожалуйста создайте новую измерительную схему и повторите измерение", Attention, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			try
			{
				// Disabling btnShow also makes updateDeviceinfoTimerTick skip polling until the
				// finally block enables it again.
				btnShow.IsEnabled = false;

				vctrlData.ClearData();

				// Defaults for a VelneZo6 sweep. They are replaced below for VelneZo7 and by the
				// settings dialog for a new measurement.
				double startFr = 20;
				double stopFr = 20000000;
				ushort pd = 100;
				double volt = 10;
				ushort options = 0;

				// A null desc leaves the status line without a tooltip.
				ShowState(Connecting, null);

				// Connection checking runs on a worker thread; UpdateConnectionState must follow
				// on the UI thread, because it may replace velnezoDevice for the type just read.
				await Task.Run(() => CheckDeviceConnectionTask());

				UpdateConnectionState();

				if (DeviceInfo.IsInfoValid)
				{
					switch (velnezoDevice.DataType)
					{
						case DataType.VelneZo6:
							if (!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(W_MeasureToVelnezo6ButVelnezo7, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
								// The exception carries the message on to the catch block below,
								// which shows it and clears the status line.
								throw new Exception(W_MeasureToVelnezo6ButVelnezo7);
							}
							break;
						case DataType.VelneZo7:
							if (!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(W_MeasureToVelnezo7ButVelnezo6, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
								throw new Exception(W_MeasureToVelnezo7ButVelnezo6);
							}

							// The VelneZo7 default sweep runs from 1000 down to 0.0001, so startFr
							// is greater than stopFr here.
							startFr = 1000;
							stopFr = 0.0001;
							pd = 5;
							volt = 10;
							options = 0;
							break;
					}

					if (isNewSettings)
					{
						// Cancelling the dialog returns here; the finally block still clears
						// lastMeasure and enables btnShow.
						var settingsWindow = new MeasureSettingsWindow(velnezoDevice.DataType);
						settingsWindow.Owner = this;
						bool? dialogResult = settingsWindow.ShowDialog();
						if (dialogResult == true)
						{
							startFr = settingsWindow.StartFreq;
							stopFr = settingsWindow.StoptFreq;
							pd = settingsWindow.PD;
							volt = settingsWindow.Voltage;
							options = settingsWindow.Options;
						}
						else
						{
							ShowState(String.Empty, null);
							return;
						}
					}

					// isNewSettings selects a new start with these values or a repeat of the
					// device's previous settings inside StartMeasure.
					await Task.Run(() => StartMeasure(isNewSettings, startFr, stopFr, pd, volt, options));

					if (DeviceInfo.StartMeasResult)
					{
						needStopMeasure = false;
						// The measurement is created and added to the test before reading, and
						// lastMeasure is what ReadData fills and what MIStopMeasure_Click checks.
						Measurement newMeas = new Measurement(DateTime.Now, velnezoDevice.DataType);
						lastMeasure = newMeas;
						TreeEditor.AddMeasure(test, newMeas);

						// The elapsed counter restarts at zero, and the one-second timer runs only
						// for the duration of ReadData.
						DeviceInfo.TimeFromMeasStart = 0;
						MeasureUpdTimer.Start();
						await Task.Run(() => ReadData());
						MeasureUpdTimer.Stop();

					}
					else
					{
						ShowState(MeasureNotStarted, string.Empty);
					}
				}
				else
				{
					ShowState(MeasureNotStarted, string.Empty);
				}
			}
			catch (Exception e)
			{
				// Here the question is shown directly, since this code runs on the UI thread.
				if (e.Message.Contains(DeviceInMeasure))
				{
					var resBox = MessageBox.Show(DeviceInMeasure + Q_StopMeasure, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (resBox == MessageBoxResult.Yes)
					{
						velnezoDevice.StopMeasurement();
						ShowState(MeasureStopped, string.Empty);
					}
				}
				else
				{
					MessageBox.Show(e.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(string.Empty, string.Empty);
				}
			}
			finally
			{
				// Clearing lastMeasure in all cases is what allows the next measurement or
				// download to start.
				lastMeasure = null;
				btnShow.IsEnabled = true;
			}
		}

		/// <summary>
		/// Скачать последнее измерение с прибора
		/// </summary>
		private async void DownloadMeasureAsync(TransTest test)
		{
			// Follows the same connection and device-type checks as StartMeasureAsync but sends no
			// start command; ReadData collects whatever the device currently holds into a new
			// measurement. Afterwards the test's other measurements are compared with the new one
			// to remove duplicates.
			if (lastMeasure != null)
			{
				MessageBox.Show(W_NeedStopMeasure);
				return;
			}

			try
			{
				btnShow.IsEnabled = false;
				vctrlData.ClearData();

				ShowState(Connecting, null);

				await Task.Run(() => CheckDeviceConnectionTask());

				UpdateConnectionState();

				if (DeviceInfo.IsInfoValid)
				{
					switch (velnezoDevice.DataType)
					{
						case DataType.VelneZo6:
							if (!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(W_MeasureToVelnezo6ButVelnezo7, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
								ShowState(String.Empty, null);
								throw new Exception(W_MeasureToVelnezo6ButVelnezo7);
							}
							break;
						case DataType.VelneZo7:
							if (!CheckDataTypeAndMeasureType(velnezoDevice.DeviceType, test.TestTemplate.DeviceType))
							{
								MessageBox.Show(W_MeasureToVelnezo7ButVelnezo6, Attention, MessageBoxButton.OK, MessageBoxImage.Error);
								ShowState(String.Empty, null);
								throw new Exception(W_MeasureToVelnezo7ButVelnezo6);
							}
							break;
					}

					needStopMeasure = false;
					Measurement newMeas = new Measurement(DateTime.Now, velnezoDevice.DataType);
					lastMeasure = newMeas;
					TreeEditor.AddMeasure(test, lastMeasure);

					DeviceInfo.TimeFromMeasStart = 0;
					MeasureUpdTimer.Start();
					await Task.Run(() => ReadData());
					MeasureUpdTimer.Stop();

					// lastMeasure is still set here because the finally block has not run yet.
					if (lastMeasure.Data != null)
					{
						if (test.Members.Count > 0)
						{
							uint? headerDT = 0;
							if (lastMeasure.Type == DataType.VelneZo6 || lastMeasure.Type == DataType.VelneZo7)
							{
								// The DT value from the header of the new data is the key for
								// finding duplicates.
								headerDT = lastMeasure.Type == DataType.VelneZo6 ? (lastMeasure.Data as Velnezo6Measure).header.DT : (lastMeasure.Data as Velnezo7Measure).header.DT;
								// The scan restarts after every deletion because the Members
								// collection being enumerated has changed; it ends after a full
								// pass deletes nothing. A member that was declined can be asked
								// about again when a later deletion restarts the scan.
								while (true)
								{
									bool deleted = false;
									foreach (var item in test.Members)
									{
										if (item.Data != null)
										{
											// Each member is read with the header type of the new
											// measurement, and the new measurement itself is
											// skipped by the name check below.
											if ((lastMeasure.Type == DataType.VelneZo6 ? (item.Data as Velnezo6Measure).header.DT : (item.Data as Velnezo7Measure).header.DT) == headerDT)
											{
												if (item.Name != lastMeasure.Name)
												{
													if (MessageBox.Show("В дереве уже есть такое измерение " + item.Name + ", заменить его ?", Attention, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
													{
														TreeEditor.DeleteMeasure(item);
														deleted = true;
														break;
													}
												}
											}
										}
										else
										{
											// Members that hold no data are removed without
											// asking.
											TreeEditor.DeleteMeasure(item);
											deleted = true;
											break;
										}
									}
									if (!deleted)
									{
										break;
									}
								}

							}
						}
					}
				}
				else
				{
					ShowState(MeasureNotStarted, string.Empty);
				}
			}
			catch (Exception e)
			{
				if (e.Message.Contains(DeviceInMeasure))
				{
					if (MessageBox.Show(DeviceInMeasure + Q_StopMeasure, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						velnezoDevice.StopMeasurement();
						ShowState(MeasureStopped, string.Empty);
					}
				}
				else
				{
					MessageBox.Show(e.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
					ShowState(string.Empty, string.Empty);
				}
			}
			finally
			{
				lastMeasure = null;
				btnShow.IsEnabled = true;
			}
		}

		private void SortMeasure()
		{
		}
		#endregion

		/// <summary>
		/// Сохранение данных о тесте
		/// </summary>
		private void TestSaveXmlFile()
		{
			// Writes all transformer templates to the chosen XML file; "TestFileName" is only the
			// name proposed in the dialog.
			try
			{
				string strFilter = "(*.xml)|*.xml";
				SaveFileDialog saveFileDialog = new SaveFileDialog
				{
					Filter = strFilter
				};
				string fileName = "TestFileName";

				saveFileDialog.FileName = fileName;
				if (saveFileDialog.ShowDialog() == true)
				{
					ConverterTransXML.ExportXML(saveFileDialog.FileName, TemplateEditor.TransTemplates);
				}

			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Settings.Upgrade copies user settings from a previous installed version once;
			// clearing the flag and saving prevents a repeat on later starts.
			if (Default.UpgradeRequired)
			{
				Default.Upgrade();
				Default.UpgradeRequired = false;
				Default.Save();
			}

			// Templates and frequency settings are loaded before the tree reload starts.
			TemplateEditor.LoadFromFileDefTemplates();
			TemplateEditor.LoadFromFile();
			TemplateEditor.AddOldTransTemplateSupport();
			FreqSettingsEditor.LoadFromFile();

			//Заполнение дерева
			ReloadTree();

			deviceInfoUpdtimer.Tick += new EventHandler(updateDeviceinfoTimerTick);
			deviceInfoUpdtimer.Interval = new TimeSpan(0, 0, 5);
			deviceInfoUpdtimer.Start();
			// Calling the handler at once fills the device line without waiting for the first
			// five-second tick.
			updateDeviceinfoTimerTick(sender, e);

			MeasureUpdTimer.Tick += new EventHandler(UpdateMeasureTimerTick);
			// Only configured here; the measurement methods start and stop this timer.
			MeasureUpdTimer.Interval = new TimeSpan(0, 0, 1);
		}

		private void CheckDeviceConnectionTask()
		{
			// Runs on a worker thread. Three empty replies end the loop without an exception and
			// without changing IsInfoValid.
			int numofCon = 0;

			// Up to three attempts to read the device type. Only a type that parses to
			// VelnezoDevices counts as connected.
			while (numofCon < 3)
			{
				try
				{
					string strDeviceType = DeviceConnection.ReadDeviceType();
					if (strDeviceType != string.Empty)
					{
						// The reported name is mapped first, so "VelneZo-SFRA" parses as
						// VelnezoDevices.VelneZo6; any other name fails TryParse and counts as an
						// attempt.
						DeviceInfo.DeviceType = ParseDeviceType(strDeviceType);
						VelnezoDevices velnezoDevice = VelnezoDevices.VelneZo6;
						if (Enum.TryParse(DeviceInfo.DeviceType, out velnezoDevice))
						{
							DeviceInfo.VelnezoDevice = velnezoDevice;
							DeviceInfo.IsInfoValid = true;
							break;
						}
						else
						{
							DeviceInfo.ConnectionState = W_DeviceIsNotConnected;
							DeviceInfo.IsInfoValid = false;
							numofCon++;
						}
					}
					else
					{
						numofCon++;
					}
				}
				catch (Exception e)
				{
					numofCon++;
					DeviceInfo.IsInfoValid = false;

					// A closed port is reported at once with a USB message rather than being
					// retried.
					if (e.Source == "Modbus" && e.Message.Contains("Port not open"))
					{
						throw new Exception(W_UsbPortNotOpen);
					}
					else
					{
						if (numofCon >= 3)
						{
							// Other errors are retried, and the third one is rethrown with only
							// its message kept.
							throw new Exception(e.Message);
						}
					}

				}
				finally
				{
					if (numofCon >= 3)
					{
						DeviceInfo.ConnectionState = W_DeviceIsNotConnected;
					}
				}
			}
		}

		private void UpdateDeviceInfoTask()
		{
			// Up to three attempts, sleeping StartTimeout after each failure; IsInfoValid tells
			// the caller whether one of them succeeded.
			int j = 0;
			while (j < 3)
			{
				try
				{
					DeviceInfo.VelnezoBattery = velnezoDevice.GetBatteryInfo();
					DeviceInfo.ChrgLvl = DeviceInfo.VelnezoBattery.Value.ToString();
					string dt = ConvertDeviceType(DeviceInfo.DeviceType);

					// An empty device type gives the generic label "VelneZo".
					if (dt == string.Empty)
					{
						dt = "VelneZo";
					}

					// With an invalid battery reading DeviceState is left as it was, yet the
					// attempt still counts as a success. Otherwise, for example, a device of type
					// "VelneZo6" at 80 % and not charging shows "VelneZo-SFRA (80%)".
					if (!DeviceInfo.VelnezoBattery.IsInvalid)
					{
						if (DeviceInfo.VelnezoBattery.IsCharging)
						{
							DeviceInfo.DeviceState = dt + " (" + Charging + ")";
						}
						else if (DeviceInfo.VelnezoBattery.IsCharged)
						{
							DeviceInfo.DeviceState = dt + " (" + Charged + ")";
						}
						else
						{
							DeviceInfo.DeviceState = dt + " (" + DeviceInfo.ChrgLvl + "%)";
						}

						if (DeviceInfo.VelnezoBattery.IsError)
						{
							DeviceInfo.DeviceState += " Power unit error;";
						}
					}
					DeviceInfo.IsInfoValid = true;
					break;
				}
				catch
				{
					DeviceInfo.IsInfoValid = false;
					j++;
					Thread.Sleep(velnezoDevice.StartTimeout);
				}
			}

			if (j >= 3)
			{
				DeviceInfo.ConnectionState = W_DeviceIsNotConnected;
			}
		}

		private void UpdateConnectionState()
		{
			// Runs on the UI thread after each connection check. The device object is kept across
			// polls and is recreated only when its DeviceTypeStr differs from the type just read;
			// while the information is invalid, only the status line changes.
			if (DeviceInfo.IsInfoValid)
			{
				if (velnezoDevice != null)
				{
					if (velnezoDevice.DeviceTypeStr != DeviceInfo.DeviceType)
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
				ShowStatus(DeviceInfo.ConnectionState);
			}

		}

		#region Обновление данных о приборе

		/// <summary>
		/// Обновление индикации времени измерения
		/// </summary>
		private void UpdateMeasureTimerTick(object sender, EventArgs e)
		{
			// Runs on the UI thread every second during a measurement. The counter feeds
			// DeviceInfo.StrMeasTime, which is appended to the state text that ReadData stored, or
			// to a stopping message while a stop is pending.
			DeviceInfo.TimeFromMeasStart++;

			if ((string.Empty != DeviceInfo.StrMeasState))
			{
				if (needStopMeasure)
				{
					ShowState(StoppingMeasure + DeviceInfo.StrMeasTime, null);
				}
				else
				{
					ShowState(DeviceInfo.StrMeasState + " " + DeviceInfo.StrMeasTime, null);
				}
			}
			else
			{
				string val = tbInfo.Text;
				if (val != string.Empty)
				{
					// Without stored state, the first word of the current text is kept and the
					// time replaced, so "A 12" becomes "A" followed by the new time.
					int spaceIndex = val.IndexOf(" ");
					if (spaceIndex >= 0)
					{
						val = val.Remove(spaceIndex);
					}
					ShowState(val + " " + DeviceInfo.StrMeasTime, null);
				}
				else
				{
					ShowState(Measure + " " + DeviceInfo.StrMeasTime, null);
				}
			}
		}

		/// <summary>
		/// Обновление данных об устройстве
		/// </summary>
		private async void updateDeviceinfoTimerTick(object sender, EventArgs e)
		{
			// Stopping first keeps the timer from firing again while the awaited calls run; it is
			// restarted at the end, also after an exception.
			deviceInfoUpdtimer.Stop();
			try
			{
				// A disabled btnShow means a measurement or download is running, and ReadData
				// refreshes the device line itself, so polling is skipped.
				if (btnShow.IsEnabled)
				{
					await Task.Run(() => CheckDeviceConnectionTask());

					UpdateConnectionState();

					if (velnezoDevice != null)
					{
						await Task.Run(() => UpdateDeviceInfoTask());

						if (DeviceInfo.IsInfoValid)
						{
							ShowStatus(DeviceInfo.DeviceState);
						}
						else
						{
							ShowStatus(DeviceInfo.ConnectionState);
						}
					}
				}

			}
			catch
			{
				// Errors, including the USB port message, are shown only as the stored connection
				// state.
				ShowStatus(DeviceInfo.ConnectionState);
			}

			deviceInfoUpdtimer.Start();
		}
		#endregion

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Templates, frequency settings and tree expansion state are saved on every close,
			// including the close that follows RestartApp.
			TemplateEditor.SaveToFile();
			FreqSettingsEditor.SaveToFile();
			SaveToDictionary();
		}

		#region Меню

		/// <summary>
		/// Создание архива в формате zip
		/// </summary>
		private async void MICreateArchive_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The proposed archive name is the current time, replaced by the transformer or
				// test name when the menu item belongs to one; other items keep the time-based
				// name.
				string fileName = Saver.MakeValidFileName(DateTime.Now.ToString());
				object item = (sender as MenuItem).DataContext;

				var d = item as Transformer;

				if (d != null)
				{
					fileName = Saver.MakeValidFileName(d.Name);
				}
				else
				{
					var t = item as TransTest;

					if (t != null)
					{
						fileName = Saver.MakeValidFileName(t.Name);
					}
				}

				SaveFileDialog dialog = new SaveFileDialog
				{
					DefaultExt = ".zip",
					FileName = fileName,
					Filter = "ZIP (.zip)|*.zip"
				};

				if (dialog.ShowDialog() == true)
				{
					simpleIndicator.IsBusy = true;
					// The archiver receives the destination path and the tree item to pack as one
					// tuple.
					var args = new Tuple<string, object>(dialog.FileName, item);

					await Task.Run(() => Archiver.CreateArchiveAsync(args));
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				// Runs even when the dialog is cancelled, so the busy indicator never stays on.
				simpleIndicator.IsBusy = false;
			}
		}

		/// <summary>
		/// Загрузка архива
		/// </summary>
		private async void MIImportArchive_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
				{
					DefaultExt = ".zip",
					Filter = "ZIP (.zip)|*.zip",
				};

				if (dialog.ShowDialog() == true)
				{
					simpleIndicator.IsBusy = true;
					bool unZipRes = await Task.Run(() => Archiver.UnzipArchiveAsync(dialog.FileName));
					// The tree is reloaded only when the archive was unpacked successfully.
					if (unZipRes)
					{
						ReloadTree();
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			finally
			{
				simpleIndicator.IsBusy = false;
			}
		}

		/// <summary>
		/// Выход
		/// </summary>
		private void MIExit_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Установка видимости фазового графика
		/// </summary>
		private void MIShowPhase_Checked(object sender, RoutedEventArgs e)
		{
			// One handler serves both Checked and Unchecked; the routed event's name decides the
			// visibility.
			vctrlData.ChartPhaseVisible = (e.RoutedEvent.Name == "Checked") ? true : false;
		}

		/// <summary>
		/// Установка видимости графика импедансов
		/// </summary>
		private void MIShowImp_Checked(object sender, RoutedEventArgs e)
		{
			vctrlData.ChartImpVisible = (e.RoutedEvent.Name == "Checked") ? true : false;
		}

		/// <summary>
		/// Открытие настроек
		/// </summary>
		private void MIOpenSettings_Click(object sender, RoutedEventArgs e)
		{
			// The tree is reloaded only when the settings dialog changed the working directory.
			string prevWorkDir = Default.WorkingDirectory;
			var wnd = new AppSettingsWnd();

			wnd.ShowDialog();

			if (prevWorkDir != Default.WorkingDirectory)
			{
				ReloadTree();
			}
		}

		private void MIFindInstrument_Click(object sender, RoutedEventArgs e)
		{
			var win = new DeviceInfoWindow();
			// Polling is paused while the instrument dialog is open and resumed when it closes.
			deviceInfoUpdtimer.Stop();
			win.ShowDialog();
			deviceInfoUpdtimer.Start();
		}

		#region Настройки

		/// <summary>
		/// Выбор схемы маркировки испытаний
		/// </summary>
		private void MILabeling_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is MenuItem item)
				{
					item.Foreground = Brushes.DarkBlue;
					// Acts as a radio group: the other items are unchecked and recoloured.
					// Unchecking them does not raise Checked, so this handler does not run again
					// for them.
					foreach (var mi in miTestLabeling.Items.OfType<MenuItem>().Where(m => m != item))
					{
						mi.IsChecked = false;
						mi.Foreground = Brushes.Black;
					}
					// Tag holds the enum value set in InitTestLabelingMenuItem; it is saved as an
					// int.
					Default.DefaultLabeling = (int)item.Tag;
					Default.Save();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Диалог настроек расчета
		/// </summary>
		private void MIAnalysisSettings_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new CorrelationAnalysisWnd();
			wnd.ShowDialog();
		}

		/// <summary>
		/// Выбор языка
		/// </summary>
		private void MILang_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is MenuItem item)
				{
					foreach (var m in miLang.Items.OfType<MenuItem>().Where(m => m != item))
					{
						m.IsChecked = false;
					}
					Default.DefaultLanguage = item.Tag as string;
					Default.Save();
					// The new language takes effect only on the next start, so the application
					// restarts at once.
					RestartApp();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		#endregion

		/// <summary>
		/// Диалог о программе
		/// </summary>
		private void MIAbout_Click(object sender, RoutedEventArgs e)
		{
			var wnd = new AboutWindow();
			wnd.ShowDialog();
		}

		private void MITransEdit_Click(object sender, RoutedEventArgs e)
		{
			// Applies the edited fields only when the dialog is confirmed.
			var trans = ((MenuItem)sender).DataContext as Transformer;

			if (trans != null)
			{
				TransEditor transEditor = new TransEditor(TemplateEditor.TransTemplates, trans);

				if (transEditor.ShowDialog() == true)
				{
					if (trans.Name != transEditor.DisplayName)
					{
						// The rename goes through TreeEditor with both names while trans.Name
						// still holds the old one, and only then is the name on the object
						// replaced.
						TreeEditor.RenameTrans(trans.Name, transEditor.DisplayName);
					}
					trans.Name = transEditor.DisplayName;
					trans.Manufacturer = transEditor.Manufacturer;
					trans.SerialNo = transEditor.SerialNo;
					trans.Year = transEditor.Year;
					trans.Location = transEditor.Location;
					trans.TransType = transEditor.TransType;
					TreeEditor.SaveTransInfo(trans);
				}
			}
		}

		private void MIAddTest_Click(object sender, RoutedEventArgs e)
		{
			var trans = ((MenuItem)sender).DataContext as Transformer;

			// A transformer without a type cannot offer test schemes, so the user is asked to
			// choose one first.
			if(trans.TransType == null)
			{
				MessageBox.Show(W_SelectTransGroup);
				return;
			}

			TransTestEditor newTestEditor = new TransTestEditor(trans, DefaultLabeling);

			if (newTestEditor.ShowDialog() == true)
			{
				// One dialog can produce several tests, and each is added to the transformer.
				foreach (var test in newTestEditor.TransTest)
				{
					TreeEditor.AddTest(trans, test);
				}
			}
		}

		/// <summary>
		/// Начать измерение по установленным параметрам
		/// </summary>
		private void MIStartMeasure_Click(object sender, RoutedEventArgs e)
		{
			// true makes StartMeasureAsync show the settings dialog and start a new sweep.
			StartMeasureAsync(true, ((MenuItem)sender).DataContext as TransTest);
		}

		/// <summary>
		/// Повторить измерение по предыдущим настройкам
		/// </summary>
		private void MIRepeatMeasure_Click(object sender, RoutedEventArgs e)
		{
			// false skips the dialog and makes StartMeasure use RepeatMeasure.
			StartMeasureAsync(false, ((MenuItem)sender).DataContext as TransTest);
		}

		/// <summary>
		/// Остановить измерение
		/// </summary>
		private void MIStopMeasure_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With no measurement tracked by this window, the stop goes directly to the device
				// through the static communicator; otherwise only the flag is set, and the
				// ReadData loop sends the stop from its worker thread.
				if (lastMeasure == null)
				{
					VelneZo6Communicator.StopMeasurement();
				}
				else
				{
					needStopMeasure = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Экпорт в FRA
		/// </summary>
		private void MIExport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (((MenuItem)sender).DataContext is Measurement item)
				{
					// Only measurements other than VelneZo7 can be exported to XFRA.
					if (item.Type != DataType.VelneZo7)
					{
						string fileExtensions = "(*.xfra)|*.xfra";
						SaveFileDialog saveFileDialog = new SaveFileDialog
						{
							Filter = fileExtensions
						};
						if (saveFileDialog.ShowDialog() == true)
						{
							ConverterXFRA.Export(saveFileDialog.FileName, item);
						}
					}
					else
					{
						MessageBox.Show(W_CantExportVelnezo7Measure, Title, MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Экпорт в FRA формат XML
		/// </summary>
		private void MIExportXML_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var item = ((MenuItem)sender).DataContext as Measurement;

				if (item != null)
				{
					if (item.Type != DataType.VelneZo7)
					{
						string fileExtensions = "(*.xml)|*.xml";
						SaveFileDialog saveFileDialog = new SaveFileDialog
						{
							Filter = fileExtensions
						};

						// A measurement without an owner still gets a name; the null-conditional
						// operators leave the test parts empty.
						TransTest transTest = ((item as Measurement)?.Owner);
						string phasePosition = "NO";
						if (!String.IsNullOrEmpty(transTest?.TapPosition))
						{
							phasePosition = transTest?.TapPosition;
						}

						// The proposed name follows test_input_output_tap_yyyy-MM-dd_HHhmm, where
						// input and output are written in the current labeling scheme and the tap
						// is "NO" when the test has none.
						string fileName = transTest?.Name + "_"
												+ transTest?.TestTemplate?.InputToString(DefaultLabeling) + "_"
												+ transTest?.TestTemplate?.OutputToString(DefaultLabeling) + "_"
												+ phasePosition + "_"
												+ item.CreationTime.ToString("yyyy-MM-dd") + "_"
												+ item.CreationTime.ToString("HH") + "h" + item.CreationTime.ToString("mm");
						saveFileDialog.FileName = fileName;

						if (saveFileDialog.ShowDialog() == true)
						{
							ConverterIECFra.ExportXML(saveFileDialog.FileName, (Measurement)(sender as MenuItem).DataContext);
						}
					}
					else
					{
						MessageBox.Show(W_CantExportVelnezo7Measure, Title, MessageBoxButton.OK, MessageBoxImage.Information);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Импорт из формата FRA XML
		/// </summary>
		private void MIImportXML_Click(object sender, RoutedEventArgs e)
		{
			// Imports need a working directory to store files in, so the import stops before the
			// dialog when none is set.
			if (string.IsNullOrEmpty(Default.WorkingDirectory))
			{
				MessageBox.Show(W_SelectWorkingDir, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			// The DataContext decides where files go: into a test, into a transformer, or, for
			// none or the tree itself, into a selection window shown after all files are read.
			var item = (sender as FrameworkElement).DataContext;
			string fileExtensions = "(*.xml)|*.xml";
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Filter = fileExtensions,
				Multiselect = true
			};
			if (openFileDialog.ShowDialog() == true)
			{
				List<ResultXFRA> savedMeasures = new List<ResultXFRA>();
				for (int i = 0; i < openFileDialog.FileNames.Length; i++)
				{
					try
					{
						var currImport = ConverterIECFra.Import(openFileDialog.FileNames[i]);
						Measurement newMeasure = currImport.Measurement;

						savedMeasures.Add(currImport);

						// The file is attached to the chosen test as it is.
						if (item is TransTest test)
						{
							TreeEditor.AddMeasure(test, newMeasure);
							TreeEditor.ImportMeasureFile(openFileDialog.FileNames[i], newMeasure);
						}
						else if (item is Transformer trans)
						{
							// For a transformer, files are grouped into tests named by identifier
							// and short date, so files from one test day end up in the same test.
							var testName = currImport.Identifier + " " + currImport.TestTime.ToShortDateString();
							TransTest newMember;
							try
							{
								// First throws when no test has this name, and the catch then
								// creates and adds the test.
								newMember = trans.Members.First(arg => arg.Name == testName);

							}
							catch
							{
								newMember = new TransTest() { Name = testName, CreationTime = currImport.TestTime };
								TreeEditor.AddTest(trans, newMember);
							}

							TreeEditor.AddMeasure(newMember, currImport.Measurement);
							TreeEditor.ImportMeasureFile(currImport.FileName, currImport.Measurement);
						}
					}
					catch (Exception ex)
					{
						// A failing file is reported and skipped; the remaining files are still
						// imported.
						MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				// savedMeasures is filled for every target, but the selection window opens only
				// when no test or transformer was the target.
				if (item == null || item is System.Windows.Controls.TreeView)
				{
					if (savedMeasures.Count > 0)
					{
						var importedWnd = new SelectTransWnd(Transformers, savedMeasures);
						importedWnd.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		///	Импорт файлов FRA доступных форматов
		/// </summary>
		private void MIImport_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(Default.WorkingDirectory))
			{
				MessageBox.Show(W_SelectWorkingDir, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			var item = (sender as FrameworkElement).DataContext;
			// Accepts both XFRA and IEC XML files and chooses a converter per file.
			string fileExtensions = "(*.xfra,*.xml)|*.xfra;*.xml";
			OpenFileDialog openFileDialog = new OpenFileDialog
			{
				Filter = fileExtensions,
				Multiselect = true
			};
			if (openFileDialog.ShowDialog() == true)
			{
				List<ResultXFRA> savedMeasures = new List<ResultXFRA>();
				for (int i = 0; i < openFileDialog.FileNames.Length; i++)
				{
					try
					{
						ResultXFRA currImport = new ResultXFRA();

						string fromFileFileExtension = System.IO.Path.GetExtension(openFileDialog.FileNames[i]);
						// The extension match is case-sensitive, so only ".xml" goes to the XML
						// converter and every other extension, such as ".XML", goes to the XFRA
						// converter.
						switch (fromFileFileExtension)
						{
							case ".xfra":
							default:
								currImport = ConverterXFRA.Import(openFileDialog.FileNames[i]);
								break;
							case ".xml":
								currImport = ConverterIECFra.Import(openFileDialog.FileNames[i]);
								break;
						}

						Measurement newMeasure = currImport.Measurement;

						savedMeasures.Add(currImport);

						if (item is TransTest test)
						{
							TreeEditor.AddMeasure(test, newMeasure);
							TreeEditor.ImportMeasureFile(openFileDialog.FileNames[i], newMeasure);
						}
						else if (item is Transformer trans)
						{
							var testName = currImport.Identifier + " " + currImport.TestTime.ToShortDateString();
							TransTest newMember;
							try
							{
								newMember = trans.Members.First(arg => arg.Name == testName);
							}
							catch
							{
								newMember = new TransTest() { Name = testName, CreationTime = currImport.TestTime };
								TreeEditor.AddTest(trans, newMember);
							}

							TreeEditor.AddMeasure(newMember, currImport.Measurement);
							TreeEditor.ImportMeasureFile(currImport.FileName, currImport.Measurement);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}

				if (item == null || item is System.Windows.Controls.TreeView)
				{
					if (savedMeasures.Count > 0)
					{
						var importedWnd = new SelectTransWnd(Transformers, savedMeasures);
						importedWnd.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		/// Удалить измерение
		/// </summary>
		private void MIDelete_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The action depends on what the menu was opened on: a transformer, a test, or a
				// measurement.
				object item = ((MenuItem)sender).DataContext;

				if (item is Transformer trans)
				{
					if (MessageBox.Show(Q_DeleteTrans + " " + trans.Name, Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
					{
						vctrlData.ClearData();
						TreeEditor.DeleteTrans(trans);
					}
				}
				else if (item is TransTest)
				{
					var test = item as TransTest;
					int checkedCount = 0;
					var listToRemove = new List<TransTest>();
					// Counts the checked tests under the same transformer; the clicked test does
					// not need to be one of them.
					foreach (TransTest child in test.Owner.Members)
					{
						if (ItemHelper.GetIsChecked(child) == true)
						{
							checkedCount++;
							listToRemove.Add(child);
						}
					}

					// With one or no checked sibling, the item that was right-clicked is deleted.
					// Otherwise every checked sibling is deleted after one confirmation.
					if (checkedCount <= 1)
					{
						if (MessageBox.Show(Q_DeleteTest + " " + test.Name, Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							TreeEditor.DeleteTest(test);
						}
					}
					else
					{
						if (MessageBox.Show(Q_DeleteTests + " (" + checkedCount.ToString() + ")", Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							foreach (var elementToRemove in listToRemove)
							{
								TreeEditor.DeleteTest(elementToRemove);
							}
						}
					}
				}
				else if (item is Measurement)
				{
					var measure = item as Measurement;
					int checkedCount = 0;
					var listToRemove = new List<Measurement>();
					// Same rule as for tests: one or no checked sibling deletes the clicked
					// measurement, and more deletes all checked ones after one confirmation.
					foreach (Measurement child in measure.Owner.Members)
					{
						if (ItemHelper.GetIsChecked(child) == true)
						{
							checkedCount++;
							listToRemove.Add(child);
						}
					}

					if (checkedCount <= 1)
					{
						if (MessageBox.Show(Q_DeleteMeasure + " " + measure.Name, Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							TreeEditor.DeleteMeasure(measure);
						}
					}
					else
					{
						if (MessageBox.Show(Q_DeleteMeasures + " (" + checkedCount.ToString() + ")", Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
						{
							vctrlData.ClearData();
							foreach (var elementToRemove in listToRemove)
							{
								TreeEditor.DeleteMeasure(elementToRemove);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region Панель управления деревом

		/// <summary>
		/// Добавить трансформатор
		/// </summary>
		private void BtnAddTrans_Click(object sender, RoutedEventArgs e)
		{
			// A new transformer needs the working directory to be stored in, so the dialog is not
			// opened without one.
			if (string.IsNullOrEmpty(Default.WorkingDirectory))
			{
				MessageBox.Show(W_SelectWorkingDir, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}


			TransEditor transEditor = new TransEditor(TemplateEditor.TransTemplates);

			if (transEditor.ShowDialog() == true)
			{
				// The transformer is built from the dialog fields and added only if the dialog is
				// confirmed; errors from TreeEditor are shown.
				Transformer newTrans = new Transformer
				{
					Name = transEditor.DisplayName,
					Manufacturer = transEditor.Manufacturer,
					SerialNo = transEditor.SerialNo,
					Year = transEditor.Year,
					Location = transEditor.Location,
					TransType = transEditor.TransType
				};
				try
				{
					TreeEditor.AddTrans(newTrans);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		/// <summary>
		/// Обновить все
		/// </summary>
		private void BtnRefreshAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// ReloadTree returns before loading finishes, so this catch sees only errors
				// raised while starting the load.
				ReloadTree();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Свернуть все
		/// </summary>
		private void BtnCollapseAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Collapses every node, which changes the isExpanded flags that SaveToDictionary
				// stores on close.
				dataTree.SetExpansion(false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Отсортировать
		/// </summary>
		private void BtnSort_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Фильтровать
		/// </summary>
		private void BtnFilter_Click(object sender, RoutedEventArgs e)
		{

		}
		#endregion

		/// <summary>
		/// Вывод выделенных графиков 
		/// </summary>
		private void BtnShowMeasure_Click(object sender, RoutedEventArgs e)
		{
			// Collects every checked measurement across all transformers and tests. addInfo only
			// records the names and serves as an emptiness test, with trailing ", " trimmed.
			string addInfo = "";
			bool sameType = true;
			List<Measurement> measures = new List<Measurement>();

			foreach (var trans in Transformers)
			{
				foreach (var test in trans.Members)
				{
					foreach (var m in test.Members)
					{
						if (ItemHelper.GetIsChecked(m) == true)
						{
							addInfo += trans.Name + "." + test.Name + "." + m.Name + ", ";
							measures.Add(m);
						}
					}
				}
			}

			//Проверка, что все выбранные графики имеют один тип данных
			if (measures.Count != 0)
			{
				// The first selected measurement's type is the reference; any other type disables
				// display.
				var t = measures[0].Type;
				foreach (Measurement currMeas in measures)
				{
					if (currMeas.Type != t)
					{
						sameType = false;
						break;
					}
				}
			}

			if (sameType)
			{
				//Вывод графиков на экран
				addInfo = addInfo.TrimEnd(',', ' ');
				// The chart is cleared before any limit check, so a rejected selection leaves it
				// empty.
				vctrlData.ClearData();
				if (addInfo == string.Empty)
				{
					tbInfo.Text = W_NoMeasureSelected;
				}
				else
				{
					// More than nine measurements are rejected; the message shows MaxMeasureCount
					// as the limit.
					if (measures.Count > 9)
					{
						MessageBox.Show(W_NumberMeasures + " " + MaxMeasureCount.ToString() + "!", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						tbInfo.Text = Measures + ": " + measures.Count;
						vctrlData.AddData(measures);
					}
				}
			}
			else
			{
				MessageBox.Show(W_DifferentTypesGraphicsSelected, Title, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Открыть проводник Windows
		/// </summary>
		private void BtnNavigateTo_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string filePath = null;

				// Explorer opens the working directory; when the path is a file, "/select," makes
				// Explorer open its folder with the file highlighted.
				filePath = Default.WorkingDirectory;

				if (!String.IsNullOrEmpty(filePath))
				{
					string dirPath = filePath;

					if (System.IO.File.Exists(filePath))
					{
						dirPath = "/select, " + filePath;
					}

					Process.Start("explorer", dirPath);
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}

		}

		/// <summary>
		/// A checkbox in the tree shows the connection scheme of a test's template, or of the
		/// owning test for a measurement. A test without a template clears the image; a measurement
		/// without an owner leaves it as it was.
		/// </summary>
		private void ShowInfo_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is CheckBox box)
				{
					var objItem = box.DataContext;

					if (objItem is TransTest test)
					{
						if (test.TestTemplate != null)
						{
							imShema.Source = test.TestTemplate.ImgPath != null ? Utilities.GetImage(test.TestTemplate.ImgPath) : null;
						}
						else
						{
							imShema.Source = null;
						}
					}
					else if (objItem is Measurement measure)
					{
						if (measure.Owner != null)
						{
							if (measure.Owner.TestTemplate != null)
							{
								imShema.Source = measure.Owner.TestTemplate.ImgPath != null ? Utilities.GetImage(measure.Owner.TestTemplate.ImgPath) : null;
							}
							else
							{
								imShema.Source = null;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void MIShowInfoMeasure_Click(object sender, RoutedEventArgs e)
		{
			// The dialog opens only when TransTestInfo reports its data as valid.
			var item = (sender as MenuItem).DataContext as Measurement;
			try
			{
				TransTestInfo transTestInfo = new TransTestInfo(item);
				transTestInfo.Owner = this;

				if (transTestInfo.IsDataValid)
				{
					transTestInfo.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void MIDownloadMeasure_Click(object sender, RoutedEventArgs e)
		{
			// Downloads the device's last measurement into the test the menu belongs to.
			DownloadMeasureAsync((sender as MenuItem).DataContext as TransTest);
		}

		private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking a transformer's text shows the image of its transformer type; other nodes
			// leave the image unchanged.
			if (sender is TextBlock tb)
			{
				var objItem = tb.DataContext;

				if (objItem is Transformer trans && trans.TransType != null)
				{
					imShema.Source = trans.TransType.ImgPath != null ? Utilities.GetImage(trans.TransType.ImgPath) : null;
				}
			}
		}

		private void imShema_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Opens a separate window with the same image source as the panel.
			var showArcWnd = new ShemaWindow(imShema.Source);

			showArcWnd.ShowDialog();
		}

		private void btnCloseShow_Click(object sender, RoutedEventArgs e)
		{
			// Toggles only between Visible and Collapsed, and the arrow and tooltip show the
			// action the next click will take; any other visibility is left unchanged.
			switch (imShema.Visibility)
			{
				case Visibility.Visible:
					imShema.Visibility = Visibility.Collapsed;
					btnCloseShow.Content = "^";
					btnCloseShow.ToolTip = tt_ShowShema;
					break;
				case Visibility.Collapsed:
					imShema.Visibility = Visibility.Visible;
					btnCloseShow.Content = "v";
					btnCloseShow.ToolTip = tt_HideShema;
					break;
			}
		}
	}
}
