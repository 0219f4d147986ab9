using System;
using System.Windows.Data;

namespace VelneZo
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class StringNullOrEmptyToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and "" both map to false; anything other than a string throws
            // InvalidCastException.
            return !(System.String.IsNullOrEmpty((System.String)value));
        }

        public object ConvertBack(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
