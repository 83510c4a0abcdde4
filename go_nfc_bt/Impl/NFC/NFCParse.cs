using System;
using System.Linq;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;

namespace go_nfc_bt.Impl.NFC
{
    /// <summary>
    /// iOS reads: the label image comes as the payload of the tag's first NDEF record. A payload
    /// with samples is stored as a device with one read and its readings.
    /// </summary>
    public static class NFCParse
    {
        private static ILocalDBService mDb;

        public static Device Device_Data { get; private set; }

        public static void Init(ILocalDBService db)
        {
            mDb = db;
        }

        /// <summary>
        /// False when the payload holds no samples; Device_Data is then null.
        /// </summary>
        public static bool getDeviceInfoValue(byte[] ndefPayload)
        {
            Device_Data = null;
            var label = new NFCLable(ndefPayload, false);
            var readings = label.GetReadings();
            if (readings.Count == 0)
                return false;
            var device = new Device
            {
                SerialNumber = label.GetSerialNumber(),
                PartNumber = label.GetPartNumber(),
                ShipmentName = "",
                BatteryPower = "0",
                Type = (int)DeviceTypeEnum.NFC,
                LastReadTs = DateTime.UtcNow,
                ReadCount = 1,
                RawDataCount = readings.Count,
                ActualReadCount = readings.Count,
                base64String = Convert.ToBase64String(ndefPayload),
            };
            // Run off the caller's thread, so the database calls cannot wait on it.
            Task.Run(async () =>
            {
                await mDb.SaveAndUpdateAsync(device);
                var read = new DeviceRead
                {
                    DeviceId = device.Id,
                    SerialNumber = device.SerialNumber,
                    RecordTS = device.LastReadTs,
                    StartTS = label.Activation_Timestamp_Epoch_MS(),
                    EndTS = readings.Max(x => x.TS),
                };
                await mDb.SaveAndUpdateAsync(read);
                await mDb.SaveAsync(readings.Select(x => new DeviceReading { DeviceReadId = read.Id, AmbientTemperature = x.TempC, TS = x.TS }).ToArray());
            }).GetAwaiter().GetResult();
            Device_Data = device;
            return true;
        }
    }
}
