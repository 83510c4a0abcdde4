using System.Threading.Tasks;
using Xamarin.Essentials;

namespace go_nfc_bt.Interface
{
    /// <summary>
    /// The Bluetooth scan/connect runtime permission. The head implements it as a
    /// Permissions.BasePlatformPermission, whose RequestAsync fulfils this interface.
    /// </summary>
    public interface IBLEPermission
    {
        Task<PermissionStatus> RequestAsync();
    }
}
