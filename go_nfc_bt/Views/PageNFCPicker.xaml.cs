/*
 * Declares NFCPICKER, a plain class whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace go_nfc_bt.Views
{
    public class NFCPICKER
    {
        public NFCPICKER()
        {
        }
    }
}
