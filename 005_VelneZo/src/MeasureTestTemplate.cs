/*
 * Describes one measurement in a transformer test plan: input and output phase, test type, shorted
 * and grounded terminals, plus device type, name and image path. The text methods resolve a
 * labeling protocol through TransTestLabeling and turn phases and test types into names with it,
 * so the same template can be shown under different terminal naming schemes. Input, Output and
 * TestType raise PropertyChanged only when the value really changes; the public fields and other
 * properties raise nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using OxyPlot;
using System.Windows;
using System.Runtime.CompilerServices;
namespace VelneZo
{
    public class MeasureTestTemplate : INotifyPropertyChanged, ICloneable
    {
        #region Fields

        private TransPhaseID m_Input;
        private TransPhaseID m_Output;
        private TestTypeIndex m_TestType;

        /// <summary>
        /// A plain field, so changing it raises no PropertyChanged.
        /// </summary>
        public bool IsUserTemplate;

        /// <summary>
        /// Shorted is shown only for SHORT tests, joined with '-'; Grounded only for IIW tests,
        /// joined with ','. Changes to these collections raise their own CollectionChanged, not
        /// this object's PropertyChanged.
        /// </summary>
        public ObservableCollection<TransPhaseID> Shorted = new ObservableCollection<TransPhaseID>();
        public ObservableCollection<TransPhaseID> Grounded = new ObservableCollection<TransPhaseID>();

        #endregion

        #region Properties

        public TransPhaseID Input
        {
            get { return this.m_Input; }
            set
            {
                if (m_Input != value)
                {
                    m_Input = value;
                    OnPropertyChanged();
                }
            }
        }

        public TransPhaseID Output
        {
            get { return this.m_Output; }
            set
            {
                if (m_Output != value)
                {
                    m_Output = value;
                    OnPropertyChanged();
                }
            }
        }

        public TestTypeIndex TestType
        {
            get { return this.m_TestType; }
            set
            {
                if (m_TestType != value)
                {
                    m_TestType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// нулевая ведущая н-е КЗ для автогрупп
        /// </summary>
        public bool IsNecessary;

        public string ImgPath { get; set; }

        /// <summary>
        /// Set only by the constructors; the parameterless one gives VelneZo6.
        /// </summary>
        public VelnezoDevices DeviceType { get; private set; }

        /// <summary>
        /// Stays null with the first two constructors; it appears only in LF labels, so an unnamed
        /// LF test shows "[LF ]".
        /// </summary>
        public string Name { get; private set; }

        public MeasureTestTemplate()
        {
            DeviceType = VelnezoDevices.VelneZo6;
        }

        public MeasureTestTemplate(VelnezoDevices deviceType)
        {
            DeviceType = deviceType;
        }

        public MeasureTestTemplate(VelnezoDevices deviceType, string testName)
        {
            DeviceType = deviceType;
            Name = testName;
        }
        #endregion

        #region private methods
        /// <summary>
        /// GetProtocol may give null; the ?. then yields null, which concatenates as an empty
        /// string.
        /// </summary>
        private string PhaseToString(TransPhaseID phase, TestNameTypeIndex labeling)
        {
            return TransTestLabeling.GetProtocol(labeling)?.PhaseToString(phase);
        }

        private string PhaseToString(TransPhaseID phase, TestNameType protocol)
        {
            return protocol?.PhaseToString(phase);
        }

        private string TestTypeToString(TestTypeIndex test, TestNameTypeIndex labeling)
        {
            return TransTestLabeling.GetProtocol(labeling)?.TypeToString(test);
        }

        private string TestTypeToString(TestTypeIndex test, TestNameType protocol)
        {
            return protocol?.TypeToString(test);
        }

        public string InputToString(TestNameTypeIndex labeling)
        {
            return this.PhaseToString(this.Input, labeling);
        }

        public string OutputToString(TestNameTypeIndex labeling)
        {
            return this.PhaseToString(this.Output, labeling);
        }

        /// <summary>
        /// Each terminal is followed by the separator and trailing separators are trimmed, e.g.
        /// names X and Y with '-' build "X-Y-" and return "X-Y"; an empty list gives "", and if
        /// every name is null, "--" trims to "".
        /// </summary>
        private string GetTerminalsList(ObservableCollection<TransPhaseID> list, TestNameTypeIndex labeling, char separator)
        {
            string result = string.Empty;
            foreach (var item in list)
            {
                result += this.PhaseToString(item, labeling) + separator.ToString();
            }

            return result.TrimEnd(separator);
        }

        /// <summary>
        /// Same as the overload above but takes an already resolved protocol, so the lookup is not
        /// repeated for each terminal.
        /// </summary>
        private string GetTerminalsList(ObservableCollection<TransPhaseID> list, TestNameType protocol, char separator)
        {
            string result = string.Empty;
            foreach (var item in list)
            {
                result += this.PhaseToString(item, protocol) + separator.ToString();
            }

            return result.TrimEnd(separator);
        }

        #endregion

        #region public methods

        public string GetShortedTerminals(TestNameTypeIndex labeling)
        {
            return this.GetTerminalsList(this.Shorted, labeling, '-');
        }

        public string GetShortedTerminals(TestNameType protocol)
        {
            return this.GetTerminalsList(this.Shorted, protocol, '-');
        }

        public string GetGroundedTerminals(TestNameTypeIndex labeling)
        {
            return this.GetTerminalsList(this.Grounded, labeling, ',');
        }

        public string GetGroundedTerminals(TestNameType protocol)
        {
            return this.GetTerminalsList(this.Grounded, protocol, ',');
        }

        /// <summary>
        /// Output has the form "in-out [type terms]", e.g. a SHORT test with two shorted terminals
        /// gives "in-out [SHORT a-b]". The protocol is looked up once and reused for every part.
        /// </summary>
        public string MeasureToString(TestNameTypeIndex labeling)
        {
            TestNameType protocol = TransTestLabeling.GetProtocol(labeling);

            string output = this.PhaseToString(this.Input, protocol) +
                            "-" +
                            this.PhaseToString(this.Output, protocol);

            output += " [" + this.TestTypeToString(this.TestType, protocol);

            // A SHORT test with an empty Shorted list shows just the type, with no trailing space.
            if (this.TestType == TestTypeIndex.SHORT && this.Shorted.Count > 0)
                output += " " + this.GetShortedTerminals(protocol);

            if ((this.TestType == TestTypeIndex.IIW) && (this.Grounded.Count > 0))
                output += ", GND " + this.GetGroundedTerminals(protocol);

            // LF, LF_PIN and LF_USER replace everything built so far, so phases and terminals
            // never appear for them, only the Name.
            if (this.TestType == TestTypeIndex.LF)
                output = "[LF " + this.Name;

            if (this.TestType == TestTypeIndex.LF_PIN)
                output = "[LF PIN " + this.Name;

            if (this.TestType == TestTypeIndex.LF_USER)
                output = "[LF USER " + this.Name;

            // Added for every test type, including the replaced LF texts.
            output += "]";

            return output;
        }

        /// <summary>
        /// Returns the same instance so the image can be set in a chain right after construction.
        /// </summary>
        public MeasureTestTemplate setImg(string imgPath)
        {
            this.ImgPath = imgPath;
            return this;
        }
        #endregion

        #region p. events

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// MemberwiseClone copies the phases, test type, flags, name, device type and image path;
        /// without the replacements below, the copy would share the original's collections and its
        /// event subscribers.
        /// </summary>
        public object Clone()
        {
            // The clone gets its own copies of the Shorted and Grounded collections and starts
            // with no PropertyChanged subscribers.
            var clone = (MeasureTestTemplate)this.MemberwiseClone();
            clone.Shorted = new ObservableCollection<TransPhaseID>(this.Shorted);
            clone.Grounded = new ObservableCollection<TransPhaseID>(this.Grounded);
            clone.PropertyChanged = null;
            return clone;
        }

        #endregion
    }
}
