using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace VelneZo
{
    public partial class TransTestEditor : Window
    {
        private Transformer m_Transformer;
        private TestNameTypeIndex m_Labeling;
        private ObservableCollection<MeasureTestTemplate> m_TestTemplate;
        public ObservableCollection<TransTest> TransTest { get; private set; }

        public TransTestEditor(Transformer transformer, TestNameTypeIndex labeling)
        {
            InitializeComponent();

            m_Transformer = transformer;
            m_Labeling = labeling;
            m_TestTemplate = new ObservableCollection<MeasureTestTemplate>();
            TransTest = new ObservableCollection<TransTest>();

            if (transformer.TransType.Tests != null)
            {
                int numVelneZo7 = 0;
                // numVelneZo6 starts at 1, so HF is always enabled whenever Tests is non-null, even
                // if no template is for VelneZo6.
                int numVelneZo6 = 1;
                for (int i = 0; i < transformer.TransType.Tests.Count; i++)
                {
                    if (transformer.TransType.Tests[i].DeviceType == VelnezoDevices.VelneZo7)
                        numVelneZo7++;
                    else
                        numVelneZo6++;
                }
                rbVelnezoHF.IsEnabled = numVelneZo6 > 0;
                rbVelnezoLF.IsEnabled = numVelneZo7 > 0;
            }
            // HF is preferred by default; LF is chosen only when it is the only device type
            // available.
            rbVelnezoHF.IsChecked = true;
            if (rbVelnezoLF.IsEnabled && !rbVelnezoHF.IsEnabled)
                rbVelnezoLF.IsChecked = true;
            if (!rbVelnezoLF.IsEnabled && !rbVelnezoHF.IsEnabled)
                btnSelectMeasureTemp.IsEnabled = false;
            // Checking a radio button in code raises Checked, but dataType is also set here so it
            // is correct even if the handler ran before the buttons' states were final.
            dataType = rbVelnezoHF.IsChecked == true ? VelnezoDevices.VelneZo6 : VelnezoDevices.VelneZo7;
        }

        private void BtnSelectMeasureTemp_Click(Object sender, RoutedEventArgs e)
        {
            MeasureCircuitNewWnd measureTempWnd = new MeasureCircuitNewWnd(m_Transformer.TransType,
                                                                        m_Labeling, dataType);
            if (measureTempWnd.ShowDialog() == true)
            {
                // Templates from repeated dialogs are appended, not replaced, so the user can
                // build up several tests at once.
                foreach (MeasureTestTemplate item in measureTempWnd.TestTemplate)
                {
                    m_TestTemplate.Add(item);
                }

                string text = string.Empty;
                foreach (MeasureTestTemplate item in m_TestTemplate)
                {
                    text += item.MeasureToString(m_Labeling) + "; ";
                }

                tbMeasureTemp.Text = text;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (m_TestTemplate == null || m_TestTemplate.Count == 0)
            {
                MessageBox.Show(Properties.Resources.W_SelectMeasureTemplate);
                return;
            }
            // One test is created for each chosen template. All of them share the tap position and
            // notes, and each gets its own time from DateTime.Now.
            foreach (MeasureTestTemplate item in m_TestTemplate)
            {
                string testName = item.MeasureToString(m_Labeling) + " " + DateTime.Now.ToShortDateString() + " " +
                              DateTime.Now.ToShortTimeString().Replace(":", ".");
                if (tbTapPosition.Text != string.Empty)
                {
                    testName += ", " + Properties.Resources.TapPosition + " " + tbTapPosition.Text;
                }
                TransTest.Add(new TransTest
                {
                    Owner = m_Transformer,
                    TestTemplate = item,
                    Name = testName,
                    CreationTime = DateTime.Now,
                    TapPosition = tbTapPosition.Text,
                    Description = tbNotes.Text
                });
            }

            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(Object sender, RoutedEventArgs e)
        {
            Close();
        }

        private VelnezoDevices dataType;

        private void rbVelnezoHF_LF_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (System.Windows.Controls.RadioButton)sender;
            if (radioButton.Name == "rbVelnezoHF")
                dataType = VelnezoDevices.VelneZo6;
            else
                dataType = VelnezoDevices.VelneZo7;
        }
    }
}
