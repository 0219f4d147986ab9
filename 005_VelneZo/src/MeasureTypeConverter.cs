/*
 * WPF binding converters and a binding-group validation rule for measurement test entries. The
 * converters turn TestType and TransPhase objects into display text, and turn a bool into one of
 * two connection captions. GroupToEnabledConverter checks a MeasureTestView's group name for the
 * same alternative-connection caption that TestTypeConverter returns for true. The validation rule
 * looks up the labeling scheme from the application settings through
 * TransTestLabeling.GetProtocol, so its messages use that scheme's test names.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace VelneZo
{
    [ValueConversion(typeof(TestType), typeof(string))]
    public class MeasureTypeConverter : IValueConverter
    {
        /// <summary>
        /// Expects a TestType and returns its long description, e.g. "End-to-End Short-Circuit" for
        /// the SHORT entry.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TestType val = (TestType)value;
            return val.Desc;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = (string)value;
            return null;
        }
    }



    [ValueConversion(typeof(bool), typeof(string))]
    public class TestTypeConverter : IValueConverter
    {
        /// <summary>
        /// False selects the recommended-connection caption and true the alternative one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return VelneZo.Properties.Resources.RecommendedTestConnections;
            }
            else
            {
                return VelneZo.Properties.Resources.AlternativeTestConnection;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class ComboItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // TestType and TransPhase items show their short Name, e.g. "TA" or "H1" under IEEE
            // labeling; any other value passes through unchanged.
            if (value is TestType)
                return ((TestType)value).Name;
            if (value is TransPhase)
                return ((TransPhase)value).Name;
            return value;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class GroupToEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only when the group name contains the alternative-connection caption; values
            // that are not a MeasureTestView, null included, give true.
            if (value is MeasureTestView)
            {
                return (value as MeasureTestView).GroupName.Contains(VelneZo.Properties.Resources.AlternativeTestConnection);
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }


    public class MeasureTestViewValidationRule : ValidationRule
    {
        /* Functions */
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            MeasureTestView meas = (value as BindingGroup).Items[0] as MeasureTestView;
            // Using the same terminal as input and output is checked first, so its message wins
            // over the later ones.
            if (meas.Input.Id == meas.Output.Id)
            {
                return new ValidationResult(false, Properties.Resources.W_CmpInOut); ;
            }

            // If no scheme matches, protocol is null, the ?. chain yields null and the test name
            // becomes empty text in the messages.
            TestNameType protocol = TransTestLabeling.GetProtocol((TestNameTypeIndex)Properties.Settings.Default.DefaultLabeling);

            // Shorted terminals are accepted only on a SHORT test, which every shown scheme names
            // "short".
            if ((meas.TestType.Id != TestTypeIndex.SHORT) && (!string.IsNullOrEmpty(meas.Shorted)))
            {
                return new ValidationResult(false, Properties.Resources.W_ShortedTerminals + " " +
                    protocol?.TestTypes
                        .First(arg => arg.Id == TestTypeIndex.SHORT)
                        .Name + " " + Properties.Resources.TestOnly);
            }

            // Grounded terminals are accepted only on an IIW test, named "IIW", "ICIW" or "TA"
            // depending on the scheme.
            if ((meas.TestType.Id != TestTypeIndex.IIW) && (!string.IsNullOrEmpty(meas.Grounded)))
            {
                return new ValidationResult(false, Properties.Resources.W_GroundedTerminals + " " +
                    protocol?.TestTypes
                        .First(arg => arg.Id == TestTypeIndex.IIW)
                        .Name + " " + Properties.Resources.TestOnly);
            }

            return ValidationResult.ValidResult;
        }
    }
}
