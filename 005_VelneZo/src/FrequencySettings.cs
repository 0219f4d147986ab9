/*
 * Describes one frequency band for interpretation: its name, abbreviation and bounds in hertz,
 * display strings built from those bounds, and a set of interpretation criteria. The four
 * deformation properties look up their criterion by type. GetConclusion maps a measured value to
 * the first criterion whose range contains it. The formatted strings and lookups are recomputed on
 * every read and raise no change events.
 */
using VelneZo.Properties;
using System;
using System.ComponentModel;
using System.Linq;

namespace VelneZo {
    public class FrequencySettings : INotifyPropertyChanged {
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

		private string m_Abbreviation;
		public string Abbreviation {
			get {
				return m_Abbreviation;
			}
			set {
				if (m_Abbreviation != value) {
					m_Abbreviation = value;
					OnPropertyChanged("Abbreviation");
				}
			}
		}

		private double m_MinFreq;
		public double MinFreq {
			get {
				return m_MinFreq;
			}
			set {
				if (m_MinFreq != value) {
					m_MinFreq = value;
					OnPropertyChanged("MinFreq");
				}
			}
		}

		private double m_MaxFreq;
		public double MaxFreq {
			get {
				return m_MaxFreq;
			}
			set {
				if (m_MaxFreq != value) {
					m_MaxFreq = value;
					OnPropertyChanged("MaxFreq");
				}
			}
		}

		public bool IsUserSettings { get; set; }

		public InterpretationCriterias Criterias { get; private set; }

		/// <summary>
		/// НачалоЧ.ЧастДиапазон с приставкой
		/// </summary>
		public string StartFreq {
			get {
				// With MinFreq 1500 this gives "1.5k" followed by the Hz resource text.
				return Freq_formatter(MinFreq) + Resources.Hz;
			}
		}
		/// <summary>
		/// КонецЧ.ЧастДиапазон с приставкой
		/// </summary>
		public string StopFreq {
			get {
				return Freq_formatter(MaxFreq) + Resources.Hz;
			}
		}
		/// <summary>
		/// ЧастДиапазон с приставкой
		/// </summary>
		public string FreqRange {
			get {
				return StartFreq + " - " + StopFreq;
			}
		}

		/// <summary>
		/// Each of these four looks up its criterion again on every read and yields null when none
		/// of that type exists.
		/// </summary>
		public InterpretationCriteria SevereDeformation {
			get {
				return DeformationCriteria(DeformationType.SevereDeformation);
			}
		}

		public InterpretationCriteria ObviousDeformation {
			get {
				return DeformationCriteria(DeformationType.ObviousDeformation);
			}
		}

		public InterpretationCriteria SlightDeformation {
			get {
				return DeformationCriteria(DeformationType.SlightDeformation);
			}
		}

		public InterpretationCriteria NormalWinding {
			get {
				return DeformationCriteria(DeformationType.NormalWinding);
			}
		}
		#endregion Properties

		#region Constructors
		public FrequencySettings() {
			Criterias = new InterpretationCriterias();
			IsUserSettings = true;
		}

		public FrequencySettings(string name, string abbreviation, double minFr, double maxFr, double? normMax = null, double? normMin = null,
			double? lightMax = null, double? lightMin = null, double? obvMax = null, double? obvMin = null, double? sevMax = null, double? sevMin = null) {
			Name = name;
			Abbreviation = abbreviation;
			MinFreq = minFr;
			MaxFreq = maxFr;
			Criterias = new InterpretationCriterias(normMax, normMin, lightMax, lightMin, obvMax, obvMin, sevMax, sevMin);
			IsUserSettings = true;
        }
        #endregion Constructors

        #region Freq formatter
        /// <summary>
        /// Divides by the matching power of 1000 and adds a k, M or B suffix: 999 stays "999", 1500
        /// gives "1.5k", 2500000 gives "2.5M". Numbers print in the current culture.
        /// </summary>
        private string Freq_formatter(double d) {
			if (d < 1000) {

				return string.Format("{0}", d);
			}
			else if (d >= 1000 && d < 1000000) {
				return string.Format("{0}k", d / 1000);
			}
			else if (d >= 1000000 && d < 1000000000) {
				return string.Format("{0}M", d / 1000000);
			}
			else if (d >= 1000000000) {
				return string.Format("{0}B", d / 1000000000);
			}

			// Reached only when every comparison above is false, as for NaN.
			return string.Format("{0}", d);
		}
        #endregion Freq formatter

        #region InterpretationCriteria

        /// <summary>
        /// Returns the first criterion whose deformation type matches. The exception First throws
        /// when nothing matches is caught and turned into null.
        /// </summary>
        public InterpretationCriteria DeformationCriteria(DeformationType type) {
			try {
				return Criterias.First(arg => type == arg.Deformation.Type);
			}
			catch (Exception) {
				return null;
			}

		}
        #endregion InterpretationCriteria

        /// <summary>
        /// A missing value gives NoData. Otherwise the criteria are checked in collection order and
        /// the first whose range holds the value wins, so order matters where ranges overlap.
        /// </summary>
        public DeformationType GetConclusion(double? value) {
			if (!value.HasValue) {
				return DeformationType.NoData;
			}

			foreach (var criteria in Criterias) {
				// Empty text means neither bound is set, so such a criterion is never matched.
				if (criteria.Text == "") {
					continue;
				}

				if (criteria.MinValue != null && value < criteria.MinValue) {
					continue;
				}
				
				// Ranges are half-open. With MinValue 0.6 and MaxValue 0.9, a value of 0.6
				// matches, but 0.9 is skipped and passed on to a later criterion.
				if (criteria.MaxValue != null && value >= criteria.MaxValue) {
					continue;
				}

				return criteria.Deformation.Type;
			}
			return DeformationType.NoData;
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion PropertyChanged
    }

}
