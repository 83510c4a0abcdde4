/*
 * Backs a popup that shows only the terms of use, loaded once in the constructor from an embedded
 * HTML resource, with CloseCommand popping the popup.
 */
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class TermsViewModel : ViewModelBase
    {
        public TermsViewModel()
        {
            Title = "Term";
            // The HTML is read synchronously during construction, so a missing resource makes the
            // constructor throw ArgumentNullException from StreamReader.
            WebViewSource = new HtmlWebViewSource()
            {
                BaseUrl = DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get(),
                Html = GetTermsContent()
            };
        }

        public HtmlWebViewSource WebViewSource { get; set; }

        public ICommand CloseCommand
        {
            get
            {
                return new Command(async (args) =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                });
            }
        }

        private string GetTermsContent()
        {
            // Only en-us selects the english file; every other culture, zh-cn included, gets the
            // china file.
            var language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "en-us" ? "english" : "china";
            var assembly = typeof(TermsViewModel).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("go_nfc_bt.Assets.TermsAndPrivacy.Terms_of_use_" + language + ".html");
            string terms = string.Empty;

            using (var reader = new System.IO.StreamReader(stream))
            {
                terms = reader.ReadToEnd();
            }
            return terms;
        }
    }
}
