/*
 * Drives the share popup for one device whose id arrives as navigation data. Every command reloads
 * what it needs from the local database by that id. Upload sends the stored blob through the
 * upload service and records the server's id. The three export commands build the same string rows
 * through LoadReadings and differ only in the writer that turns the rows into a file, while
 * ShareDiagnostics writes the stored raw data. Each file goes to the documents folder, named by
 * serial number, and is then passed to the platform share sheet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cargo.MELMENO.Core.CrossNFC;
using Cargo.MELMENO.Core.ValueConverters;
using Cargo.MELMENO.Core.ViewModel;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.Request;
using Cargo.MELMENO.Model.Response;
using Cargo.MELMENO.Model.Share;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Setting;
using ClosedXML.Excel;
using go_nfc_bt.Resx;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Cargo.MELMENO.Model.SqliteEntities.Device;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// The share popup of a device's results: upload of its latest read, the readings as CSV, PDF
    /// or XLSX (a header with the logger and its summary, then one ShareTemperature row per
    /// reading, in °C and °F), and the raw data for diagnostics. Files are written to the
    /// documents folder and handed to the share sheet. Opened with the device id as navigation
    /// data.
    /// </summary>
    public class ShareViewModel : ViewModelBase
    {
        readonly ILocalDBService _localDBSvc;
        readonly IUploadLoggerService _uploadService;
        /// <summary>
        /// Set by InitializeAsync; every command reads the device by this id, so initialization
        /// must come first.
        /// </summary>
        int deviceId;
        UserSiteResponse _selectedSite;
        ObservableCollection<UserSiteResponse> _sitelist = new ObservableCollection<UserSiteResponse>();

        public ShareViewModel(ILocalDBService localDBService, IUploadLoggerService uploadService)
        {
            _localDBSvc = localDBService;
            _uploadService = uploadService;
            UploadCommad = new Command(async () => await Upload());
            // Each export command passes its file extension and the matching writer to
            // ShareReadings.
            ShareCSVCommad = new Command(async () => await ShareReadings("csv", WriteCsv));
            SharePDFCommad = new Command(async () => await ShareReadings("pdf", WritePdf));
            ShareELSXCommad = new Command(async () => await ShareReadings("xlsx", WriteXlsx));
            DiagnosticsCommad = new Command(async () => await ShareDiagnostics());
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The unboxing cast throws unless the parameter is a boxed int.
            deviceId = (int)navigationData;
            // The site chosen at sign-in is the one uploads go to.
            if (SettingsPreference.SelectedSiteID != -1)
                SelectedSite = new UserSiteResponse { siteId = SettingsPreference.SelectedSiteID, siteName = SettingsPreference.SelectedSite };
            return Task.FromResult(true);
        }

        public ObservableCollection<UserSiteResponse> Sitelist
        {
            get => _sitelist;
            set => SetProperty(ref _sitelist, value);
        }

        public UserSiteResponse SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
        }

        public ICommand UploadCommad { get; }
        public ICommand ShareCSVCommad { get; }
        public ICommand SharePDFCommad { get; }
        public ICommand ShareELSXCommad { get; }
        public ICommand DiagnosticsCommad { get; }

        public ICommand ClosePopupCommand => new Command(async () =>
        {
            await PopupNavigation.Instance.PopAsync(true);
        });

        /// <summary>
        /// Sends the device's latest read to the selected site as the automatic upload does; on
        /// success the device is marked uploaded with the server's id.
        /// </summary>
        async Task Upload()
        {
            // A missing site and a site with id -1 both stop here, before anything is read or
            // sent.
            if (SelectedSite == null || SelectedSite.siteId == -1)
            {
                await DialogService.ShowAlertAsync(Resources.Alert_, Resources.ItsMandatoryToSelectSite, Resources.Ok);
                return;
            }
            var device = await _localDBSvc.QueryAsync<Device>(deviceId);
            DialogService.ShowLoading("loading...");
            try
            {
                var response = await _uploadService.UploadLogger(new UploadLoggerRequest
                {
                    readerType = device.Type == (int)DeviceTypeEnum.NFC ? "NFC" : "BT",
                    readTime = DateTime.SpecifyKind(device.LastReadTs.Value, DateTimeKind.Utc),
                    frasIgnore = true,
                    serialNumber = device.SerialNumber,
                    reader = new ReaderDic { serialNumber = CrossNFCEx.deviceID ?? "Android", name = SettingsPreference.DeviceName },
                    referenceNumber = "",
                    siteId = SelectedSite.siteId,
                    sourceBlob = ScanNFCViewModel.RestructuringBlobdata(device.base64String)
                });
                // The loading indicator is hidden before any toast or alert, on both the success
                // path and the catch path.
                DialogService.HideLoading();
                // An ErrorCode of 0 means success; any other code shows the server's
                // ErrorDescription.
                if (response.ErrorCode == 0)
                {
                    device.IsUpload = true;
                    device.UploadId = response.id;
                    // The device was read from the database, so its Id is set and the save updates
                    // its row.
                    await _localDBSvc.SaveAndUpdateAsync(device);
                    DialogService.ShowToast(Resources.UPLOAD + " " + response.id);
                }
                else
                    await DialogService.ShowAlertAsync(Resources.Alert_, response.ErrorDescription, Resources.Ok);
            }
            catch (Exception)
            {
                // Any failure ends here with a generic alert, after the loading dialog is hidden.
                DialogService.HideLoading();
                await DialogService.ShowAlertAsync(Resources.Alert_, Resources.Anerroruploading, Resources.Ok);
            }
        }

        /// <summary>
        /// The logger and summary lines, the column titles, and the latest read's readings as
        /// ShareTemperature rows in the CSV time format; the no-data value gives empty cells.
        /// </summary>
        async Task<(Device device, List<string[]> header, List<ShareTemperature> rows)> LoadReadings()
        {
            var device = await _localDBSvc.QueryAsync<Device>(deviceId);
            // Only the device's most recent read is exported.
            int readId = await _localDBSvc.GetTheLastRecordByDeviceId(deviceId);
            var read = await _localDBSvc.QueryAsync<DeviceRead>(readId);
            // When no summary row exists, a new DeviceSensorValue is used, so the summary cells
            // hold its default values.
            var sensor = (await _localDBSvc.QueryAsync<DeviceSensorValue>(x => x.DeviceReadId == readId)).FirstOrDefault() ?? new DeviceSensorValue();
            // Sorting by timestamp makes the rows run from oldest to newest.
            var readings = await _localDBSvc.Table<DeviceReading>().Where(x => x.DeviceReadId == readId).OrderBy(x => x.TS).ToListAsync();
            // The summary lines use the unit chosen in settings, while the reading columns always
            // give both units.
            string unit = SettingsPreference.IsCelsius ? "°C" : "°F";
            var header = new List<string[]>
            {
                new[] { Resources.SerialNo, device.SerialNumber },
                new[] { Resources.ShipmentName, device.ShipmentName },
                new[] { "Start", read?.StartTS == null ? "" : GlobalizedConverter.CSVTimeConvert(read.StartTS.Value) },
                new[] { "End", read?.EndTS == null ? "" : GlobalizedConverter.CSVTimeConvert(read.EndTS.Value) },
                new[] { "Sampling period (s)", sensor.SamplingPeriod.ToString() },
                new[] { "Minimum (" + unit + ")", sensor.MinimumTemp_Without_Degree },
                new[] { "Maximum (" + unit + ")", sensor.MaximumTemp_WithoutDegree },
                new[] { "Average (" + unit + ")", sensor.AverageTemp_WithoutDegree },
                new[] { "MKT (" + unit + ")", sensor.MKT_Without_Degree },
                new[] { "Low limit (" + unit + ")", sensor.LowAmbientRange_WithOutDegree },
                new[] { "High limit (" + unit + ")", sensor.HightAmbientRange_WithOutDegree },
                new string[0],
                new[] { "Time", "Ambient (°C)", "Ambient (°F)", "Probe (°C)", "Probe (°F)", "Humidity (%)" }
            };
            // As on the table tab: probe and humidity for Bluetooth loggers, or where a probe value is stored.
            bool isBT = device.Type == (int)DeviceTypeEnum.BT;
            var rows = readings.Select(r => new ShareTemperature
            {
                Time = new DeviceTemperature(r.AmbientTemperature, r.TS, TemperatureTypeEnum.AmbientRange).CSV_TS_Local,
                AmbientTemperature = Celsius(r.AmbientTemperature),
                AmbientTemperatureF = Fahrenheit(r.AmbientTemperature),
                ProbeTemperature = isBT || r.ProbeTemprature != 0 ? Celsius(r.ProbeTemprature) : "",
                ProbeTemperatureF = isBT || r.ProbeTemprature != 0 ? Fahrenheit(r.ProbeTemprature) : "",
                Humidity = (isBT || r.ProbeTemprature != 0) && r.Humidity != SqliteConstants.noDataBogusValue ? r.Humidity.ToString("0") : ""
            }).ToList();
            return (device, header, rows);
        }

        /// <summary>
        /// The no-data marker becomes an empty cell, and other values get one decimal in the
        /// current culture, so 21.46 gives 21.5; the decimal separator may be a comma, which
        /// WriteCsv then quotes.
        /// </summary>
        static string Celsius(float value) => value == SqliteConstants.noDataBogusValue ? "" : value.ToString("0.0");

        /// <summary>
        /// The check runs on the Celsius value before conversion, so the marker never turns into a
        /// Fahrenheit number; 20 gives 68.0.
        /// </summary>
        static string Fahrenheit(float value) => value == SqliteConstants.noDataBogusValue ? "" : TemperatureConvert.CelsiusToFahrenheit(value).ToString("0.0");

        /// <summary>
        /// The cell order matches the column titles that end the header.
        /// </summary>
        static string[] Cells(ShareTemperature row) => new[] { row.Time, row.AmbientTemperature, row.AmbientTemperatureF, row.ProbeTemperature, row.ProbeTemperatureF, row.Humidity };

        async Task ShareReadings(string extension, Action<string, List<string[]>> write)
        {
            var (device, header, rows) = await LoadReadings();
            // A second export with the same serial and format overwrites the earlier file.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), device.SerialNumber + "_Readings." + extension);
            // The header lines and the reading rows form one list, so each writer sees a single
            // ordered table.
            write(path, header.Concat(rows.Select(Cells)).ToList());
            await Share.RequestAsync(new ShareFileRequest { Title = device.SerialNumber, File = new ShareFile(path) });
        }

        static void WriteCsv(string path, List<string[]> lines)
        {
            // Cells containing a comma are wrapped in quotes, and null cells become empty text in
            // the join.
            File.WriteAllLines(path, lines.Select(cells => string.Join(",", cells.Select(c => c != null && c.Contains(",") ? "\"" + c + "\"" : c))));
        }

        static void WriteXlsx(string path, List<string[]> lines)
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add("Readings");
                for (int i = 0; i < lines.Count; i++)
                    for (int j = 0; j < lines[i].Length; j++)
                        sheet.Cell(i + 1, j + 1).Value = lines[i][j];
                workbook.SaveAs(path);
            }
        }

        static void WritePdf(string path, List<string[]> lines)
        {
            var document = new PdfDocument();
            var font = new XFont("DejaVu Sans", 9, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            const double lineHeight = 14, margin = 40;
            PdfPage page = null;
            XGraphics graphics = null;
            double y = 0;
            foreach (var cells in lines)
            {
                // A new page starts before the first line and whenever y passes the page height
                // less the bottom margin, and the previous page's graphics is disposed first.
                if (page == null || y > page.Height.Point - margin)
                {
                    graphics?.Dispose();
                    page = document.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    // Each page starts 40 points from the top; at 14 points per line, an
                    // 842-point-high page holds 55 lines, at y = 40 through 796.
                    y = margin;
                }
                for (int j = 0; j < cells.Length; j++)
                    graphics.DrawString(cells[j] ?? "", font, XBrushes.Black, margin + j * 85, y);
                y += lineHeight;
            }
            // The last page's graphics is disposed before saving; with no lines, the document has
            // no pages.
            graphics?.Dispose();
            document.Save(path);
        }

        /// <summary>The device's raw data, as stored at its read, as a file for diagnostics.</summary>
        async Task ShareDiagnostics()
        {
            var device = await _localDBSvc.QueryAsync<Device>(deviceId);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), device.SerialNumber + "_RawData.txt");
            // A device without raw data gives an empty file instead of failing.
            File.WriteAllText(path, device.Arr_RawData ?? "");
            await Share.RequestAsync(new ShareFileRequest { Title = Resources.Diagnostics, File = new ShareFile(path) });
        }
    }
}
