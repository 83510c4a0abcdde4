using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// {local:Translate Key}: the string of that key in go_nfc_bt.Resx.Resources for the current UI
    /// culture; the key itself when no string has that name.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            return Resx.Resources.ResourceManager.GetString(Text, CultureInfo.CurrentUICulture) ?? Text;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
