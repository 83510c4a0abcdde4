using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
namespace go_nfc_bt.Views.GoReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoReaderView : ContentPage
    {
        public GoReaderView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        /// <summary>
        /// Clearing on leave means each return starts fresh from Reload.
        /// </summary>
        protected override void OnDisappearing()
        {
            (BindingContext as ViewModels.GoReaderViewModel).ViewModelClear();
            base.OnDisappearing();
        }
        /// <summary>
        /// Reloads on every appearance; BindingContext must already be a GoReaderViewModel here.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as ViewModels.GoReaderViewModel).Reload();
            base.OnAppearing();
        }
    }
}
