using Cargo.MELMENO.Core.ViewModel;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// Results of one device read, shown as the summary, alert, graph and table tabs. Opened with
    /// the device (a SqliteEntities Device, or its int id) as navigation data.
    /// </summary>
    public class TabbedViewModel : ViewModelBase
    {
    }
}
