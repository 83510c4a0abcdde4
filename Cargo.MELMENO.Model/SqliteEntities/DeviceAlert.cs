/*
 * SQLite row for one alert interval belonging to a DeviceRead: start and end times, an IsHigh
 * flag, an image name and a preformatted duration string. The two [Ignore] properties turn the
 * nullable times into display strings and return an empty string when a time is missing.
 */
using System;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ValueConverters;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Cargo.MELMENO.Model.SqliteEntities
{
    public class DeviceAlert : SqliteEntityBase
    {
        /// <summary>
        /// SQLiteNetExtensions uses this attribute to relate the alert to its DeviceRead row.
        /// </summary>
        [ForeignKey(typeof(DeviceRead))]
        public int DeviceReadId { get; set; }
        
        public DateTime? MinDateTime { get; set; }
        
        public DateTime? MaxDateTime { get;set; }
        
        public bool IsHigh { get; set; }
        
        public string LowHighImage { get; set; }
        public string TotalTimeDuration { get; set; }

        [Ignore]
        public string MinDateTime_Local
        {
            get
            {
                if (MinDateTime.HasValue)
                    return GlobalizedConverter.TimeConvert(MinDateTime.Value);
                else
                    return string.Empty;
            }
        }

        [Ignore]
        public string MaxDateTime_Local
        {
            get
            {
                if (MaxDateTime.HasValue)
                    return GlobalizedConverter.TimeConvert(MaxDateTime.Value);
                else
                    return string.Empty;
            }
        }
    }
}
