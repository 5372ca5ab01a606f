/*
 * Two WPF binding converters that negate a bool. Anything that is not a true bool, null included,
 * counts as false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Core.Converter
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// true gives Collapsed; false, null or a non-bool gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Back again: Visible gives false, while Collapsed or Hidden gives true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is Visibility v && v == Visibility.Visible);
    }
}
