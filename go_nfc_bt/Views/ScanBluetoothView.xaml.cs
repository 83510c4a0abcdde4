/*
 * Bluetooth scan popup that clears its view model's dispose flag and the static CrossNFCEx
 * disconnect flag each time it appears, and stays open on background taps.
 */
using Rg.Plugins.Popup.Pages;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using go_nfc_bt.ViewModels;
using Syncfusion.XForms.ProgressBar;
using Cargo.MELMENO.Core.CrossNFC;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ScanBluetoothView : PopupPage
    {
        public ScanBluetoothView()
        {
			InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // If BindingContext is unset or of another type, the cast gives null and the next line
            // throws.
            var viewModel = BindingContext as ScanBluetoothViewModel;
            viewModel.IsDispose = false;
            // Static, so this reset is shared state.
            CrossNFCEx.IsBTDisConnected = false;
            base.OnAppearing();
        }

        protected override bool OnBackgroundClicked()
        {
            // Prevent popup from closing when background is clicked
            return false;
        }
    }
}
