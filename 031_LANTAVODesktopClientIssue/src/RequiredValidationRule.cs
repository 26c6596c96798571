using System;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.Issue
{
    public class RequiredValidationRule : ValidationRule
    {
        /// <summary>
        /// Only null and DBNull fail. An empty string is not null, so it passes.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            if (value == null || value == DBNull.Value)
            {
                result = new ValidationResult(false, "Required!");
            }
            return result;
        }
    }
}
