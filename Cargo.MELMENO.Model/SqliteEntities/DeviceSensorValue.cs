/*
 * Stores a summary row linked to a DeviceRead. It holds an active timestamp; ambient, probe and
 * humidity values; maximum, minimum and average for each channel; MKT; ambient range limits; a
 * sampling period; and duration strings. Temperatures are treated as Celsius. The [Ignore]
 * getters, which SQLite does not map, rebuild display strings on every read using
 * SettingsPreference.IsCelsius. They return an empty string for null and otherwise one decimal,
 * with or without a unit suffix. Humidity getters round to a whole percent instead.
 */
using System;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ValueConverters;
using Cargo.MELMENO.Setting;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Cargo.MELMENO.Model.SqliteEntities
{

    public class DeviceSensorValue : SqliteEntityBase
    {
        /// <summary>
        /// SQLiteNetExtensions uses this attribute to relate the summary row to its DeviceRead.
        /// </summary>
        [ForeignKey(typeof(DeviceRead))]
        public int DeviceReadId { get; set; }

        /// <summary>
        /// Nullable; ActiveTS_Local turns null into an empty string.
        /// </summary>
        public DateTime? ActiveTS { get; set; }

        /// <summary>
        /// Besides null, this may hold the SqliteConstants no-data value; both probe-reading
        /// getters render either case as an empty string.
        /// </summary>
        public double? ProbeTemprature { get; set; }

        public double? Humidity { get; set; }

        public double? Temprature { get; set; }

        /// <summary>
        /// Maximum, minimum and average ambient values are treated as Celsius by their getters, and
        /// only null counts as missing for them.
        /// </summary>
        public double? MaximumTemp { get; set; }

        public double? MinimumTemp { get; set; }

        public double? AverageTemp { get; set; }
        public double? MKT { get; set; }
        /// <summary>
        /// Ambient range limits, converted for display exactly like the measured temperatures.
        /// </summary>
        public double? LowAmbientRange { get; set; }
        public double? HightAmbientRange { get; set; }
        /// <summary>
        /// Kept as stored; no getter in this class converts or formats SamplingPeriod.
        /// </summary>
        public int SamplingPeriod { get; set; }
        /// <summary>
        /// Duration parts are stored as ready-made strings; nothing in this class derives them from
        /// ActiveTS or SamplingPeriod.
        /// </summary>
        public String TotalDuration { get; set; }
        public String Days { get; set; }
        public String Hours { get; set; }
        public String Minutes { get; set; }
        /// <summary>
        /// Probe statistics have only format getters, without the unit-free variants that the
        /// ambient statistics have.
        /// </summary>
        public double? MaximumProbe { get; set; }
        public double? MinimumProbe { get; set; }
        public double? AverageProbe { get; set; }
        /// <summary>
        /// Humidity statistics are shown as whole percentages and are never affected by the unit
        /// setting.
        /// </summary>
        public double? MaximumHumidity { get; set; }
        public double? MinimumHumidity { get; set; }
        public double? AverageHumidityt { get; set; }

        /// <summary>
        /// to check the temperature valuee is for celcius or fehrenhite and accordignly send the value
        /// </summary>

        [Ignore]
        public string MaximumTemp_Format
        {
            // Null gives an empty string. Otherwise the value gets one decimal and a unit, e.g.
            // 25.04 gives "25.0°C", or in Fahrenheit mode the TemperatureConvert result with "°F".
            // The double is cast to float because the converter is called with a float.
            get
            {
                string returnStr = "";
                if (!MaximumTemp.HasValue)
                    return "";

                // The unit is read on every get, so switching SettingsPreference.IsCelsius changes
                // the output without touching the stored Celsius value.
                if (SettingsPreference.IsCelsius)
                    returnStr = MaximumTemp.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MaximumTemp.Value).ToString("0.0") + "°F";

                return returnStr;
            }
        }

        /// <summary>
        /// Same value and rounding as MaximumTemp_Format but without the unit, e.g. 25.04 gives
        /// "25.0", so a caller must take the unit from SettingsPreference.IsCelsius itself.
        /// </summary>
        [Ignore]
        public string MaximumTemp_WithoutDegree
        {
            get
            {
                string returnStr = "";
                if (!MaximumTemp.HasValue)
                    return "";

                if (SettingsPreference.IsCelsius)
                    returnStr = MaximumTemp.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MaximumTemp.Value).ToString("0.0");

                return returnStr;
            }
        }

        /// <summary>
        /// Same pattern as MaximumTemp_Format applied to MinimumTemp, e.g. -18.36 gives "-18.4°C".
        /// </summary>
        [Ignore]
        public string MinimumTemp_Format
        {
            get
            {
                string returnStr = "";
                if (!MinimumTemp.HasValue)
                    return "";

                if (SettingsPreference.IsCelsius)
                    returnStr = MinimumTemp.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MinimumTemp.Value).ToString("0.0") + "°F";

                return returnStr;
            }
        }
        /// <summary>
        /// Unit-free form of MinimumTemp_Format, with the same null handling and rounding.
        /// </summary>
        [Ignore]
        public string MinimumTemp_Without_Degree
        {
            get
            {
                string returnStr = "";
                if (!MinimumTemp.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = MinimumTemp.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MinimumTemp.Value).ToString("0.0");

                return returnStr;
            }
        }
        /// <summary>
        /// Formats AverageTemp like the other ambient statistics; null gives an empty string.
        /// </summary>
        [Ignore]
        public string AverageTemp_Format
        {
            get
            {
                string returnStr = "";
                if (!AverageTemp.HasValue)
                    return "";

                if (SettingsPreference.IsCelsius)
                    returnStr = AverageTemp.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)AverageTemp.Value).ToString("0.0") + "°F";

                return returnStr;
            }
        }

        /// <summary>
        /// Unit-free form of AverageTemp_Format.
        /// </summary>
        [Ignore]
        public string AverageTemp_WithoutDegree
        {
            get
            {
                string returnStr = "";
                if (!AverageTemp.HasValue)
                    return "";

                if (SettingsPreference.IsCelsius)
                    returnStr = AverageTemp.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)AverageTemp.Value).ToString("0.0");

                return returnStr;
            }
        }

        /// <summary>
        /// MKT is converted and formatted like the other temperatures, so it follows the Celsius or
        /// Fahrenheit setting.
        /// </summary>
        [Ignore]
        public string MKT_Format
        {
            get
            {
                string returnStr = "";
                if (!MKT.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = MKT.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MKT.Value).ToString("0.0") + "°F";

                return returnStr;
            }
        }


        /// <summary>
        /// Unit-free form of MKT_Format.
        /// </summary>
        [Ignore]
        public string MKT_Without_Degree
        {
            get
            {
                string returnStr = "";
                if (!MKT.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = MKT.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MKT.Value).ToString("0.0");
                return returnStr;
            }
        }

        /// <summary>
        /// Formats ActiveTS through GlobalizedConverter.TimeConvert; null gives an empty string.
        /// </summary>
        [Ignore]
        public string ActiveTS_Local
        {
            get
            {
                if (ActiveTS.HasValue)
                    return GlobalizedConverter.TimeConvert(ActiveTS.Value);
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Three outcomes: null returns at once, the no-data value 8888 skips the inner block and
        /// leaves returnStr empty, and any other value gets one decimal and a unit, e.g. 18.26
        /// gives "18.3°C".
        /// </summary>
        [Ignore]
        public string ProbeTemprature_Format
        {
            get
            {
                string returnStr = "";
                if (ProbeTemprature == null)
                {
                    return "";
                }
                else 
                {
                    // The nullable double is compared with the float sentinel after widening; 8888
                    // is exactly representable, so a stored 8888 matches.
                    if(ProbeTemprature != SqliteConstants.noDataBogusValue){
                        if (SettingsPreference.IsCelsius)
                            returnStr = ProbeTemprature.Value.ToString("0.0") + "°C";
                        else
                            returnStr = TemperatureConvert.CelsiusToFahrenheit((float)ProbeTemprature.Value).ToString("0.0") + "°F";
                    }
                }

                return returnStr;
            }
        }
        /// <summary>
        /// Same null and no-data handling as ProbeTemprature_Format, but returns the number without
        /// a unit.
        /// </summary>
        [Ignore]
        public string ProbeTemprature_Without_Degree
        {
            get
            {
                string returnStr = "";
                if (ProbeTemprature == null)
                {
                    return "";
                }
                else 
                {
                    if(ProbeTemprature != SqliteConstants.noDataBogusValue){
                        if (SettingsPreference.IsCelsius)
                            returnStr = ProbeTemprature.Value.ToString("0.0");
                        else
                            returnStr = TemperatureConvert.CelsiusToFahrenheit((float)ProbeTemprature.Value).ToString("0.0");
                    }
                }
                return returnStr;
            }
        }

        /// <summary>
        /// Lower ambient limit shown with its unit; null gives an empty string.
        /// </summary>
        [Ignore]
        public string LowAmbientRange_Format
        {
            get
            {
                string returnStr = "";
                if (!LowAmbientRange.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = LowAmbientRange.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)LowAmbientRange.Value).ToString("0.0") + "°F";
                return returnStr;
            }
        }
        /// <summary>
        /// Unit-free form of LowAmbientRange_Format.
        /// </summary>
        [Ignore]
        public string LowAmbientRange_WithOutDegree 
        {
            get
            {
                string returnStr = "";
                if (!LowAmbientRange.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = LowAmbientRange.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)LowAmbientRange.Value).ToString("0.0");
                return returnStr;
            }
        }

        /// <summary>
        /// Upper ambient limit, formatted the same way as LowAmbientRange_Format.
        /// </summary>
        [Ignore]
        public string HightAmbientRange_Format
        {
            get
            {
                string returnStr = "";
                if (!HightAmbientRange.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = HightAmbientRange.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)HightAmbientRange.Value).ToString("0.0") + "°F";
                return returnStr;
            }
        }
        /// <summary>
        /// Unit-free form of HightAmbientRange_Format.
        /// </summary>
        [Ignore]
        public string HightAmbientRange_WithOutDegree
        {
            get
            {
                string returnStr = "";
                if (!HightAmbientRange.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = HightAmbientRange.Value.ToString("0.0");
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)HightAmbientRange.Value).ToString("0.0");
                return returnStr;
            }
        }
        /// <summary>
        /// Probe maximum, formatted like MaximumTemp_Format; unlike ProbeTemprature_Format, it
        /// checks only for null and not for the no-data value.
        /// </summary>
        [Ignore]
        public string MaximumProbe_Format
        {
            get
            {
                string returnStr = "";
                if (!MaximumProbe.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = MaximumProbe.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MaximumProbe.Value).ToString("0.0") + "°F";
                return returnStr;
            }
        }
        /// <summary>
        /// Probe minimum, with the same null check and formatting as MaximumProbe_Format.
        /// </summary>
        [Ignore]
        public string MinimumProbe_Format
        {
            get
            {
                string returnStr = "";
                if (!MinimumProbe.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = MinimumProbe.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)MinimumProbe.Value).ToString("0.0") + "°F";
                return returnStr;
            }
        }
        /// <summary>
        /// Probe average, following the same rules as the other probe statistics.
        /// </summary>
        [Ignore]
        public string AverageProbe_Format
        {
            get
            {
                string returnStr = "";
                if (!AverageProbe.HasValue)
                    return "";
                if (SettingsPreference.IsCelsius)
                    returnStr = AverageProbe.Value.ToString("0.0") + "°C";
                else
                    returnStr = TemperatureConvert.CelsiusToFahrenheit((float)AverageProbe.Value).ToString("0.0") + "°F";
                return returnStr;
            }
        }
        /// <summary>
        /// Humidity uses format "0" and a percent sign with no unit conversion, e.g. 47.8 gives
        /// "48%"; null gives an empty string.
        /// </summary>
        [Ignore]
        public string MaximumHumidity_Format
        {
            get
            {
                string returnStr = "";
                if (!MaximumHumidity.HasValue)
                    return "";
                returnStr = MaximumHumidity.Value.ToString("0") + "%";
                return returnStr;
            }
        }
        /// <summary>
        /// Same rounding and null handling as MaximumHumidity_Format, applied to MinimumHumidity.
        /// </summary>
        [Ignore]
        public string MinimumHumididty_Format
        {
            get
            {
                string returnStr = "";
                if (!MinimumHumidity.HasValue)
                    return "";
                returnStr = MinimumHumidity.Value.ToString("0") + "%";
                return returnStr;
            }
        }
        /// <summary>
        /// Reads AverageHumidityt, the stored average, and formats it as a whole percent.
        /// </summary>
        [Ignore]
        public string AverageHumidity_Format
        {
            get
            {
                string returnStr = "";
                if (!AverageHumidityt.HasValue)
                    return "";
                returnStr = AverageHumidityt.Value.ToString("0") + "%";
                return returnStr;
            }
        }


    }

}
