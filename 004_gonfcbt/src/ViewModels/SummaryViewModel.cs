using Cargo.MELMENO.Core.ViewModel;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The summary tab of the tabbed results page.
    /// </summary>
    public class SummaryViewModel : ViewModelBase
    {
    }
}
