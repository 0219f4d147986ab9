/*
 * Dialog for a transformer's name, manufacturer, serial number, year, location and type template,
 * plus a converter that renders a template's image. Callers pass the templates and, optionally, an
 * existing transformer to prefill, then read the properties after ShowDialog returns true. Save
 * requires a name and a type and rejects a name already in use, unless it is the edited
 * transformer's own unchanged name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;

namespace VelneZo
{
    /// <summary>
    /// One-way: a TransTemplate becomes the bitmap built from its ImgPath; any other value becomes
    /// true instead of an image, and ConvertBack returns null.
    /// </summary>
    public class ValueToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is TransTemplate)
            {
                return Utilities.Svg2BmpConvertor(((TransTemplate)value).ImgPath, false);
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Interaction logic for TransEditor.xaml
    /// </summary>
    public partial class TransEditor : Window
    {
        /// <summary>
        /// The transformer being edited, or null when creating; only the duplicate-name check reads
        /// it.
        /// </summary>
        private Transformer m_Source;

        /// <summary>
        /// Name
        /// </summary>
        public string DisplayName
        {
            get { return tbDisplayName.Text; }
        }
        public string Manufacturer
        {
            get
            {
                return tbMfr.Text;
            }
            set
            {
                tbMfr.Text = value;
            }
        }
        public string SerialNo
        {
            get
            {
                return tbSerialNo.Text;
            }
            set
            {
                tbSerialNo.Text = value;
            }
        }
        public string Year
        {
            get { return tbYear.Text; }
        }
        public string Location
        {
            get { return tbLocation.Text; }
        }
        public TransTemplate TransType
        {
            get { return cmbType.SelectedItem as TransTemplate; }
        }

        /// <summary>
        /// Prefills from trans; the type combo is locked once trans has a type, so an existing type
        /// cannot be changed here.
        /// </summary>
        public TransEditor(ObservableCollection<TransTemplate> groups, Transformer trans)
        {
            InitializeComponent();

            cmbType.ItemsSource = groups;

            m_Source = trans;
            if (trans != null)
            {
                tbDisplayName.Text = trans.Name;
                tbMfr.Text = trans.Manufacturer;
                tbSerialNo.Text = trans.SerialNo;
                tbYear.Text = trans.Year;
                tbLocation.Text = trans.Location;

                cmbType.SelectedItem = trans.TransType;
                if (trans.TransType != null)
                    cmbType.IsEnabled = false;
            }
        }
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty name fails; a name of spaces passes this check.
            if (DisplayName == string.Empty || TransType == null)
            {
                MessageBox.Show(VelneZo.Properties.Resources.W_FillRequiredFields, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (TreeEditor.TransNameIsExist(DisplayName))
            {
                // A taken name is allowed only when editing and the name is unchanged. Example:
                // editing "T1" and saving it as "T1" passes, but renaming it to an existing "T2"
                // is refused.
                if (m_Source == null || (m_Source != null && m_Source.Name != DisplayName))
                {
                    MessageBox.Show(VelneZo.Properties.Resources.W_TransIsExist, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            DialogResult = true;
            Close();
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
