using Xamarin.Forms;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// The reader page's tab buttons (In range / Previously downloaded); a plain Button.
    /// </summary>
    public class CustomButton : Button
    {
    }
}
