using go_nfc_bt.Interface;
using Xamarin.Essentials;

namespace go_nfc_bt.Droid.DependencyObject
{
    /// <summary>
    /// The Bluetooth runtime permissions of Android 12 (scan and connect), asked as one.
    /// </summary>
    public class BLEPermission : Permissions.BasePlatformPermission, IBLEPermission
    {
    }
}
