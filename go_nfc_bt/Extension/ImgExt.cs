using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// Markup extension that turns an image name such as "home_back" or "close-red" into the
    /// embedded image go_nfc_bt.Resources.{name}.png. Code calls ProvideValue with a null
    /// service provider, so the provider is never used.
    /// </summary>
    [ContentProperty("Source")]
    public class ImgExt : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            return FromName(Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        /// <summary>
        /// Null for a null or empty name, so an unset binding shows no image.
        /// </summary>
        internal static ImageSource FromName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return ImageSource.FromResource("go_nfc_bt.Resources." + name + ".png", typeof(ImgExt).GetTypeInfo().Assembly);
        }
    }
}
