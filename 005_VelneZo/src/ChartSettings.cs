/*
 * Holds chart display options, here whether frequency areas are shown, seeded from the saved
 * application setting when the instance is created. A change is written to the setting and saved
 * at once. It is then raised through PropertyChanged and through the separate
 * FreqAreasVisibleChanged event.
 */
using System.ComponentModel;

namespace VelneZo {
    public class ChartSettings : INotifyPropertyChanged {

		#region Display freq areas

		private bool m_isShowFreqAreas = Properties.Settings.Default.isShowFreqAreas;
		public bool IsShowFreqAreas {
			get {
				return m_isShowFreqAreas;
			}
			set {
				// The equality check keeps a repeated assignment of the same value from saving the
				// settings again and firing both events.
				if (m_isShowFreqAreas != value) {
					m_isShowFreqAreas = value;
					Properties.Settings.Default.isShowFreqAreas = value;
					Properties.Settings.Default.Save();
					OnPropertyChanged("IsShowFreqAreas");
					OnFreqAreasVisibleChanged("IsShowFreqAreas");
				}
			}
		}

		public event PropertyChangedEventHandler FreqAreasVisibleChanged;
		private void OnFreqAreasVisibleChanged(string propertyName) {
			FreqAreasVisibleChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion Display freq areas

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
        #endregion PropertyChanged
    }
}
