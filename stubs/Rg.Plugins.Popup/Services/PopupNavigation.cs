// Stand-in for Rg.Plugins.Popup (the package is not served here): the process-wide popup stack.
// A pushed page is parented to the application (so its resources and theme resolve), appears, and
// stays on the stack until popped or removed, when it disappears. The page below is not touched.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        /// <summary>The older static form: pops the top popup.</summary>
        public static Task PopAsync(bool animate = true)
        {
            return Instance.PopAsync(animate);
        }
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToArray();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return PopupThread.RunAsync(() =>
            {
                lock (stack)
                {
                    stack.Add(page);
                }
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return PopupThread.RunAsync(() =>
            {
                PopupPage top = null;
                lock (stack)
                {
                    if (stack.Count > 0)
                    {
                        top = stack[stack.Count - 1];
                    }
                }
                if (top != null)
                {
                    Remove(top);
                }
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return PopupThread.RunAsync(() =>
            {
                IReadOnlyList<PopupPage> pages = PopupStack;
                for (int i = pages.Count - 1; i >= 0; i--)
                {
                    Remove(pages[i]);
                }
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return PopupThread.RunAsync(() => Remove(page));
        }

        private void Remove(PopupPage page)
        {
            lock (stack)
            {
                if (!stack.Remove(page))
                {
                    return;
                }
            }
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}
