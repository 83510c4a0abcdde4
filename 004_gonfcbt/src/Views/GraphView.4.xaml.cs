using go_nfc_bt.Model;
using go_nfc_bt.ViewModels;
using Syncfusion.SfChart.XForms;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentPage
    {
    }
}
