using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanNFCView : PopupPage
    {
        public ScanNFCView()
        {
            InitializeComponent();
        }

        protected override bool OnBackgroundClicked()
        {
            // The popup closes through its X, which also ends the scan session.
            return false;
        }
    }
}
