/*
 * Code-behind for a content page whose XAML is compiled at build time and loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicatorPage : ContentPage
    {
        public LoadingIndicatorPage()
        {
            InitializeComponent();
        }
    }
}
