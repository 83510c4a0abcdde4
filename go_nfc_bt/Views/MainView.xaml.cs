/*
 * Three page classes with compiled XAML: one MasterDetailPage and two ContentPages, each
 * constructor only calling InitializeComponent to build its layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : MasterDetailPage
    {
        public MainView()
        {
            // InitializeComponent comes from the matching XAML partial and must run before any
            // named element is used.
            InitializeComponent();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainViewDetail : ContentPage
    {
        public MainViewDetail()
        {
            InitializeComponent();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainViewMaster : ContentPage
    {
        public MainViewMaster()
        {
            InitializeComponent();
        }
    }
}
