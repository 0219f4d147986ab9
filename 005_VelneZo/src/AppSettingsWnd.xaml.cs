/*
 * A settings dialog that edits Properties.Settings.Default and the shared frequency-settings
 * collection in place while it is open. The Save button commits the working-directory history,
 * persists the settings and writes the frequency settings to file. Cancel reloads both from
 * storage, which drops every edit made in the window. The directory history keeps at most ten
 * entries, and a folder picker writes the chosen path straight into the matching setting.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinFormsFolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;

namespace VelneZo
{
    public partial class AppSettingsWnd : Window
    {
        /// <summary>
        /// The working directory as it was when the window opened, captured before any edit here
        /// can change the setting.
        /// </summary>
        public string OldWorkingDirectory { get; private set; }
        /// <summary>
        /// Refers to the same collection as CorrelationAnalysis.FrequencySettings, so grid edits
        /// change the shared data directly rather than a copy.
        /// </summary>
        public ObservableCollection<FrequencySettings> FrequencySettings { get; set; }

        public AppSettingsWnd()
        {
            // Runs before InitializeComponent, so Directories is non-null by the time the controls
            // are built and, when a working directory is set, already holds it.
            InitDirectoryList();
            InitializeComponent();

            OldWorkingDirectory = Properties.Settings.Default.WorkingDirectory;
            // Must follow InitializeComponent, because the radio buttons it tags and checks exist
            // only after that call.
            InitTestLabeling();

            FrequencySettings = CorrelationAnalysis.FrequencySettings;
        }

        private static void InitDirectoryList()
        {
            if (Properties.Settings.Default.Directories == null)
                Properties.Settings.Default.Directories = new System.Collections.Specialized.StringCollection();
            if (Properties.Settings.Default.Directories.Count == 0 && !string.IsNullOrEmpty(Properties.Settings.Default.WorkingDirectory))
                Properties.Settings.Default.Directories.Add(Properties.Settings.Default.WorkingDirectory);
        }
        private void InitTestLabeling()
        {
            rbIEC.Tag = TestNameTypeIndex.IEC_CIGRE;
            rbVDE.Tag = TestNameTypeIndex.VDE_CIGRE;
            rbIEEE.Tag = TestNameTypeIndex.IEEE;

            // A stored value matching none of the three cases leaves every radio button unchecked.
            switch ((TestNameTypeIndex)Properties.Settings.Default.DefaultLabeling)
            {
                case TestNameTypeIndex.IEC_CIGRE:
                    rbIEC.IsChecked = true;
                    break;
                case TestNameTypeIndex.VDE_CIGRE:
                    rbVDE.IsChecked = true;
                    break;
                case TestNameTypeIndex.IEEE:
                    rbIEEE.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Appends only a directory not already listed, as an exact string match, and then drops
        /// entries from the front. For example, adding an eleventh path removes index 0, so the ten
        /// most recently added remain. It does nothing when Directories is null.
        /// </summary>
        private static void AddDirectoty(string directory)
        {
            if (Properties.Settings.Default.Directories != null && !Properties.Settings.Default.Directories.Contains(directory))
            {
                Properties.Settings.Default.Directories.Add(directory);
                while (Properties.Settings.Default.Directories.Count > 10)
                    Properties.Settings.Default.Directories.RemoveAt(0);
            }
        }

        /// <summary>
        /// Only warns about a missing folder; the selection stays in the setting and is not
        /// reverted.
        /// </summary>
        private void CmbDir_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.WorkingDirectory)) return;

                if (!Directory.Exists(Properties.Settings.Default.WorkingDirectory))
                    MessageBox.Show($"{Properties.Resources.W_DirectoryNotExists} ({Properties.Settings.Default.WorkingDirectory}).",
                        Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void BtnSelectWorkingDirectory_Click(object sender, RoutedEventArgs e)
        {
            ShowBrowserDialogAndWriteSettings(Properties.Settings.Default.WorkingDirectory, path => Properties.Settings.Default.WorkingDirectory = path, true);
        }
        private void BtnSelectReportDirectory_Click(object sender, RoutedEventArgs e)
        {
            ShowBrowserDialogAndWriteSettings(Properties.Settings.Default.ReportDirectory, path => Properties.Settings.Default.ReportDirectory = path);
        }

        /// <summary>
        /// The property value seeds the dialog's start folder. On OK the chosen path is added to
        /// the history when addToList is set, and then written through the callback. Cancelling the
        /// dialog changes nothing.
        /// </summary>
        private void ShowBrowserDialogAndWriteSettings(string property, Action<string> writeProperty, bool addToList = false)
        {
            try
            {
                using (var folderDialog = new WinFormsFolderBrowserDialog())
                {
                    folderDialog.SelectedPath = property;
                    if (folderDialog.ShowDialog() == WinFormsDialogResult.OK)
                    {
                        if (addToList) AddDirectoty(folderDialog.SelectedPath);
                        writeProperty(folderDialog.SelectedPath);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RbTestLabeling_Checked(object sender, RoutedEventArgs e)
        {
            // Skips Checked events raised while InitTestLabeling sets the initial selection from
            // the constructor, before the window is loaded.
            if (!IsLoaded) return;
            // The Tag holds the TestNameTypeIndex assigned in InitTestLabeling; it is stored as
            // its int value.
            Properties.Settings.Default.DefaultLabeling = (int)(sender as RadioButton).Tag;
        }

        /// <summary>
        /// New grid rows start as user settings spanning 20 to 2e6, which makes them deletable by
        /// the key handler below.
        /// </summary>
        private void DgSettings_AddingNewItem(object sender, AddingNewItemEventArgs e) => e.NewItem = new FrequencySettings() { Name = "Test", Abbreviation = "TF", MinFreq = 20, MaxFreq = 2e6, IsUserSettings = true };
        private void DgSettings_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes only user-defined rows, and the index is bounds-checked against the
            // collection. Built-in rows and an empty selection (index -1) are left alone.
            if (e.Key == Key.Delete && dgSettings.SelectedIndex >= 0 && dgSettings.SelectedIndex < FrequencySettings.Count && FrequencySettings[dgSettings.SelectedIndex].IsUserSettings)
                FrequencySettings.RemoveAt(dgSettings.SelectedIndex);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Records the current working directory in the history, including one picked from
                // the combo box, before the settings are saved.
                AddDirectoty(Properties.Settings.Default.WorkingDirectory);
                Properties.Settings.Default.Save();
                FreqSettingsEditor.SaveToFile();
                // Setting DialogResult closes the window. If any earlier step throws, the window
                // stays open and shows the error.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reload discards unsaved changes to every setting, including the history and the
                // labeling choice.
                Properties.Settings.Default.Reload();
                // The shared collection is emptied and then refilled from file, so rows added,
                // edited or removed in the grid are dropped.
                CorrelationAnalysis.FrequencySettings.Clear();
                FreqSettingsEditor.LoadFromFile();
                DialogResult = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void BtnDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Affects only the collection; the change reaches disk only through Save.
                CorrelationAnalysis.DefaultFreqSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
