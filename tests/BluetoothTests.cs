/*
 * Runs the app's Bluetooth download end to end and checks what it shows and stores, then calls the
 * app's packet decoder directly. The end-to-end tests seed preferences.json and logger JSON files
 * in a fresh Phone's DataHome and drive the app with command scripts. They cut the printed output
 * into steps with After and Between, then open the app's SQLite file to check devices, reads,
 * readings, sensor values and alerts. One test runs the host in this process through InProcess
 * instead, so that it can reach the app's static watchdog timer and view models. The decoder tests
 * reset DeviceDataCompression's static state through reflection before each Decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cargo.MELMENO.Model.SqliteEntities;
using go_nfc_bt.Droid;
using go_nfc_bt.ViewModels;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The Bluetooth jobs through the program (reader type Bluetooth, loggers from logger files
    /// that the tests write), and the packet decoding on packets the tests build.
    /// </summary>
    public class BluetoothTests : IClassFixture<OversightServerFixture>
    {
        /// <summary>
        /// This is the page title printed when a download's results open; tests look for it in the
        /// output after the step that should have opened them.
        /// </summary>
        const string Results = "=== Summary (SummaryView) ===";

        public BluetoothTests(OversightServerFixture server) { }

        // ---- the program ----

        static Phone NewPhone(bool permissionsGranted = true)
        {
            var phone = new Phone();
            Directory.CreateDirectory(phone.DataHome);
            // Seeds the stub's string-to-string preferences, so the run starts past both consent
            // screens with DefaultReader set. Without permissionsGranted, the app must ask for
            // BLE, location and storage access itself.
            var preferences = new Dictionary<string, string> { ["IsEulaAgree"] = "True", ["PersonalInfoTransferredAgree"] = "True", ["DefaultReader"] = "5" };
            if (permissionsGranted)
                foreach (var name in new[] { "BLEPermission", "LocationPermission", "StoragePermission" })
                    preferences[name] = "True";
            // This is the file the Preferences stub reads when its local application data folder
            // is DataHome, as InProcess arranges through XDG_DATA_HOME.
            File.WriteAllText(Path.Combine(phone.DataHome, "preferences.json"), JsonConvert.SerializeObject(preferences));
            return phone;
        }

        static string LoggerFile(Phone phone, string name, params object[] loggers)
        {
            var path = Path.Combine(phone.DataHome, name + ".json");
            // Every logger given becomes one element of a JSON array, and the returned path is
            // what the ble command is given.
            File.WriteAllText(path, JsonConvert.SerializeObject(loggers));
            return path;
        }

        /// <summary>Schema 2 with probe and humidity, 30 readings: 12.5 and 14.5 °C are above the 8 °C limit, and the drop back (9.5 °C) is too big for a delta.</summary>
        static readonly List<(double Ambient, double Probe, int Humidity)> LoggerA = Enumerable.Range(0, 30)
            .Select(i => (i == 12 ? 12.5 : i == 13 ? 14.5 : 5.0 + i % 7 * 0.25, 3.0 + i % 5 * 0.125, 50 + i % 4)).ToList();

        /// <summary>
        /// Builds logger A from LoggerA, with a 300 s period, 2 to 8 °C limits and packetSeconds,
        /// which the download test raises to 0.3 so that reading is still visible after wait 1.
        /// </summary>
        static object A(double packetSeconds = 0.02) => new
        {
            serial = "100201", shipment = "SHIP-A", schema = 2, battery = 93,
            current = new { ambient = 5.5, probe = 3.25, humidity = 51 },
            samplingPeriod = 300, alarm = new { low = 2, high = 8 }, formats = new[] { 2, 6 }, packetSeconds,
            readings = LoggerA.Select(r => new { ambient = r.Ambient, probe = r.Probe, humidity = r.Humidity })
        };

        /// <summary>
        /// Has ten readings from 20.0 °C in 0.5 °C steps (20.0 to 24.5), a 600 s period and limits
        /// of 15 to high. packetsSent and connectSeconds are what the quiet and slow tests set.
        /// </summary>
        static object AmbientOnly(string serial, string shipment, int schema, int battery, double current, int? packetsSent = null, double connectSeconds = 0, double high = 25) => new
        {
            serial, shipment, schema, battery, current = new { ambient = current },
            samplingPeriod = 600, alarm = new { low = 15, high }, formats = new[] { 0, 4 },
            readings = Enumerable.Range(0, 10).Select(i => new { ambient = 20.0 + i * 0.5 }),
            packetsSent, connectSeconds
        };

        /// <summary>
        /// Opens app.db3 under DataHome after a run; each test disposes the connection with using.
        /// </summary>
        static SQLiteConnection Db(Phone phone) => new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3"));

        /// <summary>
        /// Returns the output from the first echo of "&gt; command" onward. If the command never
        /// appears, IndexOf gives -1 and Substring throws, which fails the test.
        /// </summary>
        static string After(string output, string command) => output.Substring(output.IndexOf("> " + command, StringComparison.Ordinal));

        static string Between(string output, string from, string to)
        {
            // Cuts from the first "> from" up to the first "> to" after it, so when a command
            // repeats, the earlier one is taken.
            var rest = After(output, from);
            return rest.Substring(0, rest.IndexOf("> " + to, StringComparison.Ordinal));
        }

        [Fact]
        public void TheScanListsTheLoggersInRangeWithWhatTheyAdvertiseAndPausesInTheBackground()
        {
            var phone = NewPhone(permissionsGranted: false);
            var two = LoggerFile(phone, "two", A(), AmbientOnly("100305", "SHIP-B", 1, 60, 21.5));
            var third = LoggerFile(phone, "third", AmbientOnly("100412", "SHIP-C", 1, 99, -3.25));
            // With no stored permissions, the two Request now answers grant the prompts, and the
            // last assertion checks that BLEPermission was saved. The screen command sends the app
            // to the background and open brings it back.
            var output = phone.Run("answer Request now", "answer Request now", "tap In Range", "ble " + two, "home", "ble " + third, "screen", "open", "quit");

            const string rowA = "(row) 100201 | SHIP-A | T: | 5.5°C | P: | 3.3°C | H: | 51% | (battery_80)";
            const string rowB = "(row) 100305 | SHIP-B | T: | 21.5°C | P: | H: | 0% | (battery_20)";
            // Only the start of C's row is matched, so its probe, humidity and battery are not
            // checked.
            const string rowC = "(row) 100412 | SHIP-C | T: | -3.3°C";
            var inRange = Between(output, "ble", "home");
            Assert.Contains("Scanning for Available Devices", inRange);
            Assert.Contains(rowA, inRange);
            Assert.Contains(rowB, inRange);
            // In the background the scan is stopped: a logger coming in range then is not heard.
            var away = Between(output, "screen", "open");
            Assert.DoesNotContain("(row)", away);
            var back = After(output, "open");
            Assert.Contains(rowA, back);
            Assert.Contains(rowC, back);
            Assert.Equal("True", (string)phone.Preferences["BLEPermission"]);
        }

        [Fact]
        public void TappingALoggerDownloadsItsReadingsStoresTheReadAndOpensItsResults()
        {
            var phone = NewPhone();
            var file = LoggerFile(phone, "a", A(packetSeconds: 0.3));
            // With packetSeconds at 0.3, the download is still running after wait 1 and has opened
            // the results by wait 4.
            var output = phone.Run("ble " + file, "tap 100201", "wait 1", "wait 4", "quit");
            Assert.Contains("Reading data", Between(output, "wait 1", "wait 4"));
            Assert.Contains(Results, After(output, "wait 4"));

            using var db = Db(phone);
            var device = db.Table<Device>().Single();
            // The stored Device keeps what the logger advertised: schema 2 as both Type and
            // SchemeaInfo, the battery as the text "93", and the current ambient, probe and
            // humidity.
            Assert.Equal(("100201", "SHIP-A", 2, 2, "93", 5.5, 3.25, 51.0), (device.SerialNumber, device.ShipmentName, device.Type, device.SchemeaInfo, device.BatteryPower, device.CurrentTemp, device.CurrentProbe, device.CurrentHumidity));
            var read = db.Table<DeviceRead>().Single();
            var readings = db.Table<DeviceReading>().ToList().OrderBy(r => r.TS).ToList();
            Assert.All(readings, r => Assert.Equal(read.Id, r.DeviceReadId));
            Assert.Equal(LoggerA.Select(r => r.Ambient), readings.Select(r => (double)r.AmbientTemperature));
            Assert.Equal(LoggerA.Select(r => r.Probe), readings.Select(r => (double)r.ProbeTemprature));
            Assert.Equal(LoggerA.Select(r => (double)r.Humidity), readings.Select(r => (double)r.Humidity));
            // Consecutive readings are one 300 s sampling period apart, compared to 0 decimal
            // places.
            Assert.Equal(300, (readings[1].TS - readings[0].TS).TotalSeconds, 0);

            var ambient = LoggerA.Select(r => r.Ambient).ToList();
            var values = db.Table<DeviceSensorValue>().Single();
            Assert.Equal(read.Id, values.DeviceReadId);
            Assert.Equal((Math.Round(ambient.Min(), 1), Math.Round(ambient.Max(), 1), Math.Round(ambient.Average(), 1)), (values.MinimumTemp, values.MaximumTemp, values.AverageTemp));
            // These bounds follow from LoggerA: the probe, 3.0 + (i % 5) × 0.125, spans 3.0 to
            // 3.5, and the humidity, 50 + i % 4, spans 50 to 53.
            Assert.Equal((3.0, 3.5, 50.0, 53.0), (values.MinimumProbe, values.MaximumProbe, values.MinimumHumidity, values.MaximumHumidity));
            // Mean kinetic temperature, with 10000 K as ΔH/R: average exp(−10000/T) over the
            // kelvin readings and turn the result back into °C. A constant temperature gives
            // itself, and here the two high readings pull the MKT above the plain average.
            var mkt = 10000 / -Math.Log(ambient.Average(t => Math.Exp(-10000 / (t + 273.15)))) - 273.15;
            Assert.Equal(Math.Round(mkt, 1), values.MKT);
            Assert.Equal((2.0, 8.0, 300), (values.LowAmbientRange, values.HightAmbientRange, values.SamplingPeriod));
            // The trip's MKT (about 6 °C) is within 2-8 °C.
            Assert.Equal(0, device.TripStatus);

            var alert = db.Table<DeviceAlert>().Single();
            // Only reading 12 (12.5 °C) and reading 13 (14.5 °C) exceed 8 °C; every other reading
            // is 5.0 + (i % 7) × 0.25, at most 6.5 °C. So the alert starts at reading 12 and ends
            // one 300 s period after reading 13.
            Assert.Equal((read.Id, true, readings[12].TS, readings[13].TS.AddSeconds(300)), (alert.DeviceReadId, alert.IsHigh, alert.MinDateTime.Value, alert.MaxDateTime.Value));
        }

        [Fact]
        public void ALoggerWithoutHumidityStoresNoHumidityEndsItsAlertAPeriodAfterItsLastReadingAndTheBackKeyOpensTheDownloadedList()
        {
            var phone = NewPhone();
            var file = LoggerFile(phone, "b", AmbientOnly("100305", "SHIP-B", 1, 60, 21.5, high: 23.5));
            // Going back from the results lands on the downloaded list, which the Delete context
            // action and the absent scan text identify.
            var home = After(phone.Run("ble " + file, "tap 100305", "wait 2", "back", "quit"), "back");
            Assert.Contains("(context) Delete", home);
            Assert.DoesNotContain("Scanning for Available Devices", home);
            using var db = Db(phone);
            Assert.All(db.Table<DeviceReading>().ToList(), r => Assert.Equal(None, r.Humidity));
            Assert.Null(db.Table<DeviceSensorValue>().Single().MaximumHumidity);
            // The last two readings (24 and 24.5 °C) are above 23.5 °C; the period is 600 s.
            var alert = db.Table<DeviceAlert>().Single();
            // MinDateTime is reading 8 (24 °C), and MaxDateTime is reading 9 plus one period, so
            // 600 + 600 = 1200 s.
            Assert.Equal(1200, (alert.MaxDateTime.Value - alert.MinDateTime.Value).TotalSeconds, 0);
        }

        [Fact]
        public void ALoggerWithAStoredReadOffersSeePreviousOverwriteAndPreserve()
        {
            var phone = NewPhone();
            var file = LoggerFile(phone, "a", A());
            Assert.Contains(Results, phone.Run("ble " + file, "tap 100201", "wait 2", "quit"));
            int first;
            using (var db = Db(phone))
            {
                // The last read was 52.5 minutes (10.5 sampling periods) ago.
                var read = db.Table<DeviceRead>().Single();
                first = read.Id;
                read.RecordTS = read.RecordTS.Value.AddSeconds(-3150);
                db.Update(read);
            }
            // The stored logger is in the history list; with a search that hides it, the scan lists it in range.
            string[] Choose(string choice) => new[] { "ble " + file, "tap 2", "type 3 ZZZ", "tap In Range", "tap 100201", "answer " + choice, "wait 2", "quit" };
            List<float> Ambient(SQLiteConnection db, int readId) => db.Table<DeviceReading>().ToList().Where(r => r.DeviceReadId == readId).OrderBy(r => r.TS).Select(r => r.AmbientTemperature).ToList();
            // Readings 19 to 29 of LoggerA, the last 11, are turned into floats to match the
            // stored AmbientTemperature values.
            var newest = LoggerA.Skip(19).Select(r => (float)r.Ambient).ToList();

            var output = phone.Run(Choose("Preserve previous"));
            Assert.Contains("answer: See previous download | Overwrite previous | Preserve previous", output);
            Assert.Contains(Results, After(output, "answer"));
            int preserved;
            using (var db = Db(phone))
            {
                var reads = db.Table<DeviceRead>().OrderBy(r => r.Id).ToList();
                Assert.Equal(2, reads.Count);
                preserved = reads[1].Id;
                Assert.Equal(30, Ambient(db, first).Count);
                // Only the readings logged since the last read: the last 11.
                Assert.Equal(newest, Ambient(db, preserved));
                Assert.Equal(1, db.Table<Device>().Single().ReadCount);
            }

            // Overwrite replaces the read that Preserve added: its readings and sensor values are
            // gone, the first read stays, and a new read holds the same 11 newest readings.
            Assert.Contains(Results, phone.Run(Choose("Overwrite previous")));
            using (var db = Db(phone))
            {
                var reads = db.Table<DeviceRead>().OrderBy(r => r.Id).ToList();
                Assert.Equal(2, reads.Count);
                Assert.Equal(first, reads[0].Id);
                Assert.Empty(Ambient(db, preserved));
                Assert.Null(db.Table<DeviceSensorValue>().FirstOrDefault(v => v.DeviceReadId == preserved));
                Assert.Equal(newest, Ambient(db, reads[1].Id));
            }

            // See previous opens the results but stores no new read, so the count stays at 2.
            Assert.Contains(Results, After(phone.Run(Choose("See previous download")), "answer"));
            using (var db = Db(phone))
                Assert.Equal(2, db.Table<DeviceRead>().Count());
        }

        [Fact]
        public void CancelWhileConnectingDisconnectsAndReturnsHome()
        {
            var phone = NewPhone();
            var file = LoggerFile(phone, "slow", AmbientOnly("100555", "SLOW", 2, 95, 20, connectSeconds: 2));
            var output = phone.Run("ble " + file, "tap 100555", "tap X", "wait 3", "quit");
            // A connectSeconds of 2 keeps the logger connecting long enough for tap X to land
            // before any download starts.
            Assert.Contains("Start connecting device", Between(output, "tap 100555", "tap X"));
            var after = After(output, "tap X");
            Assert.Contains("=== GoReader (GoReaderView) ===", after);
            Assert.DoesNotContain("popup", after);
            using var db = Db(phone);
            Assert.Equal(0, db.Table<DeviceRead>().Count());
        }

        /// <summary>
        /// The watchdog's minute is not waited for: the app runs in this process, as the host runs
        /// it, and each attempt runs what the watchdog timer's handler runs when the minute is up.
        /// Then, on the logger heard after the quiet one: scan restarts, a download, a disconnect,
        /// and the options of its stored read dismissed.
        /// </summary>
        [Fact]
        public void AQuietLoggerLeavesARawFileEachAttemptAndTheThirdOffersTheDiagnosticsMail()
        {
            var phone = NewPhone();
            var file = LoggerFile(phone, "quiet", AmbientOnly("100777", "QUIET", 2, 99, 20, packetsSent: 0), AmbientOnly("100888", "SHIP-D", 2, 99, 21));
            var disconnected = new List<string>();
            // The handler records each disconnected logger's name. It is attached to the shared
            // adapter before InProcess starts the app, so it sees every disconnect the app makes.
            Plugin.BLE.CrossBluetoothLE.Current.Adapter.DeviceDisconnected += (s, e) => { lock (disconnected) disconnected.Add(e.Device.Name); };
            InProcess(phone.DataHome, (execute, screens) =>
            {
                execute("ble " + file);
                Until(() => screens().Contains("(row) 100777"));
                execute("tap 100777");
                // Tapping the logger arms the download watchdog with a one-minute interval (60000
                // ms).
                Assert.True(GoReaderViewModel.Download_timer.Enabled);
                Assert.Equal(60000, GoReaderViewModel.Download_timer.Interval);
                var home = Global.Instance().goReaderViewModel_OBJ;
                // A silent attempt leaves a raw file holding only this header, because no packet
                // arrived.
                const string header = "\nLogger Name: 100777\nExpected Records: 10\n\n\n\n";
                void Until(Func<bool> done)
                {
                    // Steps the app by 0.1 s at most 100 times, about 10 s in all, until done
                    // holds, and then fails if it still does not.
                    for (int i = 0; i < 100 && !done(); i++)
                        execute("wait 0.1");
                    Assert.True(done());
                }
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    // Each attempt has connected and read the characteristics.
                    Until(() => GoReaderViewModel.attemptCount == attempt);
                    // The handler runs away from the script's thread, while Until keeps stepping
                    // the app as the raw file is written.
                    ThreadPool.QueueUserWorkItem(_ => home.CloseAndCreateRawCSCFiles());
                    var raw = new FileInfo(Path.Combine(phone.DataHome, $"_Attempt{attempt}_Raw.csv"));
                    // Waits for the file to reach the header's exact length, so its content is not
                    // read while it is still being written.
                    Until(() => { raw.Refresh(); return raw.Exists && raw.Length == header.Length; });
                    Assert.Equal(header, File.ReadAllText(raw.FullName));
                    // The watchdog disconnects the logger it watches, not the one heard last.
                    lock (disconnected)
                        Assert.Equal(Enumerable.Repeat("Go100777", attempt), disconnected);
                }
                Until(() => screens().Contains("Unable to download from the logger. Would you like to send the diagnostics by email?"));
                // After the third attempt the watchdog is off, so no fourth attempt starts.
                Assert.False(GoReaderViewModel.Download_timer.Enabled);
                execute("answer Yes");

                // After two scan restarts and a download, one disconnect opens the results once more.
                var stack = ((Xamarin.Forms.MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail.Navigation.NavigationStack;
                int Results() => stack.Count(page => page is go_nfc_bt.Views.TabbedView);
                execute("tap In Range");
                execute("tap In Range");
                execute("tap 100888");
                Until(() => Results() == 1);
                // Disconnects the logger that the decoder holds in its static connectToDevice
                // field, as if it had dropped after the download.
                Plugin.BLE.CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync((Plugin.BLE.Abstractions.Contracts.IDevice)Decoder.GetField("connectToDevice").GetValue(null));
                execute("wait 0.5");
                Assert.Equal(2, Results());

                // Dismissing the options of a stored read stops the watchdog.
                foreach (var command in new[] { "back", "tap 2", "type 3 ZZZ", "tap In Range", "tap 100888" })
                    execute(command);
                // The watchdog is still running while the stored read's options are shown; back
                // dismisses them and must stop it.
                Assert.True(GoReaderViewModel.Download_timer.Enabled);
                execute("back");
                Assert.False(GoReaderViewModel.Download_timer.Enabled);
            });
            // This is the single mail sent after answering Yes, which the Outbox stub wrote into
            // its own folder under DataHome/outbox.
            var mail = File.ReadAllText(Directory.GetFiles(Path.Combine(phone.DataHome, "outbox"), "message.txt", SearchOption.AllDirectories).Single());
            Assert.Contains("To: support@vendor.example", mail);
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                Assert.Contains($"Attempt{attempt} count: 0", mail);
                // Outbox.Write adds an Attached line only for files that exist at that moment, so
                // this proves each raw file was still present.
                Assert.Contains($"Attached: _Attempt{attempt}_Raw.csv", mail);
            }
        }

        /// <summary>Runs the app in this process on a main thread of its own, through the host's phone, with its data under dataHome.</summary>
        static void InProcess(string dataHome, Action<Action<string>, Func<string>> script)
        {
            // Environment variables are process-wide, so both XDG values are saved here and
            // restored once the thread ends, even when the script has failed.
            var saved = new[] { "XDG_DATA_HOME", "XDG_DOCUMENTS_DIR" }.ToDictionary(name => name, Environment.GetEnvironmentVariable);
            Exception failure = null;
            var main = new Thread(() =>
            {
                try
                {
                    // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the
                    // Preferences and Outbox stubs then work under dataHome.
                    Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                    // Preparing the looper on this new thread makes it the app's main thread;
                    // Forms.Init then leaves it as it is.
                    MainLooper.Prepare();
                    var screens = new StringWriter();
                    // The host is loaded by name and driven through reflection; its Phone gets a
                    // MainActivity and a writer that collects every printed screen.
                    var type = Assembly.Load("AndroidHost").GetType("AndroidHost.Phone", true);
                    var phone = Activator.CreateInstance(type, new MainActivity(), screens);
                    type.GetMethod("Start").Invoke(phone, new object[] { null });
                    script(line => type.GetMethod("Execute").Invoke(phone, new object[] { line }), screens.ToString);
                    // A crash inside the app fails the test, with the screens printed so far as
                    // the message.
                    Assert.False((bool)type.GetProperty("Crashed").GetValue(phone), screens.ToString());
                }
                catch (Exception e)
                {
                    // Reflection wraps the app's exceptions in TargetInvocationException, so the
                    // inner exception is kept to show the real cause.
                    failure = e is TargetInvocationException invocation ? invocation.InnerException : e;
                }
            });
            main.Start();
            main.Join();
            foreach (var variable in saved)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            // The failure is rethrown on the test thread with its original stack trace, after the
            // variables have been restored.
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        // ---- packet decoding (DeviceDataCompression, the app's decoder) ----

        static readonly Type Decoder = Type.GetType("go_nfc_bt.Impl.Bluetooth.DeviceDataCompression, go_nfc_bt", true);
        /// <summary>
        /// Names of the decoder's CompressionCode_ methods, indexed by the format in a packet's low
        /// nibble; a nibble above 7 would index past this array and throw.
        /// </summary>
        static readonly string[] Formats = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven" };
        /// <summary>
        /// The value the decoder leaves in a channel that a logger does not report, as the stored
        /// Humidity of an ambient-only logger shows.
        /// </summary>
        const float None = 8888;

        /// <summary>Decodes the packets in order as the download does; returns (ambient, probe, humidity) per reading.</summary>
        static List<(float, float, float)> Decode(int schema, int records, params string[] packets)
        {
            // Init(null) clears the decoder's static state, so each Decode starts from no
            // readings; then SchemaInfo and ActualRecord set the schema and the number of records
            // expected.
            Decoder.GetMethod("Init").Invoke(null, new object[] { null });
            Decoder.GetField("SchemaInfo").SetValue(null, schema);
            Decoder.GetField("ActualRecord").SetValue(null, (double)records);
            foreach (var hex in packets)
            {
                var packet = hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
                // Bytes 2 and 3 form a little-endian 16-bit number that is passed along with the
                // packet; for example, 03 00 gives 3 and 00 01 gives 256.
                Decoder.GetMethod("CompressionCode_" + Formats[packet[0] & 0x0F]).Invoke(null, new object[] { packet, packet[2] | packet[3] << 8 });
            }
            return ((List<DeviceReading>)Decoder.GetField("deviceReadings").GetValue(null)).Select(r => (r.AmbientTemperature, r.ProbeTemprature, r.Humidity)).ToList();
        }

        /// <summary>
        /// Converts the expected doubles to floats so they compare exactly with the decoder's float
        /// readings.
        /// </summary>
        static List<(float, float, float)> Expect(params (double, double, double)[] readings) => readings.Select(r => ((float)r.Item1, (float)r.Item2, (float)r.Item3)).ToList();

        [Fact]
        public void Format0HoldsEightAmbientWordsAndSkipsFlaggedSlots()
        {
            Assert.Equal(Expect((25, None, None), (25.0625, None, None), (-1, None, None), (100, None, None)),
                Decode(2, 100, "00 00 00 00 90 01 91 01 FF FF F0 0F 40 06 FF FF FF FF FF FF"));
            // Schema 1: whole degrees + 50 and sixteenths away from zero.
            Assert.Equal(Expect((25.5, None, None), (-5.25, None, None)), Decode(1, 100, "00 00 00 00 B8 04 D4 02 FF FF FF FF FF FF FF FF FF FF FF FF"));
        }

        [Fact]
        public void Format1HoldsAmbientAndProbePairs()
        {
            Assert.Equal(Expect((25, 5, None), (-1, None, None), (26, 4.5, None)),
                Decode(2, 100, "01 00 00 00 90 01 50 00 FF FF 00 00 F0 0F FF FF A0 01 48 00"));
        }

        [Fact]
        public void Formats2And3CarryHumidityWithItsFlag()
        {
            Assert.Equal(Expect((25, 5, 50), (20, None, None), (-2.5, 3, 100)),
                Decode(2, 100, "02 00 00 00 90 01 50 00 32 40 01 FF FF B2 D8 0F 30 00 64"));
            Assert.Equal(Expect((25.5, None, 45), (-5.25, None, None), (0, None, 0)),
                Decode(1, 100, "03 00 00 00 B8 04 2D D4 02 B2 20 03 00 FF FF FF FF FF FF"));
        }

        [Fact]
        public void Formats4And5StepFromAnAbsoluteReadingAndStopAtTheRecordCount()
        {
            // A record count of 4 here, and 3 below, is smaller than the packet's slots, so
            // decoding stops there. The other tests pass 100, so the count never cuts them short.
            Assert.Equal(Expect((25, None, None), (25.0625, None, None), (25.125, None, None), (25.0625, None, None)),
                Decode(2, 4, "04 00 00 00 90 01 01 01 81 01 01 01 01 01 01 01 01 01 01 01"));
            // Schema 1: bit 7 adds the whole degrees in bits 4-6 to the previous value cut to whole
            // degrees; the low nibble is the new sixteenths.
            Assert.Equal(Expect((20, None, None), (21.125, None, None), (20.5, None, None), (20, None, None)),
                Decode(1, 4, "04 00 00 00 60 04 92 18 00 00 00 00 00 00 00 00 00 00 00 00"));
            Assert.Equal(Expect((25, 5, None), (25.5, 4.5, None), (25, 5, None)),
                Decode(2, 3, "05 00 00 00 90 01 50 00 08 88 88 08 00 00 00 00 00 00 00 00"));
        }

        [Fact]
        public void Format6StepsAmbientProbeAndHumidityAndSkipsEmptySlots()
        {
            Assert.Equal(Expect((25, 20, 50), (25.125, 19.9375, 52), (25.25, 19.875, 53), (25.375, 19.8125, 54), (25.5, 19.75, 53)),
                Decode(2, 100, "06 00 00 00 90 01 40 01 32 02 81 02 81 9A 02 81 02 81 19"));
            // A packet closed early: the FF slots are empty, the next packet goes on.
            Assert.Equal(Expect((25, 20, 50), (25.125, 19.9375, 52), (25.25, 19.875, 53), (10, 10, 40)),
                Decode(2, 100, "06 00 00 00 90 01 40 01 32 02 81 02 81 9A FF FF FF FF FF FF", "06 00 03 00 A0 00 A0 00 28 FF FF FF FF FF FF FF FF FF FF FF"));
        }

        [Fact]
        public void Format7StepsAmbientAndHumidityAndSkipsOnlySlotsWhoseHumidityIsEmptyToo()
        {
            Assert.Equal(Expect((25, None, 60), (25.0625, None, 60), (25.125, None, 61), (25.1875, None, 60), (25.25, None, 59),
                    (25.1875, None, 60), (25.125, None, 61), (25.0625, None, 61), (25, None, 61)),
                Decode(2, 100, "07 00 00 00 90 01 3C 01 01 98 01 01 11 81 81 99 81 81 88"));
            // FF ambient steps (-127/16 each) are readings while their humidity byte holds data.
            Assert.Equal(Expect((25, None, 60), (17.0625, None, 60), (9.125, None, 60), (0, None, 30)),
                Decode(2, 100, "07 00 00 00 90 01 3C FF FF 88 FF FF FF FF FF FF FF FF FF", "07 00 03 00 00 00 1E FF FF FF FF FF FF FF FF FF FF FF FF"));
        }

        /// <summary>Format 0 packets of eight readings; the download ends early as the idle timer ends it.</summary>
        [Fact]
        public void ReadingsOfALostPacketAreFilledBeforeTheReadingsThatFollowItAlsoAfterAnEarlierSuchDownload()
        {
            // Eight readings per packet; the number given goes into byte 2 and so becomes the
            // packet's second argument.
            string Packet(int first) => $"00 00 {first:X2} 00 " + string.Join(" ", Enumerable.Repeat("90 01", 8));
            void Done() => Decoder.GetMethod("CompressionCode_Done").Invoke(null, new object[] { true });
            // 24 readings: the first download gets the first two packets, the next one loses the first.
            Decode(2, 24, Packet(0), Packet(8));
            Done();
            Decode(2, 24, Packet(8), Packet(16));
            Done();
            var readings = (List<DeviceReading>)Decoder.GetField("deviceReadings").GetValue(null);
            // Positions 9 to 24 are sixteen values, as many as the two packets of the second
            // download carry.
            Assert.Equal(Enumerable.Range(9, 16).Select(p => (double)p), readings.Select(r => r.Position));
        }
    }
}
