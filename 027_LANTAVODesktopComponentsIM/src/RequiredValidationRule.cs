/*
 * A WPF validation rule that fails only on a missing value.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace LANTAVO.Desktop.Components.IM
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var validationResult = new ValidationResult(true, null);
            // Only null and DBNull fail. An empty or whitespace string passes.
            if (value == null || value == DBNull.Value)
            {
                validationResult = new ValidationResult(false, "Required!");
            }
            return validationResult;
        }
    }
}
