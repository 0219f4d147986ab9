/*
 * A bindable wrapper around one MeasureTestTemplate that shows its phases and test type and writes
 * edits back to it. The constructor resolves the template's stored ids into phase and test-type
 * objects and builds two independent selectable phase lists for shorted and grounded terminals.
 * Setting Input, Output or TestType copies the new id straight into Owner. Shorted and grounded
 * selections reach Owner only when UpdateShortedTermimals or UpdateGroundedTerminals runs, and
 * those calls also rebuild the display strings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace VelneZo
{
    public class MeasureTestView : INotifyPropertyChanged
    {
        private string m_GroupName = string.Empty;
        /// <summary>
        /// Comes from the template's IsUserTemplate flag in the constructor; it stays false when
        /// the parameterless constructor is used.
        /// </summary>
        public bool IsEnabled { get; private set; }
        public bool IsNessesery { get; private set; }
        /// <summary>
        /// Null after the parameterless constructor, so the setters below then change only this
        /// view.
        /// </summary>
        public MeasureTestTemplate Owner { get; private set; }
        public string GroupName
        {
            get
            {
                return m_GroupName;
            }

            set
            {
                if (value != m_GroupName)
                {
                    m_GroupName = value;
                    OnPropertyChanged("GroupName");
                }
            }
        }

        private TransPhase m_Input;
        public TransPhase Input
        {
            get
            {
                return m_Input;
            }

            set
            {
                if (value != m_Input)
                {
                    m_Input = value;
                    if (Owner != null)
                    {
                        // Only the id is stored on the template, not the TransPhase object itself.
                        Owner.Input = m_Input.Id;
                    }
                    OnPropertyChanged("Input");
                }
            }
        }

        private TransPhase m_Output;
        public TransPhase Output
        {
            get
            {
                return m_Output;
            }

            set
            {
                if (value != m_Output)
                {
                    m_Output = value;
                    if (Owner != null)
                    {
                        Owner.Output = m_Output.Id;
                    }
                    OnPropertyChanged("Output");
                }
            }
        }

        private TestType m_TestType;
        public TestType TestType
        {
            get
            {
                return m_TestType;
            }

            set
            {
                if (value != m_TestType)
                {
                    m_TestType = value;
                    if (Owner != null)
                    {
                        Owner.TestType = m_TestType.Id;
                    }
                    OnPropertyChanged("TestType");
                }
            }
        }

        /// <summary>
        /// A display string of selected shorted phase names joined by '-', refreshed by the
        /// constructor and UpdateShortedTermimals rather than by list changes.
        /// </summary>
        private string m_Shorted;
        public string Shorted
        {
            get
            {
                return m_Shorted;
            }

            set
            {
                m_Shorted = value;
                OnPropertyChanged("Shorted");
            }
        }
        private string m_Grounded;
        public string Grounded
        {
            get
            {
                return m_Grounded;
            }

            set
            {
                if (value != m_Grounded)
                {
                    m_Grounded = value;
                    OnPropertyChanged("Grounded");
                }
            }
        }

        /// <summary>
        /// Holds one wrapper per phase, in the order of the phases passed to the constructor.
        /// GroundedList gets separate wrapper objects, so selecting a phase in one list does not
        /// select it in the other.
        /// </summary>
        private ObservableCollection<SelectableObject<TransPhase>> m_shortedList;
        public ObservableCollection<SelectableObject<TransPhase>> ShortedList
        {
            get
            {
                return m_shortedList;
            }

            set
            {
                m_shortedList = value;
                OnPropertyChanged("ShortedList");
            }
        }
        
        private ObservableCollection<SelectableObject<TransPhase>> m_groundedList;
        public ObservableCollection<SelectableObject<TransPhase>> GroundedList
        {
            get
            {
                return m_groundedList;
            }

            set
            {
                m_groundedList = value;
                OnPropertyChanged("GroundedList");
            }
        }

        public MeasureTestView()
        {

        }

        /// <summary>
        /// Every id in test.Shorted and test.Grounded, and the Input, Output and TestType ids, must
        /// match an entry in phases or testTypes; otherwise First throws InvalidOperationException.
        /// Owner is assigned before the property setters run, so they write the same ids back to
        /// test.
        /// </summary>
        public MeasureTestView(string grName, MeasureTestTemplate test, ObservableCollection<TransPhase> phases, ObservableCollection<TestType> testTypes)
        {
            IsEnabled = test.IsUserTemplate;
            IsNessesery = test.IsNecessary;
            Owner = test;
            m_shortedList = new ObservableCollection<SelectableObject<TransPhase>>();
            m_groundedList = new ObservableCollection<SelectableObject<TransPhase>>();
            foreach (TransPhase phase in phases)
            {
                m_shortedList.Add(new SelectableObject<TransPhase>(phase));
                m_groundedList.Add(new SelectableObject<TransPhase>(phase));
            }
            // A duplicate id only selects the same entry again.
            foreach (TransPhaseID s in test.Shorted)
            {
                var ph = m_shortedList.First(arg => arg.ObjectData.Id == s);
                ph.IsSelected = true;
            }

            foreach (TransPhaseID g in test.Grounded)
            {
                var ph = m_groundedList.First(arg => arg.ObjectData.Id == g);
                ph.IsSelected = true;
            }
            GroupName = grName;
            Input = phases.First(arg => arg.Id == test.Input);
            Output = phases.First(arg => arg.Id == test.Output);
            TestType = testTypes.First(arg => arg.Id == test.TestType);
            // Shorted names are joined with '-' and grounded names with ','.
            Shorted = GetTerminalsList(ShortedList, '-');
            Grounded = GetTerminalsList(GroundedList, ',');
        }

        /// <summary>
        /// Collects the names of selected entries in list order. For example, if A and C are
        /// selected with '-', this builds "A-C-" and TrimEnd gives "A-C". With nothing selected the
        /// result is an empty string.
        /// </summary>
        private string GetTerminalsList(ObservableCollection<SelectableObject<TransPhase>> list, char separator)
        {
            string res = string.Empty;
            foreach (SelectableObject<TransPhase> ph in list)
            {
                if (ph.IsSelected)
                {
                    res += ph.ObjectData.Name + separator;
                }
            }

            return res.TrimEnd(separator);
        }

        /// <summary>
        /// Call this after the user toggles IsSelected in ShortedList. Clearing first makes
        /// Owner.Shorted hold exactly the currently selected ids, in list order, with no leftovers
        /// from earlier selections.
        /// </summary>
        public void UpdateShortedTermimals()
        {
            Shorted = GetTerminalsList(ShortedList, '-');
            if (Owner != null)
            {
                Owner.Shorted.Clear();
                foreach (SelectableObject<TransPhase> ph in ShortedList)
                {
                    if (ph.IsSelected)
                    {
                        Owner.Shorted.Add(ph.ObjectData.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the shorted update, but for GroundedList and Owner.Grounded, using ',' as
        /// the separator.
        /// </summary>
        public void UpdateGroundedTerminals()
        {
            Grounded = GetTerminalsList(GroundedList, ',');
            if (Owner != null)
            {
                Owner.Grounded.Clear();
                foreach (SelectableObject<TransPhase> ph in GroundedList)
                {
                    if (ph.IsSelected)
                    {
                        Owner.Grounded.Add(ph.ObjectData.Id);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the GroupName, Input, Output, TestType, Shorted, Grounded and list setters.
        /// IsEnabled, IsNessesery and Owner never raise it.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
