/*
 * A WPF validation rule that fails a null or empty value with a fixed "required" message and
 * passes anything else.
 */
using System.Windows.Controls;
using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult ret = new ValidationResult(true, null);
            if (value != null)
            {
                // Adding the value to an empty string gives its string form, so a non-string value
                // whose text is empty also fails; whitespace passes, because only zero length is
                // checked.
                string str = string.Empty + value;
                if (str.Length == 0)
                {
                    ret = new ValidationResult(false, "This field is required");
                }
            }
            else
            {
                ret = new ValidationResult(false, "This field is required");
            }
            return ret;
        }
    }
}
