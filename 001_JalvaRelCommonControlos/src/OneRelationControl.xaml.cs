/*
 * Displays one RelationDiagramElement given through ItemsSource, with its background colour set
 * through Fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalvaRel.CommonControlos
{
	/// <summary>
	/// Interaction logic for OneRelationControl.xaml
	/// </summary>
	public partial class OneRelationControl : UserControl
	{
		public OneRelationControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fill is a plain property that writes straight to the inner border's Background, so it
		/// cannot be bound or styled.
		/// </summary>
		public Brush Fill
		{
			get => this.border.Background;
			set => this.border.Background = value;
		}

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(RelationDiagramElement), typeof(OneRelationControl), new FrameworkPropertyMetadata(null, ItemsSourceChanged));

		/// <summary>
		/// These four are plain CLR properties with no change notification; the control itself does
		/// not read them.
		/// </summary>
		public bool IsExternal { get; set; }
		public bool IsIndependant { get; set; }
		public double Left { get; set; }
		public double Top { get; set; }

		public RelationDiagramElement ItemsSource
		{
			get { return (RelationDiagramElement)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ret = d as OneRelationControl;
			if (ret != null)
			{
				ret.ItemsSourceChanged();
			}
		}

		internal void ItemsSourceChanged()
		{
		}

		/// <summary>
		/// Shows the element's text, and falls back to the default type name when ItemsSource is
		/// null.
		/// </summary>
		public override string ToString()
		{
			if (this.ItemsSource != null)
			{
				return this.ItemsSource.ToString();
			}
			return base.ToString();
		}
	}
}
