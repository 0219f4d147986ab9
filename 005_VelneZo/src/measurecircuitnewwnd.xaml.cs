/*
 * Lets the user pick one or more test connections for a transformer template, limited to tests for
 * the given device type, and returns them in TestTemplate when the dialog closes with OK. The
 * constructor builds Groups and RecommendedTests from the template or from its subgroups, then
 * sets DataContext so the XAML bindings can read these collections. The group combo box drives the
 * grid filter. Its index also chooses the subgroup that new or deleted rows are written to, so
 * Groups must stay in the same order as SubGroups. The checkbox, key, OK and group handlers reach
 * the grid through dgTestsAdvanced.Content.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for MeasureCircuitNewWnd.xaml
    /// </summary>
    public partial class MeasureCircuitNewWnd : Window
    {
        /// <summary>
        /// Built from the working directory at the moment the window is created, not from the
        /// executable's folder; GetCircuitImageName appends file names such as \a.jpg to it.
        /// </summary>
        private string m_ImagePath = Directory.GetCurrentDirectory() + "\\Images";

        /// <summary>
        /// Template passed in by the caller; its Tests, or those of its subgroups, are changed in
        /// place when rows are added or deleted.
        /// </summary>
        private TransTemplate m_Trans;
        private TestNameTypeIndex m_Labeling;
        private VelnezoDevices m_DeviceType;

        #region public properties

        public System.Collections.ObjectModel.ObservableCollection<MeasureTestTemplate> TestTemplate { get; private set; }

        /// <summary>
        /// Returns the template that grid edits go to: the whole template when it has no subgroups,
        /// otherwise the subgroup at the combo box index. FillDataGrid adds group names in
        /// SubGroups order, which is what makes that index match, and callers check SelectedIndex
        /// &gt;= 0 before reading this.
        /// </summary>
        private TransTemplate SelectedTrans
        {
            get
            {
                if (!m_Trans.HasSubGroups)
                {
                    return m_Trans;
                }
                return m_Trans.SubGroups[cmbGroups.SelectedIndex];
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<System.String> Groups { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<MeasureTestView> RecommendedTests { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<TransPhase> Phases { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<TestType> TestTypes { get; set; }

        public VelnezoDevices DeviceType
        {
            get => m_DeviceType;
            private set => m_DeviceType = value;
        }

        #endregion public properties

        public MeasureCircuitNewWnd(TransTemplate trans, TestNameTypeIndex labeling, VelnezoDevices DeviceType)
        {
            InitializeComponent();

            m_Trans = trans;
            m_Labeling = labeling;
            this.DeviceType = DeviceType;

            TestTemplate = new System.Collections.ObjectModel.ObservableCollection<MeasureTestTemplate>();

            lblTransName.Content = m_Trans.Name;
            Groups = new System.Collections.ObjectModel.ObservableCollection<string>();
            // VelneZo7 gets the "dgLF" grid template and every other device gets "dgSFRA". It is set
            // before FillDataGrid so that later handlers can cast Content to a DataGrid.
            dgTestsAdvanced.Content = DeviceType == VelnezoDevices.VelneZo7 ? this.TryFindResource("dgLF") : this.TryFindResource("dgSFRA");
            // When the labeling has no protocol, Phases, TestTypes and RecommendedTests stay null
            // and Groups stays empty.
            var protocol = TransTestLabeling.GetProtocol(m_Labeling);
            if (protocol != null)
            {
                Phases = protocol.GetTransPhaseCollection(m_Trans);
                TestTypes = protocol.TestTypes;
                FillDataGrid();
            }
            DataContext = this;
        }

        private void FillDataGrid()
        {
            RecommendedTests = new System.Collections.ObjectModel.ObservableCollection<MeasureTestView>();
            // Each subgroup adds one group name plus those of its tests whose DeviceType matches;
            // for example, a subgroup with three tests, one of them for another device, adds two
            // rows.
            if (m_Trans.HasSubGroups)
            {
                foreach (var trans in m_Trans.SubGroups)
                {
                    Groups.Add(trans.Name);
                    foreach (var test in trans.Tests)
                    {
                        if (test.DeviceType == m_DeviceType)
                            RecommendedTests.Add(new MeasureTestView(trans.Name, test, Phases, TestTypes));
                    }
                }
            }
            else
            {
                // Without subgroups the combo box is hidden and Groups holds only the template
                // name, so Groups.Count is 1 and the filter accepts every row.
                cmbGroups.Visibility = System.Windows.Visibility.Collapsed;
                Groups.Add(m_Trans.Name);
                foreach (var test in m_Trans.Tests)
                {
                    if (test.DeviceType == m_DeviceType)
                        RecommendedTests.Add(new MeasureTestView(m_Trans.Name, test, Phases, TestTypes));
                }
            }
        }

        private string GetCircuitImageName(MeasureTestView test)
        {
            // A null TestType falls through to the empty result through ?.; for OPEN and SHORT the
            // output phase picks between two images, e.g. SHORT with output n1 gives d.jpg and any
            // other output gives c.jpg.
            switch (test.TestType?.Id)
            {
                case TestTypeIndex.OPEN:
                    {
                        if (test.Output.Id == TransPhaseID.N || test.Output.Id == TransPhaseID.Nn1 || test.Output.Id == TransPhaseID.n1 || test.Output.Id == TransPhaseID.n2)
                        { return m_ImagePath + "\\b.jpg"; }
                        else
                        { return m_ImagePath + "\\a.jpg"; }
                    }
                case TestTypeIndex.SHORT:
                    {
                        if (test.Output.Id == TransPhaseID.N || test.Output.Id == TransPhaseID.Nn1 || test.Output.Id == TransPhaseID.n1 || test.Output.Id == TransPhaseID.n2)
                        { return m_ImagePath + "\\d.jpg"; }
                        else
                        { return m_ImagePath + "\\c.jpg"; }
                    }
                case TestTypeIndex.CIW:
                    { return m_ImagePath + "\\e.jpg"; }
                case TestTypeIndex.IIW:
                    { return m_ImagePath + "\\f.jpg"; }
            }

            return string.Empty;
        }

        /// <summary>
        /// A row passes when a group is selected and the row's GroupName equals it, or when there
        /// is just one group; with two groups and nothing selected, every row is rejected. Items
        /// that are not MeasureTestView leave e.Accepted as it was.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            MeasureTestView tmp = e.Item as MeasureTestView;
            if (tmp != null)
            {
                if (0 <= cmbGroups.SelectedIndex && tmp.GroupName == cmbGroups.SelectedItem as string)
                {
                    e.Accepted = true;
                    return;
                }

                e.Accepted = Groups.Count == 1;
            }
        }

        #region selection
        /// <summary>
        /// Sets the combo box selection back to null after every change, so the box never keeps a
        /// selected item.
        /// </summary>
        private void OnCbObjectsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            (sender as System.Windows.Controls.ComboBox).SelectedItem = null;
        }
        private void ChbShortedDG_Checked(object sender, RoutedEventArgs e)
        {
            // Assumes Content holds the DataGrid set in the constructor; with no selected row
            // nothing is updated.
            MeasureTestView selectedItem = (dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItem as MeasureTestView;
            if (selectedItem != null)
            {
                selectedItem.UpdateShortedTermimals();
            }
        }
        private void ChbGroundedDG_Checked(object sender, RoutedEventArgs e)
        {
            MeasureTestView selectedItem = (dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItem as MeasureTestView;
            if (selectedItem != null)
            {
                selectedItem.UpdateGroundedTerminals();
            }
        }
        #endregion selection

        #region DataGrid
        private void DgTestsAdvanced_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            MeasureTestView selectedItem = (sender as System.Windows.Controls.DataGrid).SelectedItem as MeasureTestView;
            if (selectedItem != null)
            {
                // The image comes from the row template's own path, not from GetCircuitImageName;
                // an empty, null or missing file keeps the current image.
                string fileName = selectedItem.Owner.ImgPath;
                if ((fileName != string.Empty) && (fileName != null) && System.IO.File.Exists(fileName))
                {
                    // The converter returns an object: a BitmapImage is shown directly, a string
                    // result makes the file load through a URI, and any other result leaves the
                    // image unchanged.
                    var img = Utilities.Svg2BmpConvertor(fileName, false);
                    if (img is System.Windows.Media.Imaging.BitmapImage)
                    {
                        imCircuit.Source = img as System.Windows.Media.Imaging.BitmapImage;
                    }
                    else if (img is string)
                    {
                        imCircuit.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(fileName, UriKind.RelativeOrAbsolute));
                    }
                }
            }
        }
        #endregion DataGrid

        #region User Interface
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The underlying template of each selected row goes into TestTemplate, which the
            // caller reads after DialogResult is true; items that are not MeasureTestView are
            // skipped.
            if ((dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItems.Count > 0)
            {
                foreach (var item in (dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItems)
                {
                    var testView = item as MeasureTestView;
                    if (testView != null)
                        TestTemplate.Add(testView.Owner);
                }
                DialogResult = true;
                Close();
            }
            else
                MessageBox.Show(Properties.Resources.W_SelectTestConnection, this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);

        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A null TestTemplate tells the caller that nothing was chosen; DialogResult is not
            // set here.
            TestTemplate = null;
            Close();
        }

        private void CmbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refreshes the default view over the grid's items source so rows are checked again
            // against the new group.
            CollectionViewSource.GetDefaultView((dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).ItemsSource).Refresh();
        }

        private void DgTestsAdvanced_AddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            // With subgroups but no group chosen, SelectedTrans has no valid index, so the handler
            // returns without setting e.NewItem.
            if (m_Trans.HasSubGroups && (cmbGroups.SelectedIndex < 0))
                return;

            // A new row starts as an OPEN test from A to A, marked as user-made. It is added to
            // the chosen template's Tests before the grid receives its view.
            var newTemplate = new MeasureTestTemplate() { Input = TransPhaseID.A, Output = TransPhaseID.A, TestType = TestTypeIndex.OPEN, IsUserTemplate = true };

            TransTemplate transTemplateGroup = SelectedTrans;
            transTemplateGroup.Tests.Add(newTemplate);

            e.NewItem = new MeasureTestView(transTemplateGroup.Name, newTemplate, Phases, TestTypes);
        }

        private void DgTestsAdvanced_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete))
            {
                if ((dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItem == null)
                    return;

                // Same guard as for adding rows, since SelectedTrans needs a valid group index.
                if (m_Trans.HasSubGroups && (cmbGroups.SelectedIndex < 0))
                    return;

                var selectedItem = (MeasureTestView)(dgTestsAdvanced.Content as System.Windows.Controls.DataGrid).SelectedItem;
                // Only enabled rows can be deleted. The template is removed from its group and the
                // view from the grid source, so the two stay in step.
                if (selectedItem.IsEnabled)
                {
                    SelectedTrans.Tests.Remove(selectedItem.Owner);
                    RecommendedTests.Remove(selectedItem);
                }
            }
        }
        #endregion User Interface

        private void scViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrv = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user, so one notch of 120 at
            // offset 300 scrolls to 180; marking the event handled stops inner controls from
            // scrolling as well.
            scrv.ScrollToVerticalOffset(scrv.VerticalOffset - e.Delta);
            e.Handled = true;
        }
    }
}
