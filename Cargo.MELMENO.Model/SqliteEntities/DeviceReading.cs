/*
 * SQLite row for a single sample of a DeviceRead. It holds ambient temperature, probe temperature
 * and humidity as floats, a timestamp, ordering fields, three fail flags and a packet format code.
 * It has no computed members, so every property maps to a column.
 */
using System;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ValueConverters;
using SQLiteNetExtensions.Attributes;

namespace Cargo.MELMENO.Model.SqliteEntities
{
    public class DeviceReading : SqliteEntityBase
    {
        /// <summary>
        /// Many readings can share one DeviceReadId; SQLiteNetExtensions uses this attribute to
        /// relate them to their DeviceRead.
        /// </summary>
        [ForeignKey(typeof(DeviceRead))]
        public int DeviceReadId { get; set; }

        public float AmbientTemperature { get; set; }

        public float ProbeTemprature { get; set; }

        public float Humidity { get; set; }

        public DateTime TS { get; set; }

        public double Position { get; set; }

        public double TimeStampOrder { get; set; }
        public int PacketInnerOrder { get; set; }
        public double DateTimeInMillis { get; set; }

        public double TempFailFlag { get; set; }
        public double TempProbeFailFlag { get; set; }
        public double HumidityFailFlag { get; set; }
        public int packetFormatCode { get; set; }
    }
}
