/*
 * Runs a two-step sign-in: the user name is validated, then the sites for that user are fetched
 * and the user picks one. SignInAsync checks the user name, marks the user as logged in and calls
 * GetSites when the device has internet. GetSites fills Sitelist from the service and swaps the
 * login form for the site popup. SelectionSiteCommand records the pick. ClosePopup saves the pick
 * to SettingsPreference and navigates back once it holds a real site id. updateUI rebuilds
 * SelectedSite from those saved settings, so the displayed site always reflects what was last
 * saved.
 */
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Resx;
using go_nfc_bt.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Cargo.MELMENO.Core.Validations;
using MvvmHelpers.Commands;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Syncfusion.XForms.ComboBox;
using Cargo.MELMENO.Model.Response;
using System.Collections.ObjectModel;

namespace go_nfc_bt.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region "Declarations/Peroperties"
        //Validations
        readonly IAuthenticationService authenticationService;
        readonly ILocalDBService _localDBSvc;
        bool _isShowSitePopup;
        bool _iShowLogin;
        string _headerTxt;
        /// <summary>
        /// Holds the site chosen in the combo box until ClosePopup saves it; SelectedSite is the
        /// value shown in the UI.
        /// </summary>
        UserSiteResponse pickedSite;
        UserSiteResponse _selectedSite;
        /// <summary>
        /// The user name must be non-empty and pass the email rule.
        /// </summary>
        ValidatableObject<string> userName = new ValidatableObject<string>()
        {
            Validations = new List<IValidationRule<string>>
            {
                new IsNotNullOrEmptyRule<string>
                                    { ValidationMessage = Resources.Emptyemail },
                   new EmailRule(),

            }
        };
        /// <summary>
        /// The password must be non-empty and between 6 and 12 characters long.
        /// </summary>
        ValidatableObject<string> password = new ValidatableObject<string>()
        {
            Validations = new List<IValidationRule<string>>
            {
                new IsNotNullOrEmptyRule<string> { ValidationMessage =  Resources.Emptypassword },
                new IsLenghtValidRule<string> { ValidationMessage =  Resources.isValidlengthCheck, MaximunLenght = 12, MinimunLenght = 6},
            }
        };
        ObservableCollection<UserSiteResponse> _sitelist = new ObservableCollection<UserSiteResponse>();

        #endregion

        public LoginViewModel(IAuthenticationService authenticationService, ILocalDBService localDBSvc)
        {
            this.authenticationService = authenticationService;
            _localDBSvc = localDBSvc;
            // Starts with the login form visible and the header reading "Get Sites"; GetSites
            // later switches both.
            IsShowLogin = true;
            headerTxt = "Get Sites";
        }

        #region "Public Commands/Properties"

        public ValidatableObject<string> UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }
        public ValidatableObject<string> Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public ICommand BackCommand => new Command(async () =>
        {
            await NavigationService.NavigateBackAsync();

        });

        public ICommand SignInCommand =>
            new Command(SignInAsync);
        /// <summary>
        /// The logged-in flag and user name are saved before any sites are fetched, so they stay
        /// set even when no sites come back.
        /// </summary>
        async void SignInAsync()
        {
            if (!ValidateModel())
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, !string.IsNullOrEmpty(UserName.ErrorMsg) ? UserName.ErrorMsg : UserName.ErrorMsg, Resources.Ok);
                return;
            }
            SettingsPreference.IsUserLoggedIn = true;
            SettingsPreference.UserName = UserName.Value;
            GetSites();

        }

        public bool IsShowSitePopup
        {
            get { return _isShowSitePopup; }
            set { SetProperty(ref _isShowSitePopup, value); }
        }

        public string headerTxt
        {
            get { return _headerTxt; }
            set { SetProperty(ref _headerTxt, value); }
        }

        public bool IsShowLogin
        {
            get { return _iShowLogin; }
            set { SetProperty(ref _iShowLogin, value); }
        }

        public ICommand SelectionSiteCommand =>
            new Command<object>(async (args) =>
            {
                // args must be a SelectionChangedEventArgs; a null or empty value leaves the
                // previous pick unchanged.
                SelectionChangedEventArgs e = args as SelectionChangedEventArgs;
                if (!string.IsNullOrEmpty(e.Value?.ToString()))
                {
                    pickedSite = e.Value as UserSiteResponse;
                }

            });

        /// <summary>
        /// Any case without a saved site yields a placeholder with siteId and companyId of -1,
        /// which ClosePopup rejects.
        /// </summary>
        public void updateUI()
        {
            if (SettingsPreference.IsUserLoggedIn)
            {
                // An empty saved site name means no site has been chosen yet.
                if (SettingsPreference.SelectedSite.Equals(""))
                {
                    SelectedSite = new UserSiteResponse
                    {
                        companyName = "Select a Site",
                        siteName = "Select a Site",
                        siteId = -1,
                        companyId = -1
                    };
                }
                else
                {
                    SelectedSite = new UserSiteResponse
                    {
                        companyName = SettingsPreference.companyName,
                        siteName = SettingsPreference.SelectedSite,
                        siteId = SettingsPreference.SelectedSiteID,
                        companyId = SettingsPreference.companyId
                    };
                }
            }
            else
            {
                SelectedSite = new UserSiteResponse
                {
                    companyName = "",
                    siteName = "Select a Site",
                    siteId = -1,
                    companyId = -1
                };
            }
        }

        public UserSiteResponse SelectedSite
        {
            get { return _selectedSite; }
            set { SetProperty(ref _selectedSite, value); }
        }

        /// <summary>
        /// Does nothing without internet access. Each entry from the service is a dictionary with
        /// siteId and companyId, converted with Convert.ToInt32, plus the string values companyName
        /// and siteName.
        /// </summary>
        async void GetSites()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                DialogService.ShowLoading("Loading Sites");
                System.Console.WriteLine("User name at loginview " + UserName.Value);
                var list = await authenticationService.GetSites(UserName.Value);
                DialogService.HideLoading();
                ObservableCollection<UserSiteResponse> sites = new ObservableCollection<UserSiteResponse>();
                if (list.Count > 0)
                {
                    // With several sites a -1 placeholder goes first, so the user has to choose;
                    // three sites from the service give four entries.
                    if (list.Count > 1)
                    {
                        sites.Add(new UserSiteResponse
                        {
                            companyName = "Select a Site",
                            siteName = "Select a Site",
                            siteId = -1,
                            companyId = -1
                        });
                        foreach (Dictionary<string, object> dictionary in list)
                        {
                            int siteId = Convert.ToInt32(dictionary["siteId"]);
                            int companyId = Convert.ToInt32(dictionary["companyId"]);
                            sites.Add(new UserSiteResponse
                            {
                                companyName = (string)dictionary["companyName"],
                                siteName = (string)dictionary["siteName"],
                                siteId = siteId,
                                companyId = companyId
                            });
                        }
                    }
                    else if (list.Count == 1)
                    {
                        // A single site is preselected instead of adding a placeholder.
                        var dictionary = list[0];

                        int siteId = Convert.ToInt32(dictionary["siteId"]);
                        int companyId = Convert.ToInt32(dictionary["companyId"]);
                        UserSiteResponse site = new UserSiteResponse
                        {
                            companyName = (string)dictionary["companyName"],
                            siteName = (string)dictionary["siteName"],
                            siteId = siteId,
                            companyId = companyId
                        };
                        sites.Add(site);
                        SelectedSite = site;
                    }
                    // Hides the login form and shows the site popup; the header now reads "Select
                    // Site".
                    headerTxt = "Select Site";
                    IsShowLogin = false;
                    IsShowSitePopup = true;
                }
                else
                {
                    await DialogService.ShowAlertAsync(Resources.Alert_, "Sites not found , Please enter valid username", Resources.DialogOk);

                }
                // Assigned on both branches, so Sitelist becomes empty when the service returns no
                // sites.
                Sitelist = sites;
                System.Console.WriteLine("Before filtering count is" + Sitelist.Count.ToString());
                RemoveSearchDuplicates(Sitelist);
                updateUI();
            }

        }

        public ICommand ClosePopupCommand =>
            new Command(ClosePopup);
        /// <summary>
        /// A pick is written to the settings before the checks run, so choosing the placeholder
        /// saves -1 as SelectedSiteID and triggers the first alert. The popup stays open until a
        /// site with real ids is picked.
        /// </summary>
        async void ClosePopup()
        {
            if (pickedSite != null)
            {
                SettingsPreference.SelectedSite = pickedSite.siteName;
                SettingsPreference.companyName = pickedSite.companyName;
                SettingsPreference.companyId = pickedSite.companyId;
                SettingsPreference.SelectedSiteID = pickedSite.siteId;
            }


            if (SettingsPreference.SelectedSiteID == -1)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, "Please Select Site to complete Automatic Cloud Upload", Resources.DialogOk);

            }
            else if (pickedSite == null)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, "Please Select Site to complete Automatic Cloud Upload", Resources.DialogOk);
            }
            else if (pickedSite.companyId == -1)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, "Please Select Site to complete Automatic Cloud Upload.", Resources.DialogOk);
            }
            else
            {
                SettingsPreference.SelectedSite = pickedSite.siteName;
                SettingsPreference.companyName = pickedSite.companyName;
                SettingsPreference.companyId = pickedSite.companyId;
                SettingsPreference.SelectedSiteID = pickedSite.siteId;
                await NavigationService.NavigateBackAsync();
            }
        }

        /// <summary>
        /// Keeps the first site for each (companyId, siteId) pair and preserves list order; for
        /// example (1,5), (1,5), (2,5) becomes (1,5), (2,5). The -1 placeholder is kept once. The
        /// check is quadratic, and Sitelist is replaced rather than edited in place.
        /// </summary>
        private void RemoveSearchDuplicates(ObservableCollection<UserSiteResponse> sitelist)
        {
            ObservableCollection<UserSiteResponse> results = new ObservableCollection<UserSiteResponse>();

            foreach (UserSiteResponse site in sitelist)
            {
                bool isExist = false;
                foreach (UserSiteResponse keptSite in results)
                {
                    if (site.companyId == keptSite.companyId && site.siteId == keptSite.siteId)
                    {
                        isExist = true;
                    }
                }

                if (isExist == false)
                {
                    results.Add(site);
                }
            }

            Sitelist = results;

            System.Console.WriteLine("After filtering count is" + Sitelist.Count.ToString());
        }

        public ObservableCollection<UserSiteResponse> Sitelist
        {
            get
            {
                return _sitelist;
            }
            set
            {
                SetProperty(ref _sitelist, value);
            }
        }

        /// <summary>
        /// Sign-in proceeds only on UserName.IsValid.
        /// </summary>
        bool ValidateModel() =>
            UserName.IsValid;

        #endregion



    }
}
