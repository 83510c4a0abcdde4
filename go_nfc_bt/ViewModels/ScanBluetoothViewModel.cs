/*
 * Downloads logged readings from a Bluetooth LE logger and hands them to the static
 * DeviceDataCompression decoder. Loaded unpacks the navigation tuple and calls ConnectToDevice.
 * That method connects, reads the logger's settings from fixed characteristic positions into
 * DeviceDataCompression, then subscribes to notifications on characteristic 8. Each notification
 * goes to GetLoggerData, which appends the bytes as text, drops repeated 16-bit timestamps and
 * decodes the packet by its low nibble. It then restarts a 10-second one-shot timer, so
 * finalization runs either when the decoded count reaches ActualRecord or when no packet arrives
 * for 10 seconds. Finalization saves through CompressionCode_Done, can delete the device's
 * previous record, and navigates to TabbedViewModel; along the way it shares static state with
 * GoReaderViewModel and CrossNFCEx.
 */
using go_nfc_bt.Impl.Bluetooth;
using Cargo.MELMENO.Services.Interface;
using Cargo.MELMENO.Core.ViewModel;
using System;
using System.Threading.Tasks;
using System.Timers;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Xamarin.Forms;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using System.Text;
using Cargo.MELMENO.Setting;
using go_nfc_bt.Resx;
using Cargo.MELMENO.Core.CrossNFC;
using Device = Cargo.MELMENO.Model.SqliteEntities.Device;

namespace go_nfc_bt.ViewModels
{
    /// <summary>
    /// Per-download values live in instance fields, but the decoder, download timer, raw-text
    /// buffers and disconnect flag are static members of other classes, so whatever this view model
    /// writes there is visible to every other user of those classes.
    /// </summary>
    public class ScanBluetoothViewModel : ViewModelBase
    {
        private string _percentage;
        private double _percentageValue;

        private bool _percentageVisible;
        /// <summary>
        /// The field is replaced on every packet, so the Elapsed handlers act only when the timer
        /// that raised the event is still the one this field holds; a replaced timer can still
        /// raise Elapsed after Stop. System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        public System.Timers.Timer decompressionTimer = new System.Timers.Timer();

        /// <summary>
        /// Injected service: handed to DeviceDataCompression.Init and used to look up and delete
        /// the device's previous stored record when overwriting.
        /// </summary>
        private readonly ILocalDBService _localDBSvc;

        /// <summary>
        /// Set in Loaded before ConnectToDevice runs, because ConnectToDevice and the notification
        /// handler use these fields rather than parameters.
        /// </summary>
        private IAdapter adapter;
        private IDevice connectToDevice;
        private Device device;


        private string _operationText;
        /// <summary>
        /// When true, every finalization path looks up the device's last stored record id before
        /// saving and deletes that id after a successful save; Loaded leaves it unchanged when the
        /// tuple carries null.
        /// </summary>
        private bool is_overwrite_Previous;

        /// <summary>
        /// Holds one quoted entry per received packet, separated by a comma and a newline;
        /// ConnectToDevice replaces it with an empty builder at the start of each download.
        /// </summary>
        private StringBuilder sb_rawData = new StringBuilder();

        /// <summary>
        /// Set false when a session starts or connects, true from BluetoothDispose, and taken from
        /// the tuple's last item in Loaded.
        /// </summary>
        public bool isDispose = false;
        /// <summary>
        /// Incremented once per GetLoggerData call and written to the console.
        /// </summary>
        public int packetCount = 0;
        bool cameFirstTimeMissmatch = false;
        public bool IsDispose {
            get => isDispose;
            set => SetProperty(ref isDispose, value, nameof(IsDispose));
        }

        /// <summary>
        /// Hidden once data reading begins in ConnectToDevice and shown again by BluetoothDispose.
        /// </summary>
        public bool _isClosebtn_Visible = true;
        public bool _IsClosebtn_Visible
        {
            get => _isClosebtn_Visible;
            set => SetProperty(ref _isClosebtn_Visible, value, nameof(_IsClosebtn_Visible));
        }



        public double PercentageValue
        {
            get => _percentageValue;
            set => SetProperty(ref _percentageValue, value);
        }

        public string Percentage
        {
            get => _percentage;
            set => SetProperty(ref _percentage, value);
        }

        public bool PercentageVisible
        {
            get => _percentageVisible;
            set => SetProperty(ref _percentageVisible, value);
        }

        public string OperationText
        {
            get => _operationText;
            set => SetProperty(ref _operationText, value);
        }

        /// <summary>
        /// Set per platform in InitializeAsync; the page binds its grid layout to it.
        /// </summary>
        private Rectangle _gridMargin;
        public Rectangle GridMargin
        {
            get => _gridMargin;
            set => SetProperty(ref _gridMargin, value);
        }

        /// <summary>
        /// Only stores the database service; connection state arrives later through Loaded.
        /// </summary>
        public ScanBluetoothViewModel(ILocalDBService localDBService)
        {
            System.Console.WriteLine("ScanBluetoothViewModel called");
            System.Console.WriteLine("ScanBluetoothViewModel " + IsDispose.ToString());
            _localDBSvc = localDBService;
        }

        /// <summary>
        /// Prepares the page for a new session before Loaded supplies the device. It starts a
        /// 10-second one-shot timer whose handler only disposes it, and picks the grid layout by
        /// platform. IsBusy is cleared in the finally block whether or not an exception reached the
        /// alert.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {

            IsDispose = false;
            System.Console.WriteLine("InitializeAsync called");
            System.Console.WriteLine("InitializeAsync isDispose " + IsDispose.ToString());
            // Clears the shared disconnect flag, so a dispose from an earlier session does not
            // make the notification handler drop packets or make finalization skip the save.
            CrossNFCEx.IsBTDisConnected = false;
            decompressionTimer = new System.Timers.Timer();
            decompressionTimer.Interval = 10000;
            decompressionTimer.Start();
            decompressionTimer.AutoReset = false;
            decompressionTimer.Elapsed += TimerOnElapsedForFirstTime;
            try
            {
                IsBusy = true;
                OperationText = Resources.Initialization;
                // RuntimePlatform is compared with the literal "iOS"; every other platform takes
                // the second layout.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    GridMargin = new Rectangle(12, 50, 12, -200);

                }
                else
                {
                    GridMargin = new Rectangle(12, 50, 12, -350);

                }
            }
            catch (Exception)
            {
                await DialogService.ShowAlertAsync(Resources.ExceptionTitle, Resources.ExceptionMessage, Resources.DialogOk);
            }
            finally
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// navigationData must be boxed as exactly the tuple (IAdapter, IDevice, Device, DateTime?,
        /// bool?, bool). Any other type makes the cast throw InvalidCastException, and null makes
        /// the unbox throw NullReferenceException. The deconstructed adapter and device are locals
        /// that hide the fields of the same names.
        /// </summary>
        public override async Task Loaded(object navigationData)
        {
            var (adapter, device, selectedDevice, lastTS, overwritePrevious, fromDisposePopup) = ((IAdapter, IDevice, Device, DateTime?, bool?, bool))navigationData;
            this.connectToDevice = device;
            // Must be assigned before the call below, because ConnectToDevice reads the adapter
            // field, not a parameter.
            this.adapter = adapter;
            if (overwritePrevious.HasValue)
            {
                is_overwrite_Previous = overwritePrevious.Value;
            }

            IsDispose = fromDisposePopup;
            await ConnectToDevice(device, selectedDevice, lastTS);
        }


        /// <summary>
        /// The getter builds a new Command on each read.
        /// </summary>
        public ICommand DisposePopupCommand => new Command(BluetoothDispose);


        /// <summary>
        /// Cancels a download from the popup. It stops the GoReaderViewModel download timer and
        /// raises the shared disconnect flag, so the next notification disconnects instead of
        /// decoding and finalization skips CompressionCode_Done. It then disconnects the device and
        /// navigates back to GoReaderViewModel. Being async void, its exceptions are not returned
        /// to the command.
        /// </summary>
        private async void BluetoothDispose()
        {

            LogService.Log("BluetoothScan", "BluetoothDispose Called ", SettingsPreference.DeviceName, new { Method_name = "BluetoothDispose", Page = "ScanBluetoothViewModel" });

            _IsClosebtn_Visible = true;

            // Stopped and closed, but the static field keeps the object.
            if (GoReaderViewModel.Download_timer != null)
            {
                GoReaderViewModel.Download_timer.Stop();
                GoReaderViewModel.Download_timer.Close();
            }


            CrossNFCEx.IsBTDisConnected = true;
            IsDispose = true;
            OperationText = Resources.Disconnectingfromdevice;
            GoReaderViewModel.attemptCount = 0;

            (NavigationService.GetCurrentView().BindingContext as GoReaderViewModel)?.disconnectDevice();

            await adapter.DisconnectDeviceAsync(connectToDevice);
            await NavigationService.NavigateToAsync<GoReaderViewModel>();
        }

        /// <summary>
        /// Pops all popups only when the stack is non-empty; it is async void, so callers continue
        /// before the popups are gone.
        /// </summary>
        async private void ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
        }
        /// <summary>
        /// Prepares the static decoder state before connecting, so everything is set by the time
        /// notifications arrive. On DeviceConnectionException it shows the error text and returns
        /// without subscribing. After connecting, it reads characteristics of the last service by
        /// position: 1 for the ambient range, 2 for the sampling period, 4 for the shipment name, 5
        /// for record count and time period, and 8 for notifications. Any exception after
        /// connecting, including a service or characteristic list too short for these positions,
        /// ends in the outer catch with the disconnected text.
        /// </summary>
        async Task ConnectToDevice(IDevice device, Device selectedDevice, DateTime? lastRecordTS = null)
        {
            LogService.Log("BluetoothScan", "ConnectToDevice Called ", SettingsPreference.DeviceName, new { Method_name = "ConnectToDevice", Page = "ScanBluetoothViewModel", SerialNumber = selectedDevice.SerialNumber, LastReadTS = selectedDevice.LastReadTs, SchemaInfo = selectedDevice.SchemeaInfo });
            IsDispose = false;
            System.Console.WriteLine("ConnectToDevice called");
            OperationText = Resources.Startconnectingdevice;
            DeviceDataCompression.Init(_localDBSvc);
            DeviceDataCompression.Device = selectedDevice;
            DeviceDataCompression.LastTS = lastRecordTS;

            DeviceDataCompression.Device.Type = (int)DeviceTypeEnum.BT;
            DeviceDataCompression.Device.IsUpload = false;
            DeviceDataCompression.connectToDevice = device;
            DeviceDataCompression.adapter = adapter;
            DeviceDataCompression.SchemaInfo = selectedDevice.SchemeaInfo;
            // Scanning is stopped before the connection attempt, whether or not the connection
            // then succeeds.
            await adapter.StopScanningForDevicesAsync();
            try
            {
                await adapter.ConnectToDeviceAsync(device);
                OperationText = Resources.ConnectionSucceeded;
            }
            catch (DeviceConnectionException)
            {
                OperationText = Resources.ConnectionError;
                return;
            }

            try
            {
                if (device != null)
                {
                    // Clears the shared raw-text buffers and the local builder, so entries from an
                    // earlier download are not carried into this one.
                    GoReaderViewModel.rawData_str = "";
                    GoReaderViewModel.rawDataCount = 0;
                    sb_rawData = new StringBuilder();
                    _IsClosebtn_Visible = false;
                    OperationText = Resources.Readingdata;

                    var services = await device.GetServicesAsync();
                    if (services != null)
                    {
                        var characteristics = await services.Last().GetCharacteristicsAsync();
                        if (characteristics != null)
                        {
                            // Counts download attempts on the shared GoReaderViewModel counter;
                            // completion and BluetoothDispose set it back to 0.
                            GoReaderViewModel.attemptCount += 1;
                            DeviceDataCompression.writeCharacteristic_FFF2 = characteristics[1];
                            //Read ambient temperature range and put in DeviceDataCompression
                            var byteArrayOfAmbentTemp = await characteristics[1].ReadAsync();
                            // Both bounds of the ambient range are decoded from a single read of
                            // characteristic 1, which is also kept as a write target.
                            DeviceDataCompression.sensorValue.HightAmbientRange = DeviceDataCalculate.CalculateHighTemperature(byteArrayOfAmbentTemp);
                            DeviceDataCompression.sensorValue.LowAmbientRange = DeviceDataCalculate.CalculateLowTemperature(byteArrayOfAmbentTemp);

                            var byteArrayOfSamplingTmePeriod = await characteristics[2].ReadAsync();
                            // Only a 4-byte reply updates the period; any other length keeps the
                            // SamplingTimePeriod already held by DeviceDataCompression, which the
                            // record-period product below then uses.
                            if (byteArrayOfSamplingTmePeriod.Length == 4)
                            {
                                DeviceDataCompression.SamplingTimePeriod = DeviceDataCalculate.TemperatureSamplingPeriod(byteArrayOfSamplingTmePeriod);
                                DeviceDataCompression.sensorValue.SamplingPeriod = Convert.ToInt32(DeviceDataCompression.SamplingTimePeriod);
                            }

                            var byteArrayOfSerialNumber = await characteristics[4].ReadAsync();
                            DeviceDataCompression.writeCharacteristic_FFF5 = characteristics[4];
                            //SerialNumber
                            // A reply shorter than 10 bytes leaves ShipmentName untouched. Every
                            // zero byte is dropped before UTF-8 decoding, not only trailing ones:
                            // 'A','B',0,0 gives "AB".
                            if (byteArrayOfSerialNumber.Length >= 10)
                            {
                                var byteArrayOfSerialNumberCopy = new byte[byteArrayOfSerialNumber.Length];
                                Array.Copy(byteArrayOfSerialNumber, 0, byteArrayOfSerialNumberCopy, 0, byteArrayOfSerialNumber.Length);

                                var shipmentNameBytes = byteArrayOfSerialNumberCopy.Where(b => b != 0x00).ToArray();
                                DeviceDataCompression.Device.ShipmentName = System.Text.Encoding.UTF8.GetString(shipmentNameBytes);
                            }

                            var byteArrayOfRecordAndTimePeriod = await characteristics[5].ReadAsync();
                            // An 8-byte reply holds the time period in bytes 0 to 3 and the record
                            // count in bytes 4 to 7; any other length leaves ActualRecord as it
                            // was.
                            if (byteArrayOfRecordAndTimePeriod.Length == 8)
                            {

                                //Convert actual record count
                                var byteArrayOfActualRecordValue = new byte[4];
                                Array.Copy(byteArrayOfRecordAndTimePeriod, 4, byteArrayOfActualRecordValue, 0, 4);
                                DeviceDataCompression.ActualRecord = DeviceDataCalculate.CalculateRecord(byteArrayOfActualRecordValue);

                                Console.WriteLine($"DeviceDataCompression.ActualRecord {DeviceDataCompression.ActualRecord}");

                                // From 65535 records upward the download is refused before
                                // subscribing: the download timer is stopped, the device is
                                // disconnected and the user is alerted. The alert number is
                                // ActualRecord divided by 288, rounded to one decimal, so 86400
                                // records show "300".
                                if (DeviceDataCompression.ActualRecord >= 65535)
                                {
                                    double days = DeviceDataCompression.ActualRecord / 288;
                                    if (GoReaderViewModel.Download_timer != null)
                                    {
                                        GoReaderViewModel.Download_timer.Stop();
                                        GoReaderViewModel.Download_timer.Close();
                                    }

                                    await adapter.DisconnectDeviceAsync(connectToDevice);
                                    await DialogService.ShowAlertAsync(Resources.Alert__, string.Format(Resources.Toomuchdata, Math.Round(days, 1).ToString()), Resources.DialogOk);
                                    ClosePopup();
                                    return;

                                }

                                var byteArrayOfTimePeriod = new byte[4];
                                Array.Copy(byteArrayOfRecordAndTimePeriod, 0, byteArrayOfTimePeriod, 0, 4);
                                var TimePeriod = DeviceDataCalculate.CalculateTimePeriod(byteArrayOfTimePeriod);
                                Console.WriteLine($"TimePeriod -> {TimePeriod}");
                                // Record count times sampling period: 1000 records with a period
                                // of 300 give 300000.
                                DeviceDataCompression.ReverseTimePeriod = DeviceDataCompression.ActualRecord * DeviceDataCompression.SamplingTimePeriod;
                            }
                            var notificationCount = 0;
                            // The handler is attached before StartUpdatesAsync so the first
                            // notification is not missed. notificationCount is captured by the
                            // handler and counts notifications across calls.
                            characteristics[8].ValueUpdated += (o, args) =>
                            {
                                try
                                {
                                    Console.WriteLine("ValueUpdated called");
                                    // The first notification stops GoReaderViewModel's download
                                    // timer without disposing it; later packets do not touch it.
                                    if (notificationCount == 0)
                                    {
                                        if (GoReaderViewModel.Download_timer != null)
                                        {
                                            GoReaderViewModel.Download_timer.Stop();
                                        }
                                    }

                                    // After BluetoothDispose the packet is dropped and the
                                    // disconnect is started without awaiting, so this handler
                                    // returns at once.
                                    if (CrossNFCEx.IsBTDisConnected)
                                    {
                                        Console.WriteLine("isDispose executed");
                                        adapter.DisconnectDeviceAsync(connectToDevice);
                                        return;
                                    }

                                    var bytes = args.Characteristic.Value;
                                    // The percentage is computed from the decoded count before
                                    // this packet is decoded, so the bar shows the state as of the
                                    // previous packet.
                                    var percentage = (DeviceDataCompression.TemperatureArray.Count / DeviceDataCompression.ActualRecord) * 100;
                                    PercentageValue = percentage;
                                    Percentage = percentage.ToString("0");
                                    var hex = BitConverter.ToString(bytes).Replace("-", "");
                                    // Each byte is written in decimal, not hex, and separated by
                                    // commas: bytes 0x0A and 0xFF become "10,255".
                                    // This text is what gets collected into rawData_str.
                                    var sb = new StringBuilder(bytes.Length * 2);
                                    int len = 0;
                                    foreach (byte b in bytes)
                                    {
                                        if (len != 0)
                                        {
                                            sb.Append(",");
                                        }
                                        len++;
                                        sb.Append((b).ToString());
                                    }
                                    string byteText = sb.ToString();
                                    Console.WriteLine("Bytes in Hex is " + byteText);
                                    // GetLoggerData is async void and is not awaited. The count
                                    // passed in is the value before the increment, so the first
                                    // packet gets 0 and is written without a leading separator.
                                    GetLoggerData(bytes, byteText, notificationCount);
                                    notificationCount++;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                }
                            };
                            // Notifications start only after all settings above are read, so
                            // ActualRecord and the sampling period are set before the first packet
                            // is decoded.
                            await characteristics[8].StartUpdatesAsync();
                        }
                    }
                }
            }
            catch (Exception)
            {
                OperationText = Resources.Devicedisconnected;
            }
        }

        /// <summary>
        /// Performs the same raw-text, duplicate and decoding steps as GetLoggerData, but starts no
        /// inactivity timer. It finalizes inline once the decoded count reaches ActualRecord, and
        /// calls CompressionCode_Done without checking the shared disconnect flag. The raw text is
        /// appended before the duplicate check, so a repeated packet still appears in rawData_str
        /// and in rawDataCount.
        /// </summary>
        public async void GetLoggerData_testEnv(byte[] RawData, string byteText, int loopCount)
        {

            if (loopCount != 0)
            {
                sb_rawData.Append(",");
                sb_rawData.Append(Environment.NewLine);

            }
            sb_rawData.Append("\"");
            sb_rawData.Append(byteText);
            sb_rawData.Append("\"");
            GoReaderViewModel.rawDataCount += 1;

            GoReaderViewModel.rawData_str = sb_rawData.ToString();

            var PacketFormatCodeArray = new byte[1];
            Array.Copy(RawData, 0, PacketFormatCodeArray, 0, 1);
            var TimeStampArrayHigh = new byte[1];
            Array.Copy(RawData, 3, TimeStampArrayHigh, 0, 1);
            var TimeStampArrayLow = new byte[1];
            Array.Copy(RawData, 2, TimeStampArrayLow, 0, 1);
            var realStamp = (TimeStampArrayHigh[0] << 8) + TimeStampArrayLow[0];


            // A repeated timestamp is dropped silently; nothing is decoded and no completion check
            // runs for it.
            if (DeviceDataCompression.TimeStampArray.Contains(realStamp))
            {
                return;
            }

            DeviceDataCompression.TimeStampArray.Add(realStamp);
            // Only the low four bits select the decoder: 0x23 gives 3 and goes to
            // CompressionCode_Three, while any value whose low nibble is 8 to 15 is not decoded.
            var packetFormatCode = PacketFormatCodeArray[0] & 0x0F; // packetFormat

            //Check Temperature array count
            if (DeviceDataCompression.TemperatureArray.Count < DeviceDataCompression.ActualRecord)
            {
                //if packetFormatCode is greater than 7 or less than 0 then there is error..so skip decompression
                if (packetFormatCode < 8)
                {
                    {
                        switch (PacketFormatCodeArray[0] & 0x0F)
                        {
                            case 0x00:
                                DeviceDataCompression.CompressionCode_Zero(RawData, realStamp);
                                break;
                            case 0x01:
                                DeviceDataCompression.CompressionCode_One(RawData, realStamp);
                                break;
                            case 0x02:
                                DeviceDataCompression.CompressionCode_Two(RawData, realStamp);
                                break;
                            case 0x03:
                                DeviceDataCompression.CompressionCode_Three(RawData, realStamp);
                                break;
                            case 0x04:
                                DeviceDataCompression.CompressionCode_Four(RawData, realStamp);
                                break;
                            case 0x05:
                                DeviceDataCompression.CompressionCode_Five(RawData, realStamp);
                                break;
                            case 0x06:
                                DeviceDataCompression.CompressionCode_Six(RawData, realStamp);
                                break;
                            case 0x07:
                                DeviceDataCompression.CompressionCode_Seven(RawData, realStamp);
                                break;
                            default:
                                Console.WriteLine("Default case i.e when packet format code more than 7 or less than 0");
                                break;
                        }
                    }
                }
                Console.WriteLine($"DeviceDataCompression.TemperatureArray.Count -> {DeviceDataCompression.TemperatureArray.Count}");
                // The completion check runs only inside the branch taken while the count was below
                // ActualRecord, so it fires on the packet that brings the count up to the target.
                if (DeviceDataCompression.TemperatureArray.Count >= DeviceDataCompression.ActualRecord)
                {
                    GoReaderViewModel.Download_timer.Stop();
                    GoReaderViewModel.Download_timer.Close();
                    GoReaderViewModel.Download_timer.Dispose();
                    GoReaderViewModel.attemptCount = 0;
                    DeviceDataCompression.rawData_str = GoReaderViewModel.rawData_str;
                    DeviceDataCompression.rawDataCount = DeviceDataCompression.TemperatureArray.Count;
                    Percentage = "100%";
                    PercentageValue = 100;
                    GoReaderViewModel.rawDataCount = 0;
                    OperationText = Resources.Readdatacompleted;
                    var lastItemId = 0;
                    // The previous record id is fetched before CompressionCode_Done, so it
                    // reflects the stored records as they stood before this download is saved.
                    if (is_overwrite_Previous)
                    {
                        lastItemId = await _localDBSvc.GetTheLastRecordByDeviceId(DeviceDataCompression.Device.Id);
                    }
                    DeviceDataCompression.CompressionCode_Done();
                    if (DeviceDataCompression.SaveSuccess)
                    {
                        if (is_overwrite_Previous)
                        {
                            await _localDBSvc.DeleteDeviceDetail(new List<int> { lastItemId });
                        }
                        ClosePopup();
                        // Timer disposal, the completion flag and navigation run on the main
                        // thread; the Download_timer stopped above is stopped and disposed again
                        // here.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            decompressionTimer.Close();
                            decompressionTimer.Stop();
                            decompressionTimer.Dispose();
                            GoReaderViewModel.Download_timer.Stop();
                            GoReaderViewModel.Download_timer.Close();
                            GoReaderViewModel.Download_timer.Dispose();
                            dataReadingCompleted = true;
                            await NavigationService.NavigateToAsync<TabbedViewModel>(DeviceDataCompression.Device);

                        });
                    }
                }
            }
        }

        /// <summary>
        /// Handles one notification. It first disposes the current inactivity timer so no timeout
        /// fires mid-packet, then records the raw text and checks the timestamp for a repeat. It
        /// decodes the packet and either finalizes or starts a fresh 10-second one-shot timer. That
        /// way finalization with a mismatch runs if the logger goes quiet for 10 seconds before the
        /// target count is reached.
        /// </summary>
        public async void GetLoggerData(byte[] RawData, string byteText, int loopCount)
        {

            decompressionTimer.Close();
            decompressionTimer.Stop();
            decompressionTimer.Dispose();
            packetCount++;
            Console.WriteLine("DeviceDataCompression.TemperatureArray.Count" + DeviceDataCompression.TemperatureArray.Count);
            Console.WriteLine("Counttttt" + packetCount);


            // loopCount 0 starts the text without a separator; each later entry is preceded by a
            // comma and a newline, giving lines like "1,2,3", then a comma, a newline and "4,5,6".
            if (loopCount != 0)
            {
                sb_rawData.Append(",");
                sb_rawData.Append(Environment.NewLine);

            }
            sb_rawData.Append("\"");
            sb_rawData.Append(byteText);
            sb_rawData.Append("\"");
            GoReaderViewModel.rawDataCount += 1;

            GoReaderViewModel.rawData_str = sb_rawData.ToString();

            var PacketFormatCodeArray = new byte[1];
            Array.Copy(RawData, 0, PacketFormatCodeArray, 0, 1);
            var TimeStampArrayHigh = new byte[1];
            Array.Copy(RawData, 3, TimeStampArrayHigh, 0, 1);
            var TimeStampArrayLow = new byte[1];
            Array.Copy(RawData, 2, TimeStampArrayLow, 0, 1);
            // The timestamp is the little-endian 16-bit value in bytes 2 and 3: byte 2 = 0x34 and
            // byte 3 = 0x12 give 0x1234 = 4660, so it ranges from 0 to 65535. A packet shorter
            // than 4 bytes makes Array.Copy throw; this method is async void, so that exception
            // does not reach the notification handler's catch.
            var realStamp = (TimeStampArrayHigh[0] << 8) + TimeStampArrayLow[0];
            // A repeated timestamp is not decoded, but it still restarts the 10-second timer, so
            // repeated packets keep the timeout from firing.
            if (DeviceDataCompression.TimeStampArray.Contains(realStamp))
            {
                
                Console.WriteLine("DeviceDataCompression.TimeStampArray.Contains");

                if (decompressionTimer != null)
                {
                    decompressionTimer.Close();
                    decompressionTimer.Stop();
                    decompressionTimer.Dispose();
                }

                decompressionTimer = new System.Timers.Timer();
                decompressionTimer.Interval = 10000;
                decompressionTimer.AutoReset = false;
                decompressionTimer.Start();
                decompressionTimer.Elapsed += TimerOnElapsedforGetLogger;
                return;
            }

            // The timestamp is recorded before decoding, so a later packet with the same stamp is
            // treated as a repeat even if this decode throws.
            DeviceDataCompression.TimeStampArray.Add(realStamp);
            var packetFormatCode = PacketFormatCodeArray[0] & 0x0F; // packetFormat

            // The outer branch decodes while the target is unreached; the else branch below
            // handles packets that arrive after the count has already reached ActualRecord.
            if (DeviceDataCompression.TemperatureArray.Count < DeviceDataCompression.ActualRecord)
            {
                //if packetFormatCode is greater than 7 or less than 0 then there is error..so skip decompression
                if (packetFormatCode < 8)
                {
                    {

                        Console.WriteLine("Gettlogger packetFormatCode is" + (PacketFormatCodeArray[0] & 0x0F));
                        switch (PacketFormatCodeArray[0] & 0x0F)
                        {
                            case 0x00:
                                DeviceDataCompression.CompressionCode_Zero(RawData, realStamp);
                                break;
                            case 0x01:
                                DeviceDataCompression.CompressionCode_One(RawData, realStamp);
                                break;
                            case 0x02:
                                DeviceDataCompression.CompressionCode_Two(RawData, realStamp);
                                break;
                            case 0x03:
                                DeviceDataCompression.CompressionCode_Three(RawData, realStamp);
                                break;
                            case 0x04:
                                DeviceDataCompression.CompressionCode_Four(RawData, realStamp);
                                break;
                            case 0x05:
                                DeviceDataCompression.CompressionCode_Five(RawData, realStamp);
                                break;
                            case 0x06:
                                DeviceDataCompression.CompressionCode_Six(RawData, realStamp);
                                break;
                            case 0x07:
                                DeviceDataCompression.CompressionCode_Seven(RawData, realStamp);
                                break;
                            default:
                                Console.WriteLine("Default case i.e when packet format code more than 7 or less than 0");
                                break;
                        }
                    }
                }
                else
                {
                    Console.WriteLine("Invalid Format code i.e when packet format code more than 7 or less than 0");



                    if (DeviceDataCompression.TemperatureArray.Count >= DeviceDataCompression.ActualRecord)
                    {
                        Console.WriteLine("TemperatureArray Count is greaterThan ActualRecord Count");
                    }
                    else
                    {
                        GoReaderViewModel.Download_timer.Stop();
                        GoReaderViewModel.Download_timer.Close();
                        GoReaderViewModel.Download_timer.Dispose();
                        GoReaderViewModel.attemptCount = 0;

                        Console.WriteLine("DeviceDataCompression.TemperatureArray.Count is " + DeviceDataCompression.TemperatureArray.Count);

                        if (DeviceDataCompression.TemperatureArray.Count <= 0)
                        {
                            if (decompressionTimer != null)
                            {
                                decompressionTimer.Close();
                                decompressionTimer.Stop();
                                decompressionTimer.Dispose();
                            }

                            cameFirstTimeMissmatch = true;
                            decompressionTimer = new System.Timers.Timer();
                            decompressionTimer.Interval = 10000;
                            decompressionTimer.AutoReset = false;
                            decompressionTimer.Start();
                            decompressionTimer.Elapsed += TimerOnElapsedforGetLogger;
                        }
                    }
                }
                Console.WriteLine("after count " + DeviceDataCompression.TemperatureArray.Count);

                // Reaching the target sets TargetReached and finalizes with no mismatch; otherwise
                // the timer is restarted, so each undecoded gap of 10 seconds leads to the timeout
                // path.
                if (DeviceDataCompression.TemperatureArray.Count >= DeviceDataCompression.ActualRecord)
                {
                    Console.WriteLine("called TemperatureArray greaterThan");
                    decompressionTimer.Close();
                    decompressionTimer.Stop();
                    decompressionTimer.Dispose();
                    // TargetReached is set before updateFinalData runs, so a later packet taking
                    // the else branch below does not finalize a second time.
                    TargetReached = true;
                    updateFinalData();
                }
                else
                {
                    if (decompressionTimer != null)
                    {
                        decompressionTimer.Close();
                        decompressionTimer.Stop();
                        decompressionTimer.Dispose();
                    }

                    Console.WriteLine("called timer");
                    decompressionTimer = new System.Timers.Timer();
                    decompressionTimer.Interval = 10000;
                    decompressionTimer.AutoReset = false;
                    decompressionTimer.Start();
                    decompressionTimer.Elapsed += TimerOnElapsedforGetLogger;
                }
            }
            else
            {
                // Only the first packet that finds the count already at the target runs
                // finalization; TargetReached turns every later one into a log line.
                if (!TargetReached)
                {
                    TargetReached = true;
                    decompressionTimer.Close();
                    decompressionTimer.Stop();
                    decompressionTimer.Dispose();
                    updateFinalDataForTragetReached();
                }

                Console.WriteLine("Target Reached i.e decompression data from the logger is done");
            }

        }

        /// <summary>
        /// Handles the timer started in InitializeAsync. The sender check ignores a timer that the
        /// field no longer holds, and a matching timer is only disposed, with no finalization.
        /// </summary>
        private void TimerOnElapsedForFirstTime(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            if (sender != decompressionTimer)
            {
                return;
            }
            decompressionTimer.Close();
            decompressionTimer.Stop();
            decompressionTimer.Dispose();
        }
        /// <summary>
        /// Guards against finalizing twice and gates CompressionCode_Done in
        /// updateFinalDataForTragetReached.
        /// </summary>
        public bool TargetReached  = false;
        /// <summary>
        /// Runs on a thread-pool thread 10 seconds after the last restart. If the matching timer
        /// fires before navigation has happened, it finalizes with isMissmatch set to true.
        /// </summary>
        private void TimerOnElapsedforGetLogger(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            if (sender != decompressionTimer)
            {
                return;
            }
            decompressionTimer.Close();
            decompressionTimer.Stop();
            decompressionTimer.Dispose();

            if (!dataReadingCompleted)
            {
                updateFinalData(true);
            }
        }

        /// <summary>
        /// Set on the main thread just before navigating to TabbedViewModel; the inactivity handler
        /// checks it so that a finished download is not finalized again.
        /// </summary>
        public bool dataReadingCompleted = false;

        /// <summary>
        /// Finalizes a download whose count was already at the target when a packet arrived. Unlike
        /// updateFinalData, it leaves the inactivity timer to its caller, passes no mismatch
        /// argument, and calls CompressionCode_Done only when TargetReached is set. The percentage
        /// becomes 100 only after a successful save.
        /// </summary>
        private async void updateFinalDataForTragetReached()
        {
            GoReaderViewModel.Download_timer.Stop();
            GoReaderViewModel.Download_timer.Close();
            GoReaderViewModel.Download_timer.Dispose();
            GoReaderViewModel.attemptCount = 0;
            DeviceDataCompression.rawData_str = GoReaderViewModel.rawData_str;
            DeviceDataCompression.rawDataCount = DeviceDataCompression.TemperatureArray.Count;
            GoReaderViewModel.rawDataCount = 0;
            OperationText = Resources.Readdatacompleted;
            var lastItemId = 0;
            if (is_overwrite_Previous)
            {
                lastItemId = await _localDBSvc.GetTheLastRecordByDeviceId(DeviceDataCompression.Device.Id);
            }

            // The save is skipped when BluetoothDispose raised the shared flag. In that case
            // SaveSuccess is read as DeviceDataCompression currently holds it.
            if (!CrossNFCEx.IsBTDisConnected)
            {
                CrossNFCEx.IsBTDisConnected = false;
                Console.WriteLine("if SettingsPreference.IsBTDisconnected", CrossNFCEx.IsBTDisConnected);
                if (TargetReached)
                {
                    DeviceDataCompression.CompressionCode_Done();
                }
            }
            else
            {
                Console.WriteLine("else SettingsPreference.IsBTDisconnected", CrossNFCEx.IsBTDisConnected);
            }

            // Runs only after a successful save. The previous record id fetched before saving is
            // deleted when overwriting, popups are closed, and timer cleanup with navigation is
            // moved to the main thread.
            if (DeviceDataCompression.SaveSuccess)
            {
                Percentage = "100%";
                PercentageValue = 100;
                if (is_overwrite_Previous)
                {
                    await _localDBSvc.DeleteDeviceDetail(new List<int> { lastItemId });
                }
                ClosePopup();
                // This method can be reached from a timer's Elapsed event, which runs off the main
                // thread, so the navigation is dispatched to it.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    decompressionTimer.Close();
                    decompressionTimer.Stop();
                    decompressionTimer.Dispose();
                    GoReaderViewModel.Download_timer.Stop();
                    GoReaderViewModel.Download_timer.Close();
                    GoReaderViewModel.Download_timer.Dispose();
                    dataReadingCompleted = true;
                    await NavigationService.NavigateToAsync<TabbedViewModel>(DeviceDataCompression.Device);
                });
            }
        }
        /// <summary>
        /// Shared finalization, called with isMissmatch false when the decoded count reaches
        /// ActualRecord and with true from the inactivity timeout; the flag is passed on to
        /// CompressionCode_Done. It disposes the inactivity timer and the download timer first, so
        /// neither fires while saving. It then copies the raw text into DeviceDataCompression and
        /// resets the shared counters.
        /// </summary>
        private async void updateFinalData(bool isMissmatch = false)
        {

            decompressionTimer.Close();
            decompressionTimer.Stop();
            decompressionTimer.Dispose();

            GoReaderViewModel.Download_timer.Stop();
            GoReaderViewModel.Download_timer.Close();
            GoReaderViewModel.Download_timer.Dispose();
            GoReaderViewModel.attemptCount = 0;
            // The raw text and the decoded count are copied into DeviceDataCompression before
            // CompressionCode_Done, so the save has them.
            DeviceDataCompression.rawData_str = GoReaderViewModel.rawData_str;
            DeviceDataCompression.rawDataCount = DeviceDataCompression.TemperatureArray.Count;
            GoReaderViewModel.rawDataCount = 0;
            OperationText = Resources.Readdatacompleted;
            var lastItemId = 0;
            // The id is read before the save, so it reflects the device's stored records as they
            // were before this download.
            if (is_overwrite_Previous)
            {
                lastItemId = await _localDBSvc.GetTheLastRecordByDeviceId(DeviceDataCompression.Device.Id);
            }

            // As in updateFinalDataForTragetReached, a dispose from the popup skips the save, and
            // the success branch below depends on whatever SaveSuccess already holds.
            if (!CrossNFCEx.IsBTDisConnected)
            {
                CrossNFCEx.IsBTDisConnected = false;
                Console.WriteLine("if SettingsPreference.IsBTDisconnected", CrossNFCEx.IsBTDisConnected);
                DeviceDataCompression.CompressionCode_Done(isMissmatch);
            }
            else
            {
                Console.WriteLine("else SettingsPreference.IsBTDisconnected", CrossNFCEx.IsBTDisConnected);
            }

            // On success it logs the device details, shows 100 percent and deletes the previous
            // record when overwriting. It then closes popups and navigates on the main thread,
            // passing the decoded Device to TabbedViewModel.
            if (DeviceDataCompression.SaveSuccess)
            {
                LogService.Log("BluetoothScan", "UpdateFinalData Success Called ", SettingsPreference.DeviceName, new { Method_name = "UpdateFinalData", Page = "ScanBluetoothViewModel", SerialNumber = DeviceDataCompression.Device.SerialNumber, LastReadTS = DeviceDataCompression.Device.LastReadTs, SchemaInfo = DeviceDataCompression.Device.SchemeaInfo });

                Percentage = "100%";
                PercentageValue = 100;
                if (is_overwrite_Previous)
                {
                    await _localDBSvc.DeleteDeviceDetail(new List<int> { lastItemId });
                }
                ClosePopup();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    decompressionTimer.Close();
                    decompressionTimer.Stop();
                    decompressionTimer.Dispose();
                    GoReaderViewModel.Download_timer.Stop();
                    GoReaderViewModel.Download_timer.Close();
                    GoReaderViewModel.Download_timer.Dispose();
                    // Set before navigation is awaited, so an inactivity timer firing during the
                    // navigation does not start another finalization.
                    dataReadingCompleted = true;
                    await NavigationService.NavigateToAsync<TabbedViewModel>(DeviceDataCompression.Device);
                });
            }
        }
    }
}
