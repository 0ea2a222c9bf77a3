/*
 * Inverts a bool in both directions for data bindings, so a two-way binding reads and writes back
 * the negated value. A null or non-bool value throws when it is cast.
 */
namespace BriroVex.ValueConverters
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
