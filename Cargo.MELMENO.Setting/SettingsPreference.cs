/*
 * Persists app settings through Xamarin.Essentials Preferences, with each static property reading
 * and writing its own key taken from nameof, so renaming a property changes its stored key and
 * leaves earlier values unreachable. Each getter returns a fixed fallback whenever its key has
 * never been written. TimeFormat and CSVTimeFormat take their fallbacks from PublicConst. The
 * class holds no fields of its own, so every get and set goes straight to platform storage.
 */
using System;
using Xamarin.Essentials;

namespace Cargo.MELMENO.Setting
{
    public static class SettingsPreference
    {
        public static bool IsEulaAgree
        {
            // Reads false until a value has been written.
            get => Preferences.Get(nameof(IsEulaAgree), false);
            set => Preferences.Set(nameof(IsEulaAgree), value);
        }

        public static bool PersonalInfoTransferredAgree
        {
            get => Preferences.Get(nameof(PersonalInfoTransferredAgree), false);
            set => Preferences.Set(nameof(PersonalInfoTransferredAgree), value);
        }

        public static bool IsCelsius
        {
            // Unlike the other flags, this one defaults to true when nothing is stored.
            get => Preferences.Get(nameof(IsCelsius), true);
            set => Preferences.Set(nameof(IsCelsius), value);
        }

        /// <summary>
        /// The key resolves to "IsUserLoggedIn", the same text as PublicConst.IsUserLoggedIn, so
        /// either can address this entry.
        /// </summary>
        public static bool IsUserLoggedIn
        {
            get => Preferences.Get(nameof(IsUserLoggedIn), false);
            set => Preferences.Set(nameof(IsUserLoggedIn), value);
        }


        public static string AuthToken
        {
            // An empty string comes back both when no token was ever stored and when an empty one
            // was written.
            get => Preferences.Get(nameof(AuthToken), "");
            set => Preferences.Set(nameof(AuthToken), value);
        }


        public static int SiteNumber
        {
            // Falls back to -99 when unset, which differs from the -1 fallbacks used by
            // SelectedSiteID and companyId.
            get => Preferences.Get(nameof(SiteNumber), -99);
            set => Preferences.Set(nameof(SiteNumber), value);
        }


        public static string TimeFormat
        {
            // The fallback pattern uses hh with tt, giving a 12-hour clock with an AM/PM
            // designator and seconds precision.
            get => Preferences.Get(nameof(TimeFormat), PublicConst.TIME_FORMAT);
            set => Preferences.Set(nameof(TimeFormat), value);
        }

        public static string CSVTimeFormat
        {
            // The fallback pattern puts the year first and stops at minutes, again in 12-hour form
            // with tt.
            get => Preferences.Get(nameof(CSVTimeFormat), PublicConst.CSV_TIME_FORMAT);
            set => Preferences.Set(nameof(CSVTimeFormat), value);
        }


        public static int LastAction
        {
            // Defaults to 1 when no action has been stored.
            get => Preferences.Get(nameof(LastAction), 1);
            set => Preferences.Set(nameof(LastAction), value);
        }


        public static bool ChinaNetwork
        {
            get => Preferences.Get(nameof(ChinaNetwork), false);
            set => Preferences.Set(nameof(ChinaNetwork), value);
        }

        public static string TimeZoneId
        {
            get => Preferences.Get(nameof(TimeZoneId), "");
            set => Preferences.Set(nameof(TimeZoneId), value);
        }


        public static string DisplayName
        {
            get => Preferences.Get(nameof(DisplayName), "");
            set => Preferences.Set(nameof(DisplayName), value);
        }

        public static string SelectedSite
        {
            get => Preferences.Get(nameof(SelectedSite), "");
            set => Preferences.Set(nameof(SelectedSite), value);
        }

        public static int SelectedSiteID
        {
            // Returns -1 when unset.
            get => Preferences.Get(nameof(SelectedSiteID), -1);
            set => Preferences.Set(nameof(SelectedSiteID), value);
        }

        public static string companyName
        {
            get => Preferences.Get(nameof(companyName), "");
            set => Preferences.Set(nameof(companyName), value);
        }

        public static int companyId
        {
            // Returns -1 when unset.
            get => Preferences.Get(nameof(companyId), -1);
            set => Preferences.Set(nameof(companyId), value);
        }

        public static string fullTimeZoneName
        {
            get => Preferences.Get(nameof(fullTimeZoneName), "");
            set => Preferences.Set(nameof(fullTimeZoneName), value);
        }

        public static double UtcOffsetMinutes
        {
            // The 0.0 fallback equals a zero offset, so an unset value cannot be told apart from a
            // stored offset of zero.
            get => Preferences.Get(nameof(UtcOffsetMinutes), 0.0);
            set => Preferences.Set(nameof(UtcOffsetMinutes), value);
        }


        public static int DefaultReader
        {
            // Defaults to 4 when nothing has been stored.
            get => Preferences.Get(nameof(DefaultReader), 4);
            set => Preferences.Set(nameof(DefaultReader), value);
        }

        public static bool AutoUpload
        {
            get => Preferences.Get(nameof(AutoUpload), false);
            set => Preferences.Set(nameof(AutoUpload), value);
        }

        public static DateTime LastPermissionTime
        {
            // new DateTime() equals DateTime.MinValue, which is what callers see before any time
            // has been saved.
            get => Preferences.Get(nameof(LastPermissionTime), new DateTime());
            set => Preferences.Set(nameof(LastPermissionTime), value);
        }

        public static bool LocationPermission
        {
            // The getter only reads the stored flag, so it reflects the last value written and not
            // a fresh query of the operating system.
            get => Preferences.Get(nameof(LocationPermission), false);
            set => Preferences.Set(nameof(LocationPermission), value);
        }

        public static string DeviceName
        {
            get => Preferences.Get(nameof(DeviceName), "");
            set => Preferences.Set(nameof(DeviceName), value);
        }

        public static string UserName
        {
            get => Preferences.Get(nameof(UserName), "");
            set => Preferences.Set(nameof(UserName), value);
        }

        public static bool StoragePermission
        {
            // Reads false until a value is written.
            get => Preferences.Get(nameof(StoragePermission), false);
            set => Preferences.Set(nameof(StoragePermission), value);
        }

        public static bool BLEPermission
        {
            // Reads false until a value is written.
            get => Preferences.Get(nameof(BLEPermission), false);
            set => Preferences.Set(nameof(BLEPermission), value);
        }

    }

}
