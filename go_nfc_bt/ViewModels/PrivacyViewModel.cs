/*
 * Sets the page title to the localized privacy notice text.
 */
namespace go_nfc_bt.ViewModels
{
    public class PrivacyViewModel : Cargo.MELMENO.Core.ViewModel.ViewModelBase
    {
        public PrivacyViewModel()
        {
            Title = Resx.Resources.Privacynotice;
        }
    }
}
