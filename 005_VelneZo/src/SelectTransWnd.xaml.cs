/*
 * Lets the user choose, for each group of imported results that share a manufacturer and serial
 * number, an existing or newly created Transformer, and then files the results under it. The
 * constructor builds one tab per group, and each tab's Tag holds its ImportGroup. Switching tabs
 * stores the tree's selection in the group being left and refills Transformers for the new one.
 * Toggling the checkbox changes ConsiderInfo, whose change event also refills the list. OK stores
 * the current tab's pick, requires a pick in every group, then adds tests and measures through
 * TreeEditor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace VelneZo
{
    /// <summary>
    /// Interaction logic for SelectTransWnd.xaml
    /// </summary>
    public partial class SelectTransWnd : Window
    {
        #region Internal class ImportGroup
        /// <summary>
        /// Per-tab state: the manufacturer/serial pair, the results it covers and the transformer
        /// picked for them. ConsiderInfo raises PropertyChanged only when the value really changes,
        /// so assigning the same value triggers no refill.
        /// </summary>
        private class ImportGroup : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts true, so each new tab filters the transformer list by its pair until the user
            /// clears the checkbox.
            /// </summary>
            bool m_ConsiderInfo = true;
            public string Mnf;
            public string SerNo;
            public List<ResultXFRA> Results;
            public Transformer SelectedTrans;

            public bool ConsiderInfo
            {
                get
                {
                    return m_ConsiderInfo;
                }
                set
                {
                    if (m_ConsiderInfo != value)
                    {
                        m_ConsiderInfo = value;
                        OnPropertyChanged("ConsiderInfo");
                    }
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        private List<ResultXFRA> m_Results;
        private ObservableCollection<Transformer> m_Source;

        /// <summary>
        /// Filtered view of m_Source for the selected tab; FillTransList clears and refills this
        /// same instance instead of assigning a new collection.
        /// </summary>
        public ObservableCollection<Transformer> Transformers { get; set; }

        public SelectTransWnd(ObservableCollection<Transformer> transList, List<ResultXFRA> results)
        {
            InitializeComponent();
            Transformers = new ObservableCollection<Transformer>();
            m_Results = results;
            m_Source = transList;
            ResultsGroupBy();
        }
        /// <summary>
        /// Groups by manufacturer, then by serial number within each manufacturer, giving one tab
        /// per distinct pair, numbered from 1 across all manufacturers. Example: results (A,1),
        /// (A,1), (A,2), (B,1) give Group 1 for A/1 with two results, Group 2 for A/2 and Group 3
        /// for B/1.
        /// </summary>
        private void ResultsGroupBy()
        {
            List<IGrouping<string, ResultXFRA>> mResult = m_Results.GroupBy(arg => arg.TransManufacturer).ToList();
            int i = 1;
            foreach (var mGroupItem in mResult)
            {
                string mnf = mGroupItem.Key;
                List<IGrouping<string, ResultXFRA>> sGroupItem = mGroupItem.GroupBy(arg => arg.TransSerialNo).ToList();
                foreach (var sn in sGroupItem)
                {
                    var igr = new ImportGroup
                    {
                        Mnf = mnf,
                        SerNo = sn.Key,
                        Results = sn.ToList()
                    };
                    // A ConsiderInfo change refills the list; FillTransList reads the selected
                    // tab, which is the tab whose checkbox was toggled.
                    igr.PropertyChanged += Igr_PropertyChanged;

                    // Every other handler reaches the group through the tab's Tag.
                    TabItem tItem = new TabItem()
                    {
                        Header = Properties.Resources.Group + " " + i.ToString(),
                        Tag = igr
                    };
                    tItem.Content = new TextBlock
                    {
                        Background = System.Windows.Media.Brushes.LightGray,
                        Text = Properties.Resources.InfoFromFile + "\n" + Properties.Resources.Mfr + ": " + igr.Mnf + "\n" + Properties.Resources.SerialNum + ": " + igr.SerNo + "\n"
                    };
                    tctrlGroups.Items.Add(tItem);

                    i++;
                }
            }
            
        }
        private void Igr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FillTransList();
        }
        /// <summary>
        /// The filter depends on which key fields are non-empty: both, manufacturer only, serial
        /// only, or neither (all transformers). Example: Mnf "A" with an empty SerNo lists every
        /// transformer whose Manufacturer is "A". With ConsiderInfo off, all transformers are
        /// listed. The tab's earlier pick is then reselected.
        /// </summary>
        private void FillTransList()
        {
            // With no tab selected, for example when there were no results, there is no group to
            // filter for.
            if (tctrlGroups.SelectedItem == null)
                return;
            Transformers.Clear();
            var igr = (tctrlGroups.SelectedItem as TabItem).Tag as ImportGroup;
            if (igr.ConsiderInfo)
            {
                if (!string.IsNullOrEmpty(igr.Mnf) && !string.IsNullOrEmpty(igr.SerNo))
                {
                    foreach (var item in m_Source.Where(arg => arg.Manufacturer == igr.Mnf && arg.SerialNo == igr.SerNo).ToList())
                    {
                        Transformers.Add(item);
                    }
                }
                else if (!string.IsNullOrEmpty(igr.Mnf))
                {
                    foreach (var item in m_Source.Where(arg => arg.Manufacturer == igr.Mnf).ToList())
                    {
                        Transformers.Add(item);
                    }
                }
                else if (!string.IsNullOrEmpty(igr.SerNo))
                {
                    foreach (var item in m_Source.Where(arg => arg.SerialNo == igr.SerNo).ToList())
                    {
                        Transformers.Add(item);
                    }
                }
                else
                {
                    foreach (var item in m_Source)
                    {
                        Transformers.Add(item);
                    }
                }
            }
            else
            {
                foreach (var item in m_Source)
                {
                    Transformers.Add(item);
                }
            }
            // select item
            if (igr.SelectedTrans != null)
            {
                // The list has just been refilled; UpdateLayout makes the tree create its
                // containers, so the tab's earlier pick can be selected again.
                tvTrans.UpdateLayout();
                // Returns null when the earlier pick is not in the refilled list, for example
                // after a stricter filter; the tree then stays unselected.
                var tvItem = tvTrans.ItemContainerGenerator.ContainerFromItem(igr.SelectedTrans) as TreeViewItem;
                if (tvItem != null)
                    tvItem.IsSelected = true;
            }
        }

        /// <summary>
        /// The current tab's pick is written first because TctrlGroups_SelectionChanged stores a
        /// selection only when a tab is left. Returns false at the first group with no pick.
        /// </summary>
        private bool CheckGroups()
        {
            ((tctrlGroups.SelectedItem as TabItem).Tag as ImportGroup).SelectedTrans = tvTrans.SelectedItem as Transformer;
            // Check each tab selection
            foreach (TabItem item in tctrlGroups.Items)
            {
                if ((item.Tag as ImportGroup).SelectedTrans == null)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// The test name is Identifier plus the short date, so results with the same identifier on
        /// the same day share one test. First throws when no test under the picked transformer has
        /// that name, and the catch creates and adds the test. A failed file import shows a message
        /// and moves on to the next result.
        /// </summary>
        private void SaveMeasures()
        {
            foreach (TabItem item in tctrlGroups.Items)
            {
                var igr = item.Tag as ImportGroup;
                
                foreach (var measure in igr.Results)
                {
                    string testName = measure.Identifier + " " + measure.TestTime.ToShortDateString();
                    TransTest tt;
                    try
                    {
                        tt = igr.SelectedTrans.Members.First(arg => arg.Name == testName);
                    }
                    catch
                    {
                        tt = new TransTest
                        {
                            Name = testName,
                            CreationTime = measure.TestTime,
                            Description = measure.TestComment
                        };
                        TreeEditor.AddTest(igr.SelectedTrans, tt);
                    }

                    TreeEditor.AddMeasure(tt, measure.Measurement);
                    try
                    {
                        TreeEditor.ImportMeasureFile(measure.FileName, measure.Measurement);
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// The old tab's pick is saved before FillTransList clears Transformers, otherwise it would
        /// be lost. Syncing the checkbox may run ChbConsiderInfo_Checked, but that writes the new
        /// tab's own value back and raises no change, so the list is refilled explicitly.
        /// </summary>
        private void TctrlGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                ((e.RemovedItems[0] as TabItem).Tag as ImportGroup).SelectedTrans = tvTrans.SelectedItem as Transformer;
            }
            if (e.AddedItems.Count > 0)
            {
                var igr = (e.AddedItems[0] as TabItem).Tag as ImportGroup;
                chbConsiderInfo.IsChecked = igr.ConsiderInfo;
            
                FillTransList();
            }
        }

        private void ChbConsiderInfo_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores checkbox events raised before the window has loaded.
            if (!IsLoaded)
                return;
            if (tctrlGroups.SelectedItem == null)
                return;
            ((tctrlGroups.SelectedItem as TabItem).Tag as ImportGroup).ConsiderInfo = chbConsiderInfo.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Pre-fills the editor with the tab's manufacturer and serial number; the null transformer
        /// means a new one is being created.
        /// </summary>
        private void BtnCreateNew_Click(object sender, RoutedEventArgs e)
        {
            var igr = (tctrlGroups.SelectedItem as TabItem).Tag as ImportGroup;

            TransEditor dlg = new TransEditor(TemplateEditor.TransTemplates, null)
            {
                Manufacturer = igr.Mnf,
                SerialNo = igr.SerNo
            };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                // Save new
                var newTrans = new Transformer
                {
                    Name = dlg.DisplayName,
                    Manufacturer = dlg.Manufacturer,
                    SerialNo = dlg.SerialNo,
                    Year = dlg.Year,
                    Location = dlg.Location,
                    TransType = dlg.TransType
                };
                try
                {
                    TreeEditor.AddTrans(newTrans);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Refills whether or not AddTrans threw, so the list reflects whatever the pool
                // now holds.
                FillTransList();
            }
        }

        /// <summary>
        /// The dialog returns true only after every group has a pick and the measures are saved.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckGroups())
            {
                SaveMeasures();
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(VelneZo.Properties.Resources.W_SelectTrans, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
