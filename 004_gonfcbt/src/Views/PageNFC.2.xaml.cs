using Xamarin.Forms;

namespace go_nfc_bt.Views
{
    public partial class Page1 : ContentPage
    {

        public Page1()
        {
        }
    }
}
