/*
 * Drives the app's share popup through scripted taps on a stored read and checks what lands on
 * disk: CSV, XLSX, PDF and raw-data files in the outbox, and uploaded JSON in the test server's
 * reads folder. Share builds the tap script and Shared finds each produced file. So each test
 * edits the database first, then shares, then inspects the files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cargo.MELMENO.Model.SqliteEntities;
using ClosedXML.Excel;
using PdfSharpCore.Pdf.IO;
using SQLite;
using Xunit;

namespace Cargo.MELMENO.Tests
{
    /// <summary>
    /// The share popup as the program opens it: the stored NFC read's table tab, its share icon,
    /// then the popup's buttons (18 upload, 19 CSV, 20 PDF, 21 diagnostics, 22 XLSX).
    /// </summary>
    public class ShareTests : IClassFixture<OversightServerFixture>
    {
        /// <summary>
        /// xUnit shares this fixture across both tests. Its ReadsFolder is where the uploaded reads
        /// are looked for.
        /// </summary>
        readonly OversightServerFixture server;
        public ShareTests(OversightServerFixture server) { this.server = server; }

        /// <summary>
        /// Every script opens the NFC read's table and share icon, appends the given buttons, and
        /// ends with quit. The returned transcript is what the assertions search.
        /// </summary>
        static string Share(Phone phone, params string[] buttons) =>
            phone.Run(new[] { "tap Previously downloaded", "tap NFC0012345", "tap Table", "tap 7" }.Concat(buttons).Append("quit").ToArray());

        /// <summary>
        /// Searches every subfolder of outbox. Single fails the test when the name matches no file
        /// or more than one.
        /// </summary>
        static string Shared(Phone phone, string name) =>
            Directory.GetFiles(Path.Combine(phone.DataHome, "outbox"), name, SearchOption.AllDirectories).Single();

        [Fact]
        public void CsvPdfXlsxAndDiagnosticsEachPutTheReadInTheOutbox()
        {
            var phone = ResultsTests.PhoneWithTwoDevices();
            using (var db = new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3")))
            {
                var device = db.Table<Device>().Single(d => d.SerialNumber == "NFC0012345");
                // Gives the read raw data, and the same string must come back verbatim in the
                // RawData file.
                device.Arr_RawData = "0a,0b,ff";
                db.Update(device);
            }
            Assert.Contains("--- popup: ShareView ---", Share(phone, "tap 19", "tap 20", "tap 22", "tap 21"));

            var csv = File.ReadAllLines(Shared(phone, "NFC0012345_Readings.csv"));
            Assert.Contains("Serial No,NFC0012345", csv);
            Assert.Contains("MKT (°C),4.6", csv);
            // Only lines after the Time header are compared. The 09:00 row has no reading, so
            // every column after the time is empty.
            Assert.Equal(new[] { "2024/05/01 08:00 AM,4.0,39.2,,,", "2024/05/01 08:30 AM,9.5,49.1,,,", "2024/05/01 09:00 AM,,,,,", "2024/05/01 09:30 AM,1.5,34.7,,," },
                         csv.SkipWhile(line => !line.StartsWith("Time,")).Skip(1));

            using (var workbook = new XLWorkbook(Shared(phone, "NFC0012345_Readings.xlsx")))
            {
                // Each used row is read as its first six cells joined by commas, with trailing
                // commas cut so that empty cells compare equal to the CSV.
                var rows = workbook.Worksheet(1).RowsUsed().Select(row => string.Join(",", row.Cells(1, 6).Select(c => c.GetString())).TrimEnd(','));
                // Blank CSV lines are dropped because RowsUsed skips empty rows. Apart from that,
                // the sheet must match the CSV line for line.
                Assert.Equal(csv.Where(line => line.Length > 0).Select(line => line.TrimEnd(',')), rows);
            }

            var pdf = PdfReader.Open(Shared(phone, "NFC0012345_Readings.pdf"), PdfDocumentOpenMode.ReadOnly);
            // Decoded content streams are read as Latin-1 text, where shown strings appear as
            // parenthesised PDF literals, hence the "(" + cell + ")" checks.
            var text = string.Concat(pdf.Pages.Cast<PdfSharpCore.Pdf.PdfPage>().Select(page =>
                string.Concat(Enumerable.Range(0, page.Contents.Elements.Count).Select(i => Encoding.Latin1.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue)))));
            foreach (var cell in new[] { "NFC0012345", "2024/05/01 08:30 AM", "9.5", "49.1", "34.7" })
                Assert.Contains("(" + cell + ")", text);

            Assert.Equal("0a,0b,ff", File.ReadAllText(Shared(phone, "NFC0012345_RawData.txt")));
        }

        [Fact]
        public void UploadSendsTheReadToTheChosenSiteAndWithoutASiteSaysOneIsMandatory()
        {
            var phone = ResultsTests.PhoneWithTwoDevices();
            // No site is stored yet, so upload stops with this message instead of sending.
            Assert.Contains("It's mandatory to select a site", Share(phone, "tap 18"));

            ResultsTests.SetPreferences(phone, new Dictionary<string, string> { ["SelectedSiteID"] = "101", ["SelectedSite"] = "North Warehouse" });
            using (var before = new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3")))
            {
                var stored = before.Table<Device>().Single(d => d.SerialNumber == "NFC0012345");
                // Eighty bytes valued 1 to 80. Dropping the first 64 leaves bytes 65 to 80, the
                // sixteen that are checked below.
                stored.base64String = System.Convert.ToBase64String(Enumerable.Range(0, 80).Select(i => (byte)(i + 1)).ToArray());
                before.Update(stored);
            }
            Share(phone, "tap 18", "wait 2");
            var home = phone.Run("tap Previously downloaded", "tap BT7654321", "tap Table", "tap 7", "tap 20", "wait 2", "back", "quit");
            using var db = new SQLiteConnection(Path.Combine(phone.DataHome, "app.db3"));
            var device = db.Table<Device>().Single(d => d.SerialNumber == "NFC0012345");
            Assert.True(device.IsUpload);
            // The server stores each read in a file named after the UploadId recorded on the
            // device row.
            var upload = File.ReadAllText(Path.Combine(server.ReadsFolder, device.UploadId + ".json"));
            Assert.Contains("\"serialNumber\": \"NFC0012345\"", upload);
            // The blob goes as the automatic upload sends it: without the label's first 64 bytes.
            Assert.Contains(System.Convert.ToBase64String(Enumerable.Range(65, 16).Select(i => (byte)i).ToArray()), upload);
            // A Bluetooth read has no raw data: it goes as "BT" without a blob.
            var bluetooth = db.Table<Device>().Single(d => d.SerialNumber == "BT7654321");
            Assert.True(bluetooth.IsUpload);
            Assert.Contains("\"readerType\": \"BT\"", File.ReadAllText(Path.Combine(server.ReadsFolder, bluetooth.UploadId + ".json")));
            Assert.Matches(@"\(row\) BT7654321 .*\(StreamImageSource\)", home);
        }
    }
}
