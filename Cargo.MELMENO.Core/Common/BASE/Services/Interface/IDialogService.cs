using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cargo.MELMENO.Core.Common.BASE.Services.Interface
{
    /// <summary>
    /// The dialogs a view model shows (ViewModelBase.DialogService). Every call may come from any
    /// thread.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>Shows the loading indicator; show and hide are not counted, the last call wins.</summary>
        void ShowLoading(string title);

        /// <summary>Hides the loading indicator; harmless when none is showing.</summary>
        void HideLoading();

        Task ShowAlertAsync(string title, string message, string okText);

        /// <summary>True when the okText button is pressed.</summary>
        Task<bool> ShowConfirmAsync(string title, string message, string okText, string cancelText);

        void ShowToast(string message, int durationMs = 3000);

        /// <summary>
        /// An action sheet of the options; returns the chosen option's text, or on dismissal the
        /// cancel text or null. An empty cancel text means no cancel button.
        /// </summary>
        Task<string> SelectActionAsync(string title, string cancel, IEnumerable<string> options);
    }
}
