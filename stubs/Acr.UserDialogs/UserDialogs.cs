// Stand-in for Acr.UserDialogs (the package is not served here). Alerts, confirms and action
// sheets go through the Forms page dialogs of Application.Current.MainPage on the main thread, so
// the host program shows and answers them as the Android platform would; the loading indicator
// and toasts print their text.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons);

        void ShowLoading(string title = null);

        void HideLoading();

        void Toast(string message, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImpl();

        public static void Init(Android.App.Activity activity)
        {
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        private const string DefaultOkText = "Ok";
        private const string DefaultCancelText = "Cancel";

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return OnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, string.IsNullOrEmpty(okText) ? DefaultOkText : okText);
                return true;
            });
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return OnMainThread(() => Application.Current.MainPage.DisplayAlert(title, message,
                string.IsNullOrEmpty(okText) ? DefaultOkText : okText,
                string.IsNullOrEmpty(cancelText) ? DefaultCancelText : cancelText));
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            return OnMainThread(() => Application.Current.MainPage.DisplayActionSheet(title, cancel, destructive, buttons));
        }

        /// <summary>The text of the loading indicator on screen, null when none is showing.</summary>
        public string LoadingText { get; private set; }

        public void ShowLoading(string title = null)
        {
            LoadingText = title ?? "";
            Console.WriteLine("[loading] " + title);
        }

        /// <summary>The last call wins; hiding when nothing shows does nothing.</summary>
        public void HideLoading()
        {
            if (LoadingText != null)
            {
                LoadingText = null;
                Console.WriteLine("[loading hidden]");
            }
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            Console.WriteLine("[toast] " + message);
        }

        private static Task<T> OnMainThread<T>(Func<Task<T>> show)
        {
            var result = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    result.SetResult(await show());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }
    }
}
