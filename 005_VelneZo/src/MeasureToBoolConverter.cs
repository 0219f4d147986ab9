using System;
using System.Windows.Data;

namespace VelneZo
{
    [ValueConversion(typeof(DataType), typeof(bool))]
    public class MeasureToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            // True for every measurement type except VelneZo7; value must be a boxed DataType.
            return (((DataType)value) == DataType.VelneZo7) ? false : true;
        }

        public object ConvertBack(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
