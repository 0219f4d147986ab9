/*
 * WPF validation rules for the band editor. Two of them check single fields, a frequency text and
 * a required string, and one checks a whole band through its binding group; all messages come from
 * the resources.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using ValidationResult = System.Windows.Controls.ValidationResult;

namespace VelneZo
{
    public class FreqValidationRule : ValidationRule
    {
        // Правило для валидации значения частоты
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Parses with the thread's current culture rather than the cultureInfo argument; the
            // accepted range is 0 to 2e7 inclusive.
            if (!Double.TryParse(Convert.ToString(value), out double val))
            {
                return new ValidationResult(false, VelneZo.Properties.Resources.W_IllegalCharacters);
            }
            if (val < 0 || val > 2e+07)
            {
                return new ValidationResult(false, VelneZo.Properties.Resources.W_NumRange + " 0 - " + 2e+07.ToString());
            }
            return ValidationResult.ValidResult;
        }
    }

    public class StringValidationRule : ValidationRule
    {
        // Правило для проверки значения строки
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null and empty are both rejected, and a non-string value makes the cast throw.
            if (string.IsNullOrEmpty((string)value))
            {
                return new ValidationResult(false, VelneZo.Properties.Resources.W_ValueNotEmpty);
            }
            return ValidationResult.ValidResult;
        }
    }
    
    public class FrSettingsValidationRule : ValidationRule
    {
        // Правило для валидации настроек
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Only the first item of the binding group is validated, and it must be a
            // FrequencySettings.
            var freq = (value as System.Windows.Data.BindingGroup).Items[0] as FrequencySettings;
            // Equal MinFreq and MaxFreq pass, but each criterion needs MinValue strictly below
            // MaxValue; a criterion with only one bound set is not compared.
            if (freq.MinFreq > freq.MaxFreq)
            {
                return new ValidationResult(false, VelneZo.Properties.Resources.W_CmpMinMax);
            }
            foreach(InterpretationCriteria criteria in freq.Criterias)
            {
                if (criteria.MinValue.HasValue && criteria.MaxValue.HasValue)
                {
                    if (criteria.MinValue >= criteria.MaxValue)
                    {
                        return new ValidationResult(false, VelneZo.Properties.Resources.W_CmpMinMax);
                    }
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
