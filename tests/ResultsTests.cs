/*
 * Drives the phone app's history list and its Summary, Alert, Graph and Table tabs through
 * scripted commands, then checks the printed screens. PhoneWithTwoDevices makes a fresh phone
 * directory, writes its preferences and fills its database through LocalDBService while
 * XDG_DATA_HOME points at that directory. Each test runs the phone with a command list that ends
 * in "quit", then uses Screen and Lines to cut out what was printed after one command.
 * SetPreferences merges keys into the saved file, so a test can change one setting after seeding
 * and before the run. The DefaultReader value passed in changes which rows the history shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services;
using Newtonsoft.Json;
using SQLite;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The history list and the results tabs, run from the program's start on a phone whose
    /// database holds a Bluetooth logger with two reads (the newest with probe and humidity, ending
    /// after noon) and then an NFC read with an alert, so the NFC read's id is not its device's id.
    /// </summary>
    public class ResultsTests : IClassFixture<OversightServerFixture>
    {
        /// <summary>
        /// Every seeded time is built as UTC, and the preferences set the UTC time zone with a zero
        /// offset, so the expected screen times match these hours as written.
        /// </summary>
        static DateTime At(int day, int hour, int minute = 0) => new DateTime(2024, 5, day, hour, minute, 0, DateTimeKind.Utc);

        /// <summary>
        /// The reader value only sets DefaultReader. Under 3 both loggers are listed, under 4 only
        /// the NFC row is, and under 5 only the Bluetooth row is, as the tests below expect.
        /// </summary>
        internal static Phone PhoneWithTwoDevices(int reader = 3)
        {
            var phone = new Phone();
            Directory.CreateDirectory(phone.DataHome);
            // The agreement flags are set so the run does not stop at the terms first.
            SetPreferences(phone, new Dictionary<string, string>
            {
                ["IsEulaAgree"] = "True", ["PersonalInfoTransferredAgree"] = "True", ["TimeZoneId"] = "UTC", ["UtcOffsetMinutes"] = "0",
                ["DeviceName"] = "phone", ["DefaultReader"] = reader.ToString(),
            });
            // The previous value is kept so the finally block can restore it, whether seeding
            // succeeds or throws.
            var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The database is placed by this variable, which is why the same file is later opened
            // at DataHome/app.db3.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", phone.DataHome);
            try
            {
                var db = new LocalDBService();
                var bt = new Device { Type = 2, SerialNumber = "BT7654321", ShipmentName = "Ship-42", BatteryPower = "80", CurrentTemp = 5.3, CurrentProbe = -15, CurrentHumidity = 60, TripStatus = 1, LastReadTs = At(2, 13) };
                // The device is saved before its reads because each read takes bt.Id.
                db.SaveAndUpdateAsync(bt).Wait();
                // The older read has no sensor values or readings, so everything expected for this
                // logger comes from newest.
                var older = new DeviceRead { DeviceId = bt.Id, SerialNumber = bt.SerialNumber, StartTS = new DateTime(2024, 4, 1, 10, 0, 0), EndTS = new DateTime(2024, 4, 1, 12, 0, 0), RecordTS = new DateTime(2024, 4, 1, 12, 0, 0) };
                var newest = new DeviceRead { DeviceId = bt.Id, SerialNumber = bt.SerialNumber, StartTS = At(2, 10), EndTS = At(2, 13), RecordTS = At(2, 13) };
                // The reads are saved before their sensor values and readings, which use
                // newest.Id.
                db.SaveAndUpdateAsync(older, newest).Wait();
                db.SaveAsync(new DeviceSensorValue
                {
                    DeviceReadId = newest.Id, ActiveTS = At(2, 10), MaximumTemp = 7, MinimumTemp = 3, AverageTemp = 5.1, MKT = 5.3, HightAmbientRange = 8, LowAmbientRange = 2,
                    MaximumProbe = -15, MinimumProbe = -20, AverageProbe = -17.5, MaximumHumidity = 65, MinimumHumidity = 55, AverageHumidityt = 60,
                    SamplingPeriod = 3600, Days = "00", Hours = "02", Minutes = "00",
                }).Wait();
                // The 13:00 reading has 8888 as its probe value. The graph's probe series leaves
                // this point out, and the table shows its time with no probe value.
                db.SaveAsync(new DeviceReading { DeviceReadId = newest.Id, TS = At(2, 10), AmbientTemperature = 3, ProbeTemprature = -20, Humidity = 55 },
                             new DeviceReading { DeviceReadId = newest.Id, TS = At(2, 11), AmbientTemperature = 7, ProbeTemprature = -15, Humidity = 65 },
                             new DeviceReading { DeviceReadId = newest.Id, TS = At(2, 13), AmbientTemperature = 5.3f, ProbeTemprature = 8888, Humidity = 60 }).Wait();

                // The current temperature, probe and humidity values are left unset, so its
                // history row shows Max, Avg and Min from the sensor values instead.
                var nfc = new Device { Type = 1, SerialNumber = "NFC0012345", PartNumber = "PN-77", BatteryPower = "0", ReadCount = 1, LastReadTs = At(1, 10) };
                db.SaveAndUpdateAsync(nfc).Wait();
                var read = new DeviceRead { DeviceId = nfc.Id, SerialNumber = nfc.SerialNumber, StartTS = At(1, 8), EndTS = At(1, 9, 30), RecordTS = At(1, 10) };
                db.SaveAndUpdateAsync(read).Wait();
                db.SaveAsync(new DeviceSensorValue { DeviceReadId = read.Id, ActiveTS = At(1, 8), MaximumTemp = 9.5, MinimumTemp = 1.5, AverageTemp = 4.2, MKT = 4.6, HightAmbientRange = 8, LowAmbientRange = 2 }).Wait();
                // The 09:00 reading holds 8888, and the Ambient Range values asserted in the
                // summary are still 9.5 and 1.5.
                db.SaveAsync(new DeviceReading { DeviceReadId = read.Id, TS = At(1, 8), AmbientTemperature = 4 },
                             new DeviceReading { DeviceReadId = read.Id, TS = At(1, 8, 30), AmbientTemperature = 9.5f },
                             new DeviceReading { DeviceReadId = read.Id, TS = At(1, 9), AmbientTemperature = 8888 },
                             new DeviceReading { DeviceReadId = read.Id, TS = At(1, 9, 30), AmbientTemperature = 1.5f }).Wait();
                // The alert runs from 08:30 to 09:15, which gives the "45Minute" period asserted
                // in the alert test.
                db.SaveAsync(new DeviceAlert { DeviceReadId = read.Id, IsHigh = true, LowHighImage = "hot", MinDateTime = At(1, 8, 30), MaxDateTime = At(1, 9, 15) }).Wait();
            }
            finally
            {
                // The pooled connections opened during seeding are dropped before the variable is
                // restored, so a later LocalDBService in this process does not reuse a connection
                // to this phone's file.
                SQLiteAsyncConnection.ResetPool();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
            return phone;
        }

        /// <summary>
        /// Keys already in the file are kept and only the given ones are overwritten, so calling
        /// this after PhoneWithTwoDevices changes one setting and leaves the agreement flags in
        /// place.
        /// </summary>
        internal static void SetPreferences(Phone phone, Dictionary<string, string> values)
        {
            var path = Path.Combine(phone.DataHome, "preferences.json");
            var saved = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            foreach (var value in values)
                saved[value.Key] = value.Value;
            File.WriteAllText(path, JsonConvert.SerializeObject(saved));
        }

        // The screen printed after the last run of a command, up to the next command.
        static string Screen(string output, string command)
        {
            // LastIndexOf picks the last run of a repeated command, for example the final "tap 2"
            // in the search test.
            int start = output.LastIndexOf("> " + command + "\n");
            // Fails the test with the command's name when it never ran, rather than throwing in
            // Substring.
            Assert.True(start >= 0, command + " was not run");
            // Searching from start + 1 skips the command's own "> " prompt. If no later prompt
            // exists, the screen runs to the end of the output.
            int end = output.IndexOf("\n> ", start + 1);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// Trimming removes indentation, so lines can be compared whole or by their endings.
        /// </summary>
        static string[] Lines(string screen) => screen.Split('\n').Select(line => line.Trim()).ToArray();

        /// <summary>
        /// Opens the history, taps the row with that serial, and then runs the extra commands.
        /// </summary>
        static string Open(Phone phone, string serial, params string[] commands) =>
            phone.Run(new[] { "tap Previously downloaded", "tap " + serial }.Concat(commands).Append("quit").ToArray());

        [Fact]
        public void HistoryListsBothReadsWithTheirOwnValuesAndTappingOneShowsItsSummary()
        {
            var output = Open(PhoneWithTwoDevices(), "NFC0012345");
            var history = Lines(Screen(output, "tap Previously downloaded"));
            // The Bluetooth row shows the device's current values (5.3, -15.0 and 60%). The NFC
            // row shows its read's maximum, average and minimum sensor values.
            Assert.Contains(history, line => line.EndsWith("(row) BT7654321 | T: | 5.3°C | P: | -15.0°C | H: | 60%"));
            Assert.Contains(history, line => line.EndsWith("(row) NFC0012345 | Max: | 9.5°C | Avg: | 4.2°C | Min: | 1.5°C"));

            var summary = Screen(output, "tap NFC0012345");
            Assert.Contains("[2] Summary * | [3] Alert | [4] Graph | [5] Table", summary);
            // Start time comes from StartTS (08:00), Last read from RecordTS (10:00), and Duration
            // from StartTS to EndTS, so 08:00 to 09:30 gives 01 Hours 30 Minutes.
            Assert.Contains(string.Join("\n", "NFC0012345", "Start time", "May 01, 2024 08:00:00 AM", "Last read", "May 01, 2024 10:00:00 AM",
                "Duration", "01 Hours 30 Minutes", "Sampling period", "Ambient Range", "Maximum", "9.5°C", "Minimum", "1.5°C", "Average", "4.2°C",
                "MKT", "4.6°C", "High limit", "8.0°C", "Low limit", "2.0°C"), string.Join("\n", Lines(summary)));
            // The NFC read has no probe values and no trip status, so these sections must not
            // appear.
            Assert.DoesNotContain("Probe Range", summary);
            Assert.DoesNotContain("Trip status", summary);
        }

        [Fact]
        public void AlertTabShowsTheAlertPeriodTheShareIconOpensThePopupAndBackReturnsToTheHistory()
        {
            // "tap outside" dismisses the share popup before "tap 6" goes back to the history.
            var output = Open(PhoneWithTwoDevices(), "NFC0012345", "tap Alert", "tap 7", "tap outside", "tap 6");
            Assert.Contains("(row) 45Minute | (StreamImageSource) | May 01, 2024 08:30:00 AM | May 01, 2024 09:15:00 AM", Screen(output, "tap Alert"));
            Assert.Contains("--- popup: ShareView ---", Screen(output, "tap 7"));
            var home = Screen(output, "tap 6");
            Assert.Contains("=== GoReader (GoReaderView) ===", home);
            Assert.Contains("(row) NFC0012345", home);
        }

        [Fact]
        public void GraphTabDrawsEachSensorWithoutNoDataPointsAndLeavingItTurnsBackToPortrait()
        {
            var output = Open(PhoneWithTwoDevices(), "BT7654321", "tap Graph", "tap Table");
            var graph = Screen(output, "tap Graph");
            // The orientation line must come right after the command, before anything else on the
            // graph screen.
            Assert.StartsWith("> tap Graph\n[orientation] landscape", graph);
            var lines = Lines(graph);
            Assert.Contains("(chart) BT7654321", lines);
            Assert.Contains("Ambient Range: 2024-05-02 10:00:00 3°C, 2024-05-02 11:00:00 7°C, 2024-05-02 13:00:00 5.3°C", lines);
            // Only two probe points appear, because the 13:00 probe value of 8888 is left out.
            Assert.Contains("Probe Range: 2024-05-02 10:00:00 -20°C, 2024-05-02 11:00:00 -15°C", lines);
            Assert.Contains("Humidity: 2024-05-02 10:00:00 55% , 2024-05-02 11:00:00 65% , 2024-05-02 13:00:00 60%", lines);
            Assert.StartsWith("> tap Table\n[orientation] portrait", Screen(output, "tap Table"));
        }

        [Fact]
        public void TableTabListsEachSensorsReadingsSortsNewestFirstOnTheFirstPressAndSearchesByDate()
        {
            var output = Open(PhoneWithTwoDevices(), "BT7654321", "tap Table", "tap Probe Range", "tap SORT BY DATE", "type Search 11:00");
            var ambient = Screen(output, "tap Table");
            Assert.Contains("(row) May 02, 2024 10:00:00 AM | 3.0°C", ambient);
            Assert.Contains("(row) May 02, 2024 01:00:00 PM | 5.3°C", ambient);
            var probe = Lines(Screen(output, "tap Probe Range"));
            Assert.Contains(probe, line => line.EndsWith("(row) May 02, 2024 10:00:00 AM | -20.0°C"));
            // The 13:00 probe row ends at its time, with no value shown.
            Assert.Contains(probe, line => line.EndsWith("(row) May 02, 2024 01:00:00 PM"));
            var sorted = Screen(output, "tap SORT BY DATE");
            // On the first press the rows run 01:00 PM, 11:00 AM, 10:00 AM, with the newest first.
            Assert.True(sorted.IndexOf("01:00:00 PM") < sorted.IndexOf("11:00:00 AM") && sorted.IndexOf("11:00:00 AM") < sorted.IndexOf("10:00:00 AM"));
            var found = Screen(output, "type Search 11:00");
            Assert.Contains("(row) May 02, 2024 11:00:00 AM | -15.0°C", found);
            // The search keeps only the 11:00 row.
            Assert.DoesNotContain("10:00:00 AM", found);
        }

        [Fact]
        public void AfterSwitchingToFahrenheitEveryValueIsInFahrenheit()
        {
            var phone = PhoneWithTwoDevices(reader: 5);
            // With this key the values convert as F = C × 9/5 + 32. For example, 5.3°C gives
            // 41.54, shown as 41.5°F, and -15°C gives 5.0°F.
            SetPreferences(phone, new Dictionary<string, string> { ["IsCelsius"] = "False" });
            var output = Open(phone, "BT7654321", "tap Graph", "tap Table");
            var history = Screen(output, "tap Previously downloaded");
            // Under reader 5 the row includes the shipment name, and the NFC logger is not listed.
            Assert.Contains("(row) BT7654321 | Ship-42 | T: | 41.5°F | P: | 5.0°F | H: | 60%", history);
            Assert.DoesNotContain("NFC0012345", history);
            var summary = string.Join("\n", Lines(Screen(output, "tap BT7654321")));
            // Worked values: 7 gives 44.6, 3 gives 37.4, 5.1 gives 41.18 shown as 41.2, 8 and 2
            // give 46.4 and 35.6, and -20 and -17.5 give -4.0 and 0.5.
            Assert.Contains(string.Join("\n", "Maximum", "44.6°F", "Minimum", "37.4°F", "Average", "41.2°F", "MKT", "41.5°F", "High limit", "46.4°F", "Low limit", "35.6°F",
                "Probe Range", "Maximum", "5.0°F", "Minimum", "-4.0°F", "Average", "0.5°F", "Humidity", "Maximum", "65%", "Minimum", "55%", "Average", "60%",
                "Trip status", "Out of Range"), summary);
            // The graph keeps two decimals (41.54°F), while the summary rounds the same reading to
            // one (41.5°F).
            Assert.Contains("Ambient Range: 2024-05-02 10:00:00 37.4°F, 2024-05-02 11:00:00 44.6°F, 2024-05-02 13:00:00 41.54°F", Lines(Screen(output, "tap Graph")));
            Assert.Contains("(row) May 02, 2024 10:00:00 AM | 37.4°F", Screen(output, "tap Table"));
        }

        [Fact]
        public void SearchByPartOfASerialKeepsOnlyThatRowAndClosingTheSearchClearsItsText()
        {
            // The magnifier (2) opens the search field (3); tapped twice more it closes and reopens it.
            var output = PhoneWithTwoDevices().Run("tap Previously downloaded", "tap 2", "type 3 nfc00", "tap 2", "tap 2", "quit");
            // The lowercase "nfc00" still matches NFC0012345, so the search ignores case.
            var found = Screen(output, "type 3 nfc00");
            Assert.Contains("(row) NFC0012345", found);
            Assert.DoesNotContain("BT7654321", found);
            Assert.Contains("(entry) \"\"", Screen(output, "tap 2"));
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void AnNfcEntryWithoutSensorValuesIsListedAndSearchedWithTheOthers(int reader)
        {
            var phone = PhoneWithTwoDevices(reader);
            // A tag read that held no readings yet: the newest entry, with no read or sensor values.
            using (var db = new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3")))
                db.Insert(new Device { Type = 1, SerialNumber = "NFC0099999", LastReadTs = At(3, 10) });
            var output = phone.Run("tap Previously downloaded", "tap 2", "type 3 nfc00", "tap 2", "quit");
            foreach (var command in new[] { "tap Previously downloaded", "type 3 nfc00", "tap 2" })
            {
                // The new device must be listed on every checked screen, next to the older NFC
                // row.
                Assert.Contains("(row) NFC0099999", Screen(output, command));
                Assert.Contains("(row) NFC0012345", Screen(output, command));
            }
            // Looks for this text in the whole output, not only in one screen.
            Assert.DoesNotContain("the app crashed", output);
        }

        [Fact]
        public void DeleteRemovesTheRowAndItStaysGoneAfterARestart()
        {
            var phone = PhoneWithTwoDevices(reader: 4);
            // Under reader 4 only the NFC row is listed, so "tap Delete" removes that row.
            var output = phone.Run("tap Previously downloaded", "tap Delete", "quit");
            var nfcOnly = Screen(output, "tap Previously downloaded");
            Assert.Contains("(row) NFC0012345", nfcOnly);
            Assert.DoesNotContain("BT7654321", nfcOnly);
            Assert.DoesNotContain("(row) NFC0012345", Screen(output, "tap Delete"));

            // The new run uses reader 3, under which both kinds would be listed, so a missing NFC
            // row shows the deletion was saved.
            SetPreferences(phone, new Dictionary<string, string> { ["DefaultReader"] = "3" });
            var restarted = Screen(phone.Run("tap Previously downloaded", "quit"), "tap Previously downloaded");
            Assert.Contains("(row) BT7654321", restarted);
            Assert.DoesNotContain("NFC0012345", restarted);
        }
    }
}
