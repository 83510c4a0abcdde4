/*
 * Both directions apply the same negation, so a null or non-bool source shows as true, and a real
 * bool round-trips through a two-way binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>Negates a bool, both ways; anything else counts as false.</summary>
    public class BooleanReverseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
