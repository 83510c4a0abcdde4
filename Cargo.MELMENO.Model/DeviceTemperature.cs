/*
 * Holds one timestamped reading of a TemperatureTypeEnum kind and turns it into display values.
 * TempC is treated as Celsius. Temp converts it to Fahrenheit when SettingsPreference.IsCelsius is
 * false, except for humidity and the SqliteConstants no-data value. Temp_Format then formats Temp
 * with a unit or percent sign, or returns an empty string for that value. Nothing is cached, so
 * each read follows the current unit setting.
 */
using System;
using Cargo.MELMENO.Core.ValueConverters;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Setting;

namespace Cargo.MELMENO.Model
{
    public class DeviceTemperature
    {
        #region constructor

        public DeviceTemperature()
        {
        }

        /// <summary>
        /// Sets all three stored values; the parameterless constructor leaves TempC at 0 and
        /// TemperatureType at Temperature, its zero member.
        /// </summary>
        public DeviceTemperature(float tempC, DateTime ts, TemperatureTypeEnum temperatureTypeEnum)
        {
            TempC = tempC;
            TS = ts;
            TemperatureType = temperatureTypeEnum;
        }

        #endregion

        #region Properties

        public TemperatureTypeEnum TemperatureType { get; set; }
        public float TempC { get; set; }

        public float Temp
        {
            get
            {
                var tempConverted = TempC;

                if (!SettingsPreference.IsCelsius && TemperatureType != TemperatureTypeEnum.Humidity)
                {
                    // Returning the sentinel unconverted keeps it at 8888 in Fahrenheit mode, so
                    // Temp_Format can still recognise it.
                    if(TempC== SqliteConstants.noDataBogusValue){
                        return TempC;
                    }                 
                    tempConverted = TemperatureConvert.CelsiusToFahrenheit(TempC);
                }

                return tempConverted;
            }
        }

        public DateTime TS { get; set; }

        public string Temp_Format
        {
            get 
            {
                string returnStr = "";
                // Humidity is compared after rounding to a whole number: a Temp of 8888 gives
                // "8888" and then an empty string, while 45.6 gives "46%".
                if (TemperatureType == TemperatureTypeEnum.Humidity)
                {
                    returnStr = Temp.ToString("0");
                    if (returnStr == SqliteConstants.noDataBogusValue.ToString("0"))
                        returnStr = "";
                    else
                        returnStr += "%";
                    return returnStr;
                }

                // Other kinds get one decimal and the unit from the current setting: 8888 gives
                // "8888.0" and then an empty string, while 21.46 gives "21.5°C".
                returnStr = Temp.ToString("0.0");
                if (returnStr == SqliteConstants.noDataBogusValue.ToString("0.0"))
                    returnStr = "";
                else
                {
                    if (SettingsPreference.IsCelsius)
                        returnStr += "°C";
                    else
                        returnStr += "°F";
                }
                return returnStr;
            }
        }

        public string TS_Local
        {
            get { return GlobalizedConverter.TimeConvert(TS); }
        }

        public string CSV_TS_Local
        {
            get { return GlobalizedConverter.CSVTimeConvert(TS); }
        }

        #endregion
    }
    public class SqliteConstants
    {
        public SqliteConstants(){
        }
        /// <summary>
        /// The value that the formatters in this model compare against to detect a missing reading.
        /// </summary>
        public static float noDataBogusValue =8888;
    }
}
