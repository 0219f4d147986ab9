using System;
using System.Collections.ObjectModel;
using System.Windows;
using VelneZo.Properties;

namespace VelneZo
{
    public partial class TransTestEditor : Window
    {
        private Transformer m_Transformer;
        private TestNameTypeIndex m_Labeling;
        private ObservableCollection<MeasureTestTemplate> m_TestTemplate;
        private VelnezoDevices dataType;

        public TransTestEditor(Transformer transformer, TestNameTypeIndex labeling)
        {
            InitializeComponent();

            // Save tranformer to new routine
            m_Transformer = transformer;

            // Save labeling to new routine
            m_Labeling = labeling;

            // Init templates collection
            m_TestTemplate = new ObservableCollection<MeasureTestTemplate>();

            // Init test templates
            TransTest = new ObservableCollection<TransTest>();

            if (transformer.TransType.Tests != null)
            {
                // Counts the transformer type's templates by device type. When Tests is null, both
                // radio buttons keep their default enabled state.
                int lfTemplates = 0, hfTemplates = 1;

                for(int i = 0; i < transformer.TransType.Tests.Count; i++)
                {
                    if (transformer.TransType.Tests[i].DeviceType == VelnezoDevices.VelneZo7)
                    {
                        lfTemplates++;
                    }
                    else
                    {
                        hfTemplates++;
                    }
                }

                rbVelnezoHF.IsEnabled = hfTemplates > 0;
                rbVelnezoLF.IsEnabled = lfTemplates > 0;
            }

            // Select device type 
            rbVelnezoHF.IsChecked = true;

            // HF is checked by default. LF is checked only when it is the sole enabled choice.
            if (rbVelnezoLF.IsEnabled && !rbVelnezoHF.IsEnabled)
            {
                rbVelnezoLF.IsChecked = true;
            }

            // With neither device enabled, no scheme can be chosen, so OK will always show the
            // missing-template warning.
            if (!rbVelnezoLF.IsEnabled && !rbVelnezoHF.IsEnabled)
            {
                btnSelectMeasureTemp.IsEnabled = false;
            }

            // HF maps to VelneZo6 and LF to VelneZo7, the same mapping rbVelnezoHF_LF_Checked uses.
            dataType = rbVelnezoHF.IsChecked.GetValueOrDefault() ? VelnezoDevices.VelneZo6 : VelnezoDevices.VelneZo7;
        }

        /// <summary>
        /// Select measure schema button handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private void BtnSelectMeasureTemp_Click(object sender, RoutedEventArgs e)
        {
            // Create new connection schema
            var schemeWnd = new MeasureCircuitNewWnd(m_Transformer.TransType, m_Labeling, dataType);

            // Show window
            if (schemeWnd.ShowDialog().GetValueOrDefault())
            {
                // Appends to the earlier picks, so repeated selections add up rather than replace.
                // The text below is rebuilt from all of them.
                foreach (var t in schemeWnd.TestTemplate)
                {
                    m_TestTemplate.Add(t);
                }
                
                var measureSchema = string.Empty;

                foreach (var template in m_TestTemplate)
                {
                    measureSchema += template.MeasureToString(m_Labeling) + "; ";
                }

                tbMeasureTemp.Text = measureSchema;
            }
        }

        /// <summary>
        /// Ok button handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Check template
            if (m_TestTemplate == null || m_TestTemplate.Count == 0)
            {
                MessageBox.Show(VelneZo.Properties.Resources.W_SelectMeasureTemplate);
                return;
            }

            foreach (var template in m_TestTemplate)
            {
                // One test is made per chosen template. ":" is replaced because the name becomes
                // part of the test's folder name in AddTest.
                var name = template.MeasureToString(m_Labeling) + " " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString().Replace(":", ".");

                if (tbTapPosition.Text != string.Empty)
                {
                    name += ", " + VelneZo.Properties.Resources.TapPosition + " " + tbTapPosition.Text;
                }

                // Add to collection
                TransTest.Add(new TransTest
                {
                    Owner = m_Transformer,
                    TestTemplate = template,
                    Name = name,
                    CreationTime = DateTime.Now,
                    TapPosition = tbTapPosition.Text,
                    Description  = tbNotes.Text
                });
            }
        
            // The new tests are only collected in TransTest. Nothing is saved here; the caller
            // reads them after ShowDialog returns true.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancel button handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset, so ShowDialog returns false and TransTest is ignored.
            Close();
        }

        /// <summary>
        /// Radio button VelnezoHr and VelnezoLf checked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event argument</param>
        private void rbVelnezoHF_LF_Checked(object sender, RoutedEventArgs e)
        {
            var rb = (System.Windows.Controls.RadioButton)sender;
            // Depends on the x:Name values in the XAML. Any other sender name maps to VelneZo7.
            dataType = rb.Name == "rbVelnezoHF" ? VelnezoDevices.VelneZo6 : VelnezoDevices.VelneZo7;
        }

    #region Properties

        /// <summary>
        /// New tests
        /// </summary>
        public ObservableCollection<TransTest> TransTest { get; private set; }

        #endregion
    }
}
