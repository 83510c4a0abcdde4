/*
 * Exercises LocalDBService against its SQLite store: each database test clears history, seeds one
 * device with two reads and their readings, alerts and sensor values, then checks the queries and
 * deletes against that data. DeleteHistory runs first so rows left by earlier tests do not skew
 * the counts, such as the single-device checks. Separate classes check that LogService tolerates a
 * null text and that display properties shift stored times by SettingsPreference.UtcOffsetMinutes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services;
using Cargo.MELMENO.Setting;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    public class LocalDBServiceTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own service
        /// object. The stored rows it reaches are cleared by DeleteHistory at the start of a test.
        /// </summary>
        readonly LocalDBService db = new LocalDBService();

        /// <summary>
        /// Saves the device first so its generated Id can go on both reads, and saves each read
        /// before its children for the same reason. The reads are one day apart, so the second is
        /// the latest record. Each read gets two readings (3 and 9 degrees, five minutes apart),
        /// one high alert and one sensor value with those limits.
        /// </summary>
        async Task<(Device device, DeviceRead first, DeviceRead last)> SaveDeviceWithTwoReads(string serial)
        {
            var device = new Device { SerialNumber = serial, PartNumber = "P1", Type = (int)DeviceTypeEnum.NFC, CurrentTemp = 4.5 };
            await db.SaveAndUpdateAsync(device);
            var first = new DeviceRead { DeviceId = device.Id, SerialNumber = serial, RecordTS = new DateTime(2021, 3, 1, 10, 0, 0) };
            var last = new DeviceRead { DeviceId = device.Id, SerialNumber = serial, RecordTS = new DateTime(2021, 3, 2, 10, 0, 0) };
            await db.SaveAndUpdateAsync(first);
            await db.SaveAndUpdateAsync(last);
            foreach (var read in new[] { first, last })
            {
                await db.SaveAsync(new DeviceReading { DeviceReadId = read.Id, AmbientTemperature = 3f, TS = read.RecordTS.Value },
                                   new DeviceReading { DeviceReadId = read.Id, AmbientTemperature = 9f, TS = read.RecordTS.Value.AddMinutes(5) });
                await db.SaveAsync(new DeviceAlert { DeviceReadId = read.Id, IsHigh = true });
                await db.SaveAsync(new DeviceSensorValue { DeviceReadId = read.Id, MaximumTemp = 9, MinimumTemp = 3 });
            }
            return (device, first, last);
        }

        [Fact]
        public async Task SavesAReadWithItsDetailsAndQueriesIt()
        {
            await db.DeleteHistory();
            var (device, first, last) = await SaveDeviceWithTwoReads("S-100");

            // Saving fills in the auto-assigned key, and every later lookup depends on it.
            Assert.NotEqual(0, device.Id);
            Assert.Equal(4.5, (await db.QueryAsync<Device>(device.Id)).CurrentTemp);
            // A key that was never assigned gives null rather than throwing.
            Assert.Null(await db.QueryAsync<Device>(device.Id + 1000));
            Assert.Equal(2, (await db.QueryAsync<DeviceReading>(x => x.DeviceReadId == last.Id)).Count);
            Assert.Single(await db.Table<DeviceAlert>().Where(x => x.DeviceReadId == first.Id).ToListAsync());
            // The later RecordTS wins: last is saved second and stamped a day after first.
            Assert.Equal(last.Id, await db.GetTheLastRecordByDeviceId(device.Id));
            Assert.Equal(last.RecordTS, await db.GetLastRecordTSByDeviceId(device.Id));
            Assert.Equal(first.RecordTS, await db.GetPreviousRecordTSByDeviceId(device.Id));

            // A second SaveAndUpdateAsync on an object that already has an Id updates it in place,
            // so one device row remains and the flag persists.
            device.IsUpload = true;
            await db.SaveAndUpdateAsync(device);
            Assert.Single(await db.QueryAsync<Device>());
            Assert.True((await db.QueryAsync<Device>(device.Id)).IsUpload);
        }

        [Fact]
        public async Task AFirstLaunchSavesRightAfterTheServiceIsBuilt()
        {
            // The current value is kept so the finally block can restore it for the other tests.
            var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            try
            {
                // The save and the table creation race on the connection; a few first launches show it.
                for (var launch = 0; launch < 3; launch++)
                {
                    // Each launch points XDG_DATA_HOME at a new, empty folder. The service built
                    // next therefore starts without a database and must create its tables before
                    // the first save.
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cargo-first-" + Guid.NewGuid().ToString("N"))).FullName);
                    // The expected 1 is the row count of the single insert made straight after
                    // construction.
                    Assert.Equal(1, await new LocalDBService().SaveAsync(new DeviceSensorValue { DeviceReadId = 1 }));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
        }

        [Fact]
        public async Task DeletesByReadLastRecordDeviceSerialAndHistory()
        {
            await db.DeleteHistory();
            var (device, first, last) = await SaveDeviceWithTwoReads("S-200");

            // Removing the latest read also removes its readings. The first read then becomes the
            // last record, and no earlier timestamp remains.
            Assert.True(await db.DeleteTheLastRecordByDeviceId(device.Id));
            Assert.Equal(first.Id, await db.GetTheLastRecordByDeviceId(device.Id));
            Assert.Null(await db.GetPreviousRecordTSByDeviceId(device.Id));
            Assert.Empty(await db.QueryAsync<DeviceReading>(x => x.DeviceReadId == last.Id));

            // Deleting a read's details returns true even a second time, when nothing is left.
            // Afterwards the device has no reads but still exists, and deleting its last record
            // returns false.
            Assert.True(await db.DeleteDeviceDetailByReadId(first.Id));
            Assert.True(await db.DeleteDeviceDetailByReadId(first.Id));
            Assert.Null(await db.GetLastRecordTSByDeviceId(device.Id));
            Assert.Empty(await db.QueryAsync<DeviceSensorValue>());
            Assert.NotNull(await db.QueryAsync<Device>(device.Id));
            Assert.False(await db.DeleteTheLastRecordByDeviceId(device.Id));

            Assert.True(await db.DeleteAllByDeviceId(device.Id));
            Assert.Empty(await db.QueryAsync<Device>());

            var other = await SaveDeviceWithTwoReads("S-300");
            // A part number that does not match still returns true but deletes nothing. Serial,
            // part number and type together select the device, and its alerts go with it.
            Assert.True(await db.DeleteAllBySerialNumber("S-300", "P2", DeviceTypeEnum.NFC));
            Assert.Single(await db.QueryAsync<Device>());
            Assert.True(await db.DeleteAllBySerialNumber("S-300", "P1", DeviceTypeEnum.NFC));
            Assert.Empty(await db.QueryAsync<Device>());
            Assert.Empty(await db.QueryAsync<DeviceAlert>());

            await SaveDeviceWithTwoReads("S-400");
            // DeleteHistory clears the reads and their readings, and it reports success.
            Assert.True(await db.DeleteHistory());
            Assert.Empty(await db.QueryAsync<DeviceRead>());
            Assert.Empty(await db.QueryAsync<DeviceReading>());
        }
    }

    public class LogServiceTests
    {
        [Fact]
        public void ANullTextIsLogged() =>
            Assert.Null(Record.Exception(() => go_nfc_bt.LogService.Log<string>("UploadNfcData", "Failure ", "phone", null)));
    }

    public class SettingsAndDisplayTests
    {
        [Fact]
        public void TimesAreShownAtTheStoredOffset()
        {
            try
            {
                // 330 minutes turns the stored 10:00 into 15:30 in both the screen and CSV
                // formats; later, -300 turns 10:00 into 05:00.
                SettingsPreference.UtcOffsetMinutes = 330;
                var reading = new DeviceTemperature(1f, new DateTime(2021, 3, 1, 10, 0, 0), TemperatureTypeEnum.AmbientRange);
                Assert.Equal(new DateTime(2021, 3, 1, 15, 30, 0).ToString(PublicConst.TIME_FORMAT), reading.TS_Local);
                Assert.Equal(new DateTime(2021, 3, 1, 15, 30, 0).ToString(PublicConst.CSV_TIME_FORMAT), reading.CSV_TS_Local);
                // A device with no read shows an empty string, not a formatted default time.
                Assert.Equal("", new Device().LastReadTs_Local);
                SettingsPreference.UtcOffsetMinutes = -300;
                Assert.Equal(new DateTime(2021, 3, 1, 5, 0, 0).ToString(PublicConst.TIME_FORMAT),
                             new DeviceAlert { MinDateTime = new DateTime(2021, 3, 1, 10, 0, 0) }.MinDateTime_Local);
            }
            finally
            {
                // The offset is static, so it is reset to 0 even when an assertion fails, which
                // keeps other tests at UTC.
                SettingsPreference.UtcOffsetMinutes = 0;
            }
        }
    }
}
