using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>
    /// The bound value is the key of an application resource (a colour); returns that resource, or
    /// Color.Default for an empty or unknown key.
    /// </summary>
    public class StyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string key && key.Length > 0
                && Application.Current != null && Application.Current.Resources.TryGetValue(key, out object resource))
            {
                return resource;
            }
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
