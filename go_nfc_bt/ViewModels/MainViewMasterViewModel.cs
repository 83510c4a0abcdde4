/*
 * Keeps a Celsius/Fahrenheit flag in step with the shared SettingsPreference.IsCelsius setting and
 * exposes one command for contact and legal actions. The command parses its argument into a number
 * and runs the matching action on a background task. The dialer and e-mail calls are sent to the
 * main thread, and any failure they or the navigation raise is shown through DialogService.
 */
using Cargo.MELMENO.Services.Interface;
using System.Threading.Tasks;

namespace go_nfc_bt.ViewModels
{
    public class MainViewMasterViewModel : Cargo.MELMENO.Core.ViewModel.ViewModelBase
    {
        #region Attributes

        readonly ILocalDBService _localDBSvc;
        /// <summary>
        /// Read once, when the view model is created; a later change to the setting made elsewhere
        /// is not reflected here.
        /// </summary>
        bool _isCelsius = Cargo.MELMENO.Setting.SettingsPreference.IsCelsius;

        #endregion

        #region Constructor

        public MainViewMasterViewModel(ILocalDBService localDBSvc)
        {
            _localDBSvc = localDBSvc;
        }

        #endregion

        #region Properties

        public bool IsCelsius
        {
            get
            {
                return _isCelsius;
            }
            set
            {
                SetProperty(ref _isCelsius, value);
                // Runs after SetProperty, so the setting receives the value just stored and bound
                // views have already been notified.
                Cargo.MELMENO.Setting.SettingsPreference.IsCelsius = _isCelsius;
            }
        }

        #endregion

        #region Overridden Methods

        public override Task InitializeAsync(object navigationData)
        {
            return Task.Run(() =>
            {
                // Title becomes the navigation data's text, or null when no data is passed; the
                // assignment runs on a thread-pool thread.
                Title = navigationData?.ToString();
            });
        }

        #endregion
        #region Commands
        public System.Windows.Input.ICommand ActionCommand
        {
            get
            {
                // A new Command object is built each time the property is read.
                return new Xamarin.Forms.Command<object>(args =>
                {
                    // The argument's text must parse as an integer, for example "3" gives 3; this
                    // parse runs before the background task and outside its try block.
                    int command = int.Parse(args.ToString());
                    Task.Run(async () =>
                    {
                        try
                        {
                            // 1 has its own if, but it can never also match 2 to 4, so at most one
                            // action runs; numbers outside 1 to 4 do nothing.
                            if (command == 1)
                            {
                                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                                {
                                    Xamarin.Essentials.PhoneDialer.Open("1-800-555-0100");
                                });
                            }
                            if (command == 2)
                            {
                                await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                                {
                                    return Xamarin.Essentials.Email.ComposeAsync("", "", new string[] { "support@company.example" });
                                });
                            }
                            else if (command == 3)
                            {
                                // The popups for 3 and 4 differ only in the first flag, which is
                                // true here and false below.
                                await NavigationService.NavigateToPopupAsync<TermsOrPrivacyViewModel>(true, false);
                            }
                            else if (command == 4)
                            {
                                await NavigationService.NavigateToPopupAsync<TermsOrPrivacyViewModel>(false, false);
                            }

                        }
                        catch (System.Exception e)
                        {
                            // Any failure from the awaited dialer, e-mail or navigation is shown to
                            // the user with the full exception text and stack trace.
                            await DialogService.ShowAlertAsync(Resx.Resources.ExceptionTitle, $"error msg:{e}--{e.StackTrace}", Resx.Resources.DialogOk);
                        }
                    });
                });
            }
        }
        #endregion
    }
}
