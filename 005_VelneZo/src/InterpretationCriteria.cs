/*
 * Holds the bounds of the Rxy range for one deformation level, along with a readable text of that
 * range. Setting either bound rebuilds Text before the change is announced, so handlers that read
 * Text see the new form.
 */
using System.ComponentModel;
using System.Linq;

namespace VelneZo {
    public class InterpretationCriteria : INotifyPropertyChanged {

		public Deformation Deformation { get; private set; }


		#region Properties

		private double? m_MinValue;

		public double? MinValue {
			get {
				return m_MinValue;
			}
			set {
				if (m_MinValue != value) {
					m_MinValue = value;
					TextFormatter();
					OnPropertyChanged("MinValue");
					OnPropertyChanged("Text");
				}
			}
		}

		private double? m_MaxValue;

		public double? MaxValue {
			get {
				return m_MaxValue;
			}
			set {
				if (m_MaxValue != value) {
					m_MaxValue = value;
					TextFormatter();
					OnPropertyChanged("MaxValue");
					OnPropertyChanged("Text");
				}
			}
		}

		private string m_Text = string.Empty;

		public string Text {
			get {
				return m_Text;
			}
		}
		#endregion Properties

		public InterpretationCriteria(DeformationType type) {
			try {
				// If no deformation of this type exists, the exception is swallowed and
				// Deformation stays null.
				Deformation = CorrelationAnalysis.Deformations.First(arg => arg.Type == type);
			}
			catch { }
		}

		#region Formatter

		/// <summary>
		/// Rebuilds the text from both bounds. Min 0.5 alone gives "0.5 &lt;= Rxy", Min 0.5 with
		/// Max 0.8 gives "0.5 &lt;= Rxy &lt; 0.8", and no bounds give an empty string.
		/// </summary>
		private void TextFormatter() {
			m_Text = "";

			if (MinValue.HasValue || MaxValue.HasValue)
            {
				if (MinValue.HasValue) {
					m_Text += $"{MinValue} <= ";
				}

				m_Text += "Rxy";

				if (MaxValue.HasValue) {
					m_Text += $" < {MaxValue}";
				}
			}
		}
		#endregion Formatter

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion PropertyChanged
	}
}
