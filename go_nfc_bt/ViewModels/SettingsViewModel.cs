/*
 * Backs the settings page by reading and writing SettingsPreference directly. Each selection
 * property's getter looks its current value up there and its setter stores the new value at once,
 * so no state is held besides the fixed choice lists. The constructor builds the reader choices
 * and a time zone list from the system zones at that moment. The commands open the sign-in or
 * terms pages, or delete history after a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.GoReader;
using Cargo.MELMENO.Model.Sensor;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Resx;
using Xamarin.Forms;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The settings page, opened from the reader page's settings button. Each choice is saved as
    /// it is made; the reader page applies them when it shows again (GoReaderViewModel.Reload).
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        readonly ILocalDBService _localDBSvc;

        public SettingsViewModel(ILocalDBService localDBSvc)
        {
            _localDBSvc = localDBSvc;
            Title = Resources.Settings;
            // The Ids are the ActionTypeEnum values that SettingsPreference.DefaultReader stores
            // and that SelectedReader matches on.
            ReaderList = new List<ReadComboBox>
            {
                new ReadComboBox { Id = (int)ActionTypeEnum.DownloadedBoth, Name = Resources.NFCAndBluetooth },
                new ReadComboBox { Id = (int)ActionTypeEnum.DonwloadedNFC, Name = Resources.NFC_ },
                new ReadComboBox { Id = (int)ActionTypeEnum.DonwloadedBT, Name = Resources.Bluetooth },
            };
            // Offsets are taken now (see ToTimezone), so a zone in daylight saving shows its
            // summer offset.
            TimezoneList = TimeZoneInfo.GetSystemTimeZones().Select(ToTimezone).ToList();
            // The zone saved at first launch stays a choice even when the system list lacks it.
            if (!string.IsNullOrEmpty(SettingsPreference.TimeZoneId) && !TimezoneList.Any(z => z.TimeZoneId == SettingsPreference.TimeZoneId))
            {
                // Put first in the list; SupportsDST is left at its default for this entry.
                TimezoneList.Insert(0, new Timezone
                {
                    TimeZoneId = SettingsPreference.TimeZoneId,
                    DisplayName = SettingsPreference.DisplayName,
                    UtcOffsetMinutes = SettingsPreference.UtcOffsetMinutes,
                    FullName = SettingsPreference.fullTimeZoneName
                });
            }
        }

        public List<ReadComboBox> ReaderList { get; }

        public List<string> UnitList { get; } = new List<string> { "°C", "°F" };

        public List<Timezone> TimezoneList { get; }

        public ReadComboBox SelectedReader
        {
            // Null when the stored id matches none of the three choices, which leaves the picker
            // empty.
            get { return ReaderList.FirstOrDefault(r => r.Id == SettingsPreference.DefaultReader); }
            set
            {
                // A null selection is ignored, so the stored reader stays.
                if (value == null) return;
                SettingsPreference.DefaultReader = value.Id;
                OnPropertyChanged();
            }
        }

        public bool AutoUpload
        {
            get { return SettingsPreference.AutoUpload; }
            set
            {
                SettingsPreference.AutoUpload = value;
                OnPropertyChanged();
            }
        }

        /// <summary>0 °C, 1 °F.</summary>
        public int SelectedUnitIndex
        {
            get { return SettingsPreference.IsCelsius ? 0 : 1; }
            set
            {
                // A picker with nothing selected reports -1, which keeps the stored unit.
                if (value < 0) return;
                // Index 0 stores Celsius and 1 stores Fahrenheit, matching the order of UnitList.
                SettingsPreference.IsCelsius = value == 0;
                OnPropertyChanged();
            }
        }

        /// <summary>Saves the zone as App does at first launch.</summary>
        public Timezone SelectedTimezone
        {
            // Matches on id only; the constructor puts the saved zone in the list whenever one is
            // saved.
            get { return TimezoneList.FirstOrDefault(z => z.TimeZoneId == SettingsPreference.TimeZoneId); }
            set
            {
                if (value == null) return;
                // All four values are stored together, so the offset, name and label always come
                // from the same zone.
                SettingsPreference.TimeZoneId = value.TimeZoneId;
                SettingsPreference.UtcOffsetMinutes = value.UtcOffsetMinutes;
                SettingsPreference.DisplayName = value.DisplayName;
                SettingsPreference.fullTimeZoneName = value.FullName;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Falls back to the select-a-site prompt text when no site is stored.
        /// </summary>
        public string SiteName => string.IsNullOrEmpty(SettingsPreference.SelectedSite) ? Resources.SelectaSite : SettingsPreference.SelectedSite;

        /// <summary>The site may have changed on the sign-in page.</summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(SiteName));
        }

        /// <summary>
        /// A new Command is made on every read of this property.
        /// </summary>
        public ICommand SiteCommand => new Command(async () =>
        {
            await NavigationService.NavigateToAsync<LoginViewModel>();
        });

        public ICommand TermsCommand => new Command(async () =>
        {
            // true is the navigation parameter given to the terms view model's InitializeAsync.
            await NavigationService.NavigateToAsync<TermsAndPrivacyViewModel>(true);
        });

        public ICommand DeleteHistoryCommand => new Command(async () =>
        {
            // Nothing is deleted unless the user confirms.
            if (await DialogService.ShowConfirmAsync(Resources.DeleteHistory, Resources.DeleteHistoryConfirm, Resources.DialogYes, Resources.DialogNo))
            {
                // A false result from DeleteHistory shows the generic error alert instead of the
                // toast.
                if (await _localDBSvc.DeleteHistory())
                {
                    DialogService.ShowToast(Resources.HistoryDeleted);
                }
                else
                {
                    await DialogService.ShowAlertAsync(Resources.ExceptionTitle, Resources.ExceptionMessage, Resources.DialogOk);
                }
            }
        });

        static Timezone ToTimezone(TimeZoneInfo zone)
        {
            // The offset is taken at the current UTC instant, so a zone one hour ahead gives 60
            // minutes and a label of DisplayName followed by (UTC 01:00:00), since TimeSpan prints
            // as hh:mm:ss.
            TimeSpan offset = zone.GetUtcOffset(DateTime.UtcNow);
            return new Timezone
            {
                TimeZoneId = zone.Id,
                DisplayName = zone.DisplayName,
                UtcOffsetMinutes = offset.TotalMinutes,
                SupportsDST = zone.SupportsDaylightSavingTime,
                FullName = zone.DisplayName + " (UTC " + offset + ")"
            };
        }
    }
}
