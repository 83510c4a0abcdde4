/*
 * Loads a device, one of its reads and the first sensor-value row of that read from the local
 * database, and turns them into display strings. The trip duration and the sampling period both go
 * through DeviceDataCalculate's split of seconds into days, hours and minutes. The trip status
 * becomes an in-range or out-of-range text. InitializeAsync has to run before either command: the
 * share command passes on the device id it stores. The back command records the downloaded-list
 * action before it returns to the reader page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Impl.Bluetooth;
using go_nfc_bt.Resx;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using DeviceEntity = Cargo.MELMENO.Model.SqliteEntities.Device;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The summary tab of the tabbed results page: what the device, its read and the read's
    /// sensor values hold, per sensor. Opened with (deviceId, deviceReadId, serialNumber).
    /// </summary>
    public class SummaryViewModel : ViewModelBase
    {
        private readonly ILocalDBService _localDBSvc;
        /// <summary>
        /// Set only by InitializeAsync and read only by ShareImageCommand, so a share started
        /// before initialization passes 0.
        /// </summary>
        private int deviceID;
        private string _serialNumber, _duration, _samplingPeriod, _tripStatus;
        private DeviceEntity _device;
        private DeviceSensorValue _sensorValue;
        private bool _isBT;

        public SummaryViewModel(ILocalDBService localDBService)
        {
            _localDBSvc = localDBService;
        }

        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }
        public DeviceEntity Device { get => _device; set => SetProperty(ref _device, value); }
        public DeviceSensorValue SensorValue { get => _sensorValue; set => SetProperty(ref _sensorValue, value); }
        public string Duration { get => _duration; set => SetProperty(ref _duration, value); }
        public string SamplingPeriod { get => _samplingPeriod; set => SetProperty(ref _samplingPeriod, value); }
        public string TripStatus { get => _tripStatus; set => SetProperty(ref _tripStatus, value); }
        public bool IsBT { get => _isBT; set => SetProperty(ref _isBT, value); }

        /// <summary>
        /// navigationData must be a boxed (int, int, string) tuple; any other value makes the cast
        /// throw before anything is loaded.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            (int deviceId, int deviceReadId, string serialNumber) = ((int, int, string))navigationData;
            deviceID = deviceId;
            SerialNumber = serialNumber;
            Device = await _localDBSvc.QueryAsync<DeviceEntity>(deviceId);
            var read = await _localDBSvc.QueryAsync<DeviceRead>(deviceReadId);
            // Only the first sensor-value row of the read is used. With no row, SensorValue is
            // null, the duration falls back to the read's timestamps and the sampling period to
            // zero.
            SensorValue = (await _localDBSvc.QueryAsync<DeviceSensorValue>(x => x.DeviceReadId == deviceReadId)).FirstOrDefault();
            // A missing device leaves IsBT false.
            IsBT = Device?.Type == (int)DeviceTypeEnum.BT;

            // Bluetooth reads store the duration in days, hours and minutes; NFC reads only their
            // first and last sample times.
            var (days, hours, minutes, _) = SensorValue?.Days != null
                ? (SensorValue.Days, SensorValue.Hours, SensorValue.Minutes, "")
                : DeviceDataCalculate.SecondsToHoursMinutesSecondsCombine(((read?.EndTS - read?.StartTS) ?? TimeSpan.Zero).TotalSeconds);
            // With no read, or a read missing either timestamp, the subtraction gives null and the
            // duration is built from TimeSpan.Zero, so from zero seconds.
            Duration = DeviceDataCalculate.GetLocalizedTotalDuration(days, hours, minutes);
            // The sampling period is fed to the same seconds-based split as the duration. For
            // example, 90 would become 0 days, 0 hours, 1 minute, and the leftover seconds part is
            // discarded.
            var (periodDays, periodHours, periodMinutes, _) = DeviceDataCalculate.SecondsToHoursMinutesSecondsCombine(SensorValue?.SamplingPeriod ?? 0);
            SamplingPeriod = DeviceDataCalculate.GetLocalizedTotalDuration(periodDays, periodHours, periodMinutes);
            // Any trip status other than OutOfRange, including a missing device, shows as in
            // range.
            TripStatus = Device?.TripStatus == (int)TripStatusEnum.OutOfRange ? Resources.OutOfRange : Resources.InRange_;
        }

        /// <summary>
        /// A new Command is built on every get. The sender must be an ImageButton, or the cast
        /// throws. The button stays disabled while the popup opens so a second tap cannot start a
        /// second navigation, and nothing opens while any popup is already on the stack.
        /// </summary>
        public ICommand ShareImageCommand => new Command(async (sender) =>
        {
            var button = (ImageButton)sender;
            button.IsEnabled = false;
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                button.IsEnabled = true;
                return;
            }
            await NavigationService.NavigateToPopupAsync<ShareViewModel>(deviceID, true);
            button.IsEnabled = true;
        });

        public ICommand BackCommand => new Command(async () =>
        {
            // The action is stored before navigating, so it is already in place when the reader
            // page is reached.
            SettingsPreference.LastAction = (int)ActionTypeEnum.DownloadedList;
            await NavigationService.NavigateToAsync<GoReaderViewModel>();
        });
    }
}
