using System;
using System.Globalization;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>Tab button text: white on the selected tab, the primary blue on the others.</summary>
    public class SelectedTabIndexTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SelectedTabIndexColorConverter.IsSelectedTab(value, parameter) ? Color.White : SelectedTabIndexColorConverter.SelectedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
