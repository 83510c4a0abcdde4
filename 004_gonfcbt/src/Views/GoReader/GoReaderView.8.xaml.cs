using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.NFC;
using go_nfc_bt.Services;
using Rg.Plugins.Popup.Services;
using Cargo.MELMENO.Services;
using go_nfc_bt.Resx;
using MvvmHelpers;
using go_nfc_bt.ViewModels;
using Xamarin.Essentials;
using Cargo.MELMENO.Model.PostModels;

namespace go_nfc_bt.Views.GoReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoReaderView : ContentPage
    {
        /// <summary>
        /// Builds the page from its compiled XAML.
        /// </summary>
        public GoReaderView()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the XAML-built header frame already exists when
            // content is set.
            this.SetContent();
        }
    }
}
