/*
 * Backs a popup that shows either the terms of use or the privacy notice, chosen by the navigation
 * data passed to InitializeAsync. The HTML is read from embedded resources on a thread-pool thread
 * and published through WebViewSource, and CloseCommand pops the popup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using go_nfc_bt.Native;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class TermsOrPrivacyViewModel : ViewModelBase
    {
        public TermsOrPrivacyViewModel()
        {
        }

        public override Task InitializeAsync(object navigationData)
        {
            return Task.Run(() =>
           {
               // Convert.ToBoolean maps null to false, so missing data shows the privacy notice; a
               // string other than true or false (any case) throws FormatException.
               bool isTerms = Convert.ToBoolean(navigationData);

               WebViewSource = new HtmlWebViewSource()
               {
                   BaseUrl = DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get()
               };
               WebViewSource.Html = GetTermsOrPrivacyContent(isTerms);
               OnPropertyChanged(nameof(WebViewSource));
           });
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

        private string GetTermsOrPrivacyContent(bool isTerms)
        {
            // The language rule is the reverse of the one in TermsAndPrivacyViewModel: only en-us
            // selects the English file, so a culture such as fr-fr gets the china file here but
            // the english one there.
            var language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "en-us" ? "english" : "china";
            var assembly = typeof(go_nfc_bt.ViewModels.TermsViewModel).GetTypeInfo().Assembly;
            string resourceName = @"go_nfc_bt.Assets.TermsAndPrivacy." + (isTerms ? "Terms_of_use" : "PrivacyNotice") + "_" + language + ".html";
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            string contentHtml = string.Empty;

            using (var reader = new System.IO.StreamReader(stream))
            {
                contentHtml = reader.ReadToEnd();
            }
            return contentHtml;
        }
    }
}
