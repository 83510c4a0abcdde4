/*
 * Forwards loading, alert, confirm, toast and action-sheet calls to the UserDialogs singleton.
 * This interface takes the title before the message, so AlertAsync and ConfirmAsync get the two in
 * swapped order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Cargo.MELMENO.Core.Common.BASE.Services.Interface;

namespace Cargo.MELMENO.Core.Services
{
    /// <summary>
    /// The dialog service over Acr.UserDialogs, which puts each dialog on the main thread itself.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void ShowLoading(string title)
        {
            UserDialogs.Instance.ShowLoading(title);
        }

        public void HideLoading()
        {
            UserDialogs.Instance.HideLoading();
        }

        public Task ShowAlertAsync(string title, string message, string okText)
        {
            return UserDialogs.Instance.AlertAsync(message, title, okText);
        }

        public Task<bool> ShowConfirmAsync(string title, string message, string okText, string cancelText)
        {
            return UserDialogs.Instance.ConfirmAsync(message, title, okText, cancelText);
        }

        public void ShowToast(string message, int durationMs = 3000)
        {
            // The duration is in milliseconds, so the default 3000 shows the toast for three
            // seconds.
            UserDialogs.Instance.Toast(message, TimeSpan.FromMilliseconds(durationMs));
        }

        public Task<string> SelectActionAsync(string title, string cancel, IEnumerable<string> options)
        {
            // An empty cancel text is passed as null, the destructive button is always null, and
            // the options are copied into an array once.
            return UserDialogs.Instance.ActionSheetAsync(title, string.IsNullOrEmpty(cancel) ? null : cancel, null, options.ToArray());
        }
    }
}
