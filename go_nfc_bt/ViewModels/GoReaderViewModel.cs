/*
 * Runs the main reader screen. It has an in-range tab for loggers found right now, either by
 * Bluetooth advertisements or by an NFC scan popup, and a tab for loggers already stored in the
 * local database; SettingsPreference.DefaultReader and LastAction pick the mode and tab.
 * InitializeAsync caches the stored devices, reads and sensor values, may run an app-update check,
 * and then initView builds the tab and starts Bluetooth scanning or the NFC popup.
 * Device_Discovered parses each advertisement into a new in-range row or flags a matching stored
 * row as in range. Tapping a row leads through OperationOptions to a download popup or to the
 * device's tabbed view, while a static 60-second watchdog and attemptCount drive retries, raw-data
 * CSV files and a diagnostics email. State is shared through static fields, Global.Instance(),
 * CrossNFCEx flags and DeviceDataCompression statics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using go_nfc_bt.Resx;
using go_nfc_bt.Native;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using go_nfc_bt.Impl.Bluetooth;
using System.Text;
using Plugin.BLE.Abstractions.Exceptions;
using go_nfc_bt.Views.GoReader;
using System.IO;
using Plugin.BLE.Abstractions.EventArgs;
using System.Diagnostics;
using Xamarin.Forms.Internals;
using go_nfc_bt.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Contracts;
using System.Threading;
using Plugin.BLE.Abstractions;
using Rg.Plugins.Popup.Services;
using go_nfc_bt.Interface;
using System.Timers;
using Cargo.MELMENO.Core.ViewModel;
using Xamarin.Essentials;
using Cargo.MELMENO.Setting;
using Cargo.MELMENO.Services.Interface;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Core.CrossNFC;
using Plugin.NFC;
using Cargo.MELMENO.Core.Sqlite;
using SQLite;
using System.Xml.Linq;
using Cargo.MELMENO.Model.GoReader;
using Cargo.MELMENO.Model.Enum;
using Microsoft.AppCenter.Analytics;
using Device = Xamarin.Forms.Device;
using DeviceEntity = Cargo.MELMENO.Model.SqliteEntities.Device;


[assembly: ExportFont("Inter-Medium.ttf", Alias = "Inter-Medium")]
[assembly: ExportFont("Inter-Regular.ttf", Alias = "Inter-Regular")]
[assembly: ExportFont("Inter-SemiBold.ttf", Alias = "Inter-SemiBold")]


namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// Holds the reader screen's bindable state and commands. Each command property builds a new
    /// Command on every read, so a command keeps no state between taps. All lasting state lives in
    /// the fields: cached entities, scan maps, timers and static attempt data.
    /// </summary>
    public class GoReaderViewModel : ViewModelBase
    {

        private IEventTracker eventTracker;

        #region private variables
        /// <summary>
        /// The Bluetooth LE adapter in use for scanning, connecting and disconnecting. The refresh,
        /// rescan and timer paths first stop scanning and unsubscribe from the current adapter,
        /// then take CrossBluetoothLE.Current.Adapter again and resubscribe, so handlers are not
        /// attached twice.
        /// </summary>
        IAdapter adapter;
        IBluetoothLE bluetoothBLE;
        /// <summary>
        /// loadBluetooth marks that a Bluetooth scan has been set up and must be torn down.
        /// BluetoothDisappearingAsync only stops scanning while it is true and sets it back to
        /// false once it has stopped. disappearing gates ViewModelClear.
        /// </summary>
        bool loadBluetooth, disappearing;
        /// <summary>
        /// Guards scannedDevice and ReScanDevice against starting a second scan. It is set true
        /// when a scan starts and cleared by every path that stops the scanner or finds Bluetooth
        /// off, so a new scan can begin only after a stop.
        /// </summary>
        bool startScanning;

        /// <summary>
        /// Captions of the three choices offered in OperationOptions. The string the dialog returns
        /// is compared with these fields to choose a branch, so the dialog list and the comparisons
        /// must use the same fields.
        /// </summary>
        string OverwritePrevious = Resources.Overwriteprevious;
        string PreservePrevious = Resources.PreservePrevious;
        string Cancel = Resources.Cancel;
        string SeePreviousDownload = Resources.SeePreviousDownload;

        IDevice connectToDevice;
        private readonly ILocalDBService _localDBSvc;
        /// <summary>
        /// Discovered Bluetooth devices keyed by serial number, which is the advertised name with
        /// "Go" removed. A serial already in the map is ignored on later advertisements, so each
        /// row comes from the device's first advertisement only. OperationOptions takes the device
        /// to connect to from this map, and a missing key means the logger is not in range.
        /// </summary>
        Dictionary<string, IDevice> deviceMap;
        /// <summary>
        /// A 60-second watchdog, created anew in OperationOptions for each Bluetooth download
        /// attempt. When it fires, TimerOnElapsed disconnects the device and moves to the next
        /// attempt. Being static, it is shared by every instance of this view model.
        /// </summary>
        public static System.Timers.Timer Download_timer;
        /// <summary>
        /// Stored entity of the logger tapped in OperationOptions. Its LastReadTs and ReadCount are
        /// changed in memory before it is passed to the download popup; this class does not save
        /// those changes itself.
        /// </summary>
        DeviceEntity historyDevice;
        /// <summary>
        /// Both images come from embedded resources. Rows show uploadedImage only for entities
        /// whose IsUpload is set.
        /// </summary>
        ImageSource uploadedImage = ImageSource.FromResource("go_nfc_bt.Resources.uploaded.png");
        ImageSource StatusImage = ImageSource.FromResource("go_nfc_bt.Resources.Icon.png");
        /// <summary>
        /// Filled by GetUpdateResponseAsyn from the server reply and read by the update prompt in
        /// InitializeAsync. forceUpdate chooses the prompt with a single Update button.
        /// </summary>
        string updateTitle = string.Empty;
        string message = string.Empty;
        string storeURL = string.Empty;
        bool forceUpdate;
        static EventHandler<AppThemeChangedEventArgs> themeChanged;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Backs IsEnabledNFC. On iOS it goes false while the NFC popup opens. The timer handlers
        /// set it back to true, and so does finding NFC unsupported or unavailable.
        /// </summary>
        bool isEnabledNFC = true;
        /// <summary>
        /// Body of the diagnostics email, built up over the attempts in CloseAndCreateRawCSCFiles.
        /// Attempt 1 replaces it with the phone and app details plus its count, and attempts 2 and
        /// 3 each append their own count.
        /// </summary>
        public static string mailBodyStr = "";
        /// <summary>
        /// Paths of the CSV files written for attempts 1, 2 and 3; SendEmail attaches all three.
        /// </summary>
        public static string attemptFilePath1 = "";
        public static string attemptFilePath2 = "";
        public static string attemptFilePath3 = "";
        /// <summary>
        /// Download attempt number read by OperationOptions and CloseAndCreateRawCSCFiles. This
        /// class only ever resets it to 0: when a download path ends, when the user dismisses the
        /// choice, or when a stored device is opened.
        /// </summary>
        public static int attemptCount = 0;
        /// <summary>
        /// Raw data text and its count for the current attempt. CreateCSV writes rawData_str under
        /// its header, and each attempt's line in the mail body records rawDataCount.
        /// </summary>
        public static string rawData_str = "";
        public static int rawDataCount = 0;
        /// <summary>
        /// One-shot timer created by RescanNFC; its handler, TimerDisposed, reopens the NFC scan.
        /// Each rescan replaces the field with a new timer.
        /// </summary>
        System.Timers.Timer CloseclcikTimer;
        /// <summary>
        /// One-shot 2-second timer from Switched_to_PreviousDownloadTab; TimerDisposedForCancel
        /// re-enables the NFC button when it fires.
        /// </summary>
        System.Timers.Timer CancelBtnClickTimer;
        /// <summary>
        /// Device_Discovered stops and disposes it once any device is found while the in-range tab
        /// is current. TimerDisposedFor_BTScan disposes it and restarts the scan.
        /// </summary>
        System.Timers.Timer BluetoonScanTimer;

        /// <summary>
        /// One-shot timer that runs for BT_ScanInterval. While it runs, the scanning label and
        /// spinner are shown; when it fires, TimerDisposedFor_EnableScanLabel swaps them for the
        /// refresh button. Every start stops and disposes the previous timer first.
        /// </summary>
        System.Timers.Timer IsAvailableLabelTimer;

        /// <summary>
        /// Backing fields for the scan-frame properties below. Only the properties call
        /// SetProperty, so the view sees a change only when it is made through the property.
        /// </summary>
        public bool cancelClicked, isBTScanLabelVisible, isVisble_BT_Refresh, isSpinngEnable, scanframeVisible;

        /// <summary>
        /// Initial scan caption from resources. scannedDevice and ReScanDevice set it again just
        /// before each scan starts.
        /// </summary>
        public string _bt_ScanText = Resources.ResourceManager.GetString("ScanningForAvailableDevices");
        public string _BT_ScanText
        {
            get
            {
                return _bt_ScanText;
            }
            set
            {

                SetProperty(ref _bt_ScanText, value);
            }
        }
        public bool ScanframeVisible
        {
            get
            {
                return scanframeVisible;
            }
            set
            {

                SetProperty(ref scanframeVisible, value);
            }
        }
        public bool IsVisble_BT_Refresh
        {
            get
            {
                return isVisble_BT_Refresh;
            }
            set
            {

                SetProperty(ref isVisble_BT_Refresh, value);
            }
        }

        public bool IsSpinngEnable
        {
            get
            {
                return isSpinngEnable;
            }
            set
            {

                SetProperty(ref isSpinngEnable, value);
            }
        }

        public bool IsBTScanLabelVisible
        {
            get
            {
                return isBTScanLabelVisible;
            }
            set
            {

                SetProperty(ref isBTScanLabelVisible, value);
            }
        }



        /// <summary>
        /// Rows for loggers found in the current scan that have no stored entity.
        /// allScannedBluetooths holds the matching entities, and SelectedInRangeCommand looks them
        /// up by serial number.
        /// </summary>
        ObservableCollection<GoReaderModel> scannedBluetooths = new ObservableCollection<GoReaderModel>();

        /// <summary>
        /// The SelectedSiteTxt to Display Site=
        /// </summary>
        private string _SelectedSiteTxt;
        public string SelectedSiteTxt
        {
            get
            {
                return _SelectedSiteTxt;
            }

            set
            {
                SetProperty(ref _SelectedSiteTxt, value);

            }
        }


        /// <summary>
        /// The TopRect Selection Tab display
        /// </summary>
        private Rectangle _topSelectionTabsFrameRect;
        /// <summary>
        /// The TopRect BlueFrame as background
        /// </summary>
        private Rectangle _topBlueFrameRect;
        public Rectangle TopSelectionTabsFrameRect
        {
            get
            {
                return _topSelectionTabsFrameRect;
            }
            set
            {
                SetProperty(ref _topSelectionTabsFrameRect, value);

            }
        }
        public Rectangle TopBlueFrameRect
        {
            get
            {
                return _topBlueFrameRect;
            }
            set
            {
                SetProperty(ref _topBlueFrameRect, value);
            }
        }
        /// <summary>
        /// Several paths assign a new collection here rather than clearing the old one, so the view
        /// rebinds through the property change.
        /// </summary>
        public ObservableCollection<GoReaderModel> ScannedBluetooths
        {
            get { return scannedBluetooths; }
            set
            {
                SetProperty(ref scannedBluetooths, value);
            }
        }
        public ObservableCollection<GoReaderModel> GoReaderDownloaded
        {
            get { return goReaderDownloaded; }
            set
            {
                SetProperty(ref goReaderDownloaded, value);
            }
        }
        #endregion
        #region public variables
        /// <summary>
        /// Rows of the previously downloaded tab. GetDownloadedGoReader, SetGoReaderDownloaded and
        /// SearchDownloaded rebuild it; Device_Discovered edits it in place to flag Bluetooth rows
        /// that are in range.
        /// </summary>
        ObservableCollection<GoReaderModel> goReaderDownloaded = new ObservableCollection<GoReaderModel>();
        /// <summary>
        /// Entities parsed from advertisements in this scan for loggers that have no stored row;
        /// they are not written to the database here.
        /// </summary>
        List<DeviceEntity> allScannedBluetooths;
        /// <summary>
        /// Cache of every stored device entity, loaded by GetDownloadedGoReader. The list builders
        /// filter and sort this cache instead of querying again, so SwipeToDeleteCommand must
        /// remove entries from it as well as from the database.
        /// </summary>
        List<DeviceEntity> allDownloadedDevices;
        /// <summary>
        /// Cache of all stored sensor values. A row finds the values of its device's newest read by
        /// matching DeviceReadId against LastReadId.
        /// </summary>
        List<DeviceSensorValue> allDownloadedSensorValues;
        /// <summary>
        /// Maps each device id to the id of that device's newest DeviceRead; GetDownloadedGoReader
        /// builds it.
        /// </summary>
        Dictionary<int, int> lastReadIds;

        /// <summary>
        /// Sensor values are stored under a read's id: this is the id of the device's newest read.
        /// </summary>
        int LastReadId(int deviceId) => lastReadIds.TryGetValue(deviceId, out int readId) ? readId : 0;

        /// <summary>
        /// These hold resource key names, not colour values; SettingView sets them from the chosen
        /// tab.
        /// </summary>
        string _inRangeTextColor = "";
        string _inRangeLineColor = "";
        string _downloadedLineColor = "";
        string _inRangeNFCFrameColor = "", _inRangeNFCTextColor = "";
        string _inRangeBTFrameColor = "", _inRangeBTTextColor = "";
        string _previouslyDownloadedTextColor = "";
        string _bothTabFrameTextColor = "";
        string _bothBtnColor = "", _bothNFCBtnColor = "", _bothBTBtnColor = "";
        string _bothBtnTextColor = "", _bothNFCBtnTextColor = "", _bothBTBtnTextColor = "";
        /// <summary>
        /// Icon resource names for the reader buttons.
        /// </summary>
        string _buttonNFC = "nfc";
        string _buttonBluetooth = "bluetooth";
        string _bothbuttonNFC = "nfc";
        string _bothbuttonBluetooth = "bluetooth";
        /// <summary>
        /// Both start visible. SearchCommand toggles them together with SearchVisible.
        /// </summary>
        bool _titleVisible = true;
        bool _siteNameVisible = true;
        readonly IUploadLoggerService _uploadService;
        bool _downloadedList = false;
        bool _inRangeList = false;
        bool _inRange = false;
        bool _previouslyDownloaded = false;
        bool _bothTabFrame = false;
        bool _inRangeTabFrame = false;
        bool _searchVisible = false;
        /// <summary>
        /// Device last passed to OperationOptions. The watchdog retry in CloseAndCreateRawCSCFiles
        /// and the header in CreateCSV read it, so it has to be set before a download attempt
        /// starts.
        /// </summary>
        DeviceEntity tappedDevice = new DeviceEntity();
        /// <summary>
        /// Row font size that InitializeAsync picks from the screen width. It is copied into every
        /// GoReaderModel built afterwards.
        /// </summary>
        private double _fontSize;

        /// <summary>
        /// The in-range caption starts as the NFC scan text when NFC is the default reader and as
        /// the in-range text otherwise. initView sets it again for the mode in use.
        /// </summary>
        string _inRangeText = Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC ? Resources.ResourceManager.GetString("SCANNFC_") : Resources.ResourceManager.GetString("InRange_");

        /// <summary>
        /// In milliseconds, so 180000 is three minutes. scannedDevice and ReScanDevice use it as
        /// the adapter's ScanTimeout, and it is also the interval of the scanning-label timer, so
        /// the label turns into a refresh button after the same span.
        /// </summary>
        public double BT_ScanInterval = 180000;
        #endregion


        #region Constructor
        /// <summary>
        /// Only stores the services; all loading happens in InitializeAsync. The native service is
        /// fetched here so the permission checks can use it.
        /// </summary>
        public GoReaderViewModel(IUploadLoggerService uploadService, ILocalDBService localDBService, IAuthenticationService authentication)
        {
            authenticationService = authentication;

            // Default title for the update prompt. GetUpdateResponseAsyn replaces it with the
            // server's title when an update is required.
            updateTitle = "GO READER";
            _localDBSvc = localDBService;
            _uploadService = uploadService;
            _nativeService = DependencyService.Get<INativeService>();
        }

        public string InRangeText
        {
            get
            {
                return _inRangeText;
            }

            set
            {
                SetProperty(ref _inRangeText, value);
            }
        }

        public string ButtonNFC
        {
            get
            {
                return _buttonNFC;
            }

            set
            {
                SetProperty(ref _buttonNFC, value);
            }
        }

        

        public bool IsEnabledNFC
        {
            get
            {
                return isEnabledNFC;
            }

            set
            {
                SetProperty(ref isEnabledNFC, value);
            }
        }

        

        public string ButtonBluetooth
        {
            get
            {
                return _buttonBluetooth;
            }

            set
            {
                SetProperty(ref _buttonBluetooth, value);
            }
        }
        public string BothButtonNFC
        {
            get
            {
                return _bothbuttonNFC;
            }

            set
            {
                SetProperty(ref _bothbuttonNFC, value);
            }
        }


        public string BothButtonBluetooth
        {
            get
            {
                return _bothbuttonBluetooth;
            }

            set
            {
                SetProperty(ref _bothbuttonBluetooth, value);
            }
        }

        public bool TitleVisible
        {
            get
            {
                return _titleVisible;
            }

            set
            {
                SetProperty(ref _titleVisible, value);
            }
        }

        public bool SiteNameVisible
        {
            get
            {
                return _siteNameVisible;
            }

            set
            {
                SetProperty(ref _siteNameVisible, value);

            }
        }

        public bool SearchVisible
        {
            get
            {
                return _searchVisible;
            }

            set
            {
                SetProperty(ref _searchVisible, value);
            }
        }

        string _searchText;
        /// <summary>
        /// SearchDownloaded matches this as a case-insensitive substring of serial numbers. When it
        /// is empty, the reader type's list is shown instead.
        /// </summary>
        public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }

        public bool DownloadedList
        {
            get
            {
                return _downloadedList;
            }

            set
            {
                SetProperty(ref _downloadedList, value);
            }
        }

        public bool InRangeList
        {
            get
            {
                return _inRangeList;
            }

            set
            {
                SetProperty(ref _inRangeList, value);
            }
        }
        public bool InRange
        {
            get
            {
                return _inRange;
            }

            set
            {
                SetProperty(ref _inRange, value);
            }
        }

        public bool BothTabFrame
        {
            get
            {
                return _bothTabFrame;
            }

            set
            {
                SetProperty(ref _bothTabFrame, value);
            }
        }

        public bool InRangeTabFrame
        {
            get
            {
                return _inRangeTabFrame;
            }

            set
            {
                SetProperty(ref _inRangeTabFrame, value);
            }
        }


        

        public string InRangeLineColor
        {
            get
            {
                return _inRangeLineColor;
            }

            set
            {
                SetProperty(ref _inRangeLineColor, value);
            }
        }

        public string DownloadedLineColor
        {
            get
            {
                return _downloadedLineColor;
            }

            set
            {
                SetProperty(ref _downloadedLineColor, value);
            }
        }

        public string BothTabFrameTextColor
        {
            get
            {
                return _bothTabFrameTextColor;
            }

            set
            {
                SetProperty(ref _bothTabFrameTextColor, value);
            }
        }

        public string InRangeTextColor
        {
            get
            {
                return _inRangeTextColor;
            }

            set
            {
                SetProperty(ref _inRangeTextColor, value);
            }
        }

        public string PreviouslyDownloadedTextColor
        {
            get
            {
                return _previouslyDownloadedTextColor;
            }

            set
            {
                SetProperty(ref _previouslyDownloadedTextColor, value);
            }
        }
        public bool PreviouslyDownloaded
        {
            get
            {
                return _previouslyDownloaded;
            }

            set
            {
                SetProperty(ref _previouslyDownloaded, value);
            }
        }

        public string BothBtnColor
        {
            get
            {
                return _bothBtnColor;
            }

            set
            {
                SetProperty(ref _bothBtnColor, value);
            }
        }

        public string BothNFCBtnColor
        {
            get
            {
                return _bothNFCBtnColor;
            }

            set
            {
                SetProperty(ref _bothNFCBtnColor, value);
            }
        }

        public string BothBTBtnColor
        {
            get
            {
                return _bothBTBtnColor;
            }

            set
            {
                SetProperty(ref _bothBTBtnColor, value);
            }
        }

        public string BothBtnTextColor
        {
            get
            {
                return _bothBtnTextColor;
            }

            set
            {
                SetProperty(ref _bothBtnTextColor, value);
            }
        }

        public string BothNFCBtnTextColor
        {
            get
            {
                return _bothNFCBtnTextColor;
            }

            set
            {
                SetProperty(ref _bothNFCBtnTextColor, value);
            }
        }

        public string BothBTBtnTextColor
        {
            get
            {
                return _bothBTBtnTextColor;
            }

            set
            {
                SetProperty(ref _bothBTBtnTextColor, value);
            }
        }


        public string InRangeNFCFrameColor
        {
            get
            {
                return _inRangeNFCFrameColor;
            }

            set
            {
                SetProperty(ref _inRangeNFCFrameColor, value);
            }
        }


        public string InRangeNFCTextColor
        {
            get
            {
                return _inRangeNFCTextColor;
            }

            set
            {
                SetProperty(ref _inRangeNFCTextColor, value);
            }
        }


        public string InRangeBTFrameColor
        {
            get
            {
                return _inRangeBTFrameColor;
            }

            set
            {
                SetProperty(ref _inRangeBTFrameColor, value);
            }
        }

        public string InRangeBTTextColor
        {
            get
            {
                return _inRangeBTTextColor;
            }

            set
            {
                SetProperty(ref _inRangeBTTextColor, value);
            }
        }
        #endregion


        /// <summary>
        /// Opens the NFC scan popup only when no popup is showing, so repeated calls do not stack
        /// popups. It also marks Bluetooth for teardown by setting loadBluetooth.
        /// </summary>
        public async void callDailog()
        {
            loadBluetooth = true;
            Console.WriteLine("callDailogcallDailog");
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>();
            }
        }
        /// <summary>
        /// Places the top frames depending on whether the site line is shown. The site line adds 22
        /// to the tab frame's y and 30 to the blue frame's height on both platforms; for example,
        /// on iOS the tab frame moves from 85 to 107 and the blue frame grows from 110 to 140. iOS
        /// values sit 20 lower than Android values.
        /// </summary>
        private void SetupSiteNameUI()
        {
            // The site name is shown only when auto upload is on, a site is chosen (SelectedSiteID
            // is not -1) and NFC is the default reader.
            if (SettingsPreference.AutoUpload && SettingsPreference.SelectedSiteID != -1 && SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
            {
                SiteNameVisible = true;
                SelectedSiteTxt = SettingsPreference.SelectedSite;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    TopSelectionTabsFrameRect = new Rectangle(20, 107, (0.9), (60));
                    TopBlueFrameRect = new Rectangle(0, 0, (1), (140));
                }
                else
                {
                    TopSelectionTabsFrameRect = new Rectangle(20, 87, (0.9), (60));
                    TopBlueFrameRect = new Rectangle(0, 0, (1), (125));
                }
            }
            else
            {
                SiteNameVisible = false;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    TopSelectionTabsFrameRect = new Rectangle(20, 85, (0.9), (60));
                    TopBlueFrameRect = new Rectangle(0, 0, (1), (110));
                }
                else
                {
                    TopSelectionTabsFrameRect = new Rectangle(20, 65, (0.9), (60));
                    TopBlueFrameRect = new Rectangle(0, 0, (1), (95));
                }
            }
        }
        public override async Task InitializeAsync(object navigationData)
        {

            // Runs on each page load. It sets up native services, sizes the fonts, loads the
            // stored data, checks for updates when online and not yet decided, builds the tabs and
            // hooks theme changes. Any exception ends in a generic alert, and the finally block
            // clears IsBusy in every case.
            eventTracker = DependencyService.Get<IEventTracker>();
            SetupSiteNameUI();

            // Only the first load after IsRunFirst was set forces the in-range tab; later loads
            // keep whichever tab LastAction last recorded.
            if (CrossNFCEx.IsRunFirst)
            {
                CrossNFCEx.IsRunFirst = false;
                SettingsPreference.LastAction = (int)ActionTypeEnum.InRangeList;
            }
            try
            {
                DependencyService.Get<INativeService>().RegisterFirebase();
                DependencyService.Get<INativeService>().GetDeviceId();

                DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                // Publishes this instance through Global.Instance() so other code can reach it.
                Global.Instance().goReaderViewModel_OBJ = this;
                // The width comes from DeviceDisplay in pixels. Example: a width of 1080 lies
                // between 900 and 1500 and gives 14. A width outside the open ranges, such as
                // exactly 500, exactly 900 or 100 and below, gives 10.
                double phoneWidth = (mainDisplayInfo.Width);
                Console.WriteLine(phoneWidth);
                if (phoneWidth > 100 && phoneWidth < 500)
                {
                    _fontSize = 10;
                }
                else if (phoneWidth > 500 && phoneWidth < 900)
                {
                    _fontSize = 13;
                }
                else if (phoneWidth > 900 && phoneWidth < 1500)
                {
                    _fontSize = 14;
                }
                else if (phoneWidth > 1500)
                {
                    _fontSize = 16;
                }
                else
                {
                    _fontSize = 10;
                }
                Console.WriteLine(_fontSize);

                DependencyService.Get<INativeService>().ScreenOrientationPortrait();
                base.IsBusy = true;
                // Scanned lists start empty on each load.
                ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                allScannedBluetooths = new List<DeviceEntity>();

                // The stored list is loaded before initView, which filters
                // allDownloadedDevices.
                await GetDownloadedGoReader();

                // Must exist before initView, because startBT, scannedDevice and Device_Discovered
                // all use the map.
                deviceMap = new Dictionary<string, IDevice>();
                // Offline, the tabs are built at once. Online, the update check runs only when
                // CrossNFCEx records neither an Update or Later choice nor an up-to-date app; the
                // outcome is written back to those flags, so later loads skip the check.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (CrossNFCEx.LaterSelected || CrossNFCEx.UpdateSelected)
                    {
                        await initView();
                    }
                    else
                    {
                        if (CrossNFCEx.AppUptodate)
                        {
                            await initView();
                        }
                        else
                        {
                            try
                            {
                                // GetUpdateResponseAsyn fills updateTitle, message and storeURL before
                                // the prompt uses them.
                                if (await GetUpdateResponseAsyn())
                                {
                                    CrossNFCEx.AppUptodate = false;

                                    bool answer = false;
                                    // In the forced case the alert has only an Update button, and
                                    // answer is set true whatever the alert returns, so the store
                                    // is always opened.
                                    if (forceUpdate)
                                    {
                                        answer = await Application.Current.MainPage.DisplayAlert(updateTitle ?? "", message ?? "", null, "Update");
                                        answer = true;
                                    }
                                    else
                                    {
                                        answer = await Application.Current.MainPage.DisplayAlert(updateTitle ?? "", message ?? "", "Update", "Later");

                                    }

                                    // Choosing Update opens the store link in an external browser.
                                    // initView is not run on this path, so the tabs are not
                                    // rebuilt here.
                                    if (answer)
                                    {
                                        CrossNFCEx.UpdateSelected = true;
                                        CrossNFCEx.LaterSelected = false;

                                        if (Device.RuntimePlatform == Device.iOS)
                                        {
                                            // The server's storeURL is used when it is not null;
                                            // otherwise a fixed store page for the platform opens.
                                            if (storeURL != null)
                                            {
                                                await Browser.OpenAsync(storeURL, BrowserLaunchMode.External);
                                            }
                                            else
                                            {
                                                await Browser.OpenAsync("https://apps.example/developer/sample-vendor", BrowserLaunchMode.External);

                                            }
                                        }
                                        else if (Device.RuntimePlatform == Device.Android)
                                        {
                                            try
                                            {
                                                if (storeURL != null)
                                                {
                                                    await Browser.OpenAsync(storeURL, BrowserLaunchMode.External);
                                                }
                                                else
                                                {
                                                    await Browser.OpenAsync("https://play.example/store/search?q=sample%20app&c=apps", BrowserLaunchMode.External);
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine("Exception..."+e.Message);
                                            }

                                        }

                                    }
                                    else
                                    {
                                        Console.WriteLine("Clicked on Cancel");

                                        CrossNFCEx.UpdateSelected = false;
                                        CrossNFCEx.LaterSelected = true;

                                        await initView();
                                    }

                                }
                                else
                                {
                                    CrossNFCEx.AppUptodate = true;
                                    await initView();
                                }
                            }
                            catch (Exception e)
                            {
                                DialogService.HideLoading();
                                CrossNFCEx.UpdateSelected = false;
                                CrossNFCEx.LaterSelected = true;
                                await initView();
                            }
                        }
                    }

                }
                else
                {
                    await initView();
                }

                // On the in-range tab Bluetooth is marked for teardown, so
                // BluetoothDisappearingAsync will stop the scan.
                if (InRangeTabFrame)
                {
                    loadBluetooth = true;
                }
               
                // Runs last so the theme handler sees a built page and an initialised deviceMap.
                HandleDarkmode();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                DialogService.HideLoading();

                await DialogService.ShowAlertAsync(Resources.ExceptionTitle, Resources.ExceptionMessage, Resources.DialogOk);
            }
            finally
            {
                base.IsBusy = false;
            }
        }
        INativeService _nativeService;

        /// <summary>
        /// Android only asks when the stored LocationPermission flag is false. If the user accepts,
        /// location and storage write are requested, the Bluetooth check runs when CheckAndroid12
        /// is true, each result is stored in settings with a native request after a denial, and
        /// LastPermissionTime is saved. If the user declines, a Bluetooth-mode toast appears and
        /// storage is still requested. On other platforms only the toast is shown.
        /// </summary>
        private async void CheckLocationpermissions()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (SettingsPreference.LocationPermission == false)
                {

                    if (await DialogService.ShowConfirmAsync(Resources.Enablelocation, Resources.Allowlocationpermissions, Resources.RequestNow, Resources.DialogClose))
                    {

                        var locstatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                        var storagestatus = await Permissions.RequestAsync<Permissions.StorageWrite>();


                        // When CheckAndroid12 returns true, the Bluetooth permission is checked as
                        // well; CheckBluetoothPermissions is async void, so it is not awaited.
                        if (_nativeService.CheckAndroid12())
                        {
                            CheckBluetoothPermissions();
                        }

                        if (storagestatus != PermissionStatus.Granted)
                        {
                            _nativeService.RequestStoreageWrite();
                            SettingsPreference.StoragePermission = false;
                        }
                        else
                        {
                            SettingsPreference.StoragePermission = true;
                        }

                        if (locstatus != PermissionStatus.Granted)
                        {
                            SettingsPreference.LocationPermission = false;
                            _nativeService.RequestLocation();
                        }
                        else
                        {
                            SettingsPreference.LocationPermission = true;
                        }

                        // The time is saved in UTC after both results are stored.
                        SettingsPreference.LastPermissionTime = DateTime.UtcNow;
                    }
                    else
                    {
                        if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                        {
                            DialogService.ShowToast(Resources.ScanningfornearbyBluetoothdevicesisrestricted);

                        }
                        var storagestatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                        if (storagestatus == PermissionStatus.Denied)
                        {
                            _nativeService.RequestStoreageWrite();
                        }
                    }
                }
                else
                {
                    // The stored location flag is already true. With CheckAndroid12 true, the
                    // Bluetooth check runs; otherwise BLEPermission is simply set true.
                    if (_nativeService.CheckAndroid12())
                    {
                        CheckBluetoothPermissions();
                    }
                    else
                    {
                        SettingsPreference.BLEPermission = true;
                    }
                }


            }
            else
            {
                if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                {
                    DialogService.ShowToast(Resources.ScanningfornearbyBluetoothloggers);
                }
            }


        }
        /// <summary>
        /// Asks for the Bluetooth permission through IBLEPermission only on Android and only while
        /// the stored flag is false. A grant sets the flag. A denial clears the flag and makes one
        /// more request, whose result is not stored here.
        /// </summary>
        private async void CheckBluetoothPermissions()
        {
            if (SettingsPreference.BLEPermission == false)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    IBLEPermission blePermission = DependencyService.Get<IBLEPermission>();
                    var status = await blePermission.RequestAsync();

                    if (status == PermissionStatus.Granted)
                    {
                        SettingsPreference.BLEPermission = true;
                    }
                    else
                    {
                        SettingsPreference.BLEPermission = false;
                        status = await blePermission.RequestAsync();
                    }
                }
            }
        }
        /// <summary>
        /// Android only: requests storage write and falls back to the native request when it is
        /// denied.
        /// </summary>
        private async void CheckStoragePermission()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                if (status == PermissionStatus.Denied)
                {
                    DependencyService.Get<INativeService>().RequestStoreageWrite();
                }
            }

        }
        /// <summary>
        /// Returns true only when the reply has ErrorCode 0 and AppUpdateRequired set. In that case
        /// the title, message, store link and forceUpdate are stored for the prompt. A non-zero
        /// ErrorCode shows the server's ErrorDescription and returns false, and the caller then
        /// treats the app as current.
        /// </summary>
        private async Task<bool> GetUpdateResponseAsyn()
        {
            string appVersion = VersionTracking.CurrentVersion;

            Console.WriteLine(VersionTracking.CurrentVersion);

            DialogService.ShowLoading("loading...");

            // iOS sends store type 3 and every other platform sends 4, together with app name 6
            // and the current version, which is empty when unknown.
            int appStoreType = 0;
            if (Device.RuntimePlatform == Device.iOS)
                appStoreType = 3;
            else
                appStoreType = 4;

            var response = await authenticationService.CheckAppUpdate(new AppUpdateRequest
            {
                AppName = 6,
                AppStoreType = appStoreType,
                currentVersion = appVersion ?? ""
            });
            DialogService.HideLoading();
            if (response.ErrorCode == 0)
            {
                if (response.AppUpdateRequired == true)
                {
                    this.updateTitle = response.Title;
                    this.message = response.Message;
                    this.storeURL = response.StoreURL;
                    if (response.ForceUpdate == true)
                    {
                        forceUpdate = true;
                        return true;
                    }
                    else
                    {
                        forceUpdate = false;
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                DialogService.HideLoading();
                base.IsBusy = false;
                await DialogService.ShowAlertAsync(Resources.Alert_, response.ErrorDescription, Resources.Ok);
                return false;
            }
        }

        private void HandleDarkmode()
        {
            // Each navigation makes a new page and view model; only the newest one's handler stays.
            if (themeChanged != null)
                Application.Current.RequestedThemeChanged -= themeChanged;
            themeChanged = async (s, a) =>
            {

                Console.WriteLine("Theme changed" + $"default reader is {SettingsPreference.DefaultReader}");

                // Rebuilds the current tab's state after a theme change. Only the in-range and
                // downloaded actions are handled, and any other LastAction does nothing. For the
                // downloaded tab only SettingView runs, so the list rows are not rebuilt here.
                switch (SettingsPreference.LastAction)
                {
                    case (int)ActionTypeEnum.InRangeList:
                        SettingView(true);

                        if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                        {
                            Console.WriteLine("NFC");
                        }
                        else
                        {
                            // Bluetooth or Both in range: the scanned rows and map are cleared.
                            // The scan restarts only while backCalled is still true;
                            // removeScanService clears it.
                            ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                            allScannedBluetooths = new List<DeviceEntity>();
                            deviceMap.Clear();
                            SettingInRangeStyle(BothStyleEnum.BT);

                            if (backCalled)
                            {
                                await startBT();
                            }

                        }
                        break;
                    case (int)ActionTypeEnum.DownloadedList:
                        SettingView(false);
                        break;
                }
            };
            Application.Current.RequestedThemeChanged += themeChanged;
        }


        #region Automatic Upload Logger

        /// <summary>
        /// Uploads each stored NFC entity that is not yet uploaded, one request per entity, with
        /// the selected site and this phone's id and name. A successful reply sets IsUpload and
        /// UploadId and saves the entity, so the next run skips it. A non-zero error code leaves
        /// the entity as it was for a later run, and a thrown error shows a network toast.
        /// </summary>
        private async void AutomaticLoggerUpload()
        {
            Console.WriteLine(allDownloadedDevices.Count);
            int pendingUploads = 0;
            // List.ForEach with an async callback starts one callback per entity without awaiting
            // it. Each callback runs up to its first await before the next one starts, so
            // pendingUploads is counted up across the entities before the replies count it down.
            allDownloadedDevices.ForEach(async x =>
            {
                if (x.IsUpload == false)
                {
                    if (x.Type == (int)DeviceTypeEnum.NFC)
                    {
                        // pendingUploads counts uploads started and not yet answered. The toast and
                        // loading indicator appear only for the first one.
                        if (pendingUploads == 0)
                        {
                            DialogService.ShowToast(Resources.Automaticupdatingdatatothecloud);
                            DialogService.ShowLoading("loading...");
                        }
                        pendingUploads++;
                        base.IsBusy = true;
                        string _readType = "";
                        if (x.Type == (int)DeviceTypeEnum.NFC)
                        {
                            _readType = "NFC";
                        }
                        else
                        {
                            _readType = "BT";
                        }
                        // Identifies the phone that sent the upload: CrossNFCEx.deviceID as its
                        // serial and the configured device name.
                        ReaderDic readerDic = new ReaderDic()
                        {
                            serialNumber = CrossNFCEx.deviceID,
                            name = SettingsPreference.DeviceName
                        };
                        try
                        {
                            // LastReadTs is marked as UTC without any conversion. frasIgnore is
                            // true and referenceNumber is empty on every automatic upload.
                            var response = await _uploadService.UploadLogger(new UploadLoggerRequest
                            {
                                readerType = _readType,
                                readTime = DateTime.SpecifyKind((DateTime)x.LastReadTs, System.DateTimeKind.Utc),
                                frasIgnore = true,
                                serialNumber = x.SerialNumber,
                                sourceBlob = x.base64String,
                                reader = readerDic,
                                referenceNumber = "",
                                siteId = SettingsPreference.SelectedSiteID
                            });

                            pendingUploads--;

                            if (response.ErrorCode == 0)
                            {
                                base.IsBusy = false;
                                x.IsUpload = true;

                                // UploadId stores the server's id for the entity, and
                                // SaveAndUpdateAsync writes the change to the database.
                                x.UploadId = response.id.ToString();
                                await _localDBSvc.SaveAndUpdateAsync(x);

                                Console.WriteLine(x.SerialNumber + "uploaded");
                            }
                            else
                            {
                                base.IsBusy = false;
                            }

                            if (pendingUploads == 0)
                            {
                                DialogService.HideLoading();
                            }
                        }
                        catch (Exception ex)
                        {

                            DialogService.ShowToast(Resources.Thenetworkisinterrupted);

                        }
                        finally
                        {
                            DialogService.HideLoading();
                        }
                    }
                }
            });
        }
        #endregion

        /// <summary>
        /// Picks the tab from LastAction and the mode from DefaultReader. NFC mode stops the scan
        /// UI, shows the NFC list and, on the in-range tab, opens the scan popup. Bluetooth mode
        /// shows the Bluetooth list and starts scanning. Both mode only sets the caption.
        /// SettingView then applies the tab.
        /// </summary>
        private async Task initView()
        {
            // Any LastAction other than the two list actions leaves this false, so the downloaded
            // tab is used.
            bool inRangeTab = false;

            TitleVisible = true;
            SearchVisible = false;
            switch (SettingsPreference.LastAction)
            {
                case (int)ActionTypeEnum.InRangeList:
                    inRangeTab = true;
                    break;
                case (int)ActionTypeEnum.DownloadedList:
                    inRangeTab = false;
                    break;
            }

            switch (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader)
            {
                //InRange
                case (int)ActionTypeEnum.DownloadedBoth:
                    string str = Resources.ResourceManager.GetString("InRange_");
                    Console.WriteLine("resource string is - > " + str);
                    InRangeText = str;

                    break;

                //NFC
                case (int)ActionTypeEnum.DonwloadedNFC:
                    StopTimerScanner();

                    ScanframeVisible = false;
                    IsBTScanLabelVisible = false;
                    IsVisble_BT_Refresh = false;
                    IsSpinngEnable = false;

                    string nfcstr = Resources.ResourceManager.GetString("SCANNFC_");

                    await SetGoReaderDownloaded(BothStyleEnum.NFC);

                    InRangeText = nfcstr;

                    if (inRangeTab == true)
                    {
                        DialogService.HideLoading();
                        callNFCAction();
                    }
                    break;

                //Bluetooth
                case (int)ActionTypeEnum.DonwloadedBT:
                    InRangeText = Resources.ResourceManager.GetString("InRange_");

                    await SetGoReaderDownloaded(BothStyleEnum.BT);

                    // startBT is not awaited, so SettingView runs while permission prompts or the
                    // scan start are still pending.
                    startBT();

                    break;
            }

            await SettingView(inRangeTab);
        }

        /// <summary>
        /// Opens the NFC scan popup when NFC is supported and available, and shows an alert
        /// otherwise. It clears cancelClicked so RescanNFC and ClosePopup treat the new scan as
        /// live, and sets the Global reading flags before the popup opens.
        /// </summary>
        private async Task callNFCAction()
        {

            cancelClicked = false;

            if (CrossNFC.IsSupported)
            {
                if (CrossNFC.Current.IsAvailable)
                {
                    Global.Instance().normalReading_bool = true;
                    Global.Instance().openedFromLoger = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        IsEnabledNFC = false;
                    }

                    // The popup is opened on the main thread. Before it opens, any reinitializing
                    // indicator that ClosePopup left is hidden.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Console.WriteLine("Re opening new scan");
                        DialogService.HideLoading();
                        cancelClicked = false;
                        Console.WriteLine("Scan initiated");

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>();
                        }
                        else
                        {
                            // On Android, Global.Instance().scan_started stops a second popup from
                            // opening while a scan is under way. iOS opens the popup every time.
                            if (!Global.Instance().scan_started)
                            {
                                Console.WriteLine("Scan initiated properly");
                                Global.Instance().scan_started = true;
                                await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>();
                            }
                        }
                    });
                }
                else
                {
                    // On iOS the NFC button is enabled again so the user can retry after the
                    // alert.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        IsEnabledNFC = true;
                    }

                    DialogService.ShowAlertAsync(Resources.Alert_, Resources.YourdevicedoesnotsupportNFC, Resources.DialogOk);
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    IsEnabledNFC = true;
                }

                DialogService.ShowAlertAsync(Resources.Alert_, Resources.YourdevicedoesnotsupportNFC, Resources.DialogOk);
            }
        }

        /// <summary>
        /// Reloads the three tables into the caches and builds the downloaded rows newest-first,
        /// with icons chosen for the current theme. Unlike SetGoReaderDownloaded, it shows every
        /// type, keeps no in-range flags and hides the battery, status and type icons.
        /// </summary>
        private async Task GetDownloadedGoReader()
        {
            GoReaderDownloaded.Clear();
            allDownloadedDevices = await _localDBSvc.QueryAsync<DeviceEntity>();
            allDownloadedSensorValues = await _localDBSvc.QueryAsync<DeviceSensorValue>();
            // Groups reads by device and keeps the id of the read with the newest RecordTS in each
            // group. Example: device 5 with reads 10 (older) and 12 (newer) maps 5 to 12.
            lastReadIds = (await _localDBSvc.QueryAsync<DeviceRead>()).GroupBy(r => r.DeviceId).ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.RecordTS).First().Id);

            foreach (DeviceEntity x in allDownloadedDevices.OrderByDescending(o => o.LastReadTs))
            {
                // Finds the sensor value of this device's newest read. A device with no reads
                // looks up read id 0.
                DeviceSensorValue sensorValue = allDownloadedSensorValues.FirstOrDefault(z => z.DeviceReadId == LastReadId(x.Id));
                string currentTempMax = "";
                string currentTempMIN = "";
                string currentTempAVG = "";
                // Without a sensor value the NFC row's Max, Min and Avg stay empty strings.
                if (sensorValue != null)
                {
                    currentTempMax = sensorValue.MaximumTemp_Format;
                    currentTempMIN = sensorValue.MinimumTemp_Format;
                    currentTempAVG = sensorValue.AverageTemp_Format;


                }

                string iconImage = "nfc";

                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    if (x.Type == (int)DeviceTypeEnum.BT)
                    {
                        iconImage = "bluetooth_white";
                    }
                    else
                    {
                        iconImage = "nfc_white";
                    }
                }
                else
                {
                    if (x.Type == (int)DeviceTypeEnum.BT)
                    {
                        iconImage = "bluetooth";
                    }
                    else
                    {
                        iconImage = "nfc";
                    }
                }
                Console.WriteLine(x.IsUpload);
                // NFC rows show Max, Min and Avg from the newest read, and Bluetooth rows show the
                // entity's current T, H and P plus a battery icon. ShipmentID is the part number
                // only when the shipment was edited.
                GoReaderDownloaded.Add(new GoReaderModel()
                {
                    Id = x.Id,
                    SerialNo = x.SerialNumber,
                    Type = x.Type,
                    ShipmentID = x.IsShipmentEdited ? x.PartNumber : "",
                    Values = "",
                    IsVisible = true,
                    IsValue = x.Type == (int)DeviceTypeEnum.NFC,
                    T = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentTemp_Format : currentTempMax,
                    H = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentHumidity_Format : currentTempMIN,
                    P = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentProbe_Format : currentTempAVG,
                    T_String = x.Type == (int)DeviceTypeEnum.BT ? "T:" : "Max:",
                    H_String = x.Type == (int)DeviceTypeEnum.BT ? "H:" : "Min:",
                    P_String = x.Type == (int)DeviceTypeEnum.BT ? "P:" : "Avg:",
                    BatteryImage = x.Type == (int)DeviceTypeEnum.BT ? BatteryImageResource(x.BatteryPower) : "",
                    UploadedImage = x.IsUpload ? uploadedImage : "",
                    StatusImage = StatusImage,
                    ICONImage = iconImage,
                    FontSize = _fontSize,
                    IsUpload = x.IsUpload,
                    battery_visible = false,
                    status_visible = false,
                    typeicon_visible = false
                });
            }
        }

        /// <summary>
        /// Rebuilds the downloaded list from the cached entities for one view, newest LastReadTs
        /// first. Both shows every entity, BT only Bluetooth (type 2), and NFC only
        /// NFC (type 1).
        /// </summary>
        private async Task SetGoReaderDownloaded(BothStyleEnum bothStyleEnum)
        {
            try
            {
                // In-range flags exist only on the rows, so the serials of Bluetooth rows marked
                // in range are saved before the list is cleared and are applied again to the
                // rebuilt rows.
                List<string> inRangeSerialNo = GoReaderDownloaded.Where(x => x.Type == (int)DeviceTypeEnum.BT && x.InRange == true).Select(x => x.SerialNo).ToList();

                GoReaderDownloaded.Clear();
                // With no cached entities, or a null cache, the list stays empty.
                if (allDownloadedDevices != null)
                {
                    if (allDownloadedDevices.Any())
                    {
                        switch (bothStyleEnum)
                        {
                            case BothStyleEnum.Both:
                                Console.WriteLine("Bothhhh");
                                foreach (DeviceEntity x in allDownloadedDevices.OrderByDescending(o => o.LastReadTs))
                                {
                                    Console.WriteLine(x.IsUpload);
                                    DeviceSensorValue sensorValue = allDownloadedSensorValues.FirstOrDefault(z => z.DeviceReadId == LastReadId(x.Id));

                                    bool inRange = inRangeSerialNo.Any(n => n == x.SerialNumber);

                                    string iconImage = "nfc";

                                    if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            // An in-range Bluetooth row gets the bluetooth_sort
                                            // icon in both themes; other rows get the theme's
                                            // plain icon.
                                            if (inRange)
                                            {
                                                iconImage = "bluetooth_sort";
                                            }
                                            else
                                            {
                                                iconImage = "bluetooth_white";
                                            }
                                        }
                                        else
                                        {
                                            iconImage = "nfc_white";
                                        }
                                    }
                                    else
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            if (inRange)
                                            {
                                                iconImage = "bluetooth_sort";
                                            }
                                            else
                                            {
                                                iconImage = "bluetooth";
                                            }
                                        }
                                        else
                                        {
                                            iconImage = "nfc";
                                        }
                                    }

                                    // Bluetooth rows show the current T, H and P values. NFC rows
                                    // show Max, Min and Avg from the DeviceSensorValue of the
                                    // device's newest read.
                                    GoReaderDownloaded.Add(new GoReaderModel()
                                    {
                                        Id = x.Id,
                                        SerialNo = x.SerialNumber,
                                        Type = x.Type,
                                        ShipmentID = x.IsShipmentEdited ? x.PartNumber : "",
                                        Values = "",
                                        IsVisible = true,
                                        IsValue = x.Type == (int)DeviceTypeEnum.NFC,
                                        T = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentTemp_Format : sensorValue?.MaximumTemp_Format,
                                        H = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentHumidity_Format : sensorValue?.MinimumTemp_Format,
                                        P = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentProbe_Format : sensorValue?.AverageTemp_Format,
                                        T_String = x.Type == (int)DeviceTypeEnum.BT ? "T:" : "Max:",
                                        H_String = x.Type == (int)DeviceTypeEnum.BT ? "H:" : "Min:",
                                        P_String = x.Type == (int)DeviceTypeEnum.BT ? "P:" : "Avg:",

                                        BatteryImage = x.Type == (int)DeviceTypeEnum.BT ? BatteryImageResource(x.BatteryPower) : "",
                                        UploadedImage = x.IsUpload ? uploadedImage : "",
                                        StatusImage = StatusImage,
                                        InRange = inRange,
                                        FontSize = _fontSize,
                                        ICONImage = iconImage,
                                        IsUpload = x.IsUpload,
                                        battery_visible = false,
                                        status_visible = false,
                                        typeicon_visible = false
                                    });
                                }
                                break;

                            case BothStyleEnum.BT:
                                // Only Bluetooth entities reach this branch, so the NFC side of
                                // each conditional below, including the sensorValue reads, is
                                // never taken.
                                foreach (DeviceEntity x in allDownloadedDevices.Where(x => x.Type == (int)DeviceTypeEnum.BT).ToList().OrderByDescending(o => o.LastReadTs))
                                {
                                    DeviceSensorValue sensorValue = allDownloadedSensorValues.FirstOrDefault(z => z.DeviceReadId == LastReadId(x.Id));

                                    bool inRange = inRangeSerialNo.Any(n => n == x.SerialNumber);

                                    string iconImage = "nfc";

                                    if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            if (inRange)
                                            {
                                                iconImage = "bluetooth_sort";
                                            }
                                            else
                                            {
                                                iconImage = "bluetooth_white";
                                            }
                                        }
                                        else
                                        {
                                            iconImage = "nfc_white";
                                        }
                                    }
                                    else
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            if (inRange)
                                            {
                                                iconImage = "bluetooth_sort";
                                            }
                                            else
                                            {
                                                iconImage = "bluetooth";
                                            }
                                        }
                                        else
                                        {
                                            iconImage = "nfc";
                                        }
                                    }

                                    // The Bluetooth view shows battery, status and type icons.
                                    // It labels rows with the shipment name,
                                    // falling back to the part number when the name is null or
                                    // empty.
                                    GoReaderDownloaded.Add(new GoReaderModel()
                                    {
                                        Id = x.Id,
                                        SerialNo = x.SerialNumber,
                                        Type = x.Type,
                                        ShipmentID = !string.IsNullOrEmpty(x.ShipmentName) ? x.ShipmentName : x.PartNumber,
                                        Values = "",
                                        IsVisible = true,
                                        IsValue = x.Type == (int)DeviceTypeEnum.NFC,
                                        T = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentTemp_Format : sensorValue.MaximumTemp_Format,
                                        H = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentHumidity_Format : sensorValue.MinimumTemp_Format,
                                        P = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentProbe_Format : sensorValue.AverageTemp_Format,
                                        T_String = x.Type == (int)DeviceTypeEnum.BT ? "T:" : "Max:",
                                        H_String = x.Type == (int)DeviceTypeEnum.BT ? "H:" : "Min:",
                                        P_String = x.Type == (int)DeviceTypeEnum.BT ? "P:" : "Avg:",

                                        BatteryImage = BatteryImageResource(x.BatteryPower),
                                        UploadedImage = "",
                                        StatusImage = StatusImage,
                                        InRange = inRange,
                                        FontSize = _fontSize,
                                        ICONImage = iconImage,
                                        IsUpload = x.IsUpload,
                                        battery_visible = true,
                                        status_visible = true,
                                        typeicon_visible = true
                                    });
                                }
                                break;

                            case BothStyleEnum.NFC:
                                Console.WriteLine("NFCCCCC");
                                // Only NFC entities reach this branch. The rows carry no battery
                                // icon and no in-range flag, and the Max, Min and Avg fields are
                                // null when the device has no sensor value.
                                foreach (DeviceEntity x in allDownloadedDevices.Where(x => x.Type == (int)DeviceTypeEnum.NFC).ToList().OrderByDescending(o => o.LastReadTs))
                                {
                                    DeviceSensorValue sensorValue = allDownloadedSensorValues.FirstOrDefault(z => z.DeviceReadId == LastReadId(x.Id));

                                   if(sensorValue != null)
                                    {
                                        Console.WriteLine("Value is there");
                                    }
                                   else
                                    {
                                        Console.WriteLine("Value is not there");
                                    }

                                    string iconImage = "nfc";

                                    if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            iconImage = "bluetooth_white";
                                        }
                                        else
                                        {
                                            iconImage = "nfc_white";
                                        }
                                    }
                                    else
                                    {
                                        if (x.Type == (int)DeviceTypeEnum.BT)
                                        {
                                            iconImage = "bluetooth";
                                        }
                                        else
                                        {
                                            iconImage = "nfc";
                                        }
                                    }

                                    // NFC rows show the uploaded icon when IsUpload is set; the
                                    // Bluetooth view always leaves it blank.
                                    GoReaderDownloaded.Add(new GoReaderModel()
                                    {
                                        Id = x.Id,
                                        SerialNo = x.SerialNumber,
                                        Type = x.Type,
                                        ShipmentID = x.IsShipmentEdited ? x.PartNumber : "",
                                        Values = "",
                                        IsVisible = true,
                                        IsValue = x.Type == (int)DeviceTypeEnum.NFC,
                                        T = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentTemp_Format : sensorValue?.MaximumTemp_Format,
                                        H = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentHumidity_Format : sensorValue?.MinimumTemp_Format,
                                        P = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentProbe_Format : sensorValue?.AverageTemp_Format,
                                        T_String = x.Type == (int)DeviceTypeEnum.BT ? "T:" : "Max:",
                                        H_String = x.Type == (int)DeviceTypeEnum.BT ? "H:" : "Min:",
                                        P_String = x.Type == (int)DeviceTypeEnum.BT ? "P:" : "Avg:",

                                        BatteryImage = "",
                                        UploadedImage = x.IsUpload ? uploadedImage : "",
                                        StatusImage = StatusImage,
                                        FontSize = _fontSize,
                                        ICONImage = iconImage,
                                        IsUpload = x.IsUpload,
                                        battery_visible = false,
                                        status_visible = false,
                                        typeicon_visible = false
                                    });
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any error leaves the list as far as it was built and is only logged.
                Console.WriteLine("Came to exception" + e.Message);
            }
        }

        public ICommand SiteNameTappedCommand
        {
            get
            {
                // Tapping the site name opens the login page.
                return new Command(async (args) => {

                    await NavigationService.NavigateToAsync<LoginViewModel>();
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Both refresh commands start RefreshList without awaiting it.
                return new Command(async (args) => {

                    RefreshList();
                });
            }
        }

        public ICommand Onclick_BT_RefreshCommand
        {
            get
            {
                return new Command(async (args) => {

                    RefreshList();
                });
            }
        }

        /// <summary>
        /// Restarts whatever the current tab and mode show. On the downloaded tab, the scan label
        /// timer and scan UI are turned off first. Then Both mode rescans directly, Bluetooth mode
        /// restarts through startBT with its permission checks, and NFC mode reopens the scan popup
        /// only on the in-range tab.
        /// </summary>
        private async Task RefreshList()
        {
            if(SettingsPreference.LastAction == (int)ActionTypeEnum.DownloadedList)
            {
                StopTimerScanner();

                ScanframeVisible = false;
                IsVisble_BT_Refresh = false;
                IsBTScanLabelVisible = false;
                IsSpinngEnable = false;

            }
            else
            {
                // On the in-range tab the caption is reset to fixed English text rather than a
                // resource string.
                _BT_ScanText = "Scanning for Available Devices";
            }



            // Any other LastAction leaves this false.
            bool settingInRange = false;
            switch (SettingsPreference.LastAction)
            {

                case (int)ActionTypeEnum.InRangeList:
                    settingInRange = true;
                    break;
                case (int)ActionTypeEnum.DownloadedList:
                    settingInRange = false;
                    break;
            }
            switch (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader)
            {
                case (int)ActionTypeEnum.DownloadedBoth:
                    // An existing adapter is stopped and detached first. The map and the scanned
                    // rows are cleared, and the discovery and state handlers are removed, so they
                    // are not attached twice after the restart.
                    if (adapter != null)
                    {
                        startScanning = false;
                        await adapter.StopScanningForDevicesAsync();
                        deviceMap.Clear();
                        scannedBluetooths.Clear();

                        adapter.DeviceDiscovered -= Device_Discovered;
                        bluetoothBLE.StateChanged -= BluetoothBLE_StateChanged;
                    }
                    bluetoothBLE = CrossBluetoothLE.Current;
             adapter = CrossBluetoothLE.Current.Adapter;
                    bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
                    // Removing before adding leaves at most one DeviceDisconnected subscription of
                    // this handler.
                    adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                    adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                    // Both mode calls scannedDevice directly and so skips startBT's stored
                    // permission checks.
                    await scannedDevice();

                    break;
                case (int)ActionTypeEnum.DonwloadedNFC:
                    if (settingInRange == true)
                    {
                        callNFCAction();
                    }
                    break;
                case (int)ActionTypeEnum.DonwloadedBT:
                    if (adapter != null)
                    {
                        startScanning = false;
                        await adapter.StopScanningForDevicesAsync();

                        deviceMap.Clear();
                        scannedBluetooths.Clear();
                        adapter.DeviceDiscovered -= Device_Discovered;
                        bluetoothBLE.StateChanged -= BluetoothBLE_StateChanged;
                    }
                    bluetoothBLE = CrossBluetoothLE.Current;
                    adapter = CrossBluetoothLE.Current.Adapter;
                    bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
                    adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                    adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                    await startBT();
                    break;
            }
        }

        public ICommand SeetingCommand
        {
            get
            {
                return new Command(async (args) => {

                    // The scan label timer is stopped before leaving for settings. Reload rebuilds
                    // the cache and tabs when SettingsView is the current view.
                    StopTimerScanner();
                    await NavigationService.NavigateToAsync<SettingsViewModel>();
                });
            }
        }

        /// <summary>
        /// GotoTabbedViewPage
        /// </summary>
        public ICommand SelectedCommand
        {
            get
            {
                return new Command(async (args) =>
                {

                    // Leaving for a stored device's details stops the label timer and hides the
                    // scan UI. The row's Id finds the cached entity, and attemptCount is reset
                    // before navigating with that entity.
                    StopTimerScanner();

                    ScanframeVisible = false;
                    IsVisble_BT_Refresh = false;
                    IsBTScanLabelVisible = false;
                    IsSpinngEnable = false;
                    GoReaderModel goReader = args as GoReaderModel;

                    DeviceEntity device = allDownloadedDevices.FirstOrDefault(x => x.Id == goReader.Id);

                    attemptCount = 0;
                    await NavigationService.NavigateToAsync<TabbedViewModel>(device);

                });

            }
        }
        public ICommand SelectedInRangeCommand
        {
            get
            {
                return new Command(async (args) =>
                {

                    GoReaderModel goReader = args as GoReaderModel;
                    // Scanned rows are matched to entities by serial number. Only SchemeaInfo 1 or
                    // 2, read from advertisement byte 3, go on to OperationOptions; any other
                    // value shows the unsupported-format alert.
                    DeviceEntity device = allScannedBluetooths.FirstOrDefault(x => x.SerialNumber == goReader.SerialNo);

                    if (device.SchemeaInfo == 1 || device.SchemeaInfo == 2)
                    {
                        attemptCount = 0;
                        await OperationOptions(device);
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(Resources.Alerts_, Resources.Loggerdataformatiscurrentlynotsupported, Resources.DialogOk);
                    }

                });

            }
        }
        public ICommand InRangeCommand
        {
            get
            {
                return new Command(async (args) =>
                {

                    // LastAction is saved first, so theme changes, refresh and reload treat the
                    // in-range tab as current.
                    SettingsPreference.LastAction = (int)ActionTypeEnum.InRangeList;
                    await SettingView(true);
                    switch (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader)
                    {
                        case (int)ActionTypeEnum.DownloadedBoth:
                            // Bluetooth and Both modes clear the scanned data and start a new scan
                            // through startBT, whose permission checks apply.
                            ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                            allScannedBluetooths = new List<DeviceEntity>();
                            deviceMap.Clear();
                            loadBluetooth = true;
                            await startBT();

                            break;
                        case (int)ActionTypeEnum.DonwloadedNFC:
                            await SettingInRangeStyle(BothStyleEnum.NFC);

                            // NFC mode opens the scan popup without awaiting it.
                            callNFCAction();
                            break;
                        case (int)ActionTypeEnum.DonwloadedBT:

                            ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                            allScannedBluetooths = new List<DeviceEntity>();
                            deviceMap.Clear();
                            loadBluetooth = true;
                            await startBT();
                            break;
                    }



                });
            }
        }

        /// <summary>
        /// Runs on a timer thread when the RescanNFC delay ends. It re-enables the NFC button and
        /// disposes the one-shot timer, then on the main thread closes the popups and runs initView
        /// without awaiting it. initView reopens the NFC popup when the in-range tab is current.
        /// </summary>
        private void TimerDisposed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Console.WriteLine("TimerDisposed");
            IsEnabledNFC = true;
            CloseclcikTimer.Stop();
            CloseclcikTimer.Close();
            CloseclcikTimer.Dispose();
            Device.BeginInvokeOnMainThread(async () =>
            {
                ClosePopup();
                initView();
            });
        }
        /// <summary>
        /// Fires once after BT_ScanInterval. The scanning label and spinner are hidden and the
        /// refresh button is shown; the scan itself is not touched.
        /// </summary>
        private void TimerDisposedFor_EnableScanLabel(object sender, ElapsedEventArgs elapsedEventArgs)
        {

            System.Console.WriteLine("Called  TimerDisposedFor_EnableScanLabel ");
            IsAvailableLabelTimer.Stop();
            IsAvailableLabelTimer.Close();
            IsAvailableLabelTimer.Dispose();


            IsBTScanLabelVisible = false;
            IsVisble_BT_Refresh = true;
            IsSpinngEnable = false;
        }

        /// <summary>
        /// Fully restarts Bluetooth on the main thread. It disposes the timer, stops and detaches
        /// the current adapter, takes the current adapter again, resubscribes its handlers and runs
        /// startBT.
        /// </summary>
        private void TimerDisposedFor_BTScan(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                BluetoonScanTimer.Stop();
                BluetoonScanTimer.Close();
                BluetoonScanTimer.Dispose();

                if (adapter != null)
                {
                    startScanning = false;

                    await adapter.StopScanningForDevicesAsync();

                    adapter.DeviceDiscovered -= Device_Discovered;
                    bluetoothBLE.StateChanged -= BluetoothBLE_StateChanged;
                }
                bluetoothBLE = CrossBluetoothLE.Current;
                adapter = CrossBluetoothLE.Current.Adapter;
                bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
                adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                await startBT();
            });
        }

        /// <summary>
        /// Ends the 2-second lock started by Switched_to_PreviousDownloadTab by re-enabling the NFC
        /// button.
        /// </summary>
        private void TimerDisposedForCancel(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Console.WriteLine("TimerDisposed");
            IsEnabledNFC = true;
            CancelBtnClickTimer.Stop();
            CancelBtnClickTimer.Close();
            CancelBtnClickTimer.Dispose();

        }
        /// <summary>
        /// Schedules reopening the NFC scan after 700 ms when shortDelay is true, otherwise after
        /// 4000 ms. Nothing is scheduled once the user has cancelled.
        /// </summary>
        public async Task RescanNFC(bool shortDelay = false)
        {
            // Popups close even when the user has cancelled, so the scan popup never stays open.
            ClosePopup();

            if (cancelClicked)
                return;

            // A new one-shot timer is made on every call; with AutoReset false it fires once, and
            // TimerDisposed disposes it.
            CloseclcikTimer = new System.Timers.Timer();
            if (shortDelay == true)
            {
                CloseclcikTimer.Interval = 700;
            }
            else
            {
                CloseclcikTimer.Interval = 4000;
            }
            
            CloseclcikTimer.Elapsed += new ElapsedEventHandler(TimerDisposed);
            CloseclcikTimer.AutoReset = false;
            CloseclcikTimer.Start();
            System.Console.WriteLine("Came to rescan");
        }

        /// <summary>
        /// Switches to the downloaded tab from outside the page's own commands. It stops the scan
        /// UI, locks the NFC button on iOS for 2 seconds so a tap does not reopen a scan at once,
        /// and rebuilds the list on the main thread.
        /// </summary>
        public async Task Switched_to_PreviousDownloadTab()
        {

            StopTimerScanner();

            ScanframeVisible = false;
            IsVisble_BT_Refresh = false;
            IsBTScanLabelVisible = false;
            IsSpinngEnable = false;

            DialogService.HideLoading();
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsEnabledNFC = false;
            }
            CancelBtnClickTimer = new System.Timers.Timer();
            CancelBtnClickTimer.Interval = 2000;
            CancelBtnClickTimer.Elapsed += new ElapsedEventHandler(TimerDisposedForCancel);
            CancelBtnClickTimer.AutoReset = false;
            CancelBtnClickTimer.Start();

            // BeginInvokeOnMainThread only queues the work, so this method returns, and logs
            // "after", before the tab and list are rebuilt.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ClosePopup();
                SettingsPreference.LastAction = (int)ActionTypeEnum.DownloadedList;
                await SettingView(false);
                BothStyleEnum bothStyleEnum = BothStyleEnum.Both;
                // Any unknown DefaultReader keeps the Both style.
                switch (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader)
                {
                    case (int)ActionTypeEnum.DownloadedBoth:
                        bothStyleEnum = BothStyleEnum.Both;
                        break;
                    case (int)ActionTypeEnum.DonwloadedNFC:
                        bothStyleEnum = BothStyleEnum.NFC;
                        break;
                    case (int)ActionTypeEnum.DonwloadedBT:
                        bothStyleEnum = BothStyleEnum.BT;
                        break;

                }
                Console.WriteLine("before");
                await SetGoReaderDownloaded(bothStyleEnum);
            });
            Console.WriteLine("after");


        }


        /// <summary>
        /// Stops the Bluetooth scan only when this view model's page is current, the reader is
        /// Bluetooth and the in-range tab is shown. Clearing backCalled stops HandleDarkmode's
        /// handler from restarting the scan. Any exception is swallowed.
        /// </summary>
        public async Task removeScanService()
        {
            try
            {
                backCalled = false;

                if (NavigationService.GetCurrentView().BindingContext is GoReaderViewModel && SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT && SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
                {
                    StopTimerScanner();

                    Console.WriteLine("removeScanService from Foreground  to background");
                    // loadBluetooth must be true here, or BluetoothDisappearingAsync would skip
                    // the stop.
                    loadBluetooth = true;

                    await BluetoothDisappearingAsync();
                }
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Restarts scanning under the same three conditions as removeScanService. scannedDevice
        /// does nothing when startScanning is still set, and any exception is swallowed.
        /// </summary>
        public async Task CheckScanAsync()
        {
            Console.WriteLine("CheckScan Called...");
            try
            {
                if (NavigationService.GetCurrentView().BindingContext is GoReaderViewModel && SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT && SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
                {
                    Console.WriteLine("Re scan started from background to foreground");
                    await scannedDevice();
                }
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Brings the screen up to date for whichever view NavigationService reports as current. On
        /// the downloaded tab, the scan UI is turned off first.
        /// </summary>
        public async Task Reload()
        {
            Console.WriteLine("Reloade Called...");

            if(SettingsPreference.LastAction == (int)ActionTypeEnum.DownloadedList)
            {
                StopTimerScanner();

                ScanframeVisible = false;
                IsVisble_BT_Refresh = false;
                IsBTScanLabelVisible = false;
                IsSpinngEnable = false;

            }

            SetupSiteNameUI();
            // When a device's tabs are current, only the list for the reader type is rebuilt from
            // the cache. Both mode gets the NFC list here.
            if (NavigationService.GetCurrentView() is TabbedView)
            {
                if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                {
                    await SetGoReaderDownloaded(BothStyleEnum.BT);
                }
                else
                {
                    await SetGoReaderDownloaded(BothStyleEnum.NFC);
                }
            }
            else if (NavigationService.GetCurrentView() is SettingsView)
            {
                // The history may have been cleared there.
                await GetDownloadedGoReader();
                // initView then rebuilds the tab, and may restart scanning or the NFC popup.
                await initView();
            }
            else if (NavigationService.GetCurrentView() is GoReaderView)
            {
                Console.WriteLine("Reload started at GoreaderViewModel");

                // When this page itself is current, nothing is rebuilt.
                if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT && SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
                {
                    Console.WriteLine("Re scan started from background to foreground");
                }

            }
        }

        /// <summary>
        /// GotoPreviousDownloadPage
        /// </summary>
        public ICommand PreviousDownloadCommand
        {
            get
            {
                return new Command(async (args) =>
                {
                    // Stops the scan label timer and hides the scan UI before switching tabs, then
                    // rebuilds the list for the reader type, using the Both style for an unknown
                    // reader.
                    StopTimerScanner();

                    ScanframeVisible = false;
                    IsVisble_BT_Refresh = false;
                    IsBTScanLabelVisible = false;
                    IsSpinngEnable = false;

                    SettingsPreference.LastAction = (int)ActionTypeEnum.DownloadedList;
                    await SettingView(false);
                    BothStyleEnum bothStyleEnum = BothStyleEnum.Both;
                    switch (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader)
                    {
                        case (int)ActionTypeEnum.DownloadedBoth:
                            bothStyleEnum = BothStyleEnum.Both;
                            break;
                        case (int)ActionTypeEnum.DonwloadedNFC:
                            bothStyleEnum = BothStyleEnum.NFC;
                            break;
                        case (int)ActionTypeEnum.DonwloadedBT:
                            bothStyleEnum = BothStyleEnum.BT;
                            break;

                    }
                    await SetGoReaderDownloaded(bothStyleEnum);
                });

            }
        }

        /// <summary>
        /// GotoRangePage
        /// </summary>
        public ICommand BothButtonCommand
        {
            get
            {

                return new Command(async (args) =>
                {

                    // Rebuilds the downloaded list with every type, keeping in-range flags.
                    await SetGoReaderDownloaded(BothStyleEnum.Both);
                });

            }
        }

        /// <summary>
        /// Delete Item From ListView
        /// </summary>
        public ICommand SwipeToDeleteCommand
        {
            get
            {

                return new Command(async (args) =>
                {

                    // Deletes the device row from the database by Id and removes it from the
                    // visible list.
                    GoReaderModel goReader = args as GoReaderModel;

                    Console.WriteLine("Delete command was called on: " + goReader.SerialNo);

                    await _localDBSvc.DeleteAsync<DeviceEntity>(x => x.Id == goReader.Id);

                    GoReaderDownloaded.Remove(goReader);

                    // It is also removed from the cache, or the next rebuild would bring the row
                    // back.
                    allDownloadedDevices.Remove(allDownloadedDevices.FirstOrDefault(z => z.Id == goReader.Id));

                });
            }

        }
        public ICommand NFCButtonCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Rebuilds the downloaded list with NFC devices only.
                    await SetGoReaderDownloaded(BothStyleEnum.NFC);

                });

            }
        }
        public ICommand BluetoothButtonCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Shows the Bluetooth list and then starts scanning, so rows found in the scan
                    // are flagged against the new list.
                    await SetGoReaderDownloaded(BothStyleEnum.BT);
                    await startBT();

                });

            }
        }

        /// <summary>
        /// Starts a fresh Bluetooth scan. On Android it needs all three stored permission flags; if
        /// one is missing it offers to request them and does not scan on that call. On other
        /// platforms it scans without checking the flags. Any earlier scan is stopped before the
        /// adapter handlers are attached again.
        /// </summary>
        private async Task startBT()
        {

            if (Device.RuntimePlatform == Device.Android)
            {
                LogService.Log("AppPermissions",
                  "RequestPermissionsInitated", SettingsPreference.DeviceName,
                  new
                  {
                      CallMethod = "startBT",
                      ClassName = "GoReaderViewModel",
                      SettingBLEPermission = SettingsPreference.BLEPermission,
                      SettingLocationPermission = SettingsPreference.LocationPermission,
                      SettingsStoragePermission = SettingsPreference.StoragePermission
                  });
                // All three flags must be true; CheckLocationpermissions and
                // CheckBluetoothPermissions set them.
                if (SettingsPreference.StoragePermission == true && SettingsPreference.LocationPermission == true && SettingsPreference.BLEPermission == true)
                {

                    LogService.Log("AppPermissions",
                  "RequestPermissionsGranted", SettingsPreference.DeviceName,
                  new
                  {
                      CallMethod = "startBT",
                      ClassName = "GoReaderViewModel",
                      SettingBLEPermission = SettingsPreference.BLEPermission,
                      SettingLocationPermission = SettingsPreference.LocationPermission,
                      SettingsStoragePermission = SettingsPreference.StoragePermission
                  });

                    // A scan marked by loadBluetooth is stopped and its handlers removed first.
                    await BluetoothDisappearingAsync();

                    bluetoothBLE = CrossBluetoothLE.Current;
                    adapter = CrossBluetoothLE.Current.Adapter;
                    bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
                    adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                    adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                    // loadBluetooth is set after scanning starts, so the next teardown stops this
                    // scan.
                    await scannedDevice();

                    loadBluetooth = true;
                }
                else
                {
                    if (await DialogService.ShowConfirmAsync(Resources.permission_denied, Resources.permission_denied_message, Resources.RequestNow, Resources.DialogClose))
                    {
                        // CheckLocationpermissions is async void, so this call returns before the
                        // permissions are settled and starts no scan; a later startBT sees the
                        // updated flags.
                        CheckLocationpermissions();
                        LogService.Log("AppPermissions",
                 "RequestedPermissionDenaied", SettingsPreference.DeviceName,
                 new
                 {
                     CallMethod = "startBT",
                     ClassName = "GoReaderViewModel",
                     SettingBLEPermission = SettingsPreference.BLEPermission,
                     SettingLocationPermission = SettingsPreference.LocationPermission,
                     SettingsStoragePermission = SettingsPreference.StoragePermission
                 });
                    }
                    else
                    {
                        if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                        {
                            DialogService.ShowToast(Resources.ScanningfornearbyBluetoothdevicesisrestricted);
                        }
                    }
                }
            }
            else
            {
                await BluetoothDisappearingAsync();
                bluetoothBLE = CrossBluetoothLE.Current;
                adapter = CrossBluetoothLE.Current.Adapter;
                bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
                adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                await scannedDevice();
                loadBluetooth = true;
            }
        }

        /// <summary>
        /// Search Item From ListView
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Toggles between the title and the search bar, and hides the site line while
                    // searching. Closing the search clears the text and rebuilds the list.
                    // SettingView(false) always leaves the downloaded tab shown.
                    TitleVisible = !TitleVisible;

                    SearchVisible = !SearchVisible;
                    SiteNameVisible = !SiteNameVisible;

                    if (!SearchVisible)
                    {
                        SearchText = "";
                        await SearchDownloaded();
                    }
                    await SettingView(false);
                });
            }
        }

        public ICommand CompletedCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Runs the search when the search entry is completed.
                    await SearchDownloaded();
                });
            }
        }

        private Task SearchDownloaded()
        {
            // The serials of in-range Bluetooth rows are kept so the rebuilt rows keep their
            // flags.
            List<string> inRangeSerialNo = GoReaderDownloaded.Where(x => x.Type == (int)DeviceTypeEnum.BT && x.InRange == true).Select(x => x.SerialNo).ToList();


            GoReaderDownloaded.Clear();
            List<DeviceEntity> devices = new List<DeviceEntity>();
            if (devices != null)
            {
                // With empty search text, Bluetooth mode lists Bluetooth entities and every other
                // mode lists NFC entities.
                if (string.IsNullOrEmpty(SearchText))
                {
                    if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                    {
                        devices = allDownloadedDevices.Where(x => x.Type == (int)DeviceTypeEnum.BT).ToList();
                    }
                    else
                    {
                        devices = allDownloadedDevices.Where(x => x.Type == (int)DeviceTypeEnum.NFC).ToList();

                    }
                }
                else
                {
                    // A search ignores the reader type and matches serials of any type after
                    // upper-casing both sides. Example: "ab" matches serial "XAB12".
                    devices = allDownloadedDevices.Where(x => x.SerialNumber.ToUpper().Contains(SearchText.ToUpper())).ToList();
                }
                // Reverse flips the cache's query order; the result is not sorted by LastReadTs
                // here.
                devices.Reverse();
                devices.ForEach(x =>
                {
                    bool inRange = inRangeSerialNo.Where(n => n == x.SerialNumber).Any();

                    var sensorValue = allDownloadedSensorValues.FirstOrDefault(z => z.DeviceReadId == LastReadId(x.Id));
                    // Icons here are the plain light-theme names, whatever the theme or in-range
                    // state.
                    GoReaderDownloaded.Add(new GoReaderModel()
                    {
                        Id = x.Id,
                        SerialNo = x.SerialNumber,
                        Type = x.Type,
                        ShipmentID = x.IsShipmentEdited ? x.PartNumber : "",
                        Values = "",
                        IsVisible = true,
                        IsValue = x.Type == (int)DeviceTypeEnum.NFC,
                        T = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentTemp_Format : sensorValue?.MaximumTemp_Format,
                        H = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentHumidity_Format : sensorValue?.MinimumTemp_Format,
                        P = x.Type == (int)DeviceTypeEnum.BT ? x.CurrentProbe_Format : sensorValue?.AverageTemp_Format,
                        T_String = x.Type == (int)DeviceTypeEnum.BT ? "T:" : "Max:",
                        H_String = x.Type == (int)DeviceTypeEnum.BT ? "H:" : "Min:",
                        P_String = x.Type == (int)DeviceTypeEnum.BT ? "P:" : "Avg:",
                        BatteryImage = x.Type == (int)DeviceTypeEnum.BT ? BatteryImageResource(x.BatteryPower) : "",
                        UploadedImage = x.IsUpload ? uploadedImage : "",
                        StatusImage = StatusImage,
                        InRange = inRange,
                        FontSize = _fontSize,
                        ICONImage = x.Type == (int)DeviceTypeEnum.BT ? "bluetooth" : "nfc",
                        IsUpload = x.IsUpload,
                        battery_visible = false,
                        status_visible = false,
                        typeicon_visible = false
                    });
                });
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// inRangeTab true selects the in-range tab and false the previously downloaded tab. The
        /// colour values are resource keys.
        /// </summary>
        public Task SettingView(bool inRangeTab)
        {
            // NFC mode never shows the scanned list, because it uses the scan popup, so
            // InRangeList stays false on its in-range tab.
            if (inRangeTab == true)
            {
                if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                {
                    InRangeList = false;
                }
                else
                {
                    InRangeList = inRangeTab;
                }
            }
            else
            {
                InRangeList = inRangeTab;
            }

            // Example: with inRangeTab true the in-range tab gets AppPrimaryTextColor with a
            // LineColor underline, and the downloaded tab gets DarkGrayColor with TranColor.
            InRangeTextColor = inRangeTab == true ? "AppPrimaryTextColor" : "DarkGrayColor";
            InRangeLineColor = inRangeTab == true ? "LineColor" : "TranColor";
            InRangeTabFrame = inRangeTab;

            PreviouslyDownloadedTextColor = inRangeTab == false ? "AppPrimaryTextColor" : "DarkGrayColor";
            DownloadedLineColor = inRangeTab == false ? "LineColor" : "TranColor";
            DownloadedList = !inRangeTab;

            BothTabFrame = !inRangeTab;




            return Task.FromResult(false);
        }


        private Task SettingBothStyle(BothStyleEnum bothStyleEnum)
        {
            return Task.FromResult(false);

        }
        private Task SettingInRangeStyle(BothStyleEnum bothStyleEnum)
        {
            return Task.FromResult(true);

        }

        /// <summary>
        /// Stops Bluetooth only when disappearing is set; the stop is started without being
        /// awaited.
        /// </summary>
        public void ViewModelClear()
        {
            if (disappearing)
            {
                BluetoothDisappearingAsync();
            }
        }

        /// <summary>
        /// Maps a battery percentage string to an icon name. Example: "93" gives battery_80, "80"
        /// gives battery_40 and "49" gives battery_10. An empty string gives "". A non-numeric or
        /// null value throws inside the try and also gives "".
        /// </summary>
        public String BatteryImageResource(String batteryPercentage)
        {
            string resource = "";
            try
            {
                if (batteryPercentage.Length > 0)
                {
                    int _battery = int.Parse(batteryPercentage);
                    // The bands are uneven: 95 and up, 92–94, 89–91, 75–88, 50–74, and below 50.
                    if (_battery >= 95)
                    {
                        resource = "battery";
                    }
                    else if (_battery >= 92 && _battery < 95)
                    {
                        resource = "battery_80";
                    }
                    else if (_battery >= 89 && _battery < 92)
                    {
                        resource = "battery_60";
                    }
                    else if (_battery >= 75 && _battery < 89)
                    {
                        resource = "battery_40";
                    }
                    else if (_battery >= 50 && _battery < 75)
                    {
                        resource = "battery_20";
                    }
                    else if (_battery < 50)
                    {
                        resource = "battery_10";
                    }
                }
            }
            catch (Exception e)
            {

            }
            return resource;
        }

        public ICommand InRangeNFCButtonCommand
        {
            get
            {
                return new Command(async (arg) =>
                {
                    // Opens the NFC scan popup from the in-range NFC button when NFC is supported
                    // and available, and only if no popup is showing. The alerts are not awaited.
                    if (CrossNFC.IsSupported)
                    {
                        if (CrossNFC.Current.IsAvailable)
                        {
                            Global.Instance().normalReading_bool = true;
                            Global.Instance().openedFromLoger = true;
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                IsEnabledNFC = false;
                            }
                            if (PopupNavigation.Instance.PopupStack.Count == 0)
                            {
                                await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>();
                            }
                        }
                        else
                        {
                            DialogService.ShowAlertAsync(Resources.Alert_, Resources.YourdevicedoesnotsupportNFC, Resources.DialogOk);
                        }
                    }
                    else
                    {
                        DialogService.ShowAlertAsync(Resources.Alert_, Resources.YourdevicedoesnotsupportNFC, Resources.DialogOk);
                    }
                });

            }
        }


        /// <summary>
        /// On Click Bluetooth Button
        /// </summary>
        public ICommand InRangeBluetoothButtonCommand
        {
            get
            {
                return new Command(async (arg) =>
                {

                    // loadBluetooth is set first so startBT tears down any earlier scan before
                    // starting again.
                    loadBluetooth = true;
                    await startBT();

                });

            }
        }

        /// <summary>
        /// Chooses what happens after tapping a Bluetooth logger. A stored logger that is not in
        /// range opens its history. A stored logger in range gets the choice to view the previous
        /// download, overwrite or preserve. A logger with no stored entity starts a new download
        /// popup. Each download path starts the 60-second watchdog.
        /// </summary>
        private async Task OperationOptions(DeviceEntity device)
        {
            LogService.Log("BluetoothScan",
   "BluetoothConnectionStarted", SettingsPreference.DeviceName,
   new
   {
       CallMethod = "OperationOptions",
       ClassName = "GoReaderViewModel",
       SerialNo = device.SerialNumber
   });
            tappedDevice = device;

            // FirstOrDefault over the dictionary returns a default pair when the serial is absent,
            // so bluetoothDevice.Value is then null.
            var bluetoothDevice = deviceMap.FirstOrDefault(x => x.Key == device.SerialNumber);
            // History exists only for a stored entity of Bluetooth type with the same serial
            // number.
            List<DeviceEntity> historyDevices = allDownloadedDevices.Where(x => x.SerialNumber == device.SerialNumber && x.Type == (int)DeviceTypeEnum.BT).ToList();
            if (historyDevices.Any())
            {
                if (bluetoothDevice.Value == null)
                {
                    // A watchdog left from an earlier attempt resets the attempt count before the
                    // history opens.
                    if (Download_timer != null)
                    {
                        attemptCount = 0;
                    }

                    await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                }
                else
                {

                    // A new watchdog is created and started for this attempt; when it fires,
                    // TimerOnElapsed runs the retry logic.
                    Download_timer = new System.Timers.Timer();
                    Download_timer.Interval = 60000;
                    Download_timer.Elapsed += TimerOnElapsed;
                    Download_timer.Start();

                    // At attempt 3 the new watchdog is disposed at once and the count reset, so
                    // this attempt has no watchdog.
                    if (attemptCount == 3)
                    {
                        Download_timer.Stop();
                        Download_timer.Close();
                        Download_timer.Dispose();
                        attemptCount = 0;
                    }

                    historyDevice = historyDevices.FirstOrDefault();

                    // The read time and count are changed only in memory here and travel to the
                    // popup with the entity.
                    historyDevice.LastReadTs = DateTime.UtcNow;
                    historyDevice.ReadCount++;

                    var option = await DialogService.SelectActionAsync(Resources.Alert_, "", new List<string>() { SeePreviousDownload, OverwritePrevious, PreservePrevious });

                    // A dismissed dialog starts no connection, so its watchdog stops here.
                    if (option == null)
                    {
                        Download_timer.Stop();
                        Download_timer.Close();
                        Download_timer.Dispose();
                        attemptCount = 0;
                    }

                    if (option == OverwritePrevious || option == PreservePrevious)
                    {
                        bool overwrite_Previous = false;
                        DateTime? previousRecordTS;

                        // Overwrite passes the timestamp from GetPreviousRecordTSByDeviceId and
                        // sets the overwrite flag. Preserve passes GetLastRecordTSByDeviceId with
                        // the flag false.
                        if (option == OverwritePrevious)
                        {
                            overwrite_Previous = true;
                            previousRecordTS = await _localDBSvc.GetPreviousRecordTSByDeviceId(historyDevice.Id);
                        }
                        else
                        {
                            previousRecordTS = await _localDBSvc.GetLastRecordTSByDeviceId(historyDevice.Id);
                        }

                        bool connectionSuccess = false;

                        // The popup receives one tuple with the adapter, the live device, the
                        // stored entity, the timestamp, the overwrite flag and connectionSuccess,
                        // which is false here.
                        var page = await NavigationService.NavigateToPopupAsync<ScanBluetoothViewModel>(true);
                        await page.Loaded((adapter, bluetoothDevice.Value, historyDevice, previousRecordTS, (bool?)overwrite_Previous, connectionSuccess));

                    }

                    // Viewing the previous download connects to the logger, disposes the watchdog,
                    // resets the count and opens the device's tabs.
                    if (option == SeePreviousDownload)
                    {
                        try
                        {
                            DialogService.ShowLoading("loading...");
                            await connectPreviousDownload(bluetoothDevice.Value);
                            Download_timer.Stop();
                            Download_timer.Close();
                            Download_timer.Dispose();
                            attemptCount = 0;
                            DialogService.HideLoading();
                            await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                        }
                        catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException e)
                        {
                            DialogService.ShowToast(Resources.ConnectionError);
                        }
                    }
                }
            }
            else
            {

                // A logger with no stored Bluetooth entity goes straight to a new download with no
                // previous timestamp and overwrite false.
                Download_timer = new System.Timers.Timer();
                Download_timer.Interval = 60000;
                Download_timer.Elapsed += TimerOnElapsed;
                Download_timer.Start();

                if (attemptCount == 3)
                {
                    Download_timer.Stop();
                    Download_timer.Close();
                    Download_timer.Dispose();
                    attemptCount = 0;
                }

                var navigationData = (adapter, bluetoothDevice.Value, device, (DateTime?)null, (bool?)false, false);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // CrossNFCEx.IsBTDisConnected is cleared on the main thread before the popup
                    // opens.
                    CrossNFCEx.IsBTDisConnected = false;

                    var page = await NavigationService.NavigateToPopupAsync<ScanBluetoothViewModel>(navigationData, true);
                    await page.Loaded(navigationData);
                });
            }

        }

        /// <summary>
        /// Runs on a timer thread when the 60-second watchdog expires; any error from the retry
        /// logic is only logged.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                CloseAndCreateRawCSCFiles();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Ends a timed-out download attempt. It disconnects the device recorded in
        /// DeviceDataCompression and disposes the watchdog. Attempt 3 writes the last raw-data CSV
        /// and offers to email all three files to support. Attempts 1 and 2 write their CSV and
        /// retry. A count of 0 or above 3 does nothing more.
        /// </summary>
        public async void CloseAndCreateRawCSCFiles()
        {
            if (DeviceDataCompression.connectToDevice != null)
                await adapter.DisconnectDeviceAsync(DeviceDataCompression.connectToDevice);
            try
            {
                Download_timer.Stop();
                Download_timer.Close();
                Download_timer.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            string OSVersion = DependencyService.Get<INativeService>().GetOSVersion();
            string AppVersion = DependencyService.Get<INativeService>().GetAppVersion();
            // Attempt 3 adds its count to the mail body, then asks the user before composing the
            // email on the main thread.
            if (attemptCount == 3)
            {
                attemptFilePath3 = CreateCSV(rawData_str);
                mailBodyStr = mailBodyStr + "\nAttempt3 count: " + rawDataCount.ToString();

                List<string> receivers = new List<string>();
                receivers.Add("support@vendor.example");

                if (await DialogService.ShowConfirmAsync("", Resources.Unabletodownloadfromlogger, Resources.DialogYes, Resources.DialogNo))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await SendEmail(Resources.GoReaderAppDiagnosticsInformation, mailBodyStr, receivers);
                    });
                }
            }
            else if (attemptCount != 0 && attemptCount <= 3)
            {
                // Attempts 1 and 2 close the popups before writing their CSV files.
                ClosePopup();

                if (attemptCount == 1)
                {
                    attemptFilePath1 = CreateCSV(rawData_str);

                    // Attempt 1 starts a new mail body with the OS, device model and name, and app
                    // version, then its own count.
                    mailBodyStr = "Mobile OS: " + OSVersion + "\n" + Resources.MobileDeviceModel + Xamarin.Essentials.DeviceInfo.Model + " - " + Xamarin.Essentials.DeviceInfo.Name + "\n" + Resources.GoReaderAppVersion + AppVersion + "\n\n\n" + Resources.Attempt1Count + rawDataCount.ToString();

                }
                else if (attemptCount == 2)
                {
                    attemptFilePath2 = CreateCSV(rawData_str);

                    mailBodyStr = mailBodyStr + "\n" + Resources.Attempt2Count + rawDataCount.ToString();
                }

                // On the in-range tab, or for a Bluetooth device, the same device goes back
                // through OperationOptions, which starts a new watchdog. Otherwise the timer is
                // disposed, the count reset and the device's tabs opened.
                if (InRangeList)
                {
                    await OperationOptions(tappedDevice);
                }
                else
                {
                    if (tappedDevice.Type == (int)DeviceTypeEnum.BT)
                    {
                        await OperationOptions(tappedDevice);
                    }
                    else
                    {
                        Download_timer.Stop();
                        Download_timer.Close();
                        Download_timer.Dispose();
                        attemptCount = 0;
                        await NavigationService.NavigateToAsync<TabbedViewModel>(tappedDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a CSV to the documents folder named after the attempt number; attempt 2 gives
        /// _Attempt2_Raw.csv, replacing any file of that name. The text is a newline, the logger
        /// serial, the expected record count from DeviceDataCompression.ActualRecord, four
        /// newlines, and then the raw content. Returns the full path for attaching to the email.
        /// </summary>
        public string CreateCSV(string csvContentRaw)
        {

            // Path where you wish to save .csv file
            string csvFilePath = Path.Combine(
                          Environment.GetFolderPath(
                                Environment.SpecialFolder.MyDocuments),
                                 "_Attempt" + attemptCount + "_Raw.csv");


            // Deleting file if already exists
            if (File.Exists(csvFilePath))
            {
                File.Delete(csvFilePath);
            }


            string fileText = "\n" + Resources.LoggerName + tappedDevice.SerialNumber + "\n" + Resources.ExpectedRecords + Impl.Bluetooth.DeviceDataCompression.ActualRecord.ToString() + "\n\n\n\n" + csvContentRaw;
            File.WriteAllText(csvFilePath, fileText);
            return csvFilePath;
        }

        public void closePopUp()
        {
            PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Pops every popup. In NFC mode, unless the user cancelled, it shows a reinitializing
        /// indicator; callNFCAction hides it when the scan popup reopens.
        /// </summary>
        private async void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
                if (!cancelClicked)
                {
                    if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                    {
                        DialogService.ShowLoading(Resources.ReinitializingScan);
                    }
                }
            }
        }

        public async void PrepareMail(string mailBodyStr)
        {
        }

        /// <summary>
        /// Opens the platform mail composer with the three attempt CSVs attached, then closes any
        /// popups. An unsupported-email error and any other error each show an alert, and IsBusy is
        /// cleared in every case.
        /// </summary>
        public async Task SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                base.IsBusy = true;

                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };
                message.Attachments.Add(new EmailAttachment(attemptFilePath1));
                message.Attachments.Add(new EmailAttachment(attemptFilePath2));
                message.Attachments.Add(new EmailAttachment(attemptFilePath3));

                await Email.ComposeAsync(message);
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }
            }
            catch (FeatureNotSupportedException fbsEx)
            {

                await DialogService.ShowAlertAsync("", Resources.Emailisnotsupportedonthisdevice, Resources.DialogOk);
                base.IsBusy = false;
            }
            catch (Exception ex)
            {

                await DialogService.ShowAlertAsync("", Resources.otherexception + ":" + ex, Resources.DialogOk);
                base.IsBusy = false;
            }
            finally
            {
                base.IsBusy = false;
            }
        }

        /// <summary>
        /// Stops scanning, connects to the device, and stores the device and adapter in
        /// DeviceDataCompression. The two write characteristics are taken by position, indexes 1
        /// and 4, from the last service's characteristics. Any failure is caught and swallowed
        /// here, leaving DeviceDataCompression with whatever was already set.
        /// </summary>
        private async Task connectPreviousDownload(IDevice device)
        {
            if (adapter != null)
            {
                if (device != null)
                {
                    try
                    {
                        await adapter.StopScanningForDevicesAsync();
                        await adapter.ConnectToDeviceAsync(device);


                        DeviceDataCompression.connectToDevice = device;
                        DeviceDataCompression.adapter = adapter;


                        var servicesList = await device.GetServicesAsync();

                        if (servicesList != null)
                        {
                            var writeCharacteristics = await servicesList.Last().GetCharacteristicsAsync();
                            if (writeCharacteristics != null)
                            {
                                DeviceDataCompression.writeCharacteristic_FFF2 = writeCharacteristics[1];
                                DeviceDataCompression.writeCharacteristic_FFF5 = writeCharacteristics[4];

                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Closes popups, then disconnects the most recently discovered device.
        /// </summary>
        public async Task disconnectDevice()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
            }

            await adapter.DisconnectDeviceAsync(connectToDevice);
        }

        /// <summary>
        /// Stops a scan marked by loadBluetooth and detaches the discovery and state handlers.
        /// DeviceDisconnected stays subscribed, and its callers remove it and add it again. With
        /// loadBluetooth false or no adapter, it only logs.
        /// </summary>
        public async Task BluetoothDisappearingAsync()
        {
            if (loadBluetooth == true && adapter != null)
            {
                startScanning = false;
                Console.WriteLine("StopScanningForDevicesAsync at BluetoothDisappearing");
                await adapter.StopScanningForDevicesAsync();


                // The scanned map and rows are cleared so the next scan starts empty.
                deviceMap.Clear();
                scannedBluetooths.Clear();

                adapter.DeviceDiscovered -= Device_Discovered;
                bluetoothBLE.StateChanged -= BluetoothBLE_StateChanged;
                loadBluetooth = false;
            }
            else
            {
                Console.WriteLine("Disappearing else loop" + loadBluetooth.ToString());
            }
        }

        /// <summary>
        /// When a disconnect follows a successful save in DeviceDataCompression, the tabbed view
        /// opens on the main thread for the saved device.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (DeviceDataCompression.SaveSuccess)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.NavigateToAsync<TabbedViewModel>(DeviceDataCompression.Device);
                });
            }
        }

        /// <summary>
        /// Restarts the scanning-label timer, but only on the in-range tab. On Android the label
        /// and spinner need the stored location and Bluetooth flags; without them the scan UI is
        /// hidden and no timer starts. Other platforms always start it.
        /// </summary>
        private void StartTimescanner()
        {
            if (IsAvailableLabelTimer != null)
            {
                IsAvailableLabelTimer.Stop();
                IsAvailableLabelTimer.Dispose();
                IsAvailableLabelTimer.Close();
            }




            if (SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (SettingsPreference.LocationPermission == true && SettingsPreference.BLEPermission == true)
                    {
                        IsAvailableLabelTimer = new System.Timers.Timer();
                        IsAvailableLabelTimer.Interval = BT_ScanInterval;
                        IsAvailableLabelTimer.Elapsed += new ElapsedEventHandler(TimerDisposedFor_EnableScanLabel);
                        IsAvailableLabelTimer.AutoReset = false;
                        IsAvailableLabelTimer.Start();

                        IsBTScanLabelVisible = true;
                        IsVisble_BT_Refresh = false;
                        IsSpinngEnable = true;
                        ScanframeVisible = true;
                    }
                    else
                    {
                        IsBTScanLabelVisible = false;
                        IsVisble_BT_Refresh = false;
                        IsSpinngEnable = false;
                        ScanframeVisible = false;
                    }
                }
                else
                {
                    IsAvailableLabelTimer = new System.Timers.Timer();
                    IsAvailableLabelTimer.Interval = BT_ScanInterval;
                    IsAvailableLabelTimer.Elapsed += new ElapsedEventHandler(TimerDisposedFor_EnableScanLabel);
                    IsAvailableLabelTimer.AutoReset = false;
                    IsAvailableLabelTimer.Start();

                    IsBTScanLabelVisible = true;
                    IsVisble_BT_Refresh = false;
                    IsSpinngEnable = true;
                    ScanframeVisible = true;
                }


            }

        }

        /// <summary>
        /// Stops and disposes the label timer but leaves the BLE scan and the visibility flags
        /// unchanged; callers hide the scan UI themselves.
        /// </summary>
        private void StopTimerScanner()
        {

            if (IsAvailableLabelTimer != null)
            {
                IsAvailableLabelTimer.Stop();
                IsAvailableLabelTimer.Dispose();
                IsAvailableLabelTimer.Close();
            }
        }

        /// <summary>
        /// Starts a filtered scan unless one is already running. With Bluetooth off, it offers to
        /// open the system setting and clears startScanning. Otherwise it disposes the previous
        /// devices, clears the lists, starts the label timer, sets a low-latency scan with a
        /// BT_ScanInterval timeout, subscribes Device_Discovered and starts scanning.
        /// </summary>
        private async Task scannedDevice()
        {

            if (bluetoothBLE.State == BluetoothState.Off)
            {
                startScanning = false;
                if (await DialogService.ShowConfirmAsync(Resources.Bluetoothisoff_Wouldyouliketogotothesystemmenutoenableit_, "", Resources.DialogYes, Resources.DialogNo))
                {
                    DependencyService.Get<INativeService>().OpenBluetoothSetting();
                }
            }
            else if (!startScanning)
            {

                // Devices from the previous scan are disposed before the map is cleared.
                foreach (var device in deviceMap)
                {
                    device.Value.Dispose();
                }

                startScanning = true;


                Console.WriteLine("StopScanningForDevicesAsync at SacnnedDevice at 2625");

                deviceMap.Clear();
                scannedBluetooths.Clear();

                StartTimescanner();

                adapter.ScanTimeout = (int)BT_ScanInterval;
                adapter.ScanMode = ScanMode.LowLatency;
                adapter.DeviceDiscovered += Device_Discovered;

                if (!bluetoothBLE.Adapter.IsScanning)
                {
                    _BT_ScanText = Resources.ScanningForAvailableDevices;
                    // Only advertisements carrying this one service UUID are reported.
                    await adapter.StartScanningForDevicesAsync(new Guid[] { Guid.Parse("0000fdd7-0000-1000-8000-00805f9b34fb") });
                }
                else
                {
                    // If the adapter is still scanning, iOS resets the lists and restarts through
                    // startBT; on Android nothing more happens on this call.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                        allScannedBluetooths = new List<DeviceEntity>();
                        deviceMap.Clear();
                        Console.WriteLine("Else loop At scanned device bluetoothBLE.Adapter.IsScanning" + bluetoothBLE.Adapter.IsScanning.ToString());
                        loadBluetooth = true;
                        await startBT();
                    }
                }
            }
        }

        /// <summary>
        /// ReScanDevice is async void, so this task completes once ReScanDevice reaches its first
        /// await, not when the rescan has finished.
        /// </summary>
        public async Task DoScanAsync()
        {
            await Task.Run(async () => { ReScanDevice(); });
        }

        /// <summary>
        /// Rebuilds the adapter and subscriptions, then starts a new scan with the same settings as
        /// scannedDevice. Unlike StartTimescanner, it starts the label timer on the in-range tab
        /// without checking the stored permission flags.
        /// </summary>
        private async void ReScanDevice()
        {
            if (adapter != null)
            {
                startScanning = false;
                Console.WriteLine("StopScanningForDevicesAsync at rescandevice at 2685");
                await adapter.StopScanningForDevicesAsync();


                adapter.DeviceDiscovered -= Device_Discovered;

                bluetoothBLE.StateChanged -= BluetoothBLE_StateChanged;
            }
            bluetoothBLE = CrossBluetoothLE.Current;
            adapter = CrossBluetoothLE.Current.Adapter;
            bluetoothBLE.StateChanged += BluetoothBLE_StateChanged;
            adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
            adapter.DeviceDisconnected += Adapter_DeviceDisconnected;

            if (bluetoothBLE.State == BluetoothState.Off)
            {
                startScanning = false;
                if (await DialogService.ShowConfirmAsync(Resources.Bluetoothisoff_Wouldyouliketogotothesystemmenutoenableit_, "", Resources.DialogYes, Resources.DialogNo))
                {
                    DependencyService.Get<INativeService>().OpenBluetoothSetting();
                }
            }
            else if (!startScanning)
            {
                foreach (var device in deviceMap)
                {
                    device.Value.Dispose();
                }

                startScanning = true;
                Console.WriteLine("StopScanningForDevicesAsync at reSCANDEVICE at 2719");


                // Any scan still running is stopped before the new subscription and start.
                await adapter.StopScanningForDevicesAsync();

                if (IsAvailableLabelTimer != null)
                {
                    IsAvailableLabelTimer.Stop();
                    IsAvailableLabelTimer.Dispose();
                    IsAvailableLabelTimer.Close();
                }

                if (Cargo.MELMENO.Setting.SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
                {
                    IsAvailableLabelTimer = new System.Timers.Timer();
                    IsAvailableLabelTimer.Interval = BT_ScanInterval;
                    IsAvailableLabelTimer.Elapsed += new ElapsedEventHandler(TimerDisposedFor_EnableScanLabel);
                    IsAvailableLabelTimer.AutoReset = false;
                    IsAvailableLabelTimer.Start();

                    IsBTScanLabelVisible = true;
                    IsVisble_BT_Refresh = false;
                    IsSpinngEnable = true;
                    ScanframeVisible = true;
                }

                adapter.ScanTimeout = (int)BT_ScanInterval;
                adapter.ScanMode = ScanMode.LowLatency;
                adapter.DeviceDiscovered += Device_Discovered;

                if (!bluetoothBLE.Adapter.IsScanning)
                {
                    _BT_ScanText = Resources.ScanningForAvailableDevices;

                    await adapter.StartScanningForDevicesAsync(new Guid[] { Guid.Parse("0000fdd7-0000-1000-8000-00805f9b34fb") });
                }
                else
                {
                    // If the adapter still reports scanning, the lists are reset and startBT
                    // starts over, on every platform.
                    ScannedBluetooths = new ObservableCollection<GoReaderModel>();
                    allScannedBluetooths = new List<DeviceEntity>();
                    deviceMap.Clear();
                    Console.WriteLine("Elease lopp At ReScanDevice bluetoothBLE.Adapter.IsScanning" + bluetoothBLE.Adapter.IsScanning.ToString());
                    loadBluetooth = true;
                    await startBT();
                }
            }
        }



        /// <summary>
        /// Handler called when a logger advertisement is found by the scanner;
        /// updates the in-range and downloaded lists.
        /// </summary>
        private async void Device_Discovered(object sender, DeviceEventArgs e)
        {

            Console.WriteLine("Device discovered calleddd.......");

            // Finding any device on the in-range tab stops the Bluetooth scan timer on the main
            // thread.
            if (Cargo.MELMENO.Setting.SettingsPreference.LastAction == (int)ActionTypeEnum.InRangeList)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (BluetoonScanTimer != null)
                    {
                        BluetoonScanTimer.Stop();
                        BluetoonScanTimer.Close();
                        BluetoonScanTimer.Dispose();
                    }

                });
            }





            IList<AdvertisementRecord> advertisementRecords = e.Device.AdvertisementRecords;
            string currentShipment = "";
            // These defaults, 0 and the no-data temperature value, stay when no manufacturer
            // record is long enough to carry values.
            int currentBattery = 0, currentSchemeaInfo = 0;
            double currentTemp = Constants.noDataBogusValue, currentHumidity = Constants.noDataBogusValue, currentProbe = Constants.noDataBogusValue;
            // Holds the most recently discovered device. disconnectDevice disconnects this one.
            connectToDevice = e.Device;

            // Holds the size of the last manufacturer-specific record seen; iOS uses it to skip
            // devices whose advertisement had no data.
            int _dataSize = 0;

            for (int i = 0; i < advertisementRecords.Count(); i++)
            {
                AdvertisementRecord _adRecord = advertisementRecords[i];
                if (_adRecord.Type == AdvertisementRecordType.ManufacturerSpecificData)
                {


                    _dataSize = _adRecord.Data.Count();
                    // Records of 28 bytes or more carry a 12-byte shipment id starting at byte 16.
                    // Zero bytes are dropped before UTF-8 decoding, so padding does not show.
                    if (_adRecord.Data.Count() >= 28)
                    {
                        //Shipment Id
                        byte[] _shipmentID = new byte[12];
                        Array.Copy(_adRecord.Data, 16, _shipmentID, 0, 12);

                        var _shipID = _shipmentID.Where(b => b != 0x00).ToArray();

                        currentShipment = Encoding.UTF8.GetString(_shipID);
                    }
                    Console.WriteLine(currentShipment);

                    // A record shorter than 16 bytes has no value fields, so parsing moves to the
                    // next record.
                    if (_adRecord.Data.Count() < 16)
                    {
                        continue;
                    }

                    // Byte positions in the manufacturer data: 10 battery, 11–12 ambient
                    // temperature, 13–14 probe, 15 humidity, 3 schema. DeviceDataCalculate
                    // converts temperature and humidity, and the probe call passes true.
                    byte[] _currentBattery = new byte[1];
                    Array.Copy(_adRecord.Data, 10, _currentBattery, 0, 1);
                    currentBattery = _currentBattery[0];


                    byte[] _currentTemp = new byte[2];
                    Array.Copy(_adRecord.Data, 11, _currentTemp, 0, 2);
                    currentTemp = DeviceDataCalculate.CalculateCurrentAmbientTemperature(_currentTemp, false);


                    byte[] _currentProbe = new byte[2];
                    Array.Copy(_adRecord.Data, 13, _currentProbe, 0, 2);
                    currentProbe = DeviceDataCalculate.CalculateCurrentAmbientTemperature(_currentProbe, true);


                    byte[] _currentHumidity = new byte[1];
                    Array.Copy(_adRecord.Data, 15, _currentHumidity, 0, 1);
                    currentHumidity = DeviceDataCalculate.CalculateHumidity(_currentHumidity);


                    byte[] _schemeaInfo = new byte[1];            
                    Array.Copy(_adRecord.Data, 3, _schemeaInfo, 0, 1);
                    currentSchemeaInfo = _schemeaInfo[0];
                }
            }

            // On iOS, a device whose last manufacturer record was empty triggers a rescan instead
            // of being listed; Android lists every discovered device.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (_dataSize == 0)
                {
                    Console.WriteLine("removed empty..");
                    await DoScanAsync();
                }
                else
                {
                    Console.WriteLine("Added data..");

                    // The serial is the advertised name with each "Go" removed; for example, the
                    // name "Go12345" gives "12345".
                    string SerialNo = e.Device.Name.Replace("Go", "");

                    // Only a serial's first advertisement is used; later ones are ignored until
                    // the map is cleared.
                    if (!deviceMap.Any(x => x.Key == SerialNo))
                    {
                        deviceMap.Add(SerialNo, e.Device);
                        // A logger that already has a stored row is flagged in range on that row
                        // and gets no separate in-range row.
                        var downloadedDevices = GoReaderDownloaded.Where(x => x.SerialNo == SerialNo).ToList();
                        if (downloadedDevices.Any())
                        {
                            var updateDevice = downloadedDevices.FirstOrDefault();
                            updateDevice.InRange = true;


                            updateDevice.ICONImage = "bluetooth_sort";

                            // Assigning the row back at its index raises a replace notification,
                            // so the list redraws the changed row.
                            for (int i = 0; i < GoReaderDownloaded.Count; i++)
                            {
                                if (GoReaderDownloaded[i].SerialNo == SerialNo)
                                {
                                    GoReaderDownloaded[i] = updateDevice;
                                }
                            }

                        }
                        else
                        {
                            // A logger with no stored row gets a new entity and an in-range row
                            // built from the parsed advertisement values, with a battery icon and
                            // a theme-matched Bluetooth icon.
                            DeviceEntity _device = new DeviceEntity() { SerialNumber = SerialNo, ShipmentName = currentShipment, BatteryPower = currentBattery.ToString(), Type = (int)DeviceTypeEnum.BT, CurrentTemp = currentTemp, CurrentProbe = currentProbe, CurrentHumidity = currentHumidity, SchemeaInfo = currentSchemeaInfo };
                            var requestedTheme = Application.Current.RequestedTheme;
                            allScannedBluetooths.Add(_device);

                            ScannedBluetooths.Add(new GoReaderModel()
                            {
                                SerialNo = _device.SerialNumber,
                                ShipmentID = _device.ShipmentName,
                                Type = _device.Type,
                                T = _device.CurrentTemp_Format,
                                P = _device.CurrentProbe_Format,
                                H = _device.CurrentHumidity_Format,
                                BatteryImage = BatteryImageResource(_device.BatteryPower),
                                StatusImage = StatusImage,
                                FontSize = _fontSize,
                                ICONImage = requestedTheme == OSAppTheme.Dark ? "bluetooth_white" : "bluetooth",
                                SchemaInfo = _device.SchemeaInfo
                            });
                        }
                    }
                }
            }
            else
            {
                // On Android the same handling runs without the empty-data check.
                string SerialNo = e.Device.Name.Replace("Go", "");

                if (!deviceMap.Any(x => x.Key == SerialNo))
                {

                    deviceMap.Add(SerialNo, e.Device);
                    var downloadedDevices =  GoReaderDownloaded.Where(x => x.SerialNo == SerialNo).ToList();
                    

                    if (downloadedDevices.Any())
                    {
                        var updateDevice = downloadedDevices.FirstOrDefault();
                        updateDevice.InRange = true;
                        updateDevice.ICONImage = "bluetooth_sort";


                        for (int i = 0; i < GoReaderDownloaded.Count; i++)
                        {
                            if (GoReaderDownloaded[i].SerialNo == SerialNo)
                            {
                                GoReaderDownloaded[i] = updateDevice;
                            }
                        }

                    }
                    else
                    {
                        DeviceEntity _device = new DeviceEntity() { SerialNumber = SerialNo, ShipmentName = currentShipment, BatteryPower = currentBattery.ToString(), Type = (int)DeviceTypeEnum.BT, CurrentTemp = currentTemp, CurrentProbe = currentProbe, CurrentHumidity = currentHumidity, SchemeaInfo = currentSchemeaInfo };
                        allScannedBluetooths.Add(_device);
                        var requestedTheme = Application.Current.RequestedTheme;
                        ScannedBluetooths.Add(new GoReaderModel()
                        {
                            SerialNo = _device.SerialNumber,
                            ShipmentID = _device.ShipmentName,
                            Type = _device.Type,
                            T = _device.CurrentTemp_Format,
                            P = _device.CurrentProbe_Format,
                            H = _device.CurrentHumidity_Format,
                            BatteryImage = BatteryImageResource(_device.BatteryPower),
                            StatusImage = StatusImage,
                            FontSize = _fontSize,
                            ICONImage = requestedTheme == OSAppTheme.Dark ? "bluetooth_white" : "bluetooth",
                            SchemaInfo = _device.SchemeaInfo
                        });
                    }
                }
            }
            await Task.FromResult(true);

        }
        /// <summary>
        /// True from creation. removeScanService clears it, after which theme changes no longer
        /// restart the Bluetooth scan.
        /// </summary>
        bool backCalled = true;
        /// <summary>
        /// Every adapter state change goes through scannedDevice. Turning Bluetooth off brings the
        /// settings prompt, and a change while no scan is running starts one. Errors are swallowed.
        /// </summary>
        private async void BluetoothBLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            try
            {
                Console.WriteLine("BluetoothBLE_StateChanged Calling...");

                await scannedDevice();
            }
            catch (Exception ex)
            {

            }
            finally
            {
                await Task.FromResult(true);
            }
        }


    }
}
