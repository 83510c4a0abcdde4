/*
 * Code-behind for a Xamarin.Forms page defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceListView : ContentPage
    {
        public DeviceListView()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
