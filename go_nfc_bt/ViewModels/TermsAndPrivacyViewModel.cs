/*
 * Drives the consent screen that asks the user to accept the terms of use and, for the zh-cn
 * culture only, a separate personal-information transfer agreement. InitializeAsync first decides
 * whether the screen is needed at all. When both agreements are already stored in
 * SettingsPreference and the page was not opened from settings, it moves straight on through
 * GoToReader. Otherwise it loads the terms and privacy HTML from embedded resources into two web
 * view sources. AgreeCommand stores both agreements once both checkbox flags are set, and
 * DisagreeCommand clears the EULA flag and closes the app.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Native;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class TermsAndPrivacyViewModel : ViewModelBase
    {
        /// <summary>
        /// These are plain auto-properties, so they raise no change notification themselves;
        /// InitializeAsync calls OnPropertyChanged for them once both are built.
        /// </summary>
        public HtmlWebViewSource TermsSource { get; set; }
        public HtmlWebViewSource PrivacySource { get; set; }
        private bool _isFromSettingsPage;
        /// <summary>
        /// Starts true so the checkbox shows by default; InitializeAsync hides it only when the
        /// navigation data says the page came from settings.
        /// </summary>
        private bool _isCheckboxVisible = true;


        public TermsAndPrivacyViewModel()
        {
            // Fixed height for the web views; nothing else in this class changes it.
            WebViewHeight = 730;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // The culture name is lower-cased before comparing, so zh-CN matches; any other
            // culture, such as en-us or zh-tw, hides the transfer agreement.
            IsTransDisplay = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "zh-cn" ? true : false;
            if (!IsTransDisplay)
            {
                // With the transfer checkbox hidden, its flag is preset so that AgreeCommand only
                // waits on the terms checkbox.
                this.TransIsChecked = true;
            }

            // Null navigation data keeps the defaults (not from settings, checkbox visible); any
            // non-null value must be a boxed bool or the cast throws InvalidCastException.
            if (navigationData != null)
            {
                IsFromSettingsPage = (bool)navigationData;
                IsCheckboxVisible = !IsFromSettingsPage;
            }

            // Having both agreements stored skips the screen, but opening it from settings always
            // shows it so the texts can be read again.
            if (SettingsPreference.IsEulaAgree && SettingsPreference.PersonalInfoTransferredAgree && !IsFromSettingsPage)
            {
                LogService.Log("TermsAndPrivacy", "InitializeAsync Called ", SettingsPreference.DeviceName, new{SettingsPreference.IsEulaAgree, SettingsPreference.PersonalInfoTransferredAgree, IsFromSettingsPage, _isChecked, DateTime.Now});
                GoToReader();
            }
            else
            {
                // An exception thrown inside the Task.Run lambda is rethrown by the await and
                // logged here, leaving both sources unset.
                try
                {
                    LogService.Log("TermsAndPrivacy", "WebView Initialized", SettingsPreference.DeviceName, new{HTML=DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get(), BaseUrl=DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get(), DateTime.Now});
                    // The embedded HTML is read and both sources are built on a thread-pool
                    // thread; bindings only see them through the OnPropertyChanged calls made
                    // after both are assigned.
                    await Task.Run(() =>
                    {
                        DialogService.ShowLoading("loading...");
                        OnPropertyChanged(nameof(IsFromSettingsPage));
                        OnPropertyChanged(nameof(IsCheckboxVisible));
                        TermsSource = new HtmlWebViewSource()
                        {
                            BaseUrl = DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get()
                        };
                        // true selects the terms-of-use resource; the false call below selects the
                        // privacy notice.
                        TermsSource.Html = GetTermsOrPrivacyContent(true);

                        PrivacySource = new HtmlWebViewSource()
                        {
                            BaseUrl = DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get()
                        };
                        PrivacySource.Html = GetTermsOrPrivacyContent(false);

                        OnPropertyChanged(nameof(TermsSource));
                        OnPropertyChanged(nameof(PrivacySource));
                        // Only reached when both reads succeed; if one throws, control leaves the
                        // lambda before this line.
                        DialogService.HideLoading();
                    });
                }
                catch (Exception ex)
                {
                    LogService.Log("TermsAndPrivacy", "WebView Exception", SettingsPreference.DeviceName, new{HTML=DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get(), BaseUrl=DependencyService.Get<go_nfc_bt.Interface.IFileBaseUrl>().Get(), DateTime.Now, ex.Message, ex.StackTrace});
                }
            }
        }

        private bool _isChecked;

        public bool IsFromSettingsPage
        {
            get { return _isFromSettingsPage; }
            set { SetProperty(ref _isFromSettingsPage, value); }
        }

        public bool IsCheckboxVisible
        {
            get { return _isCheckboxVisible; }
            set { SetProperty(ref _isCheckboxVisible, value); }
        }

        /// <summary>
        /// Bound to the terms checkbox; AgreeCommand reads the backing field directly.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value); }
        }

        private bool _isTransDisplay;

        public bool IsTransDisplay
        {
            get { return _isTransDisplay; }
            set { SetProperty(ref _isTransDisplay, value); }
        }

        private bool _transIsChecked;

        public bool TransIsChecked
        {
            get { return _transIsChecked; }
            set { SetProperty(ref _transIsChecked, value); }
        }

        private int webViewHeight;

        public int WebViewHeight
        {
            get => webViewHeight;
            set => SetProperty(ref webViewHeight, value);
        }

        /// <summary>
        /// Lets a tap on the label text toggle the terms checkbox too. Each read of this property
        /// builds a new Command.
        /// </summary>
        public ICommand TapCheckBoxLable => new Command(() =>
        {
            IsChecked = !IsChecked;
        });

        /// <summary>
        /// Toggles the transfer agreement flag, which the view can only reach when IsTransDisplay
        /// is true.
        /// </summary>
        public ICommand TransferredCheckbox => new Command(() =>
                                                       {
                                                           TransIsChecked = !TransIsChecked;
                                                       });

        public ICommand AgreeCommand => new Command(async () =>
                                                    {
                                                        // Both flags are required; outside zh-cn the
                                                        // transfer flag was preset in InitializeAsync, so
                                                        // only the terms checkbox matters there.
                                                        if (_isChecked && _transIsChecked)
                                                        {
                                                            SettingsPreference.IsEulaAgree = true;
                                                            SettingsPreference.PersonalInfoTransferredAgree = true;
                                                            LogService.Log("TermsAndPrivacy", "AgreeCommand Called ", SettingsPreference.DeviceName, new{SettingsPreference.IsEulaAgree, SettingsPreference.PersonalInfoTransferredAgree, IsFromSettingsPage, _isChecked, DateTime.Now});
                                                            GoToReader();
                                                        }
                                                        else
                                                        {
                                                            LogService.Log("TermsAndPrivacy", "AgreeCommand Called ", SettingsPreference.DeviceName, new{SettingsPreference.IsEulaAgree, SettingsPreference.PersonalInfoTransferredAgree, IsFromSettingsPage, _isChecked, DateTime.Now});
                                                            // Each missing agreement gets its own alert, awaited
                                                            // in turn: with neither checked, the terms alert
                                                            // shows first, then the transfer alert.
                                                            if (!_isChecked)
                                                            {
                                                                await DialogService.ShowAlertAsync(go_nfc_bt.Resx.Resources.Info__,
                                                                go_nfc_bt.Resx.Resources.Pleasereadthetermsandprivacy, go_nfc_bt.Resx.Resources.DialogOk);
                                                            }
                                                            if (!_transIsChecked)
                                                            {
                                                                await DialogService.ShowAlertAsync(go_nfc_bt.Resx.Resources.Info__,
                                                                go_nfc_bt.Resx.Resources.Pleaseagreeandaccept, go_nfc_bt.Resx.Resources.DialogOk);
                                                            }
                                                        }
                                                    });

        /// <summary>
        /// Being async void, callers go on without waiting, and an exception from
        /// NavigationService.InitializeAsync is not passed back to them.
        /// </summary>
        private async void GoToReader()
        {
            await this.NavigationService.InitializeAsync();
        }

        public ICommand BackCommand => new Command(async () =>
        {
            await NavigationService.NavigateBackAsync();
        });

        public ICommand DisagreeCommand => new Command(async () =>
        {
            // Only the EULA flag is cleared and PersonalInfoTransferredAgree keeps its value; that
            // alone makes the skip check in InitializeAsync fail.
            SettingsPreference.IsEulaAgree = false;
            LogService.Log("TermsAndPrivacy", "DisagreeCommand Called ", SettingsPreference.DeviceName, new{SettingsPreference.IsEulaAgree, SettingsPreference.PersonalInfoTransferredAgree, IsFromSettingsPage, _isChecked, DateTime.Now});

            // The app is closed through the platform's INativeService, resolved via
            // DependencyService.
            DependencyService.Get<go_nfc_bt.Native.INativeService>().CloseApp();
        });

        /// <summary>
        /// Builds the resource name from the page kind and the culture. For example, isTerms true
        /// under zh-cn gives go_nfc_bt.Assets.TermsAndPrivacy.Terms_of_use_china.html, and any
        /// other culture gives the _english file. The resources are read from the assembly that
        /// holds TermsViewModel.
        /// </summary>
        private string GetTermsOrPrivacyContent(bool isTerms)
        {
            var language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "zh-cn" ? "china" : "english";
            var assembly = typeof(go_nfc_bt.ViewModels.TermsViewModel).GetTypeInfo().Assembly;
            string resourceName = @"go_nfc_bt.Assets.TermsAndPrivacy." + (isTerms ? "Terms_of_use" : "PrivacyNotice") + "_" + language + ".html";
            // A name with no matching resource yields null, and the StreamReader constructor then
            // throws ArgumentNullException.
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
