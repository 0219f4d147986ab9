using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VelneZo.Properties;

namespace VelneZo
{
    /// <summary>
    /// Row-level rule run by the settings grid on the updated values; it rejects a band whose lower
    /// frequency exceeds its upper one, or any criterion whose bounds are both set and not strictly
    /// increasing.
    /// </summary>
    public class FrSettingsValidationRule : System.Windows.Controls.ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The grid passes its BindingGroup, and the edited row object is its first item.
            FrequencySettings frS_Old = (value as BindingGroup).Items[0] as FrequencySettings;
            
            if (frS_Old.MinFreq > frS_Old.MaxFreq)
            {
                return new ValidationResult(false, Resources.W_CmpMinMax);
            }
            
            foreach (InterpretationCriteria entry in frS_Old.Criterias)
            {
                // A null bound means open-ended, so a criterion with only one bound always passes.
                if (entry.MinValue != null && entry.MaxValue != null 
                                           && entry.MinValue >= entry.MaxValue)
                {
                    return new ValidationResult(false, Resources.W_CmpMinMax);
                }
            }
            
            return ValidationResult.ValidResult;
        }
    }
    
    /// <summary>
    /// Interaction logic for CorrelationAnalysisWnd.xaml
    /// </summary>
    public partial class CorrelationAnalysisWnd : Window
    {
        public ObservableCollection<FrequencySettings> FrequencySettings { get; set; }

        /// <summary>
        /// The grid binds to the shared collection itself, so edits and deletions here change the
        /// application-wide list directly.
        /// </summary>
        public CorrelationAnalysisWnd()
        {
            InitializeComponent();
            FrequencySettings = CorrelationAnalysis.FrequencySettings;
        }

        private void DgSettings_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            // New rows get placeholder values and are marked as user settings, so they can be
            // deleted and are saved.
            e.NewItem = new FrequencySettings
            {
                Name = "Test", Abbreviation = "TF", MinFreq = 20, MaxFreq = 2000000, IsUserSettings = true
            };
        }

        private void DgSettings_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only user-defined rows are removed; the index checks skip the grid's empty new-item
            // row, whose index equals Count.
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
