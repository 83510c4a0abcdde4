using System;
using System.Globalization;
using Xamarin.Forms;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// Binds an image name ("hot", "snow", "up", "down") to its embedded image, the same way
    /// ImgExt does.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImgExt.FromName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
