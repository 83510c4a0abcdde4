/*
 * Hosts the Xamarin.Forms app on Android and turns NFC tag taps from the logger into blob reads,
 * confirmation prompts or a settings prompt. It also starts and stops BLE scanning along with the
 * activity lifecycle. OnNewIntent only stores an incoming intent in dataIntent, and OnResume,
 * which follows it, decides what to do using the flags on Global (openedFromLoger,
 * normalReading_bool, readingProgress, apprestarted) and the DefaultReader setting. A tap with no
 * prompt open and no confirmed read pending opens the view model's dialog and schedules TimerAsync
 * five seconds later, while a re-tap after the user confirmed a prompt is read at once. Both read
 * paths clear CrossNFCEx, fill its Dictionaries from M24LR.ReadBlob, stamp StartTime and hand the
 * intent to CrossNFC.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Essentials;

using Plugin.NFC;

using AndroidNfc = Android.Nfc;
using System;
using Android.Nfc.Tech;
using Android.Content;
using Acr.UserDialogs;
using Rg.Plugins.Popup;
using go_nfc_bt.ViewModels;
using Cargo.MELMENO.Core.CrossNFC;
using Cargo.MELMENO.Model;
using System.Timers;
using System.Threading.Tasks;
using System.Globalization;
using go_nfc_bt.Droid;
using System.Security.AccessControl;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using go_nfc_bt.Droid.DependencyObject;
using System.IO;
using AlertDialog = Android.App.AlertDialog;
using Object = Java.Lang.Object;
using Cargo.MELMENO.Setting;
using Cargo.MELMENO.Model.Enum;

namespace go_nfc_bt.Droid
{
    /// <summary>
    /// SingleInstance makes a tap that arrives while the activity exists come in through
    /// OnNewIntent instead of starting a new instance. The listed configuration changes are handled
    /// without recreating the activity, so dataIntent, the cached dialog and the flags survive
    /// rotation and similar changes.
    /// </summary>
    [Activity(Name = "com.velledex.activity", Label = "GO Reader", Icon = "@mipmap/reader", Theme = "@style/MainTheme", MainLauncher = false, LaunchMode = LaunchMode.SingleInstance , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(
        new[] { AndroidNfc.NfcAdapter.ActionNdefDiscovered ,AndroidNfc.NfcAdapter.ActionTagDiscovered ,AndroidNfc.NfcAdapter.ActionTechDiscovered},
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
DataMimeType = "application/com.galvelia.goreader")]

    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        
        // Obtained in OnCreate from the default adapter, which returns null on a device without
        // NFC hardware.
        private AndroidNfc.NfcAdapter nfcAdapter  ;
        // Points back at this activity with NewTask; built once in OnCreate and passed to
        // EnableForegroundDispatch on create and on every resume.
        private PendingIntent pendingActivityIntent;
        // Last NFC intent accepted by OnNewIntent. OnResume acts on it while it is non-null, and
        // it is set back to null after a read in OnResume or TimerAsync, or by OK on the settings
        // prompt.
        global::Android.Content.Intent dataIntent;
        // Non-null only while the settings prompt from validatingAlert_VerifyNFC is outstanding;
        // alert holds the last dialog created from it.
        private AlertDialog.Builder dialog_Prompt_select_Nfc;
        private AlertDialog alert;
        // Captured when the activity is constructed and reassigned from Global.Instance() in
        // OnNewIntent; the flags read and written through it are the ones other code sees on
        // Global.
        Global globalData = Global.Instance();
        string[][] _techList = new string[][]
        {
            new string[] { global::Android.Nfc.Tech.NdefFormatable.Class.Name },
            new string[] { global::Android.Nfc.Tech.NfcA.Class.Name },
            new string[] { global::Android.Nfc.Tech.Ndef.Class.Name },
            new String[] { global::Android.Nfc.Tech.Ndef.Class.Name }
        };
        // Set to the newest activity in OnCreate so code elsewhere in the assembly can reach it;
        // null before the first OnCreate.
        internal static MainActivity Instance { get; private set; }
        // True when the latest OnNewIntent stored its intent; false when the intent was not
        // stored, in which case dataIntent keeps its earlier value.
        private  bool fromnewIntent;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            PreventLinkerFromStrippingCommonLocalizationReferences();
            // CrossNFC gets this activity before base.OnCreate runs.
            CrossNFC.Init(this);
            // The tab and toolbar layouts have to be set before base.OnCreate, which is where the
            // Forms activity uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            
            base.OnCreate(savedInstanceState);
            Instance = this;
            Forms.SetFlags("Shapes_Experimental");
            nfcAdapter = global::Android.Nfc.NfcAdapter.GetDefaultAdapter(this);
             // Registered before LoadApplication, so Forms code resolving IBLEPermission through
             // DependencyService gets BLEPermission.
             DependencyService.Register<go_nfc_bt.Interface.IBLEPermission, BLEPermission>();
            Intent activityIntent = new Intent(this, typeof(MainActivity));
            activityIntent.AddFlags(ActivityFlags.NewTask);
            
            // From API 31 a PendingIntent must declare its mutability; Mutable lets the system add
            // the tag extras when it delivers the intent. Older versions take no flag here.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                pendingActivityIntent = PendingIntent.GetActivities(this, 0,
                new Intent[] { activityIntent }, PendingIntentFlags.Mutable);
            }
            else
            {
                pendingActivityIntent = PendingIntent.GetActivities(this, 0,
                new Intent[] { activityIntent }, 0);
            }
            // Set before LoadApplication, so code started by App sees it as true.
            CrossNFCEx.IsRunFirst = true;
            //AppCenter PROD key
            AppCenter.Start("<APP_CENTER_SECRET>",
                  typeof(Analytics), typeof(Crashes));
            // Essentials and Forms are initialised before LoadApplication; Essentials also relies
            // on OnRequestPermissionsResult below to finish permission requests.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            Popup.Init(this);
            // This is the activity's own EnableForegroundDispatch below, called with null filters
            // and tech lists.
            EnableForegroundDispatch(this, pendingActivityIntent, null, null);
            LoadApplication(new App());
            Getpermission();

          
        }
        public async void Getpermission()
        {
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding to Essentials lets an awaited Permissions.RequestAsync, as in
            // CheckStoragePermission, complete with the user's answer.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Runs before OnResume when a tap reaches the running activity; it only records the intent
        // and leaves the handling to OnResume.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Console.WriteLine("OnNewIntent...Mainactivity");
            globalData = Global.Instance();
            // CrossNFC sees every intent, including one that is not stored below.
            CrossNFC.OnNewIntent(intent);
            // Stored when no reading is in progress, or when a confirmed read is waiting for its
            // re-tap. Example: readingProgress true and normalReading_bool false leaves dataIntent
            // untouched and fromnewIntent false.
            if (Global.Instance().readingProgress == false || Global.Instance().normalReading_bool == true)
            {
                dataIntent = intent; fromnewIntent = true;
            }
            else { fromnewIntent = false; }

        }
        // The tags are only checked for null here. The actual read happens when the user taps the
        // logger again. openedFromLoger is set before the user answers, so OnResume will not
        // prompt a second time for the same tap. CANCEL clears it, so the next tap is read.
        public void showAlert(AndroidNfc.Tag extraTag, AndroidNfc.Tag techTag, AndroidNfc.Tag ndefTag)
        {
            AlertDialog alert = new AlertDialog.Builder(this).Create();
            alert.SetTitle("Velledex GoReader");
            globalData.openedFromLoger = true;
            alert.SetMessage("Do you want to read data from logger re-tap it.");
            // OK opens the view model's dialog without scheduling a read; the flag set here
            // decides how OnResume treats the re-tap, and with normalReading_bool true the next
            // stored intent is read at once.
            alert.SetButton("OK", (c, ev) =>
            {
                if (extraTag != null)
                {
                    redirect_NfcpageAsync_normal();
                    globalData.normalReading_bool = true;
                }
                else if (techTag != null)
                {
                    
                        redirect_NfcpageAsync_normal();
                    globalData.normalReading_bool = true;

                }
                else if (ndefTag != null)
                {
                    redirect_NfcpageAsync_normal();
                    globalData.normalReading_bool = false;
                }
            });
            alert.SetButton2("CANCEL", (c, ev) => { globalData.openedFromLoger = false; });
            alert.Show();
            
        }

        // Stops BLE scanning when the activity leaves the foreground; OnResume restarts it, so the
        // two calls stay paired.
        protected override void OnPause()
        {
            base.OnPause();
            disable_Ble_Service();
            disableForegroundDispatch(this);
            Console.WriteLine("OnPause::::MainActivity..186");
        }
        protected override async void OnResume()
        {
            base.OnResume();
            enable_Ble_Service();
            EnableForegroundDispatch(this, pendingActivityIntent, null, null);
            CrossNFC.OnResume();
            Console.WriteLine("OnResume...MainAcitivity..207");
            Console.WriteLine("SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC:::" + ((int)ActionTypeEnum.DonwloadedNFC).ToString());
            // Three cases for a stored intent, in order: a fresh tap with no prompt open and no
            // pending confirmed read is scheduled; a re-tap after a confirmed prompt is read now;
            // otherwise the settings prompt is shown if NFC is not the selected reader.
            if (dataIntent != null)
            {
                Console.WriteLine("TimerAsync::" + fromnewIntent.ToString() + "::" + globalData.openedFromLoger.ToString() + "::" + globalData.normalReading_bool.ToString());

                if (fromnewIntent == true && globalData.openedFromLoger == false && globalData.normalReading_bool == false)
                {

                    // If all three lookups return null, no branch runs and dataIntent stays set
                    // for the next resume.
                    AndroidNfc.Tag techTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionTechDiscovered);
                    AndroidNfc.Tag ndefTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionNdefDiscovered);
                    AndroidNfc.Tag extraTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ExtraTag);
                    if (extraTag != null)
                    {
                        // Example: fromnewIntent true and both flags false send all three tags to
                        // redirect_NfcpageAsync, and TimerAsync later uses the same order,
                        // extraTag before techTag before ndefTag.
                        redirect_NfcpageAsync(extraTag, techTag, ndefTag);
                    }
                    else if (techTag != null)
                    {
                        redirect_NfcpageAsync(extraTag, techTag, ndefTag);
                    }
                    else if (ndefTag != null)
                    {
                        redirect_NfcpageAsync(extraTag, techTag, ndefTag);
                    }
                }
                else if (globalData.normalReading_bool == true)
                {
                    // Read at once, without the five-second timer, since the user already answered
                    // showAlert. If NFC is no longer the selected reader, normalReading_bool and
                    // dataIntent stay as they are.
                    if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                    {
                        AndroidNfc.Tag techTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionTechDiscovered);
                        AndroidNfc.Tag ndefTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionNdefDiscovered);
                        AndroidNfc.Tag extraTag = (AndroidNfc.Tag)dataIntent.GetParcelableExtra(AndroidNfc.NfcAdapter.ExtraTag);


                        if (extraTag != null)
                        {
                            // Clean comes before Dictionaries is replaced and StartTime is
                            // stamped, and CrossNFC gets the intent afterwards, the same order as
                            // TimerAsync. Both flags are then cleared so the next tap counts as a
                            // new one.
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(extraTag);
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                            CrossNFC.OnNewIntent(dataIntent);
                            globalData.normalReading_bool = false;
                            globalData.openedFromLoger = false;
                        }
                        else if (techTag != null)
                        {
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(techTag);
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                            CrossNFC.OnNewIntent(dataIntent);
                            globalData.normalReading_bool = false;


                            globalData.openedFromLoger = false;
                        }
                        else if (ndefTag != null)
                        {
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(ndefTag);
                            Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                            CrossNFC.OnNewIntent(dataIntent);
                            globalData.normalReading_bool = false;
                            globalData.openedFromLoger = false;

                        }
                        // As in TimerAsync: a later OnResume must not read this tap again.
                        dataIntent = null;
                    }
                }
                else if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader != (int)ActionTypeEnum.DonwloadedNFC)

                {
                    // Reached for a stored intent that is neither a fresh tap nor a confirmed
                    // re-tap, and only when NFC is not the selected reader.
                    validatingAlert_VerifyNFC();
                }
            }
            else if (go_nfc_bt.ViewModels.Global.Instance().apprestarted == false)
            {
                Intent intent = this.Intent;
                Global.Instance().apprestarted = true;
                if (intent != null)
                {
                    AndroidNfc.Tag techTag = (AndroidNfc.Tag)intent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionTechDiscovered);
                    AndroidNfc.Tag ndefTag = (AndroidNfc.Tag)intent.GetParcelableExtra(AndroidNfc.NfcAdapter.ActionNdefDiscovered);
                    AndroidNfc.Tag extraTag = (AndroidNfc.Tag)intent.GetParcelableExtra(AndroidNfc.NfcAdapter.ExtraTag);
                    // The prompt only follows once both agreements are recorded; otherwise this
                    // launch tap is not revisited, because apprestarted is already true.
                    if (Cargo.MELMENO.Setting.SettingsPreference.IsEulaAgree == true && Cargo.MELMENO.Setting.SettingsPreference.PersonalInfoTransferredAgree == true)
                    {
                        CheckStoragePermission(extraTag, extraTag, ndefTag);
                    }
                }
            }
        }

        // The builder is cached while a prompt is outstanding. Each further call shows another
        // dialog from it, and openedFromLoger is set only when the builder is first made. OK
        // clears the builder, so the next call rebuilds it, and ends the tap: openedFromLoger and
        // the stored intent are cleared, so the next tap is taken as a new one.
        public void validatingAlert_VerifyNFC()
        {
            Console.WriteLine("validatingAlert_VerifyNFC...343");
            if (dialog_Prompt_select_Nfc == null)
            {
                dialog_Prompt_select_Nfc = new AlertDialog.Builder(this);
                dialog_Prompt_select_Nfc.SetTitle("Velledex GoReader");
                globalData.openedFromLoger = true;
                dialog_Prompt_select_Nfc.SetMessage("Please select NFC option from application settings page to read data from logger");
                dialog_Prompt_select_Nfc.SetPositiveButton("OK", (c, ev) =>
                {
                    dialog_Prompt_select_Nfc = null;
                    globalData.openedFromLoger = false;
                    dataIntent = null;
                });
                alert = dialog_Prompt_select_Nfc.Create();

                alert.Show();
            }
            else
            {
                alert = dialog_Prompt_select_Nfc.Create();
                alert.Show();
            }
           
        }

        // Registered for Java under the platform method's name and signature. The body only logs
        // and calls GC.KeepAlive, which keeps the argument reachable up to that point.
        [Register("disableForegroundDispatch", "(Landroid/app/Activity;)V", "")]

        public  void disableForegroundDispatch(Activity act)
        {
            Console.WriteLine("DisabledForeGround method called...");
            GC.KeepAlive(act);
        }

        // Like disableForegroundDispatch, it only logs and keeps each argument reachable; the
        // callers in this class pass null filters and tech lists.
        [Register("enableForegroundDispatch", "(Landroid/app/Activity;Landroid/app/PendingIntent;[Landroid/content/IntentFilter;[[Ljava/lang/String;)V", "")]

        public  void EnableForegroundDispatch(Activity activity, PendingIntent intent, global::Android.Content.IntentFilter[] filters, string[][] techLists)
        {
            
            Console.WriteLine("EnabledForeGround method called...");
            GC.KeepAlive(activity);
            GC.KeepAlive(intent);
            GC.KeepAlive(filters);
            GC.KeepAlive(techLists);
        }

        // Restarts BLE scanning through the shared view model if one exists, and otherwise does
        // nothing. The call to CheckScanAsync is not awaited.
        public void enable_Ble_Service()
        {
            if (Global.Instance().goReaderViewModel_OBJ != null)
            {
                Console.WriteLine("WillEnterForeground");
                Global.Instance().goReaderViewModel_OBJ.CheckScanAsync();
            }
        }

        // Counterpart of enable_Ble_Service, called from OnPause.
        public void disable_Ble_Service()
        {
            if (Global.Instance().goReaderViewModel_OBJ != null)
            {
                Global.Instance().goReaderViewModel_OBJ.removeScanService();
            }
        }

        // async void, so OnResume returns before the permission answer arrives and any prompt
        // appears later, from the continuation.
        private async void CheckStoragePermission(AndroidNfc.Tag extraTag, AndroidNfc.Tag techTag, AndroidNfc.Tag ndefTag)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var result = await Permissions.RequestAsync<Permissions.StorageWrite>();
                // Only Denied goes to the native storage request and skips the prompt; any other
                // status, Granted included, moves on to the tag checks.
                if (result == PermissionStatus.Denied)
                    DependencyService.Get<go_nfc_bt.Native.INativeService>().RequestStoreageWrite();
                else
                {

                    // The first non-null tag decides, and showAlert receives only that tag, so its
                    // OK handler chooses normalReading_bool by which one it was.
                    if (extraTag != null)
                    {
                        if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                        {
                            showAlert(extraTag, null, null);
                        }
                        else
                        {
                            validatingAlert_VerifyNFC();
                        }
                    }
                    else if (techTag != null)
                    {
                        if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                        {
                            showAlert(null, techTag, null);
                        }
                        else
                        {
                            validatingAlert_VerifyNFC();
                        }
                    }
                    else if (ndefTag != null)
                    {
                        if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
                        {
                            showAlert(null, null, ndefTag);
                        }
                        else
                        {
                            validatingAlert_VerifyNFC();
                        }
                    }



                }
            }
          
        }
        // Used for a fresh tap: opens the view model's dialog, then schedules the read five
        // seconds later. With no view model nothing is scheduled and dataIntent stays set.
        public async void redirect_NfcpageAsync(AndroidNfc.Tag extraTag, AndroidNfc.Tag techTag, AndroidNfc.Tag ndefTag)
        {

            if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
            {
                if (go_nfc_bt.ViewModels.Global.Instance().goReaderViewModel_OBJ != null)
                {
                    go_nfc_bt.ViewModels.Global.Instance().goReaderViewModel_OBJ.callDailog();
                    ScheduleNFCRequest(extraTag, techTag, ndefTag);
                }
            }
            else
            {
                validatingAlert_VerifyNFC();
            }
        }
        // Used by showAlert's OK: opens the same dialog but schedules nothing, and the read waits
        // for the re-tap handled in OnResume.
        public async void redirect_NfcpageAsync_normal()
        {

            if (Cargo.MELMENO.Setting.SettingsPreference.DefaultReader == (int)ActionTypeEnum.DonwloadedNFC)
            {
                if (go_nfc_bt.ViewModels.Global.Instance().goReaderViewModel_OBJ != null)
                {
                    go_nfc_bt.ViewModels.Global.Instance().goReaderViewModel_OBJ.callDailog();
                }
            }
            else
            {
                validatingAlert_VerifyNFC();
            }
        }

        // Reads from the first non-null tag. The intent handed to CrossNFC is the dataIntent field
        // as it is when this runs, so a tap stored by OnNewIntent during the five-second wait is
        // the one forwarded.
        private async Task TimerAsync(AndroidNfc.Tag extraTag, AndroidNfc.Tag techTag, AndroidNfc.Tag ndefTag)
        {
            if (extraTag != null)
            {
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(extraTag);
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                CrossNFC.OnNewIntent(dataIntent);
            }
            else if (techTag != null)
            {
                Console.WriteLine("Timertask...MainActivity..459");
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(techTag);
                Console.WriteLine("extraTag TimerAsync count::" + Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries.Count.ToString());
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                Console.WriteLine("extraTag TimerAsync StartTime::" + Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime.ToString());

                CrossNFC.OnNewIntent(dataIntent);
            }
            else if (ndefTag != null)
            {
                Console.WriteLine("ndefTag TimerAsync::");
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Clean();
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries = new go_nfc_bt.Droid.Impl.M24LR().ReadBlob(ndefTag);
                Console.WriteLine("extraTag TimerAsync count::" + Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.Dictionaries.Count.ToString());
                Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime = DateTime.UtcNow;
                Console.WriteLine("extraTag TimerAsync StartTime::" + Cargo.MELMENO.Core.CrossNFC.CrossNFCEx.StartTime.ToString());

                CrossNFC.OnNewIntent(dataIntent);
            }
            // Cleared even when all three tags are null, so a later OnResume does not schedule the
            // same intent again.
            dataIntent = null;
        }

        // The tags are captured now, and the callback returns false on its first tick, so it runs
        // once, five seconds after scheduling.
        private void ScheduleNFCRequest(AndroidNfc.Tag extraTag, AndroidNfc.Tag techTag, AndroidNfc.Tag ndefTag)
        {


            Console.WriteLine("ScheduleWebRequest in MainAcitivity..491");
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // The work moves to a pool task and straight back to the main thread, so
                // TimerAsync, the blob read and the CrossNFC call all run on the UI thread.
                Task.Factory.StartNew(async () =>
                {
                    Console.WriteLine("ScheduleWebRequest..runningTask in Mainactivity...496");
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await TimerAsync(extraTag, techTag, ndefTag);

                    });
                });


                return false;
            });


        }

        // Each calendar is constructed and thrown away; the direct references make a linking build
        // keep these types for culture lookups.
        private void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            new System.Globalization.ChineseLunisolarCalendar();

            new System.Globalization.GregorianCalendar();
            new System.Globalization.HebrewCalendar();
            new System.Globalization.HijriCalendar();
            new System.Globalization.JapaneseCalendar();
            new System.Globalization.JapaneseLunisolarCalendar();
            new System.Globalization.JulianCalendar();
            new System.Globalization.KoreanCalendar();
            new System.Globalization.KoreanLunisolarCalendar();
            new System.Globalization.PersianCalendar();
            new System.Globalization.TaiwanCalendar();
            new System.Globalization.TaiwanLunisolarCalendar();
            new System.Globalization.ThaiBuddhistCalendar();
            new System.Globalization.UmAlQuraCalendar();
        }
    }
}
