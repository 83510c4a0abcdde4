/*
 * Persisted SQLite row for one logger, derived from SqliteEntityBase. It holds identity, shipment
 * and upload state, read counters, the current ambient, probe and humidity values, and raw data
 * fields. Members marked [Ignore] are not mapped to columns. They build display strings on each
 * read from the stored values, SettingsPreference.IsCelsius and the SqliteConstants no-data value.
 */
using System;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ValueConverters;
using Cargo.MELMENO.Setting;
using Newtonsoft.Json;
using SQLite;

namespace Cargo.MELMENO.Model.SqliteEntities
{
    public class Device : SqliteEntityBase
    {

        public string PartNumber { get; set; }
        public string ShipmentName { get; set; }
        public string SerialNumber { get; set; }
        public string BatteryPower { get; set; }
        public string ModelNumber { get; set; }
        public bool IsShipmentEdited { get; set; }
        public int Type { get; set; }
        public DateTime? LastReadTs { get; set; }
        public bool IsUpload { get; set; }
        public string UploadId { get; set; }
        public DateTime? ReleaseTimeStamp { get; set; }
        public int ReadCount { get; set; }
        public double ActualReadCount { get; set; }
        public double CurrentTemp { get; set; }
        public double CurrentProbe { get; set; }
        public double CurrentHumidity { get; set; }
        public int TripStatus { get; set; }
        public string Arr_RawData { get; set; }
        public int RawDataCount { get; set; }

        /// <summary>
        /// [JsonIgnore] leaves base64String out of Json.NET serialisation; without [Ignore], SQLite
        /// still maps it as a column.
        /// </summary>
        [JsonIgnore]
        public string base64String { get; set; }
        public int SchemeaInfo { get; set; }

        /// <summary>
        /// Returns an empty string when LastReadTs is null, otherwise the time formatted by
        /// GlobalizedConverter.TimeConvert.
        /// </summary>
        [Ignore]
        public string LastReadTs_Local
        {
            get
            {
                if (LastReadTs.HasValue)
                    return GlobalizedConverter.TimeConvert(LastReadTs.Value);
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// InRange is not stored, so it starts as false on every Device loaded from the database.
        /// </summary>
        [Ignore]
        public bool InRange { get; set; }
        /// <summary>
        /// CurrentTemp is treated as Celsius. The no-data value 8888 yields an empty string; any
        /// other value gets one decimal and a unit, e.g. 4.26 gives "4.3°C", or the
        /// TemperatureConvert result with "°F". The cast to float is there because the converter is
        /// called with a float.
        /// </summary>
        [Ignore]
        public string CurrentTemp_Format
        {
            get
            {
                string tempStr = "";
                if (CurrentTemp != SqliteConstants.noDataBogusValue)
                {
                    if (SettingsPreference.IsCelsius)
                        tempStr = CurrentTemp.ToString("0.0") + "°C";
                    else
                        tempStr = TemperatureConvert.CelsiusToFahrenheit((float)CurrentTemp).ToString("0.0") + "°F";
                }
                return tempStr;
            }
        }
        /// <summary>
        /// Same rules as CurrentTemp_Format, applied to CurrentProbe.
        /// </summary>
        [Ignore]
        public string CurrentProbe_Format
        {
            get 
            {
                string tempStr = "";
                if (CurrentProbe != SqliteConstants.noDataBogusValue)
                {
                    if (SettingsPreference.IsCelsius)
                        tempStr = CurrentProbe.ToString("0.0") + "°C";
                    else
                        tempStr = TemperatureConvert.CelsiusToFahrenheit((float)CurrentProbe).ToString("0.0") + "°F";
                }

                return tempStr;
            }
        }
        [Ignore]
        public string CurrentHumidity_Format
        {
            // Humidity is shown as a whole percent with no unit conversion, e.g. 62.7 gives "63%".
            get
            {
                if (CurrentTemp == SqliteConstants.noDataBogusValue)
                    return "";
                return CurrentHumidity.ToString("0") + "%";
            }
        }
        /// <summary>
        /// Same rounding as CurrentHumidity_Format, but without the percent sign.
        /// </summary>
        [Ignore]
        public string CurrentHumidity_WithOutDegree
        {
            get
            {
                if (CurrentTemp == SqliteConstants.noDataBogusValue)
                    return "";
                return CurrentHumidity.ToString("0");
            }
        }
    }
}
