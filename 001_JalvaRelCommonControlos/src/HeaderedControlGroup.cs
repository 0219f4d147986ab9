/*
 * Shows one GroupBox per item of Items in a near-square grid inside root. Items are ordered by
 * ChannelSelector, and each box gets its header from HeaderSelector and its content from
 * ContentSelector. Setting a new Items moves the change subscription and rebuilds at once. Changes
 * inside an observable collection instead restart a 50 ms timer, so a burst of changes ends in a
 * single rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace JalvaRel.CommonControlos
{
	/// <summary>
	/// Interaction logic for HeaderedControlGroup.xaml
	/// </summary>
	public partial class HeaderedControlGroup : UserControl
	{
		public DispatcherTimer RenderDelay { get; } = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
		public HeaderedControlGroup()
		{
			InitializeComponent();
			this.RenderDelay.Tick += RenderDelay_Tick;
		}

		private void RenderDelay_Tick(object sender, EventArgs e)
		{
			// Stopping the timer makes it fire once per burst instead of every 50 ms.
			this.RenderDelay.Stop();
			this.Reset();
		}

		public static readonly DependencyProperty ItemsProperty =
			DependencyProperty.Register("Items", typeof(IEnumerable), typeof(HeaderedControlGroup), new PropertyMetadata(null, ItemsChangedCallback));

		public IEnumerable Items
		{
			get => (IEnumerable)GetValue(ItemsProperty);
			set => SetValue(ItemsProperty, value);
		}

		private static void ItemsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ret = d as HeaderedControlGroup;
			if (ret != null)
			{
				ret.ItemsChangedCallback(e.OldValue as IEnumerable);
			}
		}

		private void ItemsChangedCallback(IEnumerable oldValue)
		{
			// Unsubscribes from the replaced collection so its later changes no longer trigger
			// rebuilds here.
			if (oldValue is INotifyCollectionChanged icc)
			{
				icc.CollectionChanged -= Incc_CollectionChanged;
			}
			if (this.Items is INotifyCollectionChanged incc)
			{
				incc.CollectionChanged += Incc_CollectionChanged;
			}
			this.Reset();
		}

		public Func<object, UIElement> ContentSelector { get; set; }

		public Func<object, string> HeaderSelector { get; set; }

		public Func<object, int> ChannelSelector { get; set; }

		private void Incc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.RenderDelay.Stop();
			this.RenderDelay.Start();
		}

		private void Reset()
		{
			try
			{
				this.root.Children.Clear();
				if (this.Items == null)
				{
					return;
				}
				this.root.RowDefinitions.Clear();
				this.root.ColumnDefinitions.Clear();

				// ChannelSelector has to be set by now: OrderBy with no key selector throws, and
				// the empty catch then leaves root without children.
				var items = this.Items.OfType<object>().OrderBy(ChannelSelector).ToList();
				if (items.Count == 0)
				{
					// An empty collection leaves the grid with no cells and a light grey
					// background.
					this.root.Background = Brushes.LightGray;
					return;
				}
				else
				{
					this.root.Background = null;
				}

				// Rows are the square root of the count, rounded down; columns are count/rows plus
				// the remainder. E.g. 10 items give 3 rows and 4 columns, since 2 times 4 is 8,
				// which is less than 10, so no row is dropped.
				var rows = Math.Max(1, (int)Math.Sqrt(items.Count));
				var columns = Math.Max(items.Count / rows + items.Count % rows, 1);
				if (rows * columns - columns >= items.Count)
				{
					rows = Math.Max(rows - 1, 1);
				}

				// Definitions are added only when there is more than one, otherwise the grid's
				// single implicit row or column is used.
				if (rows > 1)
				{
					for (int i = 0; i < rows; i++)
					{
						this.root.RowDefinitions.Add(new RowDefinition());
					}
				}

				if (columns > 1)
				{
					for (int i = 0; i < columns; i++)
					{
						this.root.ColumnDefinitions.Add(new ColumnDefinition());
					}
				}

				for (int i = 0; i < rows; i++)
				{
					for (int i2 = 0; i2 < columns; i2++)
					{
						// Cells fill row by row from the sorted list, and cells left over at the
						// end stay empty.
						if (items.Count > 0)
						{
							var item = items[0];
							var ret = new GroupBox
							{
								Margin = new Thickness(2.5),
								Header = this.HeaderSelector?.Invoke(item),
								Content = this.ContentSelector?.Invoke(item),
							};
							Grid.SetRow(ret, i);
							Grid.SetColumn(ret, i2);
							this.root.Children.Add(ret);
							items.RemoveAt(0);
						}
					}
				}


			}
			catch (Exception)
			{
			}
		}
	}
}
