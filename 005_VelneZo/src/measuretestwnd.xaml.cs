/*
 * Lets the user pick one test connection for a transformer template, or build a new one from
 * input, output, type, shorted and grounded terminals, and returns the choice in TestTemplate. The
 * constructor wraps every phase twice, once for the shorted list and once for the grounded list,
 * and lists all tests of the template and its subgroups. Checking terminals refreshes the summary
 * text boxes. CheckNewTemplate then validates those boxes against the chosen type before
 * CreateNewTemplate adds the new template to the template's Tests and to the grid. Selecting a row
 * shows a circuit image chosen by its type and output phase.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for MeasureTestWnd.xaml
    /// </summary>
    public partial class MeasureTestWnd : Window
    {
        /// <summary>
        /// Template changed in place: new templates are added to its Tests, and Backspace removes
        /// them from it.
        /// </summary>
        private TransTemplate m_Trans;
        private TestNameTypeIndex m_Labeling;

        public MeasureTestTemplate TestTemplate { get; private set; }

        public ObservableCollection<MeasureTestView> RecommendedTests { get; set; }
        public ObservableCollection<TransPhase> Phases { get; set; }
        public ObservableCollection<TestType> TestTypes { get; set; }
        public ObservableCollection<SelectableObject<TransPhase>> ShList { get; set; }
        public ObservableCollection<SelectableObject<TransPhase>> GndList { get; set; }

        public MeasureTestWnd( TransTemplate trans, TestNameTypeIndex labeling)
        {
            InitializeComponent();
            TestTemplate = null;

            m_Trans = trans;
            m_Labeling = labeling;

            // The protocol is used without a null check, so the labeling must map to a protocol.
            var protocol = TransTestLabeling.GetProtocol(m_Labeling);
            Phases = protocol.GetTransPhaseCollection(m_Trans);
            TestTypes = protocol.TestTypes;
            ShList = new ObservableCollection<SelectableObject<TransPhase>>();
            GndList = new ObservableCollection<SelectableObject<TransPhase>>();
            // Each list gets its own wrapper for every phase, so checking a phase as shorted does
            // not mark it as grounded.
            foreach (var phase in Phases)
            {
                ShList.Add(new SelectableObject<TransPhase>(phase));
                GndList.Add(new SelectableObject<TransPhase>(phase));
            }

            FillDataGrid();
            // The lists above are set after InitializeComponent, so the bindings read them from here.
            DataContext = this;
        }

        private void FillDataGrid()
        {
            RecommendedTests = new ObservableCollection<MeasureTestView>();

            // Every test is listed, with no device filter; a template named T with a subgroup S
            // gives the label "T S. " followed by the resource text.
            if (m_Trans.HasSubGroups)
            {
                foreach (var trans in m_Trans.SubGroups)
                {
                    foreach (var test in trans.Tests)
                        RecommendedTests.Add(new MeasureTestView(m_Trans.Name + " " + trans.Name + ". " + Properties.Resources.RecommendedTestConnections, test, Phases, TestTypes));
                }
            }
            else
            {
                foreach (var test in m_Trans.Tests)
                    RecommendedTests.Add(new MeasureTestView(m_Trans.Name + ". " + Properties.Resources.RecommendedTestConnections, test, Phases, TestTypes));
            }
        }

        /// <summary>
        /// Appends each selected phase name followed by the separator, then trims trailing
        /// separators: A and C selected with '-' give "A-C-" and then "A-C", and no selection gives
        /// an empty string. Every item must be a SelectableObject&lt;TransPhase&gt;, or the cast
        /// throws.
        /// </summary>
        private string GetTerminalsList(System.Windows.Controls.ItemCollection list, char separator)
        {
            string result = string.Empty;

            foreach (var item in list)
            {
                var selectableItem = (SelectableObject<TransPhase>)item;
                if (selectableItem.IsSelected)
                {
                    result += selectableItem.ObjectData.Name + separator;
                }
            }

            return result.TrimEnd(separator);
        }

        /// <summary>
        /// Returns paths relative to the assembly's Images resources; TestType must not be null.
        /// OPEN and SHORT choose by output phase (N, Nn1, n1 or n2 against any other), CIW and IIW
        /// have one image each, and other types give an empty string.
        /// </summary>
        private string GetCircuitImageName(MeasureTestView test)
        {
            switch (test.TestType.Id)
            {
                case TestTypeIndex.OPEN:
                    {
                        if (test.Output.Id == TransPhaseID.N ||
                            test.Output.Id == TransPhaseID.Nn1 ||
                            test.Output.Id == TransPhaseID.n1 ||
                            test.Output.Id == TransPhaseID.n2)
                        {
                            return "/VelneZo;component/Images/b.jpg";
                        }
                        else
                        {
                            return "/VelneZo;component/Images/a.jpg";
                        }
                    }
                case TestTypeIndex.SHORT:
                    {
                        if (test.Output.Id == TransPhaseID.N ||
                            test.Output.Id == TransPhaseID.Nn1 ||
                            test.Output.Id == TransPhaseID.n1 ||
                            test.Output.Id == TransPhaseID.n2)
                        {
                            return "/VelneZo;component/Images/d.jpg";
                        }
                        else
                        {
                            return "/VelneZo;component/Images/c.jpg";
                        }
                    }
                case TestTypeIndex.CIW:
                    {
                        return "/VelneZo;component/Images/e.jpg";
                    }
                case TestTypeIndex.IIW:
                    {
                        return "/VelneZo;component/Images/f.jpg";
                    }
            }

            return string.Empty;
        }

        private bool CheckNewTemplate()
        {
            if ((cmbInput.SelectedItem == null) || (cmbOutput.SelectedItem == null) || (cmbType.SelectedItem == null))
            {
                return false;
            }

            // Shorted terminals are allowed only for SHORT and grounded ones only for IIW: type
            // OPEN with shorted text "A-B" fails the check. It reads the summary text boxes, so it
            // depends on the checkbox handlers having filled them.
            if (((tbShorted.Text != string.Empty) && ((cmbType.SelectedItem as TestType).Id != TestTypeIndex.SHORT)) ||
                ((tbGrounded.Text != string.Empty) && ((cmbType.SelectedItem as TestType).Id != TestTypeIndex.IIW)))
            {
                return false;
            }

            return true;
        }

        private void CreateNewTemplate()
        {
            // The three combo selections are not null here, because BtnAdd_Click calls
            // CheckNewTemplate first.
            var newTemplate = new MeasureTestTemplate()
            {
                Input = (cmbInput.SelectedItem as TransPhase).Id,
                Output = (cmbOutput.SelectedItem as TransPhase).Id,
                TestType = (cmbType.SelectedItem as TestType).Id,
                IsUserTemplate = true
            };

            // Shorted and Grounded receive the ids of the checked phases in list order.
            foreach (var item in cmbShorted.Items)
            {
                var selectableItem = (SelectableObject<TransPhase>)item;
                if (selectableItem.IsSelected)
                {
                    newTemplate.Shorted.Add(selectableItem.ObjectData.Id);
                }
            }

            foreach (var item in cmbGrounded.Items)
            {
                var selectableItem = (SelectableObject<TransPhase>)item;
                if (selectableItem.IsSelected)
                {
                    newTemplate.Grounded.Add(selectableItem.ObjectData.Id);
                }
            }

            // The template is added to the top-level Tests and shown under the
            // alternative-connection label, so it can be picked before the dialog closes.
            m_Trans.Tests.Add(newTemplate);
            RecommendedTests.Add(new MeasureTestView(m_Trans.Name + ". " + Properties.Resources.AlternativeTestConnection, newTemplate, Phases, TestTypes));
        }

        #region selection
        /// <summary>
        /// Sets the combo box selection back to null after every change, so only the checkboxes
        /// inside it carry state.
        /// </summary>
        private void OnCbObjectsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as ComboBox).SelectedItem = null;
        }

        private void ChbShortedDG_Checked(object sender, RoutedEventArgs e)
        {
            (dgTestsAdvanced.SelectedItem as MeasureTestView)?.UpdateShortedTermimals();
        }

        private void ChbGroundedDG_Checked(object sender, RoutedEventArgs e)
        {
            (dgTestsAdvanced.SelectedItem as MeasureTestView)?.UpdateGroundedTerminals();
        }

        private void ChbShorted_Checked(object sender, RoutedEventArgs e)
        {
            // Shorted terminals are joined with '-' in the summary box, while grounded ones use
            // ','.
            tbShorted.Text = GetTerminalsList(cmbShorted.Items, '-');
        }

        private void ChbGrounded_Checked(object sender, RoutedEventArgs e)
        {
            tbGrounded.Text = GetTerminalsList(cmbGrounded.Items, ',');
        }
        #endregion selection

        #region DataGrid
        private void DgTestsAdvanced_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MeasureTestView selectedItem = (sender as DataGrid).SelectedItem as MeasureTestView;

            if (selectedItem != null)
            {
                var imageName = GetCircuitImageName(selectedItem);
                // An empty name, from a type without an image, keeps the previous image.
                if (imageName != string.Empty)
                {
                    imCircuit.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageName, UriKind.Relative));
                }
            }
        }
        #endregion DataGrid

        #region User Interface
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (CheckNewTemplate())
            {
                CreateNewTemplate();
            }
            else
                MessageBox.Show(Properties.Resources.W_SelectConnectionParams, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only the single selected row counts; its template becomes the result the caller
            // reads after DialogResult is true.
            MeasureTestView selectedItem = dgTestsAdvanced.SelectedValue as MeasureTestView;

            if (selectedItem != null)
            {
                TestTemplate = selectedItem.Owner;
                DialogResult = true;
                Close();
            }
            else
                MessageBox.Show(Properties.Resources.W_SelectTestConnection, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A null TestTemplate tells the caller that nothing was chosen.
            TestTemplate = null;
            Close();
        }

        /// <summary>
        /// Backspace removes enabled rows. Removing from RecommendedTests shrinks SelectedItems
        /// while the loop runs, so the loop walks the selection from the end.
        /// </summary>
        private void DgTestsAdvanced_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                for (int i = dgTestsAdvanced.SelectedItems.Count - 1; i >= 0; i--)
                {
                    var item = (MeasureTestView)dgTestsAdvanced.SelectedItems[i];
                    // Only enabled rows are removed, both from the template's Tests and from the
                    // grid source.
                    if (item.IsEnabled)
                    {
                        m_Trans.Tests.Remove(item.Owner);
                        RecommendedTests.Remove(item);
                    }
                }
            }
        }
        #endregion User Interface
    }
}
