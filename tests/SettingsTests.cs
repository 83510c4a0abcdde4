/*
 * Drives the settings page, site sign-in, the startup update check and theme changes on a phone
 * that starts at the home page with the terms already agreed. AgreedPhone writes a fresh
 * preferences file, and ServerData copies the server's data file with one change into a new
 * temporary file, which a separate OversightServerFixture then serves for one run. Each test runs
 * a command list and uses After to take the screen printed after the nth run of a command.
 * Afterwards the tests read phone.Preferences to check which values the app saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The settings page, the site sign-in, the update check and the theme, run from the home page
    /// of a phone that has already agreed to the terms.
    /// </summary>
    public class SettingsTests : IClassFixture<OversightServerFixture>
    {
        /// <summary>
        /// The agreement flags are set first, and any given pair overrides or adds a key. The file
        /// is written from scratch, not merged.
        /// </summary>
        static Phone AgreedPhone(params (string Name, string Value)[] settings)
        {
            var phone = new Phone();
            var values = new Dictionary<string, string> { ["IsEulaAgree"] = "True", ["PersonalInfoTransferredAgree"] = "True" };
            foreach (var (name, value) in settings)
                values[name] = value;
            Directory.CreateDirectory(phone.DataHome);
            File.WriteAllText(Path.Combine(phone.DataHome, "preferences.json"), JsonConvert.SerializeObject(values));
            return phone;
        }

        // What the screen shows after the nth command of that text.
        static string After(string output, string command, int nth = 1) =>
            output.Split("\n> ").Where(part => part.StartsWith(command + "\n")).ElementAt(nth - 1);

        /// <summary>The server stand-in's data file with a change, as a new temporary file.</summary>
        static string ServerData(Action<JObject> change)
        {
            // The base data is read fresh on each call, so every change starts from the same file.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Phone.Root, "stubs/OversightServer/oversight-data.json")));
            change(data);
            // A new GUID in the name keeps parallel or repeated runs from sharing one file.
            var dataFile = Path.Combine(Path.GetTempPath(), "cargo-data-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(dataFile, data.ToString());
            return dataFile;
        }

        [Fact]
        public async Task SettingsChangeTheUnitClearTheHistoryAndSwitchToBluetoothAsHomeShowsOnReturn()
        {
            // This database lives under the test process's XDG_DATA_HOME. The history is cleared
            // first so only NFC-7 is there when the file is copied to the phone.
            var db = new LocalDBService();
            await db.DeleteHistory();
            var device = new Device { SerialNumber = "NFC-7", Type = (int)DeviceTypeEnum.NFC, LastReadTs = DateTime.UtcNow };
            await db.SaveAndUpdateAsync(device);
            var read = new DeviceRead { DeviceId = device.Id, SerialNumber = "NFC-7", RecordTS = device.LastReadTs };
            await db.SaveAndUpdateAsync(read);
            await db.SaveAsync(new DeviceSensorValue { DeviceReadId = read.Id, MaximumTemp = 25, MinimumTemp = 5, AverageTemp = 15 });
            var phone = AgreedPhone();
            File.Copy(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "app.db3"), Path.Combine(phone.DataHome, "app.db3"));

            // Saved afterwards are IsCelsius "False" from "°F", and TimeZoneId Asia/Kolkata with
            // UtcOffsetMinutes 330 from "Kolkata" (5 h 30 × 60). Choosing Bluetooth saves
            // DefaultReader "5".
            var output = phone.Run("answer Close", "tap X", "tap 4", "type 3 °F", "type 4 Kolkata", "back",
                "tap 4", "tap Delete history", "answer Yes", "back",
                "tap 4", "type Reader Bluetooth", "back", "quit");

            Assert.DoesNotContain("Update available", output);
            Assert.Contains("(row) NFC-7 | Max: | 25.0°C", After(output, "tap X"));
            // The picker still shows NFC, because no reader was set and the copied history is NFC.
            Assert.Contains("(picker) Reader: NFC", After(output, "tap 4"));
            Assert.Contains("--- alert: Delete history ---", After(output, "tap Delete history"));
            // The second "back" follows the confirmed delete, so the NFC-7 row must be gone.
            Assert.DoesNotContain("NFC-7", After(output, "back", 2));
            var bluetooth = After(output, "back", 3);
            Assert.Contains("=== GoReader (GoReaderView) ===", bluetooth);
            Assert.Contains("(button) In Range", bluetooth);
            // Returning on the Bluetooth tab starts a scan, which shows this alert.
            Assert.Contains("--- alert: Permission denied ---", bluetooth);
            var saved = phone.Preferences;
            Assert.Equal("5", (string)saved["DefaultReader"]);
            Assert.Equal("False", (string)saved["IsCelsius"]);
            Assert.Equal("Asia/Kolkata", (string)saved["TimeZoneId"]);
            Assert.Equal("330", (string)saved["UtcOffsetMinutes"]);
        }

        [Fact]
        public void SignInPicksAReceiverSiteThatTheHomePageShows()
        {
            var phone = AgreedPhone();
            // The sign-in attempts run in order: empty email, "driver", an unknown address, then
            // valid credentials. Tapping OK before a site is picked brings a prompt, and then
            // South Dock is chosen.
            var output = phone.Run("answer Close", "tap X", "tap 4", "tap switch", "tap Select a Site",
                "tap Sign in", "answer OK", "type Email driver", "tap Sign in", "answer OK",
                "type Email nobody@example.com", "tap Sign in", "answer OK",
                "type Email driver@example.com", "type Password Cargo#2024", "tap Sign in",
                "tap OK", "answer OK", "tap South Dock", "tap OK", "back", "quit");

            Assert.Contains("=== Get Sites (LoginView) ===", After(output, "tap Select a Site"));
            Assert.Contains("Please enter an email", After(output, "tap Sign in"));
            Assert.Contains("Please enter a valid email address", After(output, "tap Sign in", 2));
            Assert.Contains("Sites not found", After(output, "tap Sign in", 3));
            var sites = After(output, "tap Sign in", 4);
            Assert.Contains("=== Select Site (LoginView) ===", sites);
            Assert.Contains("(row) North Warehouse", sites);
            Assert.Contains("(row) South Dock", sites);
            Assert.Contains("Please Select Site to complete Automatic Cloud Upload", After(output, "tap OK"));
            Assert.Contains("(tap) South Dock", After(output, "tap OK", 2));
            var home = After(output, "back");
            Assert.Contains("=== GoReader (GoReaderView) ===", home);
            Assert.Contains("(tap) South Dock", home);
            var saved = phone.Preferences;
            // After the site is chosen, automatic upload is on, and the site and company ids shown
            // here are saved.
            Assert.Equal("True", (string)saved["AutoUpload"]);
            Assert.Equal("102", (string)saved["SelectedSiteID"]);
            Assert.Equal("12", (string)saved["companyId"]);
        }

        [Fact]
        public void SignInOffersEverySiteOfACompany()
        {
            string output;
            // The second site's companyId is changed to 11. Both sites must still be listed after
            // sign-in.
            using (new OversightServerFixture(ServerData(data => data["users"][0]["sites"][1]["companyId"] = 11)))
                output = AgreedPhone().Run("answer Close", "tap X", "tap 4", "tap switch", "tap Select a Site",
                    "type Email driver@example.com", "type Password Cargo#2024", "tap Sign in", "quit");

            var sites = After(output, "tap Sign in");
            Assert.Contains("(row) North Warehouse", sites);
            Assert.Contains("(row) South Dock", sites);
        }

        [Fact]
        public void TermsOpenedFromSettingsShowTheDocumentsAndGoBack()
        {
            var phone = AgreedPhone();
            var output = phone.Run("answer Close", "tap X", "tap 4", "tap Terms and privacy", "tap Back", "quit");

            var terms = After(output, "tap Terms and privacy");
            Assert.Contains("=== TermsAndPrivacyView ===", terms);
            Assert.Contains("characters of HTML", terms);
            // Opened from settings, the terms page has no agree or disagree buttons.
            Assert.DoesNotContain("I Agree", terms);
            Assert.DoesNotContain("I Disagree", terms);
            Assert.Contains("=== Settings (SettingsView) ===", After(output, "tap Back"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ANewerVersionAsksForTheUpdateAndOpensTheStore(bool forced)
        {
            var dataFile = ServerData(data =>
            {
                data["appVersion"]["newVersion"] = "2.0.0";
                // Both the forced and the optional update must show the alert and open the store.
                data["appVersion"]["forceUpdate"] = forced;
            });
            var phone = AgreedPhone();
            string output;
            using (new OversightServerFixture(dataFile))
                output = phone.Run("answer Update", "quit");

            // The alert appears at startup, before the first command.
            Assert.Contains("--- alert: Update available ---", output.Split("\n> ")[0]);
            // Opening the store writes one message.txt under the outbox, and it must hold the
            // store link.
            var opened = Directory.GetFiles(Path.Combine(phone.DataHome, "outbox"), "message.txt", SearchOption.AllDirectories);
            Assert.Contains("https://store.example/apps/go_nfc_bt", File.ReadAllText(Assert.Single(opened)));
        }

        [Fact]
        public void AnUpdateCheckThatCannotReachTheServerHidesTheLoadingIndicator()
        {
            // The address points at a free local port, so the update check cannot connect.
            var closed = $"http://127.0.0.1:{OversightServerFixture.FreePort()}/api/";
            var url = Environment.GetEnvironmentVariable("OVERSIGHT_API_URL");
            Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", closed);
            string output;
            try
            {
                output = AgreedPhone(("DefaultReader", "5")).Run("quit");
            }
            finally
            {
                // The URL is restored in finally, so a failed run does not leave later tests
                // pointed at the free port.
                Environment.SetEnvironmentVariable("OVERSIGHT_API_URL", url);
            }
            Assert.Contains("=== GoReader (GoReaderView) ===", output);
            // The last hide must come after the last show, so the indicator is hidden when the
            // failed check ends.
            Assert.True(output.LastIndexOf("[loading hidden]") > output.LastIndexOf("[loading] "));
        }

        [Fact]
        public void AThemeChangeReappliesTheHomeTab()
        {
            var phone = AgreedPhone(("DefaultReader", "5"));
            var output = phone.Run("answer Close", "theme dark", "answer Close", "theme dark",
                "tap Previously downloaded", "theme light", "quit");

            const string Scan = "--- alert: Permission denied ---";
            // The startup home page, on the Bluetooth reader's in-range tab, already shows the
            // scan alert.
            Assert.Contains(Scan, output.Split("\n> ")[0]);
            // On the in-range tab of the Bluetooth reader the change restarts the scan; the same
            // theme again changes nothing, and on the downloaded tab no scan starts.
            Assert.Contains(Scan, After(output, "theme dark"));
            Assert.DoesNotContain(Scan, After(output, "theme dark", 2));
            Assert.DoesNotContain(Scan, After(output, "theme light"));
        }
    }
}
