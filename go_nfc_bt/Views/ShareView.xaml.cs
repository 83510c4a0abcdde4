/*
 * Popup page whose constructor loads its XAML layout, then assigns a spreadsheet icon from a file
 * to one of its images.
 */
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ShareView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, since the ShareExcelImage field is only set
            // once the XAML has been loaded.
            ShareExcelImage.Source = ImageSource.FromFile("xlsx_icon.jpeg");
        }
    }
}
