/*
 * Describes one plotted signal curve for binding: its name, its OxyPlot line colour with a text
 * form of that colour, and whether it is selected for display. Each setter stores the value and
 * raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using OxyPlot;

namespace VelneZo {

    public class ChartSignal : INotifyPropertyChanged {

		#region Properties

		private string m_Name;
		public string Name {
			get {
				return m_Name;
			}
			set {
				if (m_Name != value) {
					m_Name = value;
					OnPropertyChanged("Name");
				}
			}
		}
		private OxyColor m_Color;
		/// <summary>
		/// Цвет линии
		/// </summary>
		public OxyColor Color {
			get {
				return m_Color;
			}
			set {
				// ColorName is computed from Color and has no setter of its own, so it is
				// announced here too; otherwise bound text would keep showing the old colour.
				if (m_Color != value) {
					m_Color = value;
					OnPropertyChanged("Color");
					OnPropertyChanged("ColorName");
				}
			}
		}

		public string ColorName {
			get {
				return Color.ToString();
			}

		}

		private bool m_IsSelected;
		/// <summary>
		/// Выбрана ли кривая для отображения на графике
		/// </summary>
		public bool IsSelected {
			get {
				return m_IsSelected;
			}
			set {
				if (m_IsSelected != value) {
					m_IsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}
		#endregion Properties

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion PropertyChanged
	}


}
