/*
 * Lets the user edit the shared list of frequency settings in a grid. The window binds to the same
 * collection that CorrelationAnalysis holds, so additions and deletions take effect there at once.
 * New rows start with preset values and are flagged as user settings. The Delete key removes only
 * such rows.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VelneZo.Properties;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for CorrelationAnalysisWnd.xaml
    /// </summary>
    public partial class CorrelationAnalysisWnd : Window
    {
        public ObservableCollection<FrequencySettings> FrequencySettings { get; set; }

        public CorrelationAnalysisWnd()
        {
            // Set before InitializeComponent, where the grid's binding reads it.
            FrequencySettings = CorrelationAnalysis.FrequencySettings;
            InitializeComponent();
        }

        private void DgSettings_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            // New rows get IsUserSettings true, which makes them deletable here and includes them
            // when FreqSettingsEditor.SaveToFile writes the file.
            e.NewItem = new FrequencySettings
            {
                Name = "Test", Abbreviation = "TF", MinFreq = 20, MaxFreq = 2000000, IsUserSettings = true
            };
        }

        private void DgSettings_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the selection bounds and skips built-in rows, so Delete removes only
            // user-added settings.
            if (e.Key == Key.Delete && dgSettings.SelectedIndex >= 0 
                                    && dgSettings.SelectedIndex < FrequencySettings.Count
                                    && FrequencySettings[dgSettings.SelectedIndex].IsUserSettings)
            {
                FrequencySettings.RemoveAt(dgSettings.SelectedIndex);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
