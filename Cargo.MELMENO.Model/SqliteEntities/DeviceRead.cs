/*
 * SQLite row for one read session of a Device, linked through DeviceId. It holds start, end and
 * record timestamps and copies of the serial number and shipment name. RecordTS_Local formats
 * RecordTS for display and returns an empty string when it is null.
 */
using System;
using Cargo.MELMENO.Core.Sqlite;
using Cargo.MELMENO.Core.ValueConverters;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Cargo.MELMENO.Model.SqliteEntities
{
    public class DeviceRead : SqliteEntityBase
    {
        [ForeignKey(typeof(Device))]
        public int DeviceId { get; set; }

        public DateTime? StartTS { get; set; }

        public DateTime? EndTS { get; set; }

        public DateTime? RecordTS { get; set; }

        public string SerialNumber { get; set; }

        public string ShipmentName { get; set; }

        [Ignore]
        public string RecordTS_Local
        {
            get {
                if (RecordTS.HasValue)
                {
                    // Writes the raw RecordTS to the console every time this property is read.
                    Console.WriteLine(RecordTS.Value);
                    return GlobalizedConverter.TimeConvert(RecordTS.Value);
                }
                else
                    return string.Empty;
            }
        }
    }

}
