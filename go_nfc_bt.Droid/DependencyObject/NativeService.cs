/*
 * Answers the app's platform queries for the Android head. CloseApp and CheckIsForeground go
 * through MainActivity.Instance, so they need the activity to have been created. GetDeviceId
 * stores its result in the shared CrossNFCEx state rather than returning it.
 */
using System;
using Cargo.MELMENO.Core.CrossNFC;
using go_nfc_bt.Native;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(go_nfc_bt.Droid.DependencyObject.NativeService))]
namespace go_nfc_bt.Droid.DependencyObject
{
    /// <summary>
    /// The head's platform services. Settings screens and permission prompts of the system are
    /// only named on the console; there is no system UI beside the app here.
    /// </summary>
    public class NativeService : INativeService
    {
        public void ScreenOrientationPortrait() => Console.WriteLine("[orientation] portrait");
        public void ScreenOrientationLandscape() => Console.WriteLine("[orientation] landscape");
        public void CloseApp() => MainActivity.Instance.Finish();
        public void OpenNFCSetting() => Console.WriteLine("[settings] NFC");
        public void OpenBluetoothSetting() => Console.WriteLine("[settings] Bluetooth");
        public bool IsKeyguardLocked() => false;
        /// <summary>
        /// True until the activity starts finishing, so a paused or backgrounded activity still
        /// counts as foreground.
        /// </summary>
        public bool CheckIsForeground() => !MainActivity.Instance.IsFinishing;
        /// <summary>
        /// BuildVersionCodes.S is API level 31, Android 12.
        /// </summary>
        public bool CheckAndroid12() => Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S;
        public void RequestStoreageWrite() => Console.WriteLine("[permission] storage write");
        public void RequestLocation() => Console.WriteLine("[permission] location");
        public void RegisterFirebase() { }
        /// <summary>
        /// Callers read CrossNFCEx.deviceID after this call.
        /// </summary>
        public void GetDeviceId() => CrossNFCEx.deviceID = Environment.MachineName;
        /// <summary>
        /// Gives the API level number, not the release name: "Android 31" on Android 12.
        /// </summary>
        public string GetOSVersion() => "Android " + (int)Android.OS.Build.VERSION.SdkInt;
        public string GetAppVersion() => VersionTracking.CurrentVersion;
    }
}
