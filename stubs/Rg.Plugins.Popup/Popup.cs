// Stand-in for Rg.Plugins.Popup (the package is not served here): the Android entry point and the
// main-thread hand-off the popup stack uses. There is no renderer; the host program prints the
// popup stack (PopupNavigation.Instance.PopupStack) and answers it.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Android.Content.Context context)
        {
        }
    }

    internal static class PopupThread
    {
        /// <summary>
        /// Runs the action at once on the main thread, otherwise queues it there through
        /// Device.BeginInvokeOnMainThread; the task ends when the action has run.
        /// </summary>
        public static Task RunAsync(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
