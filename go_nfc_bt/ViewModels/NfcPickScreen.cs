/*
 * Creating this view model at once asks the user to confirm, and a yes opens the NFC scan popup.
 */
using System;
using Cargo.MELMENO.Core.ViewModel;

namespace go_nfc_bt.ViewModels
{
    public class NfcPickScreen : ViewModelBase
    {
        public NfcPickScreen()
        {
            callDailog();
        }

        /// <summary>
        /// Being async void, the constructor returns without waiting for the dialog.
        /// </summary>
        public async void callDailog()
        {
            if (await DialogService.ShowConfirmAsync("Velledex GoReader", "Do you want to read data from logger re-tap it.", Resx.Resources.Ok, Resx.Resources.Cancel))
            {
                await NavigationService.NavigateToPopupAsync<ScanNFCViewModel>(true);
            }
        }
    }
}
