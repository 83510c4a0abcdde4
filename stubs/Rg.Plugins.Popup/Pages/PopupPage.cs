// Stand-in for Rg.Plugins.Popup (the package is not served here): a content page shown over the
// current page through PopupNavigation, with its open/close animation description.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>How the popup comes in and goes out; there is no renderer to play it.</summary>
        public ScaleAnimation Animation { get; set; }

        /// <summary>
        /// A tap on the background outside the popup's content (the host sends it). The popup
        /// closes unless OnBackgroundClicked returns false.
        /// </summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
            {
                PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
