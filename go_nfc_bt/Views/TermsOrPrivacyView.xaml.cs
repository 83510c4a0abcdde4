/*
 * Code-behind for a popup page whose layout comes from XAML.
 */
using Rg.Plugins.Popup.Pages;

namespace go_nfc_bt.Views
{
    public partial class TermsOrPrivacyView : PopupPage
    {
        public TermsOrPrivacyView()
        {
            // Loads the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
