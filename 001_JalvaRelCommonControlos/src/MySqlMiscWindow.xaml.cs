/*
 * Modal dialog whose controls bind to the object passed in. OK closes it with DialogResult true,
 * and Escape closes it without setting a result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalvaRel.CommonControlos
{
	/// <summary>
	/// Interaction logic for MySqlMiscWindow.xaml
	/// </summary>
	public partial class MySqlMiscWindow : Window
	{
		public MySqlMiscWindow(object selectedObject)
		{
			InitializeComponent();
			this.DataContext = selectedObject;
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
				return;
			}
			base.OnKeyDown(e);
		}
	}
}
