/*
 * Maps a bound bool to Visible or Collapsed, so false hides the element and frees its layout
 * space; the conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace SoldaNex.ViewModels
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires an actual bool; a null or a value of another type throws instead
            // of being treated as false.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A two-way binding that tries to write a Visibility back to its source throws here.
            throw new NotSupportedException();
        }
    }
}
