/*
 * Xamarin.Forms content page whose constructor builds the page from its XAML markup.
 */
namespace go_nfc_bt
{
    public partial class MainPage : Xamarin.Forms.ContentPage
    {
        public const string MIME_TYPE = "application/com.velledexcargo.goreader";

        public MainPage()
        {
            // Loads the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
