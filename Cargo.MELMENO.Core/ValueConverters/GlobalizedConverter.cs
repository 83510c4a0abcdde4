using System;
using Cargo.MELMENO.Setting;

namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>
    /// Stored times are UTC; they are shown at the UTC offset saved at first launch, in the saved
    /// time formats.
    /// </summary>
    public static class GlobalizedConverter
    {
        public static string TimeConvert(DateTime utc)
        {
            return utc.AddMinutes(SettingsPreference.UtcOffsetMinutes).ToString(SettingsPreference.TimeFormat);
        }

        public static string CSVTimeConvert(DateTime utc)
        {
            return utc.AddMinutes(SettingsPreference.UtcOffsetMinutes).ToString(SettingsPreference.CSVTimeFormat);
        }
    }
}
