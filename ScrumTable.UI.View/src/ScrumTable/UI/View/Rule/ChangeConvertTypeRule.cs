using System;
using System.Globalization;
using System.Windows.Controls;
using ScrumTable.Common;

namespace ScrumTable.UI.View.Rule
{
    /// <summary>
    /// Accepts an entered value only where it converts to the field's type; an empty entry is
    /// accepted as no value.
    /// </summary>
    public class ChangeConvertTypeRule : ValidationRule
    {
        public Type Type { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || Type == null || (value is string && ((string)value).Length == 0))
            {
                return ValidationResult.ValidResult;
            }
            object converted;
            return ObjectUtil.TryChangeType(value, Type, out converted)
                ? ValidationResult.ValidResult
                : new ValidationResult(false, value);
        }
    }
}
