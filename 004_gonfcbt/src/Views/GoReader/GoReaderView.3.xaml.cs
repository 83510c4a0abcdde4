using go_nfc_bt.Controls.GoReader;
using go_nfc_bt.Services.Database;
using Plugin.NFC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views.GoReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoReaderView : ContentPage
    {
        public GoReaderView()
        {
            // Builds the XAML controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
