/*
 * Converts a boolean binding value to a font weight for WPF, bold for true and normal for false;
 * converting back always returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Printing;

namespace VelneZo
{
	public class BoolToBoldConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The cast throws on null or any non-bool value, so the bound source must be a bool.
			return (bool)value ? FontWeights.Bold : FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
