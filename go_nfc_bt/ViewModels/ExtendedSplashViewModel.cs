/*
 * At startup, if the EULA flag is already set, control passes straight to the navigation service's
 * own initialization. Otherwise the view model loads the embedded EULA HTML into a web view source
 * and raises a change notice so the page can show it. The agree command then moves on to the terms
 * and privacy view.
 */
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Interface;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class ExtendedSplashViewModel : ViewModelBase
    {
        public override async Task InitializeAsync(object navigationData)
        {

            if (SettingsPreference.IsEulaAgree)
            {
                await NavigationService.InitializeAsync();
            }
            else
            {

                await Task.Run(() =>
                {
                    WebViewSource = new HtmlWebViewSource();
                    // The base URL comes from the platform implementation registered with
                    // DependencyService, so relative references inside the HTML resolve against
                    // it.
                    WebViewSource.BaseUrl = DependencyService.Get<IFileBaseUrl>().Get();
                    WebViewSource.Html = GetEULAaContent();

                    OnPropertyChanged(nameof(WebViewSource));
                   
                });
            }
            

        }

        public HtmlWebViewSource WebViewSource { get; set; }

        public ICommand AgreeCommand =>
            new Command(async () => {
               
                await NavigationService.NavigateToAsync<TermsAndPrivacyViewModel>(false);
            });

        private string GetEULAaContent()
        {
            var assembly = typeof(ExtendedSplashViewModel).GetTypeInfo().Assembly;
            // The resource name is the assembly's default namespace plus the folder path and file
            // name, and it must match exactly to find the embedded file.
            var stream = assembly.GetManifestResourceStream("go_nfc_bt.Assets.TermsAndPrivacy.EULAa.html");

            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }

          
        }
    }
}
