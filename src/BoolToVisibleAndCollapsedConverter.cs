/*
 * Maps a bool to a visibility name for WPF bindings: true gives "Collapsed" and false gives
 * "Visible", so a bound element hides when the value is true.
 */
using System;
using System.Windows.Data;

namespace SetupPagesLib
{
    public class BoolToVisibleAndCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws on a null or non-bool value.
            if ((bool)value == true)
            {
                return "Collapsed";
            }

            return "Visible";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact string "Collapsed" converts back to true, as Convert gave it.
            return (string)value == "Collapsed";
        }

        #endregion
    }
}
