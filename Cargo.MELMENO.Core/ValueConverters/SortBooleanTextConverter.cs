/*
 * Convert shows true as Ascending and anything else, null included, as Descending; ConvertBack
 * returns true only for the exact string Ascending, so the pair round-trips.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>The sort order label for an is-ascending flag.</summary>
    public class SortBooleanTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ascending && ascending ? "Ascending" : "Descending";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "Ascending".Equals(value);
        }
    }
}
