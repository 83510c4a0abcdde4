using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>
    /// Tab button background: the primary blue when the bound selected tab index equals the tab
    /// number given as the converter parameter (a string such as "1"), white otherwise.
    /// </summary>
    public class SelectedTabIndexColorConverter : IValueConverter
    {
        public static readonly Color SelectedColor = Color.FromHex("#1d71b9");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsSelectedTab(value, parameter) ? SelectedColor : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool IsSelectedTab(object value, object parameter)
        {
            return value != null && int.TryParse(parameter?.ToString(), out int tab)
                && System.Convert.ToInt32(value, CultureInfo.InvariantCulture) == tab;
        }
    }
}
