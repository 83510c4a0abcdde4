using Cargo.MELMENO.Model;
using Rg.Plugins.Popup.Extensions;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphView : ContentPage
    {
    }
}
