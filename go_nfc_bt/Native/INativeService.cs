namespace go_nfc_bt.Native
{
    /// <summary>
    /// Platform services of the head, obtained through DependencyService.
    /// </summary>
    public interface INativeService
    {
        void ScreenOrientationPortrait();
        void ScreenOrientationLandscape();
        void CloseApp();
        void OpenNFCSetting();
        void OpenBluetoothSetting();
        bool IsKeyguardLocked();
        bool CheckIsForeground();
        /// <summary>True on Android 12 and later, where Bluetooth scanning needs its own runtime permission.</summary>
        bool CheckAndroid12();
        void RequestStoreageWrite();
        void RequestLocation();
        void RegisterFirebase();
        /// <summary>Fills CrossNFCEx.deviceID, the reader id sent with uploads.</summary>
        void GetDeviceId();
        string GetOSVersion();
        string GetAppVersion();
    }
}
