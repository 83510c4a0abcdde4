/*
 * Builds a page from its compiled XAML layout and hides its navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertView : ContentPage
    {
        public AlertView()
        {
            InitializeComponent();
            // Only has an effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
