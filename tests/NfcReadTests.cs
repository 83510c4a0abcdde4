/*
 * Drives the NFC read path in two ways. One is through a Phone object that runs scripted commands
 * against the app and leaves behind its preferences, SQLite database and screen text; the other is
 * directly through the reader and the label decoder. Label builds a byte image of a logger's
 * memory, TagFile writes it where the phone's nfc command can load it, Screens splits the phone's
 * transcript per command, and Db opens the database the app wrote. The shared
 * OversightServerFixture receives uploads, which the upload tests read back from its ReadsFolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.Nfc;
using Cargo.MELMENO.Model.SqliteEntities;
using go_nfc_bt.Droid.Impl;
using go_nfc_bt.Impl.NFC;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// NFC reads of label images made here: through MainActivity and the view models as the host
    /// runs them, and the decoding rules in process.
    /// </summary>
    public class NfcReadTests : IClassFixture<OversightServerFixture>
    {
        /// <summary>
        /// The tests compare reading timestamps against this value, so Label's default activationMs
        /// is expected to decode to it.
        /// </summary>
        static readonly DateTime Activation = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        // Five minutes apart; four samples in a row above the upper limit of 8 °C.
        static readonly double[] Crossing = { 4.5, 5, 5.5, 6, 7.5, 8.5, 9.25, 9.5, 8.75, 7, 6.5, 5 };

        /// <summary>
        /// xUnit creates this once for the class and shares it across all the tests in it.
        /// </summary>
        readonly OversightServerFixture server;

        public NfcReadTests(OversightServerFixture server)
        {
            this.server = server;
            // Runs for every test instance, before any view model is touched.
            Xamarin.Forms.Forms.Init(null, null);
        }

        // A label image with the memory map of NFCLable, 64 bytes higher for an ST25DV64; `after`
        // samples follow the next address.
        static byte[] Label(double[] readings, bool st25dv64 = false, double? upper = 8, double? lower = 2, byte wait = 2,
            uint period = 300, long activationMs = 1714557600000, int after = 0, ushort eeprom = 8192)
        {
            // b shifts the header by 64 for the st25dv64 layout. end is the address after the last
            // sample the label reports, so the `after` samples are written but lie past it. For
            // example, five readings with after 2 give end = 128 + 2 * 3 = 134, and three samples
            // count.
            int b = st25dv64 ? 64 : 0, end = 128 + b + 2 * (readings.Length - after);
            // Unwritten bytes stay 0xFF, so a period of uint.MaxValue or a missing limit matches
            // blank memory.
            var image = Enumerable.Repeat((byte)0xFF, 128 + b + 2 * readings.Length).ToArray();
            // Header fields go in the host's byte order as BitConverter writes them, all offset by
            // b. These are the 4-byte period at 23, the wait count at 27, the 8-byte activation
            // milliseconds at 28, the upper limit at 36, the end address at 39, the memory size at
            // 41, the serial and part text at 43, and the lower limit at 72.
            BitConverter.GetBytes(period).CopyTo(image, b + 23);
            image[b + 27] = wait;
            BitConverter.GetBytes(activationMs).CopyTo(image, b + 28);
            if (upper.HasValue) Temp(upper.Value).CopyTo(image, b + 36);
            BitConverter.GetBytes((ushort)end).CopyTo(image, b + 39);
            BitConverter.GetBytes(eeprom).CopyTo(image, b + 41);
            // The decoder splits this text into serial NFC123456 and part number PN-TL-000042, as
            // the tests assert.
            Encoding.ASCII.GetBytes("NFC123456PN-TL-000042").CopyTo(image, b + 43);
            if (lower.HasValue) Temp(lower.Value).CopyTo(image, b + 72);
            // Samples take two bytes each, starting at address 128 + b.
            for (int i = 0; i < readings.Length; i++) Temp(readings[i]).CopyTo(image, 128 + b + 2 * i);
            return image;
        }

        // Byte 1 whole degrees with bit 7 as the sign, byte 0 the fraction's decimal digits.
        static byte[] Temp(double t) => new[] { (byte)Math.Round(Math.Abs(t) % 1 * 100), (byte)((int)Math.Abs(t) | (t < 0 ? 0x80 : 0)) };

        /// <summary>
        /// Writes preferences.json with the agreement and location flags already True, so every
        /// test begins from the same agreed state. Each setting pair then adds or replaces a key,
        /// always as a string.
        /// </summary>
        static Phone NewPhone(params (string Name, string Value)[] settings)
        {
            var phone = new Phone();
            Directory.CreateDirectory(phone.DataHome);
            var preferences = new JObject { ["IsEulaAgree"] = "True", ["PersonalInfoTransferredAgree"] = "True", ["LocationPermission"] = "True" };
            foreach (var (name, value) in settings) preferences[name] = value;
            File.WriteAllText(Path.Combine(phone.DataHome, "preferences.json"), preferences.ToString());
            return phone;
        }

        /// <summary>
        /// A random file name keeps several tag images apart in one phone folder; the returned path
        /// is what the nfc command takes.
        /// </summary>
        static string TagFile(Phone phone, byte[] image)
        {
            var path = Path.Combine(phone.DataHome, Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(path, image);
            return path;
        }

        // What the phone showed at start (0) and after each command (1, 2, ...).
        static string[] Screens(string output) => ("\n" + output).Split("\n> ");

        /// <summary>
        /// Opens the database file the app wrote in the phone's data folder; callers dispose it
        /// with using.
        /// </summary>
        static SQLiteConnection Db(Phone phone) => new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3"));

        [Fact]
        public void TheScanNfcTabReadsALoggerStoresItOpensItsResultsAndTheHistoryListsIt()
        {
            // The commands are tap X, tap SCAN NFC, nfc and quit, so screens[2] shows the scan
            // popup and screens[3] the result of the tap.
            var phone = NewPhone();
            var tag = TagFile(phone, Label(Crossing));
            var screens = Screens(phone.Run("tap X", "tap SCAN NFC", "nfc " + tag, "quit"));
            Assert.Contains("--- popup: ScanNFCView ---", screens[2]);
            foreach (var text in new[] { "(button) X", "Please hold your phone near a NFC tag", "Initialization", "NFC reading", "Data compression" })
                Assert.Contains(text, screens[2]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[3]);
            Assert.DoesNotContain("popup: ScanNFCView", screens[3]);
            // The next start: X closes the scan popup and shows the history list.
            Assert.Contains("(row) NFC123456 | Max: | 9.5°C | Avg: | 6.9°C | Min: | 4.5°C", Screens(phone.Run("tap X", "quit"))[1]);

            using var db = Db(phone);
            var device = Assert.Single(db.Table<Device>().ToList());
            // IsUpload stays false because AutoUpload is not set.
            Assert.Equal(("NFC123456", "PN-TL-000042", 1, false), (device.SerialNumber, device.PartNumber, device.Type, device.IsUpload));
            var read = Assert.Single(db.Table<DeviceRead>().ToList());
            // Twelve samples five minutes apart span 11 intervals, so EndTS is 55 minutes after
            // activation.
            Assert.Equal((device.Id, Activation, Activation.AddMinutes(55)), (read.DeviceId, read.StartTS.Value, read.EndTS.Value));
            var readings = db.Table<DeviceReading>().ToList();
            Assert.Equal(Crossing.Select(t => (float)t), readings.Select(r => r.AmbientTemperature));
            Assert.All(readings, r => Assert.Equal(read.Id, r.DeviceReadId));
            var values = Assert.Single(db.Table<DeviceSensorValue>().ToList());
            // A sum of 83 over 12 samples gives 6.9167, stored as 6.92 and shown as 6.9. The range
            // limits come from the label's upper 8 and lower 2.
            Assert.Equal((read.Id, 9.5, 4.5, 6.92, 8.0, 2.0), (values.DeviceReadId, values.MaximumTemp.Value, values.MinimumTemp.Value, values.AverageTemp.Value, values.HightAmbientRange.Value, values.LowAmbientRange.Value));
            var alert = Assert.Single(db.Table<DeviceAlert>().ToList());
            // Samples 8.5, 9.25, 9.5 and 8.75 form one run above 8, so exactly one high alert is
            // stored.
            Assert.Equal((read.Id, true, "hot"), (alert.DeviceReadId, alert.IsHigh, alert.LowHighImage));
        }

        [Fact]
        public void RequestNowInTheScanPopupStoresTheGrantedBluetoothPermission()
        {
            var phone = NewPhone(("LocationPermission", "False"));
            // Preferences come back as strings, so the granted flags compare as "True".
            phone.Run("answer Request now", "quit");
            Assert.Equal(("True", "True"), ((string)phone.Preferences["LocationPermission"], (string)phone.Preferences["BLEPermission"]));
        }

        [Fact]
        public void StartedByATagTheAppAsksForAReTapAndReadsTheReTapOnce()
        {
            var phone = NewPhone();
            phone.StartTag = TagFile(phone, Label(Crossing));
            // By index, 0 is the start prompt, 1 comes after OK, 2 after the re-tap, and 4 and 5
            // after reopening and waiting past the five-second delay.
            var screens = Screens(phone.Run("answer OK", "nfc " + phone.StartTag, "home", "open", "wait 6", "quit"));
            Assert.Contains("Do you want to read data from logger re-tap it.", screens[0]);
            Assert.Contains("--- popup: ScanNFCView ---", screens[1]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[2]);
            // Back in the app, the tap that was read is not read again.
            Assert.DoesNotContain("popup: ScanNFCView", screens[4] + screens[5]);
            using var db = Db(phone);
            // Only the re-tap is stored, and only once.
            Assert.Equal("NFC123456", Assert.Single(db.Table<Device>().ToList()).SerialNumber);
        }

        [Fact]
        public void ATapWhileTheAppIsOpenShowsThePopupAndReadsFiveSecondsLater()
        {
            var phone = NewPhone();
            var tag = TagFile(phone, Label(Crossing));
            // screens[2] is taken right after the tap, before the delayed read. Waiting six
            // seconds covers the five-second delay, so screens[3] shows the result.
            var screens = Screens(phone.Run("tap X", "nfc " + tag, "wait 6", "quit"));
            Assert.Contains("--- popup: ScanNFCView ---", screens[2]);
            Assert.DoesNotContain("SummaryView", screens[2]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[3]);
            using var db = Db(phone);
            Assert.Single(db.Table<Device>().ToList());
        }

        [Fact]
        public void WithNfcOffTheScanOffersItsSettingsAndReadsOnceNfcIsOn()
        {
            var phone = NewPhone();
            var tag = TagFile(phone, Label(Crossing));
            // screens[3] follows tap SCAN NFC. screens[8] follows the tap made after NFC is
            // switched back on and the app is reopened.
            var screens = Screens(phone.Run("tap X", "nfcswitch off", "tap SCAN NFC", "answer Yes", "home", "nfcswitch on", "open", "nfc " + tag, "quit"));
            Assert.Contains("NFC is disabled. Would you like to go to the system menu to enable it?", screens[3]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[8]);
        }

        [Fact]
        public void WithTheBluetoothReaderATapAsksForTheNfcReaderAndAfterOkTheNextTapIsRead()
        {
            var phone = NewPhone(("DefaultReader", "5"), ("BLEPermission", "True"));
            var tag = TagFile(phone, Label(Crossing));
            // Steps 3 to 7 tap, reopen and close the prompt twice. Steps 10 to 12 change the
            // reader setting before the tag is tapped again at step 13.
            var screens = Screens(phone.Run("answer Close", "tap Previously downloaded", "nfc " + tag, "home", "open", "answer OK", "answer OK",
                "home", "open", "tap 4", "type Reader NFC", "back", "nfc " + tag, "wait 6", "quit"));
            // Matching from the dialog's title line to its OK answer counts only complete prompts.
            // Split on n matches yields n + 1 parts.
            const string Prompt = " ---\n  Please select NFC option from application settings page to read data from logger\n  answer: OK";
            // Back in the app the prompt shows again, whole; an OK closes each and ends that tap.
            Assert.Equal(2, screens[5].Split(Prompt).Length - 1);
            // Nothing is left open after the second OK or after the next reopen.
            Assert.DoesNotContain("--- dialog", screens[7] + screens[9]);
            // With the NFC reader chosen, the next tap is read.
            Assert.Contains("=== Summary (SummaryView) ===", screens[14]);
        }

        [Fact]
        public void AnEmptyTagShowsTheReadingIssueAndOffersTheScanAgain()
        {
            var phone = NewPhone();
            // With no readings, end equals 128, so the label holds no samples and the app reports
            // a reading issue instead of storing a read.
            var empty = TagFile(phone, Label(new double[0]));
            var tag = TagFile(phone, Label(Crossing));
            var screens = Screens(phone.Run("nfc " + empty, "answer OK", "nfc " + tag, "quit"));
            Assert.Contains("NFC reading issue, please tap the logger again.", screens[1]);
            Assert.DoesNotContain("popup: ScanNFCView", screens[1]);
            Assert.Contains("--- popup: ScanNFCView ---", screens[2]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[3]);
            using var db = Db(phone);
            // Only the second tag produced a device row.
            Assert.Single(db.Table<Device>().ToList());
        }

        [Fact]
        public void WithAutoUploadTheReadGoesToTheSiteAndTheHistoryRowIsMarked()
        {
            // AutoUpload with a selected site sends the read right after it is stored.
            var phone = NewPhone(("AutoUpload", "True"), ("SelectedSiteID", "101"), ("SelectedSite", "North Warehouse"));
            var image = Label(Crossing);
            Assert.Contains("=== Summary (SummaryView) ===", Screens(phone.Run("nfc " + TagFile(phone, image), "quit"))[1]);
            // An uploaded history row is followed by an image line.
            Assert.Matches(@"\(row\) NFC123456 .*\n +\(image\)", Screens(phone.Run("tap X", "quit"))[1]);

            using var db = Db(phone);
            var device = Assert.Single(db.Table<Device>().ToList());
            Assert.True(device.IsUpload);
            // The fixture keeps each request as a JSON file named by the device's UploadId. Its
            // request object holds the fields that were sent.
            var upload = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(server.ReadsFolder, device.UploadId + ".json")))["request"];
            Assert.Equal(("NFC123456", 101, "NFC"), ((string)upload["serialNumber"], (int)upload["siteId"], (string)upload["readerType"]));
            // The Android blob goes without its first 64 bytes.
            Assert.Equal(Convert.ToBase64String(image.Skip(64).ToArray()), (string)upload["sourceBlob"]);
        }

        [Fact]
        public void AnUploadTheServerRefusesShowsItsErrorAndLeavesTheReadNotUploaded()
        {
            // The fixture rejects site 999 with a 400 and a description, which the alert repeats.
            var phone = NewPhone(("AutoUpload", "True"), ("SelectedSiteID", "999"));
            var screens = Screens(phone.Run("nfc " + TagFile(phone, Label(Crossing)), "answer OK", "quit"));
            Assert.Contains("--- alert: Uploaded Failed ---", screens[1]);
            Assert.Contains("errorCode:400,errorDescription:Unknown siteId 999.", screens[1]);
            Assert.Contains("=== Summary (SummaryView) ===", screens[2]);
            using var db = Db(phone);
            // A refused upload leaves the stored device marked as not uploaded.
            Assert.False(Assert.Single(db.Table<Device>().ToList()).IsUpload);
        }

        [Fact]
        public void TheReaderTellsTheChipsApartAndBothLayoutsDecodeAlike()
        {
            // UIDs least significant byte first: E0 02, then the product code (M24LR64 0x2C, ST25DV64 0x26).
            var m24lr = new M24LR().ReadBlob(new Tag(new byte[] { 1, 2, 3, 4, 5, 0x2C, 0x02, 0xE0 }, Label(Crossing))).Single();
            // Each call yields one pair: the full image and a flag that is false for the first UID
            // and true for the second. NFCLable takes the flag as its second argument to read the
            // shifted header.
            var st25 = new M24LR().ReadBlob(new Tag(new byte[] { 1, 2, 3, 4, 5, 0x26, 0x02, 0xE0 }, Label(Crossing, st25dv64: true))).Single();
            // The whole image, also the part after the last full 32-block read.
            Assert.Equal(Label(Crossing), m24lr.Key);
            Assert.Equal(Label(Crossing, st25dv64: true), st25.Key);
            Assert.Equal((false, true), (m24lr.Value, st25.Value));
            foreach (var label in new[] { new NFCLable(m24lr.Key, m24lr.Value), new NFCLable(st25.Key, st25.Value) })
            {
                Assert.Equal(("NFC123456", "PN-TL-000042"), (label.GetSerialNumber(), label.GetPartNumber()));
                Assert.Equal(Crossing.Select(t => (float)t), label.GetReadings().Select(r => r.TempC));
                // The second sample lies one period, 300 seconds, after activation.
                Assert.Equal(Activation.AddMinutes(5), label.GetReadings()[1].TS);
                // Crossing has one run of four samples above 8 against a wait of 2.
                Assert.Single(label.AlertActivationsUpper());
            }
        }

        [Fact]
        public void ReadingsAreSignedAndEndAtTheNextAddressOrTheMemoryEndAndNeedAnActivatedLabel()
        {
            // -5.5 is encoded as 50 and 0x85: 5 with the sign bit set, plus 50 hundredths. With
            // after 2, decoding stops at the end address after three samples.
            var label = new NFCLable(Label(new[] { -5.5, 0, 25.25, 30, 31 }, after: 2), false);
            Assert.Equal(new[] { -5.5f, 0f, 25.25f }, label.GetReadings().Select(r => r.TempC));
            // The third sample, at index 2, lies two periods after activation.
            Assert.Equal(Activation.AddMinutes(10), label.GetReadings().Last().TS);
            // A memory size of 130 stops reading after the one sample at 128, even though end
            // points further.
            Assert.Equal(new[] { -5.5f }, new NFCLable(Label(new[] { -5.5, 0, 25.25 }, eeprom: 130), false).GetReadings().Select(r => r.TempC));
            // An activation time of 0, or a period equal to blank memory, gives no readings.
            Assert.Empty(new NFCLable(Label(Crossing, activationMs: 0), false).GetReadings());
            Assert.Empty(new NFCLable(Label(Crossing, period: uint.MaxValue), false).GetReadings());
        }

        [Fact]
        public void AlertsWaitForTheirCountAndTheStatisticsGiveTheLabelsLimits()
        {
            // Against limits 8 and 2 these samples hold one run of two below (1.5, 1), a run of
            // one above (9) and a run of three above (9, 9, 9).
            double[] samples = { 1.5, 1, 5, 9, 5, 9, 9, 9, 5 };
            // A run counts when it is at least as long as the wait. Wait 2 gives one low and one
            // high alert, wait 1 counts both high runs, and wait 4 counts none.
            var label = new NFCLable(Label(samples, wait: 2), false);
            Assert.Single(label.AlertActivationsLower());
            Assert.Single(label.AlertActivationsUpper());
            Assert.Equal(2, new NFCLable(Label(samples, wait: 1), false).AlertActivationsUpper().Count());
            Assert.Empty(new NFCLable(Label(samples, wait: 4), false).AlertActivationsUpper());

            var statistics = new LabelStatistics(label);
            // A sum of 53.5 over 9 samples averages 5.94.
            Assert.Equal((9.0, 1.0, 5.94), (statistics.Max_degC(), statistics.Min_degC(), Math.Round(statistics.Average_degC(), 2)));
            // Mean kinetic temperature with an activation energy over R of 10000 K, averaged in
            // kelvin over all nine samples.
            var mkt = 10000 / -Math.Log(samples.Average(t => Math.Exp(-10000 / (t + 273.15)))) - 273.15;
            Assert.Equal(mkt, statistics.mkt_degC(), 6);
            // A sample below the ambient range (-40 °C) is left out of the MKT.
            Assert.Equal(mkt, new LabelStatistics(new NFCLable(Label(samples.Append(-45).ToArray()), false)).mkt_degC(), 6);
            // The over and under limits are the label's own 8 and 2.
            Assert.Equal((8.0, 2.0), (statistics.over_temp_degC_min().Value, statistics.under_temp_degC_min().Value));

            // With both limit fields left blank, there are no alerts and no upper limit.
            var unlimited = new NFCLable(Label(samples, upper: null, lower: null), false);
            Assert.Empty(unlimited.AlertActivationsUpper().Concat(unlimited.AlertActivationsLower()));
            Assert.Null(new LabelStatistics(unlimited).over_temp_degC_min());
        }
    }
}
