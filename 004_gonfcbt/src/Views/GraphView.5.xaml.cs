using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfComboBox.XForms;
using go_nfc_bt.ViewModels;
using Cargo.MELMENO.DataAccess.Model;
using Syncfusion.Licensing;
using Cargo.MELMENO.Model.CsvMapping;
using Cargo.MELMENO.Model.ModelClass;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentPage
    {

    }
}
