/*
 * Describes a transformer type with its name, image path and test templates, and derives its
 * autotransformer flag, phase count and winding count from the name of its enum member. SubGroups
 * is null unless set elsewhere, and HasSubGroups reports exactly that.
 */
using VelneZo.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelneZo
{
	public class TransTemplate : INotifyPropertyChanged
	{
		#region Properties

		public TransTypeIndex Index { get; private set; }
		public string Name { get; private set; }
		public bool IsAuto { get; private set; }
		public int PhaseCount { get; private set; }
		public int WindingCount { get; private set; }

		public bool HasSubGroups { get { return this.SubGroups != null; } }
		public ObservableCollection<TransTemplate> SubGroups;
		public ObservableCollection<MeasureTestTemplate> Tests;
		public string ImgPath { get; private set; }

		#endregion


		public TransTemplate(TransTypeIndex type, string name, string imgPath)
		{
			this.Index = type;
			this.Name = name;
			this.Tests = new ObservableCollection<MeasureTestTemplate>();
			// Index must already be set, because SetProperties reads it.
			this.SetProperties();
			this.ImgPath = imgPath;
		}

		private void SetProperties()
		{
			// A member name containing "Auto" sets IsAuto; "P1" gives one phase, anything else
			// three; "W3" or "WithTertiary" gives three windings, anything else two.
			string type = this.Index.ToString();
			this.IsAuto = type.Contains("Auto");
			this.PhaseCount = type.Contains("P1") ? 1 : 3;
			this.WindingCount = (type.Contains("W3") || type.Contains("WithTertiary")) ? 3 : 2;
		}

		#region p. events

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
