using go_nfc_bt.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>Shows the site chosen on the sign-in page on return.</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as SettingsViewModel)?.Refresh();
        }
    }
}
