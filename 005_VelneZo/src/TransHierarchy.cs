/*
 * Builds the measurement tree shown in a WPF view: a Transformer holds TransTest items in Members,
 * and each TransTest holds Measurement items in its own Members. Each level reports changes to
 * Description, isExpanded and Members through its own PropertyChanged event, so bound tree nodes
 * refresh and expand. Measurement keeps raw device data tagged by DataType and turns it on request
 * into a flat List<MeasurePoint>, with GetSignal(int) picking one channel of VelneZo7 data.
 * Setting Measurement.Owner also stores the parent in the ItemHelper.ParentProperty dependency
 * property, linking a node back to its test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VelneZo
{
    /// <summary>Иерархия дерева измерений</summary>
    public class Transformer : DependencyObject, INotifyPropertyChanged
    {
        private ObservableCollection<TransTest> m_Children = new ObservableCollection<TransTest>();
        private string m_Name;
        private TransTemplate m_TransType;
        private bool _isExpanded;

        /// <summary> Название </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public string Description { get; private set; }
        
        public TransTemplate TransType 
        {
            get { return m_TransType; }
            set
            {
                if (m_TransType != value)
                {
                    m_TransType = value;
                    // Description has a private setter and is set only here, so it follows the
                    // Name of the last template assigned; both names are announced so bindings to
                    // either refresh.
                    Description = value.Name;
                    OnPropertyChanged("TransType");
                    OnPropertyChanged("Description");
                }
            }
        }
        public string Manufacturer {get; set; }
        public string SerialNo {get; set; }
        /// <summary>
        /// Year and Location are public fields rather than properties, so changes raise no
        /// PropertyChanged and WPF bindings cannot target them.
        /// </summary>
        public string Year;
        public string Location;
        public bool isExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("isExpanded");
                }
            }
        }
        public ObservableCollection<TransTest> Members
        {
            get { return m_Children; }
            // Swaps the whole collection and announces Members even when the same instance is
            // assigned; views bound to the old collection follow the new one only through that
            // event.
            set 
            {
                m_Children = value;
                OnPropertyChanged("Members");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public class TransTest : DependencyObject, INotifyPropertyChanged, IParent<object>, IComparable<TransTest>
    {
        private ObservableCollection<Measurement> m_Children = new ObservableCollection<Measurement>();
        private string m_Description = string.Empty;
        private bool _isExpanded;

        public string TapPosition = string.Empty;
        public MeasureTestTemplate TestTemplate;
        /// <summary>
        /// Plain auto-property, so unlike Description a new name is not announced to bound views.
        /// </summary>
        public string Name
        {
            get; set;
        }
        public string Description 
        {
            get
            {
                return m_Description;
            }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        public string Folder;
        public ObservableCollection<Measurement> Members
        {
            get { return m_Children; }
            set
            {
                m_Children = value;
                OnPropertyChanged("Members");
            }
        }
        /// <summary>
        /// Plain field with no notification; unlike Measurement.Owner it sets no dependency
        /// property.
        /// </summary>
        public Transformer Owner;
        public bool isExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("isExpanded");
                }
            }
        }
        public DateTime CreationTime;

        /// <summary>
        /// Reachable only through IParent&lt;object&gt;. The cast succeeds because
        /// IEnumerable&lt;T&gt; is covariant for reference types, and it hands back the live
        /// collection rather than a copy.
        /// </summary>
        IEnumerable<object> IParent<object>.GetChildren()
        {
            return (IEnumerable<object>)Members;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Orders tests by CreationTime, earliest first, so sorting a list of tests puts them in
        /// chronological order.
        /// </summary>
        public int CompareTo(TransTest obj)
        {
            return this.CreationTime.CompareTo(obj.CreationTime);
        }
    }
    public class Measurement : DependencyObject, INotifyPropertyChanged
    {
        private TransTest m_Owner;
        private string m_Description = string.Empty;

        public string Name { get; private set; }
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        public DateTime CreationTime { get; private set; }
        public DataType Type { get; private set; }
        public object Data { get; private set; }
        public string FileName;
        public TransTest Owner
        {
            get { return m_Owner; }
            set
            {
                m_Owner = value;
                // SetValue runs on every assignment, null included, and as a DependencyObject call
                // it must happen on the thread that created this object.
                SetValue(ItemHelper.ParentProperty, m_Owner);
            }
        }
        /// <summary>
        /// Builds the display name from the Signal resource, a space and the time, then prefixes a
        /// tag by type: VelneZo7 gives "LF-" followed by that text, Import gives "I-".
        /// </summary>
        public Measurement(DateTime creationTime, DataType type = DataType.Unknown, object data = null)
        {
            // Unknown and unlisted types get the same "SFRA-" prefix as VelneZo6. The time text
            // follows the current culture.
            Name = Properties.Resources.Signal + ' ' + creationTime.ToString();
            switch(type)
            {
                case DataType.Import: Name = Name.Insert(0, "I-"); break;
                case DataType.VelneZo6: Name = Name.Insert(0, "SFRA-"); break;
                case DataType.VelneZo7: Name = Name.Insert(0, "LF-"); break;
                default: Name = Name.Insert(0, "SFRA-"); break;
            }
            CreationTime = creationTime;
            Type = type;
            Data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Сигнал с канала заземлен?</summary>
        /// <param name="chNum">Номер канала 1-грунт, 2-корпус</param>
        public bool IsChGrounded(int chNum)
        {
            //Сигнал заземлен?
            if (Type == DataType.VelneZo7)
            {
                // Only channels 1 and 2 carry a ground flag. Any other number, and any type but
                // VelneZo7, gives false.
                if (chNum < 1 || chNum > 2) return false;

                // Data is taken to hold a Velnezo7Measure whenever Type is VelneZo7; the null
                // check covers a measurement created without data.
                Velnezo7Measure fr7Data = (Velnezo7Measure)this.Data;
                if (fr7Data == null) return false;
                
                // Options is tested as a bit mask: a nonzero AND with the channel's flag means
                // that channel was grounded, whatever other bits are set.
                if (chNum == 1) return ((int)fr7Data.header.Command.Options & (int)MeasureOption.Channel_1_Grounded) != 0;
                else return ((int)fr7Data.header.Command.Options & (int)MeasureOption.Channel_2_Grounded) != 0;

            }

            return false;
        }

        /// <summary>Обновление данных замера. Используется для замеров с автопривязкой</summary>
        public void UpdateData(object data)
        {
            // Replaces only the data; Type stays as set in the constructor and no change is
            // announced, so the new object must match Type for GetSignal and IsChGrounded to cast
            // it.
            this.Data = data;
        }

        /// <summary>Получить сигнал замера.</summary>
        /// <returns>Одномерный сигнал</returns>
        public List<MeasurePoint> GetSignal()
        {
            // A measurement without data yields an empty list rather than null.
            if (Data == null) return new List<MeasurePoint>();
            if (Type == DataType.Import)
            {
                // Import data is returned as the stored list itself, so changes to the result
                // change this measurement.
                return (List<MeasurePoint>)Data;
            }
            else if(Type == DataType.VelneZo6)
            {
                Velnezo6Measure fr6 = (Velnezo6Measure)Data;
                List<MeasurePoint> res = new List<MeasurePoint>();
                // Reads header.CountPoint points, so the data array must hold at least that many
                // entries.
                for (int i = 0; i < fr6.header.CountPoint; i++)
                    res.Add(new MeasurePoint(fr6.data[i].Ampl, fr6.data[i].Freq, fr6.data[i].Phase, fr6.data[i].Imp));
                return res;
            }
            else if (Type == DataType.VelneZo7)
            {
                Velnezo7Measure fr7 = (Velnezo7Measure)Data;
                List<MeasurePoint> res = new List<MeasurePoint>();
                // Takes amplitude and phase from index 1 with 0 as the fourth argument, giving
                // channel 1's curve without the Rx, Tg and Cx values that GetSignal(1) adds.
                for (int i = 0; i < fr7.header.CountPoint; i++)
                    res.Add(new MeasurePoint(fr7.data[i].Ampl[1], fr7.data[i].Freq, fr7.data[i].Phase[1], 0));
                return res;
            }
            else return new List<MeasurePoint>();
        }
        
        /// <summary>Получить сигнал замера с номером канала</summary>
        /// <param name="chNum">Номер канала</param>
        /// <returns>Одномерный сигнал</returns>
        public List<MeasurePoint> GetSignal(int chNum)
        {
            if (Data == null) return new List<MeasurePoint>();
            if (Type == DataType.Import)
            {
                // Import data ignores chNum and returns the same stored list for every channel.
                return (List<MeasurePoint>)Data;
            }
            // VelneZo6 data gives an empty list here and is read only by the overload without a
            // channel.
            if (Type == DataType.VelneZo7)
            {
                Velnezo7Measure fr7 = (Velnezo7Measure)Data;
                List<MeasurePoint> res = new List<MeasurePoint>();
                for (int i = 0; i < fr7.header.CountPoint; i++)
                {
                    // Channel 0 has no Rx, Tg or Cx values and gets 0; channels 1 and 2 add their
                    // own. Any other number skips every point, so chNum 3 returns an empty list
                    // after CountPoint passes.
                    switch (chNum)
                    {
                        case 0: res.Add(new MeasurePoint(fr7.data[i].Ampl[chNum], fr7.data[i].Freq, fr7.data[i].Phase[chNum], 0)); break;
                        case 1: res.Add(new MeasurePoint(fr7.data[i].Ampl[chNum], fr7.data[i].Freq, fr7.data[i].Phase[chNum], fr7.data[i].Rx1, fr7.data[i].Tg1, fr7.data[i].Cx1)); break;
                        case 2: res.Add(new MeasurePoint(fr7.data[i].Ampl[chNum], fr7.data[i].Freq, fr7.data[i].Phase[chNum], fr7.data[i].Rx2, fr7.data[i].Tg2, fr7.data[i].Cx2)); break;
                        default: continue;
                    }
                }
                return res;
            }
            else return new List<MeasurePoint>();
        }
    }
}
