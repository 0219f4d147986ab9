// A check-list item: an object and whether it is selected.
using System.ComponentModel;

namespace VelneZo
{
    public class SelectableObject<T> : INotifyPropertyChanged
    {
        private bool m_IsSelected;

        public T ObjectData { get; private set; }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public SelectableObject(T objectData)
        {
            ObjectData = objectData;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
