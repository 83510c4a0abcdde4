/*
 * Sets up the app at launch. The static constructor registers services and view models with the
 * Locator container and builds it. Because this runs before any App instance exists, the instance
 * constructor can resolve the navigation service from the container. The instance constructor
 * initializes the data grid, XAML and Syncfusion, then opens the terms-and-privacy screen. On
 * first run it also saves the local time zone and device name into SettingsPreference.
 */
using Cargo.MELMENO.Core.Container;
using Cargo.MELMENO.Core.Navigation;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Services;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using go_nfc_bt.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.DataGrid;


namespace go_nfc_bt
{
    public partial class App : Application
    {
        public static Theme AppTheme { get; set; }
        private static bool init = false;

        private static Page currentPage;

        /// <summary>
        /// A static constructor runs once, before the first App instance is created or a static
        /// member is used. This guarantees the container is already built by the time
        /// InitNavigation resolves from it.
        /// </summary>
        static App()
        {
            // Service/ViewModel and Model Initialization. 
            BuildDependencies();
        }

        public App()
        {
            DataGridComponent.Init();
			InitializeComponent();
			Device.SetFlags(new string[] { "RadioButton_Experimental" });
			SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Navigation to First View when Appstart
            InitNavigation();
            // These lines only write the local zone id, the current UTC time and the offset in
            // minutes to the console.
            System.Console.WriteLine(TimeZoneInfo.Local.Id);
            TimeZoneInfo timezone = TimeZoneInfo.Local;
            var timezoneIdentifier = System.TimeZone.CurrentTimeZone;
            System.Console.WriteLine(DateTime.UtcNow);
            System.Console.WriteLine(timezone.GetUtcOffset(DateTime.UtcNow).TotalMinutes);
            // Time zone values are stored only while no zone id is saved, so the values captured
            // on first launch persist. The offset is taken at that moment. Example: a zone at
            // UTC+5:30 stores 330 minutes and a label of the display name followed by " (UTC
            // 05:30:00)".
            if (string.IsNullOrEmpty(SettingsPreference.TimeZoneId))
            {
                SettingsPreference.TimeZoneId = timezone.Id;
                SettingsPreference.UtcOffsetMinutes = timezone.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
                System.Console.WriteLine(SettingsPreference.UtcOffsetMinutes);
                SettingsPreference.DisplayName = timezone.DisplayName;
                SettingsPreference.fullTimeZoneName = SettingsPreference.DisplayName +" (UTC "+ timezone.GetUtcOffset(DateTime.UtcNow) +")";
            }
            // Only an empty string triggers the fallback to the device name reported by
            // Xamarin.Essentials.
            if (SettingsPreference.DeviceName == "")
            {
                SettingsPreference.DeviceName = DeviceInfo.Name;
            }
        }
		/// <summary>
		/// Build All DI services and View Model In this method
		/// </summary>
		public static void BuildDependencies()
        {
            // Dependency for services
            Locator.Instance.Register<IAuthenticationService, AuthenticationService>();
            // Each registration must come before Build, which ends the method, or Resolve cannot
            // find the type.
            Locator.Instance.RegisterSingle<INavigationService, NavigationService>();
            Locator.Instance.RegisterSingle<ILocalDBService, LocalDBService>();
            Locator.Instance.Register<IUploadLoggerService, UploadLoggerService>();
            // Dependency for view Model
            Locator.Instance.Register<ScanNFCViewModel>();
            Locator.Instance.Register<ScanBluetoothViewModel>();
            Locator.Instance.Register<LoginViewModel>();
            Locator.Instance.Register<ExtendedSplashViewModel>();
            Locator.Instance.Register<DeviceListViewModel>();
            Locator.Instance.Register<DeviceDetailViewModel>();
            Locator.Instance.Register<MainViewModel>();
            Locator.Instance.Register<SummaryViewModel>();
            Locator.Instance.Register<AlertViewModel>();
            Locator.Instance.Register<TabbedViewModel>();
            Locator.Instance.Register<MainViewMasterViewModel>();
			      Locator.Instance.Register<TermsOrPrivacyViewModel>();
			      Locator.Instance.Register<PrivacyViewModel>();
			      Locator.Instance.Register<GraphViewModel>();
			      Locator.Instance.Register<TableViewModel>();
			      Locator.Instance.Register<TermsAndPrivacyViewModel>();
			      Locator.Instance.Register<GoReaderViewModel>();
            Locator.Instance.Register<SettingsViewModel>();
            Locator.Instance.Register<ShareViewModel>();
            // Build the dependency
            Locator.Instance.Build();
        }

        /// <summary>
        /// First screen at the time of Appstart
        /// </summary>
        /// <returns></returns>
        private Task InitNavigation()
        {

            // Resolving here depends on BuildDependencies having run in the static constructor.
            var navigationService = Locator.Instance.Resolve<INavigationService>();
            return navigationService.NavigateToAsync<TermsAndPrivacyViewModel>(false);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        /// <summary>
        /// Stores the page shown when the app goes to the background in the static currentPage
        /// field.
        /// </summary>
        protected override void OnSleep()
        {

            // Handle when your app sleeps
            currentPage = Application.Current.MainPage;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
