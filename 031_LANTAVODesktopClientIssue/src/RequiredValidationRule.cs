/*
 * Rejects empty required input during WPF binding validation, returning "Required!" as the error
 * content.
 */
using System;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.Issue
{
    public class RequiredValidationRule : ValidationRule
    {
        /// <summary>
        /// Null, DBNull and an empty string fail.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Starts as valid and is replaced only when the value is empty.
            ValidationResult result = new ValidationResult(true, null);
            if (value == null || value == DBNull.Value || (value is string && ((string)value).Length == 0))
            {
                result = new ValidationResult(false, "Required!");
            }
            return result;
        }
    }
}
