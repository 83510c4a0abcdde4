/*
 * PrivacyView is a content page whose constructor only loads its compiled XAML layout through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyView : ContentPage
    {
        public PrivacyView()
        {
            InitializeComponent();
        }
    }
}
