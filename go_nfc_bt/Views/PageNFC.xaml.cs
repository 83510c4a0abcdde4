/*
 * Two ContentPage classes; PageNFC is not partial and defines its own empty InitializeComponent,
 * so its constructor loads no XAML content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class PageNFC : ContentPage
    {
        public PageNFC()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }
    }

    public partial class Page1 : ContentPage
    {

        /// <summary>
        /// Page1 has an empty constructor.
        /// </summary>
        public Page1()
        {
        }
    }
}
