/*
 * Shows the alerts stored for one device reading and lets the user share it or go back.
 * InitializeAsync takes a (deviceId, device_read_id, serialNumber) tuple as navigation data and
 * keeps the device id and serial number. GetAlertData is called separately with a read id; it
 * reloads the Alerts collection from the local database and builds each alert's duration text. The
 * kept device id is passed to the share popup, and the back command records the last action before
 * returning to the reader view.
 */
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.GoReader;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using go_nfc_bt.Native;
using go_nfc_bt.Resx;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    public class AlertViewModel : ViewModelBase
    {
        private readonly ILocalDBService _localDBSvc;
        private string _serialNumber;
        /// <summary>
        /// GetAlertData clears and refills this collection in place, so anything bound to it sees
        /// the new alerts without a new collection being assigned.
        /// </summary>
        private ObservableCollection<OneAlert> _alerts = new ObservableCollection<OneAlert> { };
        public AlertViewModel(ILocalDBService localDBService)
        {
            _localDBSvc = localDBService;
        }
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                SetProperty(ref _serialNumber, value);
            }
        }
        public ObservableCollection<OneAlert> Alerts
        {
            get => _alerts;
            set
            {
                SetProperty(ref _alerts, value);
            }
        }
        /// <summary>
        /// Set in InitializeAsync and passed by ShareImageCommand as the share popup's navigation
        /// data; it stays 0 if initialization fails before this assignment.
        /// </summary>
        private int deviceID;
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                DialogService.ShowLoading("loading...");
                DependencyService.Get<INativeService>().ScreenOrientationPortrait();
                (int deviceId, int device_read_id, string serialNumber) = ((int, int, string))navigationData;
                deviceID = deviceId;
                SerialNumber = serialNumber;
            }
            catch (Exception ex)
            {
                await DialogService.ShowAlertAsync(Resources.ExceptionTitle, Resources.ExceptionMessage, Resources.DialogOk);
            }
            finally
            {
                // Runs whether or not the cast succeeded, so the loading indicator shown above is
                // always dismissed.
                DialogService.HideLoading();
            }
        }
        /// <summary>
        /// Clearing first keeps alerts from an earlier reading out of the list; IsBusy stays true
        /// until every matching DeviceAlert has been converted and added.
        /// </summary>
        public async void GetAlertData(int deviceReadId)
        {
            IsBusy = true;
            Alerts.Clear();
            var deviceAlerts = await _localDBSvc.QueryAsync<DeviceAlert>(p => p.DeviceReadId == deviceReadId);
            foreach (var item in deviceAlerts)
            {
                var alert = new OneAlert
                {
                    MaxDateTime_Local = item.MaxDateTime_Local,
                    MinDateTime_Local = item.MinDateTime_Local,
                    MaxDateTime = item.MaxDateTime,
                    MinDateTime = item.MinDateTime,
                    IconName = item.LowHighImage
                };
                // DueTime is filled only when both the max and min times are present; otherwise it
                // keeps OneAlert's own default.
                if (alert.MaxDateTime.HasValue)
                {
                    if (alert.MinDateTime.HasValue)
                    {
                        var max_timespan = new TimeSpan(alert.MaxDateTime.Value.Ticks);
                        var min_timespan = new TimeSpan(alert.MinDateTime.Value.Ticks);
                        // Duration() makes the gap positive whichever time is later, and only
                        // days, hours and minutes are used, with zero parts left out. Example: a
                        // gap of 2 days 1 hour 30 minutes gives "2 {Day}1 {Hour} 30{Minute} ", and
                        // a gap under a minute gives an empty string.
                        var difference = max_timespan.Subtract(min_timespan).Duration();
                        var days = difference.Days != 0 ? $"{difference.Days} {Resources.Day}" : "";
                        var hours = difference.Hours != 0 ? $"{difference.Hours} {Resources.Hour} " : "";
                        var minutes = difference.Minutes != 0 ? $"{difference.Minutes}{Resources.Minute} " : "";
                        alert.DueTime = $"{days}{hours}{minutes}";
                    }
                }
                Alerts.Add(alert);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Each access builds a new Command, and the CommandParameter must be an ImageButton. The
        /// button is disabled while the popup opens, and if any popup is already on the popup stack
        /// the tap is ignored, so a second share popup is never stacked on top.
        /// </summary>
        public ICommand ShareImageCommand => new Command(async (sender) =>
        {
            var button = (ImageButton)sender;
            button.IsEnabled = false;
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
            {
                button.IsEnabled = true;
                return;
            }
            await NavigationService.NavigateToPopupAsync<ShareViewModel>(deviceID, true);
            button.IsEnabled = true;
        });

        public ICommand BackCommand => new Command(async () =>
        {
            // DownloadedList is saved as the last action in the settings preferences before
            // navigating back to the reader view model.
            Cargo.MELMENO.Setting.SettingsPreference.LastAction = (int)Cargo.MELMENO.Model.Enum.ActionTypeEnum.DownloadedList;
            await NavigationService.NavigateToAsync<GoReaderViewModel>();
        });
    }
}
