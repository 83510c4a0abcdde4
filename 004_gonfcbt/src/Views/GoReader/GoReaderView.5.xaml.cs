using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace go_nfc_bt.Views.GoReader
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GoReaderView : ContentPage
	{
	}
}
