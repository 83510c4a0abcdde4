using Cargo.MELMENO.Core.ViewModel;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The settings page, opened from the reader page's settings button.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
    }
}
