/*
 * Runs the NFC scan popup. InitializeAsync starts a one-minute timeout, checks NFC support and
 * state, and attaches the plugin's tag events; Current_OnMessageReceived then turns a tag read
 * into a stored Device. On iOS the first NDEF record payload is parsed by NFCParse. On Android
 * each entry of CrossNFCEx.Dictionaries is decoded by NFCLable and written through
 * saveDeviceDataAsync, which also stores a DeviceRead, sensor statistics, readings and alerts in
 * the local database. A successful read either uploads the blob automatically or navigates to the
 * tabbed view with the device. The timer, the iOS listening-status handler, the cancel command and
 * a failed read end the session through ClosePopup or UnsubscribeEvents, which clear shared Global
 * flags, detach handlers and often hand control back to the GoReaderViewModel behind the popup.
 */
using Cargo.MELMENO.Core.CrossNFC;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Impl.NFC;
using go_nfc_bt.Interface;
using go_nfc_bt.Native;
using go_nfc_bt.Resx;
using MvvmHelpers;
using Newtonsoft.Json;
using Plugin.NFC;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;


namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// View model of the scan popup. It holds the step statuses and texts the popup shows, the scan
    /// timeout timer, and the flags that stop the plugin's handlers from being attached twice and a
    /// read from being processed twice. It shares state with other screens through
    /// Global.Instance(). It reaches the reader screen by casting the current view's BindingContext
    /// to GoReaderViewModel.
    /// </summary>
    public class ScanNFCViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Resolved in InitializeAsync, not in the constructor, so the tracker calls in the read
        /// and upload paths depend on InitializeAsync having run first.
        /// </summary>
        IEventTracker eventTracker;
        private readonly ILocalDBService _localDBSvc;
        private readonly IUploadLoggerService _uploadService;
        /// <summary>
        /// Set when SubscribeEvents attaches OnMessageReceived; while it is true, further
        /// SubscribeEvents calls only refresh OperationText. UnsubscribeEvents and the Android
        /// success and no-readings paths clear it so that the next scan can subscribe again.
        /// </summary>
        private bool _eventsAlreadySubscribed;
        /// <summary>
        /// Re-entry guard for Current_OnMessageReceived. It is set before the first await of a read
        /// and cleared when processing ends, so a tag event that arrives while a read is still
        /// being saved is logged and ignored.
        /// </summary>
        private bool startScanning = false;

        /// <summary>
        /// Status of the first of three progress steps. InitializeAsync sets it to InProgress, and
        /// the Android path marks it Completed once tag data has arrived.
        /// </summary>
        StepStatus _activateStatus;
        public StepStatus ActivateStatus { get => _activateStatus; set => SetProperty(ref _activateStatus, value); }
        private bool _isShowProgressBar;
        public bool IsShowProgressBar { get => _isShowProgressBar; set => SetProperty(ref _isShowProgressBar, value); }

        string _activateText;
        public string ActivateText { get => _activateText; set => SetProperty(ref _activateText, value); }

        private INativeService _nativeService;

        /// <summary>
        /// Second step: InProgress when Android tag data starts being decoded, and Completed when
        /// saveDeviceDataAsync begins storing it.
        /// </summary>
        StepStatus _readStatus;
        public StepStatus ReadStatus { get => _readStatus; set => SetProperty(ref _readStatus, value); }

        string _readText;
        public string ReadText { get => _readText; set => SetProperty(ref _readText, value); }

        /// <summary>
        /// Third step: InProgress while saveDeviceDataAsync stores the read, and Completed after a
        /// read finishes on either platform.
        /// </summary>
        StepStatus _compressionStatus;
        public StepStatus CompressionStatus { get => _compressionStatus; set => SetProperty(ref _compressionStatus, value); }

        string _compressionText;
        public string CompressionText { get => _compressionText; set => SetProperty(ref _compressionText, value); }

        /// <summary>
        /// Main status line of the popup. Each stage of initialization, listening, reading and
        /// timeout replaces it with a localized message.
        /// </summary>
        string _operationText;
        public string OperationText { get => _operationText; set => SetProperty(ref _operationText, value); }
        /// <summary>
        /// One-shot scan timeout created in InitializeAsync. A successful read, the iOS
        /// listening-status handler and UnsubscribeEvents stop and dispose it.
        /// </summary>
        System.Timers.Timer ScanTimer;
        /// <summary>
        /// Set true on iOS once StartListening is called and cleared when a message arrives or a
        /// session ends. Current_OnTagListeningStatusChanged therefore acts only when listening
        /// stops before any tag message was received.
        /// </summary>
        public bool isstartedScanning = false;//to prevent start Scanning Call
        private bool flag = false;
        private StringBuilder hex_Raw = new StringBuilder();
        #endregion
        #region Constructor

        /// <summary>
        /// Both services are injected. The native platform service is looked up through the
        /// Xamarin.Forms DependencyService.
        /// </summary>
        public ScanNFCViewModel(ILocalDBService localDBService, IUploadLoggerService uploadService)
        {
            _localDBSvc = localDBService;
            _uploadService = uploadService;
            _nativeService = DependencyService.Get<INativeService>();
        }

        #endregion

        #region Methods


        /// <summary>
        /// Called when the popup opens. The timeout starts before the NFC checks, so TimerOnElapsed
        /// still fires after a minute even when listening never begins, unless something disposes
        /// the timer first. Location and storage permissions are checked last, after the NFC path
        /// has been chosen.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            eventTracker = DependencyService.Get<IEventTracker>();
            System.Console.WriteLine("Init ScanNFCVM..135");
            // Global flag marking a scan in progress; UnsubscribeEvents sets it back to false.
            Global.Instance().readingProgress = true;

            OperationText = Resources.CheckingwhetherthephoneNFCisturnedon;
            ActivateStatus = StepStatus.InProgress;
            ActivateText = Resources.Initialization;
            ReadText = Resources.NFCReading;
            CompressionText = Resources.DataCompression;

            // AutoReset is false, so Elapsed fires only once, 60000 ms (one minute) after Start.
            // The handler runs on a thread-pool thread and posts its work to the UI thread.
            ScanTimer = new System.Timers.Timer();
            ScanTimer.Interval = 60000;
            ScanTimer.Elapsed += TimerOnElapsed;
            ScanTimer.AutoReset = false;
            ScanTimer.Start();
            if (Device.RuntimePlatform == "iOS")
            {
                IsShowProgressBar = false;
            }
            else
            {
                IsShowProgressBar = true;
            }



            // There are three outcomes here. Unsupported hardware only changes the status text.
            // Supported but unavailable NFC closes the popup, re-enables the reader's NFC option
            // and shows an alert. Available NFC goes on to checkNFC.
            if (CrossNFC.IsSupported)
            {
                System.Console.WriteLine("CrossNFC.IsSupported.." + CrossNFC.IsSupported);
                if (CrossNFC.Current.IsAvailable)
                {
                    System.Console.WriteLine("CrossNFC.Current.IsAvailable.." + CrossNFC.Current.IsAvailable);
                    System.Console.WriteLine("CrossNFC...adding methods...170");

                    // Attached on every platform. A cancelled iOS reading session is handled as if
                    // the close button had been pressed.
                    CrossNFC.Current.OniOSReadingSessionCancelled += Current_OniOSReadingSessionCancelled;

                    if (Device.RuntimePlatform == "iOS")
                    {
                        // Only iOS gets this listening-status handler. It is how an iOS session
                        // that stops without a tag message is detected.
                        CrossNFC.Current.OnTagListeningStatusChanged += Current_OnTagListeningStatusChanged;
                    }

                    // checkNFC is async void, so InitializeAsync goes on without waiting for its
                    // dialog or subscription.
                    checkNFC();
                }
                else
                {
                    System.Console.WriteLine("CrossNFC.Current.IsAvailable false");
                    // The reader screen behind the popup is found by casting the current view's
                    // BindingContext. If that view has another view model, the cast gives null and
                    // the flag is skipped.
                    GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                    if (vm != null)
                    {
                        vm.IsEnabledNFC = true;
                    }
                    OperationText = Resources.YourdevicedoesnotsupportNFC;
                    ClosePopup();
                    DialogService.ShowAlertAsync(Resources.Alert_, Resources.YourdevicedoesnotsupportNFC, Resources.DialogOk);
                }
            }
            else
            {
                OperationText = Resources.cannotsupportNFCdevicereading;
            }
            await Task.FromResult(true);
            // Not awaited: CheckLocationpermissions is async void, so InitializeAsync returns
            // while its dialogs may still be open.
            CheckLocationpermissions();
        }

        /// <summary>
        /// Removes the NFC-state handler that checkNFC may have attached, then detaches the tag
        /// handlers and stops listening through UnsubscribeEvents. ClosePopup and
        /// ClosePopupOnclickClose call it without awaiting.
        /// </summary>
        public async Task NFCDisappearing()
        {
            System.Console.WriteLine("NFCDisappearing........");
            CrossNFC.Current.OnNfcStatusChanged -= Current_OnNfcStatusChanged;
            if (Device.RuntimePlatform == "iOS")
            {
                UnsubscribeEvents();
            }
            else
            {
                UnsubscribeEvents();
            }
        }

        /// <summary>
        /// This will fired wen close the scan and back to normal reader
        /// </summary>
        /// <param name="isListening"></param>
        private void Current_OnTagListeningStatusChanged(bool isListening)
        {
            System.Console.WriteLine("Current_OnTagListeningStatusChanged..." + isListening.ToString());
            // isstartedScanning is still true only if no message has arrived since StartListening.
            // This branch therefore handles an iOS session that stopped listening before any tag
            // was read.
            if (!isListening && isstartedScanning)
            {
                System.Console.WriteLine("Current_OnTagListeningStatusChanged...260");

                // The timer is disposed here because the session is over. What happens next is
                // left to RescanNFC on the reader screen.
                if (CrossNFC.Current.IsAvailable)
                {
                    ScanTimer.Stop();
                    ScanTimer.Close();
                    ScanTimer.Dispose();
                    UnsubscribeEvents();
                    isstartedScanning = false;
                    OperationText = Resources.Sessioninvalidated;

                    Page currentPage = NavigationService.GetCurrentView();
                    GoReaderViewModel vm = currentPage.BindingContext as GoReaderViewModel;
                    if (vm != null)
                    {
                        System.Console.WriteLine("ClosePopup called......Before nfcstatuc changesd");
                        // Runs on the main thread. cancelClicked is copied to the reader view
                        // model before RescanNFC(false) is called, so the value is in place when
                        // it runs.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            vm.cancelClicked = cancelClicked;
                            vm.RescanNFC(false);
                        });

                    }
                }
            }
            else
            {
                System.Console.WriteLine("conditiion not passed");
            }
        }

        /// <summary>
        /// Fires once, a minute after InitializeAsync, if no read has stopped the timer. It ends
        /// the scan: the status text shows the session is invalid, the reader's NFC option is
        /// re-enabled, and ClosePopup pops the popup and unsubscribes.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ScanTimer.Stop();
                ScanTimer.Close();
                ScanTimer.Dispose();
                OperationText = Resources.Sessioninvalidated;

                GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                if (vm != null)
                {
                    vm.IsEnabledNFC = true;
                }
                ClosePopup();
            });
        }
        private void Current_OnTagDisconnected(object sender, EventArgs e)
        {
            System.Console.WriteLine("Disconnected");
        }

        /// <summary>
        /// This will fired on Off or On the NFC toggle on Settings
        /// </summary>
        /// <param name="isEnabled"></param>
        private async void Current_OnNfcStatusChanged(bool isEnabled)
        {
            if (isEnabled)
            {
                await SubscribeEvents();
            }
            else
            {
                await UnsubscribeEvents();
            }
        }
        /// <summary>
        /// A new Command is built each time the property is read; each one runs the same close
        /// handler.
        /// </summary>
        public ICommand ClosePopupCommand => new Command(ClosePopupOnclickClose);

        /// <summary>
        /// Handles the close button and a cancelled iOS session. The Global flags are cleared even
        /// when no popup is shown; the unsubscribe, pop and tab switch run only when a popup is on
        /// the stack.
        /// </summary>
        private async void ClosePopupOnclickClose()
        {
            cancelClicked = true;
            Global.Instance().scan_started = false;
            // The session ends here, so the next tap starts a new one instead of being read at once.
            Global.Instance().normalReading_bool = false;
            Global.Instance().openedFromLoger = false;
            System.Console.WriteLine("ClosePopup called Before......");
            System.Console.WriteLine(PopupNavigation.Instance.PopupStack.Count);
            // androidScanStarted is raised on close, just as it is after each Android read
            // outcome.
            Global.Instance().androidScanStarted = true;
            if (PopupNavigation.Instance.PopupStack.Any())
            {// If Popup is displayed
                System.Console.WriteLine("ClosePopup called......");
                // Not awaited, so unsubscribing starts before the popups are popped.
                NFCDisappearing();
                await PopupNavigation.Instance.PopAllAsync(true);
                GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                if (vm != null)
                {
                    vm.cancelClicked = true;
                    // The reader screen is marked as cancelled and switches back to its previous
                    // tab.
                    vm.Switched_to_PreviousDownloadTab();

                }
            }
        }
        /// <summary>
        /// Base64 of the last raw tag bytes. saveDeviceDataAsync sets it and copies it into the
        /// stored Device.
        /// </summary>
        private string _base64DataString;
        /// <summary>
        /// Raised by the close handler and copied to the reader view model when an iOS session
        /// ends.
        /// </summary>
        public bool cancelClicked = false;

        /// <summary>
        /// PLease hold your phone near a NFC tag will show while the user don't have a scan available NFC Tags
        /// </summary>
        private async void checkNFC()
        {
            System.Console.WriteLine("CheckNFC method called");
            if (!CrossNFC.Current.IsEnabled)
            {
                System.Console.WriteLine("CrossNFC.Current.IsEnabled..:" + CrossNFC.Current.IsEnabled);
                if (!(await DialogService.ShowConfirmAsync(Resources.NFC_, Resources.NFCisdisabled_Wouldyouliketogotothesystemmenutoenableit_, Resources.DialogNo, Resources.DialogYes)))
                {
                    System.Console.WriteLine("NFC settings opening... ");
                    // Once NFC is switched on there, Current_OnNfcStatusChanged starts listening.
                    CrossNFC.Current.OnNfcStatusChanged += Current_OnNfcStatusChanged;
                    _nativeService.OpenNFCSetting();
                }
                else
                {
                    ClosePopupOnclickClose();
                    OperationText = Resources.PleasemanuallyturnontheNFCofyourphone;
                }
            }
            else
            {
                System.Console.WriteLine("CrossNFC.Current.IsEnabled...true");
                await SubscribeEvents();

            }
        }

        /// <summary>
        /// Attaches OnMessageReceived once per session and starts listening. It returns a completed
        /// task, but on Android the start is posted to the main thread, so it may happen after this
        /// method returns.
        /// </summary>
        private Task SubscribeEvents()
        {
            System.Console.WriteLine("SubscribeEvents...");
            OperationText = Resources.PleaseholdyourphonenearaNFCtag;
            // A second call only refreshes the text. Without this guard, OnMessageReceived would
            // be attached twice and each tag event would invoke the handler twice.
            if (_eventsAlreadySubscribed)
            {
                System.Console.WriteLine("SubscribeEvents..exist");
                return Task.FromResult(true);
            }
            System.Console.WriteLine("SubscribeEvents not yet subscribed..399");

            // iOS starts the reader session directly and sets isstartedScanning, which arms
            // Current_OnTagListeningStatusChanged.
            if (Device.RuntimePlatform == "iOS")
            {
                CrossNFC.Current.StartListening();
                isstartedScanning = true;
            }
            else
            {
                System.Console.WriteLine("SubscribeEvents for Android..407");
                Device.BeginInvokeOnMainThread(() =>
                {
                    // On Android, listening starts only when NFC is supported, enabled and
                    // available and the device is unlocked with the app in the foreground.
                    // Otherwise the handler is still attached below, but no listening is started
                    // here.
                    if (CrossNFC.Current != null && CrossNFC.IsSupported && CrossNFC.Current.IsEnabled && CrossNFC.Current.IsAvailable)
                    {
                        System.Console.WriteLine("SubscribeEvents for Android, stop listening..");
                        System.Console.WriteLine("SubscribeEvents for Android, restarting...");
                        // A failure of StartListening is swallowed, so SubscribeEvents still marks
                        // the events as subscribed.
                        try
                        {
                            if (!_nativeService.IsKeyguardLocked() && _nativeService.CheckIsForeground())
                            {
                                CrossNFC.Current.StartListening();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        System.Console.WriteLine("SubscribeEvents for Android, started...");
                    }
                });
            }
            // The flag and the handler are set on both platforms once listening has been
            // requested.
            _eventsAlreadySubscribed = true;
            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            return Task.FromResult(true);
        }
        /// <summary>
        /// Requests the Bluetooth permission through the IBLEPermission platform service and stores
        /// the outcome in SettingsPreference.BLEPermission.
        /// </summary>
        private async void CheckBluetoothPermissions()
        {
            // Asks only on Android and only while BLEPermission is false. Once granted, this
            // method does not ask again.
            if (!SettingsPreference.BLEPermission && Device.RuntimePlatform == Device.Android)
            {
                var blePermission = DependencyService.Get<IBLEPermission>();
                var permissionStatus = await blePermission.RequestAsync();
                if (permissionStatus == PermissionStatus.Granted)
                {
                    SettingsPreference.BLEPermission = true;
                }
                else
                {
                    SettingsPreference.BLEPermission = false;
                    // On any result other than Granted, the request is made a second time and its
                    // result is not used.
                    var blestatus = await blePermission.RequestAsync();
                }
            }
        }

        /// <summary>
        /// Permission flow run each time the scan popup opens. On Android with no stored location
        /// grant, a confirm dialog asks the user. Confirming requests location and storage, plus
        /// Bluetooth when CheckAndroid12 returns true, and stores each result and the time of
        /// asking. Declining shows a toast when the Bluetooth reader is the default and requests
        /// storage alone. When location is already granted, only RequestLocation runs.
        /// </summary>
        private async void CheckLocationpermissions()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (!SettingsPreference.LocationPermission)
                {
                    if (await DialogService.ShowConfirmAsync(Resources.Enablelocation, Resources.Allowlocationpermissions, Resources.RequestNow, Resources.DialogClose))
                    {

                        // Both requests run in turn, each awaiting its own system prompt. Their
                        // results are stored below.
                        var locstatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        var storageStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                        // CheckBluetoothPermissions is async void and not awaited, so its prompt
                        // may overlap the storage handling below.
                        if (_nativeService.CheckAndroid12())
                        {
                            CheckBluetoothPermissions();
                        }
                        // A storage refusal also triggers the native storage request, and the
                        // stored flag stays false.
                        if (storageStatus != PermissionStatus.Granted)
                        {
                            _nativeService.RequestStoreageWrite();
                            SettingsPreference.StoragePermission = false;
                        }
                        else
                        {
                            SettingsPreference.StoragePermission = true;
                        }
                        if (locstatus == PermissionStatus.Granted)
                        {
                            SettingsPreference.LocationPermission = true;
                        }
                        else
                        {
                            SettingsPreference.LocationPermission = false;
                            _nativeService.RequestLocation();
                        }
                        // Time of the last permission prompt, stored in UTC.
                        SettingsPreference.LastPermissionTime = DateTime.UtcNow;
                    }
                    else
                    {
                        if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
                        {
                            DialogService.ShowToast(Resources.ScanningfornearbyBluetoothdevicesisrestricted, 5000);
                        }
                        // Declining the dialog still asks for storage. Only a Denied result falls
                        // back to the native storage request.
                        if ((await Permissions.RequestAsync<Permissions.StorageWrite>()) == PermissionStatus.Denied)
                        {
                            _nativeService.RequestStoreageWrite();
                        }

                    }
                }
                else
                {
                    // Location is already granted, so only the native location request runs, with
                    // no dialog.
                    _nativeService.RequestLocation();
                }
            }
            else if (Device.RuntimePlatform == Device.Android && SettingsPreference.LocationPermission == true)
            {
                _nativeService.RequestLocation();
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                if (_nativeService.CheckAndroid12())
                {
                    CheckBluetoothPermissions();
                }
                else
                {
                    SettingsPreference.BLEPermission = true;
                }

            }
            else if (SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedBT)
            {
                // On platforms other than Android, this toast is the only action, and it is shown
                // only when the Bluetooth reader is the default.
                DialogService.ShowToast(Resources.ScanningfornearbyBluetoothloggers, 5000);
            }
        }

        /// <summary>
        /// A cancelled iOS reading session is handled exactly as a press of the close button.
        /// </summary>
        private void Current_OniOSReadingSessionCancelled(object sender, EventArgs e)
        {
            ClosePopupOnclickClose();
        }
        /// <summary>
        /// Handles a tag event. isstartedScanning is cleared first, so the listening-status handler
        /// no longer treats the session as unread. A null tag and a re-entrant call are only
        /// logged. Otherwise the timer is disposed and startScanning guards the awaits that follow.
        /// iOS parses the first NDEF record; Android decodes each captured dictionary entry and
        /// saves the ones with readings. A device from either path closes the popup and leads to
        /// automatic upload or to the tabbed view.
        /// </summary>
        private async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            System.Console.WriteLine("Current_OnMessageReceived...called");
            isstartedScanning = false;
            if (tagInfo != null)
            {
                ScanTimer.Stop();
                ScanTimer.Close();
                ScanTimer.Dispose();
                System.Console.WriteLine("Current_OnMessageReceived...scanTimer stopped");
                if (!startScanning)//To prevent multiple start scanning call
                {
                    var evenparams = new Dictionary<string, string>
                        {
                            {
                               "method name",  "Current_OnMessageReceived" },
                            {
                               "page", "ScanNFCViewModel" }
                        };
                    eventTracker.SendEvent("nfc_scan_current_onmessagereceived_called", evenparams);
                    LogService.Log("NFCScan", "CurrentOnMessageReceived Called ", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived", Action = "ScanNFCViewModel" });
                    System.Console.WriteLine("Current_OnMessageReceived...startScanning true");
                    startScanning = true;
                    // Stays null unless a platform path produced and saved a device. A null value
                    // skips the success handling.
                    Cargo.MELMENO.Model.SqliteEntities.Device device = null;
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // A null result means the tag was missing, unsupported, empty or could not
                        // be parsed. The guard is reset so that a later tag can be read.
                        device = await GetNFCRecordsByIOS(tagInfo);
                        if (device == null)
                        {
                            startScanning = false;
                            return;
                        }

                        OperationText = Resources.Readingiscomplete;
                        CompressionStatus = StepStatus.Completed;

                        if (device != null)
                        {
                            ClosePopup();
                            GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                            if (vm != null)
                            {
                                vm.IsEnabledNFC = true;
                            }


                            LogService.Log("NFCScan", "CurrentOnMessageReceived Success Called ", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived", Action = "ScanNFCViewModel", PartNumber = device.PartNumber, LastReadTS = device.LastReadTs });

                            // Automatic upload needs all three settings: AutoUpload on, NFC as the
                            // default reader, and a selected site id other than -1.
                            // AutomaticLoggerUpload navigates to the tabbed view itself, so no
                            // navigation happens here in that case.
                            if (SettingsPreference.AutoUpload && SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC && SettingsPreference.SelectedSiteID != -1)
                            {
                                AutomaticLoggerUpload(device);
                            }
                            else
                            {
                                var evenparams1 = new Dictionary<string, string>
                                {
                                    {
                                        "method name",  "Current_OnMessageReceived" },
                                    {
                                        "page", "ScanNFCViewModel" }
                                };
                                eventTracker.SendEvent("nfc_scan_current_onmessagereceived_success_called", evenparams1);

                                await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                            }


                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Current_OnMessageReceived...Android code...");
                        try
                        {
                            // CrossNFCEx.Dictionaries holds the data captured from the tag, keyed
                            // by byte arrays. A null or empty collection is logged as a read
                            // failure and nothing is saved.
                            if (CrossNFCEx.Dictionaries != null && CrossNFCEx.Dictionaries.Keys.Count > 0)
                            {
                                ActivateStatus = StepStatus.Completed;
                                OperationText = Resources.Pleasekeepthedistance;
                                ReadStatus = StepStatus.InProgress;
                                string bytecode = "";
                                // byteCount is shared by all dictionary entries, so the comma and
                                // line-break pattern continues across entries instead of starting
                                // over for each one.
                                int byteCount = 0;
                                List<DeviceTemperature> finalreading = null;
                                foreach (var item in CrossNFCEx.Dictionaries)
                                {
                                    // bytecode collects the spaced hex of every key; ToSpacedHex
                                    // also writes it to the console.
                                    bytecode = bytecode + ToSpacedHex(item.Key);

                                    // NFCLable decodes the key bytes together with the entry's
                                    // value, and GetReadings gives the temperature readings of
                                    // that entry.
                                    NFCLable lableinfo = new NFCLable(item.Key, item.Value);
                                    var readings = lableinfo.GetReadings();
                                    finalreading = readings;
                                    if (readings.Count > 0)
                                    {
                                        // rawHex is lowercase hex, comma separated, with a line
                                        // break before bytes 0, 20, 40 and so on of the running
                                        // count. For two 15-byte entries with readings, the second
                                        // entry's text starts with a comma, and its line break
                                        // falls before its sixth byte, at count 20.
                                        StringBuilder rawHex = new StringBuilder(item.Key.Length * 2);

                                        foreach (byte b in item.Key)
                                        {
                                            if (byteCount != 0)
                                            {
                                                rawHex.Append(",");
                                            }
                                            if (byteCount % 20 == 0)
                                            {
                                                rawHex.Append(Environment.NewLine);
                                            }
                                            byteCount++;
                                            rawHex.AppendFormat("{0:x2}", b);

                                        }

                                        System.Console.WriteLine("Android readings.Count..." + readings.Count());
                                        System.Console.WriteLine("saving data to DB...");
                                        // Each entry with readings is saved as its own Device.
                                        // device keeps the last one saved, and that one drives the
                                        // success handling below.
                                        device = await saveDeviceDataAsync(lableinfo, item.Key, rawHex, readings.Count());
                                        System.Console.WriteLine("saved data in DB...");

                                        Global.Instance().androidScanStarted = true;
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("No records....624");
                                        // An entry without readings ends the scan at once: the
                                        // popup closes, the timer is disposed and the session
                                        // flags are cleared. The loop still goes on to any
                                        // remaining entries.
                                        GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                                        if (vm != null)
                                        {
                                            vm.IsEnabledNFC = true;
                                        }
                                        System.Console.WriteLine("No records closing the popups and Timer");
                                        ClosePopup();

                                        ScanTimer.Close();
                                        ScanTimer.Dispose();
                                        _eventsAlreadySubscribed = false;
                                        isstartedScanning = false;
                                        if (Global.Instance().openedFromLoger)
                                        {
                                            Global.Instance().openedFromLoger = false;
                                        }
                                        if (Global.Instance().normalReading_bool)
                                        {
                                            Global.Instance().normalReading_bool = false;
                                        }
                                        // DisplayAlert gets no accept button and DialogOk as
                                        // cancel, so pressing OK returns false. That sets the
                                        // reading flags again and reopens this popup for a new
                                        // scan.
                                        if (!await Application.Current.MainPage.DisplayAlert(Resources.Alert_ ?? "", Resources.NFCReadingIssue ?? "", null, Resources.DialogOk))
                                        {
                                            Global.Instance().normalReading_bool = true;
                                            Global.Instance().openedFromLoger = true;
                                            await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>(true);
                                        }
                                        Global.Instance().androidScanStarted = true;
                                    }
                                }

                                // Clean runs once, after every entry has been processed, whatever
                                // the entries yielded.
                                CrossNFCEx.Clean();
                                OperationText = Resources.Readingiscomplete;
                                CompressionStatus = StepStatus.Completed;


                                // Success handling follows the iOS path, and also disposes the
                                // timer and resets _eventsAlreadySubscribed and the reading flags.
                                if (device != null)
                                {
                                    ClosePopup();
                                    ScanTimer.Close();
                                    ScanTimer.Dispose();
                                    _eventsAlreadySubscribed = false;
                                    if (Global.Instance().openedFromLoger)
                                    {
                                        Global.Instance().openedFromLoger = false;
                                    }
                                    if (Global.Instance().normalReading_bool)
                                    {
                                        Global.Instance().normalReading_bool = false;
                                    }

                                    GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                                    if (vm != null)
                                    {
                                        vm.IsEnabledNFC = true;
                                    }

                                    LogService.Log("NFCScan", "CurrentOnMessageReceived Success Called ", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived", Action = "ScanNFCViewModel", PartNumber = device.PartNumber, LastReadTS = device.LastReadTs });

                                    // Same three upload conditions as on iOS.
                                    if (SettingsPreference.AutoUpload && SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC && SettingsPreference.SelectedSiteID != -1)
                                    {
                                        AutomaticLoggerUpload(device);
                                    }
                                    else
                                    {
                                        var evenparams1 = new Dictionary<string, string>
                                        {
                                            {
                                               "method name",  "Current_OnMessageReceived" },
                                            {
                                               "page", "ScanNFCViewModel" }
                                        };
                                        eventTracker.SendEvent("nfc_scan_current_onmessagereceived_success_called", evenparams1);

                                        await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                                    }

                                }
                            }
                            else
                            {
                                LogService.Log("NFCScan", "CurrentOnMessageReceived Read failed ", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived", Action = "ScanNFCViewModel_line:876", Exception = "Dictionaries not received" });
                            }

                            await Task.FromResult(true);
                        }
                        catch (Exception exc)
                        {

                            // Any exception while decoding or saving is written to the console,
                            // tracked and logged; no alert is shown from here.
                            System.Console.WriteLine("Exception in 738 :" + exc.Message);
                            var evenparams2 = new Dictionary<string, string>
                        {
                            {
                               "method name",  "Current_OnMessageReceived" },
                            {
                               "page", "ScanNFCViewModel" },
                            {
                               "Exception message", exc.Message }
                        };
                            eventTracker.SendEvent("nfc_scan_current_onmessagereceived_exception_called", evenparams2);
                            LogService.Log("NFCScan", "CurrentOnMessageReceived Exception Called ", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived", Action = "ScanNFCViewModel", Exception = exc.Message });

                        }
                        finally
                        {
                            System.Console.WriteLine("Finally block called 741..");
                        }
                    }

                    // Cleared on both platforms once the read finishes, so the next tag event is
                    // processed.
                    startScanning = false;
                }
                else

                {
                    LogService.Log("NFCScan", "CurrentOnMessageReceived Scan stopped", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived ", Action = "ScanNFCViewModel_line 913", Exception = "still scanning" + startScanning });
                }
            }
            else
            {
                LogService.Log("NFCScan", "CurrentOnMessageReceived Scan failed", SettingsPreference.DeviceName, new { method = "Current_OnMessageReceived ", Action = "ScanNFCViewModel_line 917", Exception = "failed" });
            }
        }

        /// <summary>
        /// Uploads the stored read of a device that was just saved. Whether the upload succeeds,
        /// fails, was already done or throws, the method ends by navigating to the tabbed view with
        /// the device.
        /// </summary>
        public async void AutomaticLoggerUpload(Cargo.MELMENO.Model.SqliteEntities.Device device)
        {
            UploadLoggerRequest uploadLoggerRequest = new UploadLoggerRequest();
            try
            {
                Console.WriteLine(device.Id);
                var deviceId = device.Id;
                // Newest read first, so deviceReads[0] is the read that was just saved.
                var deviceReads = await _localDBSvc.Table<DeviceRead>().Where(x => x.DeviceId == deviceId).OrderByDescending(x => x.RecordTS).ToListAsync();

                var devices = await _localDBSvc.Table<Cargo.MELMENO.Model.SqliteEntities.Device>().ToListAsync();
                Cargo.MELMENO.Model.SqliteEntities.Device device_Selected = new Cargo.MELMENO.Model.SqliteEntities.Device();
                // Bluetooth devices are matched by serial number alone. NFC devices also need
                // LastReadTs equal to the newest RecordTS. saveDeviceRead copies LastReadTs into
                // RecordTS, so for a fresh NFC read this picks the row just saved and not an older
                // read of the same logger.
                if (device.Type == (int)DeviceTypeEnum.BT)
                {
                    device_Selected = devices.FirstOrDefault(x => (x).SerialNumber == deviceReads[0].SerialNumber);
                }
                else
                {
                    device_Selected = devices.FirstOrDefault(x => (x).SerialNumber == deviceReads[0].SerialNumber && (x).LastReadTs == deviceReads[0].RecordTS);
                }

                // Rows already marked as uploaded are not sent again. IsUpload becomes true only
                // after a response with ErrorCode 0.
                if (!device_Selected.IsUpload)
                {
                    var readerType = "";
                    if (device_Selected.Type == (int)DeviceTypeEnum.NFC)
                    {
                        readerType = "NFC";
                    }
                    else
                    {
                        readerType = "BT";
                    }

                    // The reader serial falls back to the text "Android" when CrossNFCEx.deviceID
                    // is null.
                    var reader = new ReaderDic
                    {
                        serialNumber = (CrossNFCEx.deviceID ?? "Android"),
                        name = SettingsPreference.DeviceName,
                    };
                    var site = new RecieverDic
                    {
                        siteNumber = SettingsPreference.SiteNumber,
                    };

                    // The loading indicator shown here is hidden in the success branch, the
                    // failure branch and the catch block.
                    DialogService.ShowLoading("loading...");
                    var evenparams1 = new Dictionary<string, string>
                        {
                            {
                               "method name",  "AutomaticLoggerUpload" },
                            {
                               "page", "ScanNFCViewModel" },
                            {
                               "serialNumber", CrossNFCEx.deviceID },
                            {
                               "Device name", SettingsPreference.DeviceName },
                            {
                               "siteNumber", $"{SettingsPreference.SiteNumber}" }
                        };
                    eventTracker.SendEvent("automaticloggerupload_started", evenparams1);
                    // readTime marks the stored LastReadTs as UTC without shifting it;
                    // saveDeviceDataAsync stores DateTime.UtcNow there. sourceBlob is the stored
                    // base64 passed through RestructuringBlobdata, which leaves it unchanged on
                    // iOS.
                    uploadLoggerRequest = new UploadLoggerRequest()
                    {
                        readerType = readerType,
                        readTime = DateTime.SpecifyKind(device_Selected.LastReadTs.Value, DateTimeKind.Utc),
                        frasIgnore = true,
                        serialNumber = deviceReads[0].SerialNumber,
                        reader = reader,
                        referenceNumber = "",
                        siteId = SettingsPreference.SelectedSiteID,
                        sourceBlob = (RestructuringBlobdata(device_Selected.base64String))
                    };


                    Console.WriteLine("upload request " + Newtonsoft.Json.JsonConvert.SerializeObject(uploadLoggerRequest));
                    Dictionary<string, string> additionalLogParameters = new Dictionary<string, string>();
                    additionalLogParameters.Add("LoggerSerialNumber", deviceReads[0].SerialNumber);
                    LogService.Log("UploadNfcData", "Request", SettingsPreference.DeviceName, uploadLoggerRequest);

                    // ErrorCode 0 is the only success case. Any other code is logged, tracked and
                    // shown in an alert.
                    var uploadResponse = await _uploadService.UploadLogger(uploadLoggerRequest);

                    if (uploadResponse.ErrorCode == 0)
                    {
                        LogService.Log("UploadNfcData", "Success", SettingsPreference.DeviceName, uploadResponse);
                        DialogService.HideLoading();
                        IsBusy = false;
                        Console.WriteLine("Uploaded " + uploadResponse.id);
                        device_Selected.IsUpload = true;
                        // The server id and the uploaded flag are written back to the same row, so
                        // this read is skipped by later automatic uploads.
                        device_Selected.UploadId = uploadResponse.id.ToString();
                        await _localDBSvc.SaveAndUpdateAsync(device_Selected);
                        var evenparams2 = new Dictionary<string, string>
                        {
                            {
                               "method name",  "AutomaticLoggerUpload" },
                            {
                               "page", "ScanNFCViewModel" },
                            {
                               "serialNumber", CrossNFCEx.deviceID },
                            {
                               "Device name", SettingsPreference.DeviceName }
                        };
                        eventTracker.SendEvent("automaticloggerupload_success", evenparams2);
                        await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                    }
                    else
                    {
                        LogService.Log("UploadNfcData", "Failure With ErrorCode", SettingsPreference.DeviceName, uploadResponse);
                        var evenparams2 = new Dictionary<string, string>
                        {
                            {
                               "method name",  "AutomaticLoggerUpload" },
                            {
                               "page", "ScanNFCViewModel" },
                            {
                               "serialNumber", CrossNFCEx.deviceID },
                            {
                               "Device name", SettingsPreference.DeviceName },
                            {
                               "siteNumber", $"{SettingsPreference.SiteNumber}" }
                        };
                        eventTracker.SendEvent("automaticloggerupload_failed", evenparams2);
                        DialogService.HideLoading();
                        IsBusy = false;
                        // Doubled braces print as literal braces. Id 12, blob type 3, code 5 and
                        // description X give { id:12,blobType:3,errorCode:5,errorDescription:X }.
                        var errorDetails = string.Format("{{ id:{0},blobType:{1},errorCode:{2},errorDescription:{3} }}", uploadResponse.id, uploadResponse.blobType, uploadResponse.ErrorCode, uploadResponse.ErrorDescription);
                        await DialogService.ShowAlertAsync("Uploaded Failed", errorDetails, Resources.Ok);
                        await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                    }
                }
                else
                {
                    await NavigationService.NavigateToAsync<TabbedViewModel>(device);
                }
                

            }
            catch (Exception ex)
            {
                // Any exception, including an index error from an empty read list at
                // deviceReads[0], is logged and tracked. It then hides the loading indicator,
                // shows an alert and still navigates.
                LogService.Log("UploadNfcData", "Failure ", SettingsPreference.DeviceName, ex.Message);
                var evenparams3 = new Dictionary<string, string>
                        {
                            {
                               "method name",  "AutomaticLoggerUpload" },
                            {
                               "page", "ScanNFCViewModel" },
                            {
                               "Exception message",  ex.Message },
                            {
                               "serialNumber", CrossNFCEx.deviceID },
                            {
                               "Device name", SettingsPreference.DeviceName },
                            {
                               "siteNumber", $"{SettingsPreference.SiteNumber}" }
                        };
                eventTracker.SendEvent("automaticloggerupload_failed_exception_called", evenparams3);
                DialogService.HideLoading();
                await DialogService.ShowAlertAsync(Resources.Alert_, Resources.Anerroruploading, Resources.Ok);
                await NavigationService.NavigateToAsync<TabbedViewModel>(device);
            }
        }
        /// <summary>
        /// Prepares the stored blob for upload. iOS gets the text back unchanged. Elsewhere the
        /// base64 is decoded, trailing bytes equal to 255, 254 or 0 are dropped, the first 64 bytes
        /// are dropped, and the rest is encoded again. For 100 decoded bytes ending in six 0xFF
        /// bytes, 94 remain after trimming and 30 are returned.
        /// </summary>
        internal static string RestructuringBlobdata(string tempBlobData)
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return tempBlobData;
                }

                byte[] data = Convert.FromBase64String(tempBlobData);
                byte[] byteData = new byte[data.Length];

                byteData = data;
                int count = 0;
                // Scans backwards from the last byte and stops at the first byte outside the three
                // trim values. A blob made only of such bytes gives a count equal to its length.
                for (int i = byteData.Length - 1; i >= 0; i--)
                {
                    if (byteData[i] == 255 || byteData[i] == 254 || byteData[i] == 0)
                        count++;
                    else
                        break;
                }
                byte[] subBytes = new byte[data.Length - count];
                Array.Copy(byteData, 0, subBytes, 0, byteData.Length - count);
                // With fewer than 64 bytes left, the array size is negative and the allocation
                // throws. The catch then returns the input unchanged; base64 that cannot be
                // decoded ends the same way.
                byte[] subArray = new byte[subBytes.Length - 64];
                Array.Copy(subBytes, 64, subArray, 0, subBytes.Length - 64);
                return Convert.ToBase64String(subArray);
            }
            catch (Exception)
            {
                return tempBlobData;
            }
        }

        /// <summary>
        /// Turns an iOS tag into a Device. A null tag, an unsupported tag and an empty tag each
        /// show an alert and give null. Otherwise only the payload of the first NDEF record is
        /// parsed. NFCParse.Init receives the database service before parsing, and on success the
        /// device is taken from NFCParse.Device_Data.
        /// </summary>
        private async Task<Cargo.MELMENO.Model.SqliteEntities.Device> GetNFCRecordsByIOS(ITagInfo tagInfo)
        {

            if (tagInfo == null)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, Resources.NoTagFound, Resources.DialogOk);
                return null;
            }

            // The tag identifier, as colon-separated hex, becomes the title of the unsupported-tag
            // alert. With no identifier, the title is "Tag Info".
            var serial = NFCUtils.ByteArrayToHexString(tagInfo.Identifier, ":");
            var info = !string.IsNullOrWhiteSpace(serial) ? $"Tag [{serial}]" : "Tag Info";

            if (!tagInfo.IsSupported)
            {
                await DialogService.ShowAlertAsync(info, Resources.Unsupportedtag, Resources.DialogOk);
            }
            else if (tagInfo.IsEmpty)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, Resources.Emptytag, Resources.DialogOk);
            }
            else
            {
                NDEFRecord record = tagInfo.Records[0];

                byte[] blobData = record.Payload;

                NFCParse.Init(_localDBSvc);
                if (!NFCParse.getDeviceInfoValue(blobData))
                {
                    // Same button layout as on Android: pressing OK returns false. Then, if the
                    // reader view model is current, the popup is closed and the reader screen
                    // starts a new scan with RescanNFC(true).
                    if (!await Application.Current.MainPage.DisplayAlert(Resources.Alert_ ?? "", Resources.NFCReadingIssue ?? "", null, Resources.DialogOk))
                    {
                        GoReaderViewModel vm = NavigationService.GetCurrentView().BindingContext as GoReaderViewModel;
                        if (vm != null)
                        {
                            vm.IsEnabledNFC = true;
                            ClosePopup();
                            vm.RescanNFC(true);
                        }
                    }

                    return null;
                }
                else
                {
                    return NFCParse.Device_Data;
                }
            }
            return null;
        }
        /// <summary>
        /// Uppercase hex with a space after each byte, also written to the log. For example,
        /// {0x0A, 0xFF} gives "0A FF ".
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string ToSpacedHex(byte[] data)
        {
            string hex = "";
            try
            {

                foreach (var v in data)
                {
                    // The cast to sbyte does not change the output: X2 on a negative sbyte prints
                    // its two's-complement byte, so 0xFF still gives FF.
                    sbyte si = (sbyte)v;
                    hex += string.Format("{0:X2} ", si);
                }
                System.Console.WriteLine(hex);
                return hex;
            }
            catch (Exception)
            {
                return hex;
            }
        }
        /// <summary>
        /// Ends listening and detaches the handlers. The timer is disposed and
        /// _eventsAlreadySubscribed is cleared at once. On iOS the handlers are removed and
        /// listening stops directly. On Android the removal is posted to the main thread and runs
        /// only if NFC is still enabled, available and supported; StopListening is further limited
        /// to an unlocked device with the app in the foreground.
        /// </summary>
        private Task UnsubscribeEvents()
        {
            try
            {

                ScanTimer.Close();
                ScanTimer.Dispose();
                CrossNFC.Current.OniOSReadingSessionCancelled -= Current_OniOSReadingSessionCancelled;
                _eventsAlreadySubscribed = false;
                System.Console.WriteLine("unSubscribeEvents calling...");
                if (Device.RuntimePlatform == "iOS")
                {
                    CrossNFC.Current.OnTagListeningStatusChanged -= Current_OnTagListeningStatusChanged;
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    CrossNFC.Current.StopListening();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CrossNFC.Current.IsEnabled && CrossNFC.Current.IsAvailable && CrossNFC.IsSupported)
                        {
                            System.Console.WriteLine("UnsubscribeEvents...events removing...");
                            if (Device.RuntimePlatform == "iOS")
                            {
                                CrossNFC.Current.OnTagListeningStatusChanged -= Current_OnTagListeningStatusChanged;
                            }
                            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                            System.Console.WriteLine("UnsubscribeEvents...events removed...");
                            System.Console.WriteLine("UnsubscribeEvents...stop listening...");
                            try
                            {
                                if (!_nativeService.IsKeyguardLocked() && _nativeService.CheckIsForeground())
                                {
                                    CrossNFC.Current.StopListening();
                                }
                            }
                            catch (Exception)
                            {
                            }
                            System.Console.WriteLine("UnsubscribeEvents...listening stopped...");
                        }
                    });
                }
                // Cleared here rather than in the posted Android block, so the flag drops even
                // when the Android removal is skipped.
                Global.Instance().readingProgress = false;
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Lowercase hex with no separators, two digits per byte: {0x0A, 0xFF} gives "0aff". Here
        /// it feeds the raw-data log in saveDeviceDataAsync.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Stores one Android tag entry. The raw bytes are logged as hex and as decimal, kept as
        /// base64 in _base64DataString, and saved as a new NFC Device with ReadCount 1, LastReadTs
        /// set to the current UTC time, and RawDataCount and ActualReadCount both equal to the
        /// reading count. If there are readings, a DeviceRead from activation to the latest reading
        /// follows. Only a positive read id leads on to the sensor and alert rows.
        /// </summary>
        private async Task<Cargo.MELMENO.Model.SqliteEntities.Device> saveDeviceDataAsync(NFCLable lableData, byte[] blobData, StringBuilder hex_RAW, int ReadingCount)
        {
            System.Console.WriteLine("RawData in Hex String " + ByteArrayToString(blobData));
            StringBuilder decimalBytes = new StringBuilder();
            foreach (byte b in blobData)
            {
                decimalBytes.Append(b.ToString() + ",");
            }
            System.Console.WriteLine("Raw bytes " + decimalBytes.ToString() + " ");
            OperationText = Resources.Thereaddataisbeingsorted;
            ReadStatus = StepStatus.Completed;
            CompressionStatus = StepStatus.InProgress;
            System.Console.WriteLine("_base64DataStringbefore " + Convert.ToBase64String(blobData));
            _base64DataString = Convert.ToBase64String(blobData);
            System.Console.WriteLine("_base64DataStringafter " + _base64DataString);
            // Returned even when a later step throws, as long as the entity was built; exceptions
            // are only written to the console.
            Cargo.MELMENO.Model.SqliteEntities.Device deviceData = null;
            try
            {
                var SerialNumber = lableData.GetSerialNumber();
                var PartNumber = lableData.GetPartNumber();
                deviceData = new Cargo.MELMENO.Model.SqliteEntities.Device
                {
                    PartNumber = PartNumber,
                    ShipmentName = "",
                    SerialNumber = SerialNumber,
                    BatteryPower = "0",
                    ModelNumber = CrossNFCEx.DeviceName,
                    Type = (int)DeviceTypeEnum.NFC,
                    LastReadTs = DateTime.UtcNow,
                    IsUpload = false,
                    ReadCount = 1,
                    Arr_RawData = hex_RAW.ToString(),
                    RawDataCount = ReadingCount,
                    ActualReadCount = ReadingCount,
                    base64String = _base64DataString,
                };
                await _localDBSvc.SaveAndUpdateAsync(deviceData);
                var readings = lableData.GetReadings();
                if (readings != null && readings.Count > 0)
                {
                    // The newest reading timestamp becomes the read's EndTS, whatever the order of
                    // the list.
                    var lastReadingTs = readings.Max(x => x.TS);
                    var deviceReadId = await saveDeviceRead(deviceData, lableData, lastReadingTs);
                    if (deviceReadId > 0)
                    {
                        await saveSensorData(deviceReadId, readings, lableData);
                        await saveAlertsData(lableData, deviceReadId);

                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("DeviceException..." + ex.StackTrace);
            } return deviceData;
        }
        /// <summary>
        /// Returns the new read's id. It returns 0 when the device has no positive Id after its
        /// save, and in that case the caller stores no sensor or alert rows.
        /// </summary>
        private async Task<int> saveDeviceRead(Cargo.MELMENO.Model.SqliteEntities.Device device, NFCLable labelInfo, DateTime endTS)
        {
            var deviceId = device.Id;
            if (device.Id > 0)
            {
                var deviceRead = new DeviceRead();
                deviceRead.DeviceId = device.Id;
                // RecordTS equals the device's LastReadTs; AutomaticLoggerUpload relies on this
                // equality to find the device of a read.
                deviceRead.RecordTS = device.LastReadTs;
                deviceRead.SerialNumber = device.SerialNumber;
                deviceRead.StartTS = labelInfo.Activation_Timestamp_Epoch_MS();
                deviceRead.EndTS = endTS;
                await _localDBSvc.SaveAndUpdateAsync(deviceRead);
                return deviceRead.Id;
            }
            return 0;
        }
        /// <summary>
        /// Collects the label's lower and then upper alert activations and stores one DeviceAlert
        /// per activation, tied to the read. Upper ones are marked high with the image name "hot",
        /// all others low with "snow". With no activations, nothing is saved; errors are only
        /// written to the console.
        /// </summary>
        private async Task saveAlertsData(NFCLable datalable, int deviceReadId)
        {
            try
            {
                List<AlertActivation> alertActivations = new List<AlertActivation>();
                if (datalable != null)
                {
                    alertActivations.AddRange(datalable.AlertActivationsLower());
                    alertActivations.AddRange(datalable.AlertActivationsUpper());
                    if (datalable.GetReadings().Count > 1)
                    {
                        var tsMax = datalable.GetReadings()[datalable.GetReadings().Count - 1].TS;
                    }

                }
                if (alertActivations.Any())
                {
                    List<DeviceAlert> deviceAlerts = new List<DeviceAlert>();
                    foreach (var data in alertActivations)
                    {
                        DeviceAlert deviceAlert = new DeviceAlert();
                        deviceAlert.DeviceReadId = deviceReadId;
                        if (data.type == AlertCalculatorType.kTypeUpper)
                        {
                            deviceAlert.IsHigh = true;
                            deviceAlert.LowHighImage = "hot";
                        }
                        else
                        {
                            deviceAlert.IsHigh = false;
                            deviceAlert.LowHighImage = "snow";
                        }
                        deviceAlerts.Add(deviceAlert);
                    }
                    await _localDBSvc.SaveAsync(deviceAlerts.ToArray());
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("AlertException" + ex.StackTrace);
            }
        }

        /// <summary>
        /// save sensor data
        /// </summary>
        /// <param name="DeviceReadId"></param>
        /// <param name="readings_"></param>
        /// <param name="labelInfo"></param>
        /// <returns></returns>
        private async Task saveSensorData(int DeviceReadId, List<DeviceTemperature> readings_, NFCLable labelInfo)
        {
            try
            {
                DeviceSensorValue sensorValue = new DeviceSensorValue();
                List<DeviceReading> deviceReadingList = new List<DeviceReading>();
                var labelstatistics = new LabelStatistics(labelInfo);
                sensorValue.DeviceReadId = DeviceReadId;
                sensorValue.ActiveTS = labelInfo.Activation_Timestamp_Epoch_MS();

                // Rounds to two decimals with banker's rounding: a value of exactly 2.125 becomes
                // 2.12, not 2.13.
                sensorValue.MaximumTemp = Math.Round(labelstatistics.Max_degC(), 2, MidpointRounding.ToEven);
                sensorValue.MinimumTemp = Math.Round(labelstatistics.Min_degC(), 2, MidpointRounding.ToEven);
                sensorValue.AverageTemp = Math.Round(labelstatistics.Average_degC(), 2, MidpointRounding.ToEven);
                sensorValue.MKT = Math.Round(labelstatistics.mkt_degC(), 2, MidpointRounding.ToEven);
                // The over- and under-temperature values are stored as LabelStatistics returns
                // them, without rounding.
                sensorValue.HightAmbientRange = labelstatistics.over_temp_degC_min();
                sensorValue.LowAmbientRange = labelstatistics.under_temp_degC_min();

                foreach (var data in readings_)
                {
                    // Humidity and PacketInnerOrder are fixed at 0. Each row keeps its reading's
                    // timestamp and Celsius value.
                    deviceReadingList.Add(new DeviceReading()
                    {
                        DeviceReadId = DeviceReadId,
                        Humidity = 0,
                        TS = data.TS,
                        PacketInnerOrder = 0,
                        AmbientTemperature = data.TempC
                    });
                }

                // The summary row is saved before the individual readings.
                await _localDBSvc.SaveAsync(sensorValue);
                await _localDBSvc.SaveAsync(deviceReadingList.ToArray());
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SensorException" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Closes the popups and unsubscribes only when a popup is shown, so repeated calls do no
        /// harm. scan_started and the reading flags are cleared either way.
        /// </summary>
        private async void ClosePopup()
        {
            Global.Instance().scan_started = false;
            Global.Instance().normalReading_bool = false;
            Global.Instance().openedFromLoger = false;
            if (PopupNavigation.Instance.PopupStack.Any())
            {// If Popup is displayed
                System.Console.WriteLine("ClosePopup called......");
                // Not awaited, so the popups start closing while listening is still being stopped.
                NFCDisappearing();
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }
        #endregion
    }
}
