using Xamarin.Forms;

namespace go_nfc_bt.Extension
{
    /// <summary>
    /// Colours the pages read through x:Static.
    /// </summary>
    public static class MyGlobals
    {
        /// <summary>
        /// Gunmetal grey of the graph page, the #404041 of its tooltip templates.
        /// </summary>
        public static Color uiGun = Color.FromRgb(64, 64, 65);
    }
}
