/*
 * Shows a header with the item count and a button that edits Items. By default the button opens a
 * modal CustomCollectionEditor whose result replaces the list's contents; when ShowDelegate is
 * set, that delegate runs instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalvaRel.CommonControlos
{
	/// <summary>
	/// Interaction logic for ItemsField.xaml
	/// </summary>
	public partial class ItemsField : UserControl
	{
		public ItemsField()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty ItemsProperty =
			DependencyProperty.Register("Items", typeof(IEnumerable), typeof(ItemsField));

		public IEnumerable Items
		{
			get { return (IEnumerable)GetValue(ItemsProperty); }
			set { SetValue(ItemsProperty, value); }
		}

		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(string), typeof(ItemsField));

		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// When set, this runs in place of the built-in dialog, and Items and Header are not
		/// touched.
		/// </summary>
		public Action ShowDelegate;

		private void show_editor_Click(object sender, RoutedEventArgs e)
		{
			if (this.ShowDelegate == null)
			{
				var d = new CustomCollectionEditor(this.Items) { Owner = Window.GetWindow(this) };
				if (d.ShowDialog() == true)
				{
					// Only an IList source is written back. The same instance is cleared and
					// refilled rather than replaced, and the header count is rebuilt to match.
					var iList = this.Items as IList;
					if (iList != null)
					{
						iList.Clear();
						foreach (var item in d.Items)
						{
							iList.Add(item);
						}
						this.Header = $"{Properties.Resources.Total}: {this.Items.Cast<object>().Count()}";
					}
				}
			}
			else
			{
				this.ShowDelegate();
			}
		}
	}
}
