/*
 * Converts a bound value to Visibility: a non-empty string shows the element, while null, an empty
 * string or any non-string value collapses it. The binding works one way only, since ConvertBack
 * throws.
 */
namespace App.Views {
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public sealed class StringToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is string) || string.IsNullOrEmpty((string)value)) {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
