/*
 * Decodes raw sensor packets received over Bluetooth into ambient temperature, probe temperature
 * and humidity readings, then dates, filters and stores them through the local database service.
 * Init must run first, because it stores the database service and creates the shared lists that
 * every other method uses without null checks. Each CompressionCode_ method decodes one packet
 * layout, starting at byte 4. It appends readings to deviceReadings with the packet timestamp,
 * inner order and a running Position, and stops once the list holds ActualRecord entries.
 * CompressionCode_Done then sorts the readings and can fill gaps. It dates each reading backwards
 * from now, drops out-of-range ones, groups alerts and saves everything. All state lives in static
 * fields shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cargo.MELMENO.Model.Enum;
using Cargo.MELMENO.Model.SqliteEntities;
using Cargo.MELMENO.Services;
using Cargo.MELMENO.Services.Interface;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using static go_nfc_bt.Constants;
namespace go_nfc_bt.Impl.Bluetooth
{
    internal static class DeviceDataCompression
    {
        /// <summary>
        /// Running count of decoded readings since the last Init or Clear; each decoder increments
        /// it before assigning Position, so Position is 1-based and keeps counting across packets.
        /// </summary>
        public static int PositionCounter;
        /// <summary>
        /// Every decoded ambient value, unrounded, is appended here by GetAmbientTemperature and
        /// GetAmbientTemperatureByPreviousTemperature, including values that CompressionCode_Done
        /// later drops.
        /// </summary>
        public static List<double> TemperatureArray;
        public static List<int> TimeStampArray;
        /// <summary>
        /// Readings collected so far. CompressionCode_Done replaces this list with the gap-filled
        /// list when asked, then with the dated and filtered list, and that final list is what Save
        /// stores.
        /// </summary>
        public static List<DeviceReading> deviceReadings;
        /// <summary>
        /// Summary row for one read. Init creates it, and inRangeorOutRange and
        /// GetAlertListFromDataReadings read its ambient range bounds. Save fills MKT, minimum,
        /// maximum, average and duration and stores it.
        /// </summary>
        public static DeviceSensorValue sensorValue;
        public static ICharacteristic writeCharacteristic_FFF2;
        public static ICharacteristic writeCharacteristic_FFF5;
        /// <summary>
        /// Header row for one read; CompressionCode_Done creates a new one each time, and Save
        /// links sensorValue, the readings and the alerts to its Id after saving it.
        /// </summary>
        public static DeviceRead deviceRead;
        /// <summary>
        /// Becomes true only at the very end of Save, after every record is stored; Init and
        /// DeviceDispose set it back to false.
        /// </summary>
        public static bool SaveSuccess = false;
        public static IDevice connectToDevice = null;
        public static IAdapter adapter = null;
        /// <summary>
        /// Device record that Save updates and stores. Save reads it inside its try block, so a
        /// null here ends the save with SaveSuccess left false.
        /// </summary>
        public static Device Device;
        /// <summary>
        /// Seconds between two samples. CompressionCode_Done multiplies it by the reading count to
        /// date readings, and each alert adds it to the time of its last reading.
        /// </summary>
        public static double SamplingTimePeriod;
        /// <summary>
        /// Total time covered by the read, set in CompressionCode_Done as reading count times
        /// SamplingTimePeriod; Save turns it into days, hours, minutes and a start time.
        /// </summary>
        public static double ReverseTimePeriod;
        public static string rawData_str = "";
        public static int rawDataCount = 0;
        /// <summary>
        /// Number of readings expected for the whole read. Every decoder returns as soon as
        /// deviceReadings.Count equals it, and CompressionCode_Done pads up to it when
        /// missMatchlogger is true.
        /// </summary>
        public static double ActualRecord;
        private static ILocalDBService localDBSvc;
        /// <summary>
        /// When set, CompressionCode_Done keeps only readings whose computed TS is strictly later
        /// than this, so a repeated read stores only newer samples.
        /// </summary>
        public static DateTime? LastTS;
        public static int SchemaInfo;

        /// <summary>
        /// Resets the lists, counters, previousTimestamp and both alert lists, and stores the
        /// database service. ActualRecord, LastTS, Device, rawData_str and the Bluetooth handles
        /// keep their values, so callers set those separately.
        /// </summary>
        public static void Init(ILocalDBService _localDBSvc)
        {
            localDBSvc = _localDBSvc;
            deviceReadings = new List<DeviceReading>();
            TemperatureArray = new List<double>();
            TimeStampArray = new List<int>();
            PositionCounter = 0;
            SamplingTimePeriod = 0;
            ReverseTimePeriod = 0;
            sensorValue = new DeviceSensorValue();
            deviceRead = new DeviceRead();
            SaveSuccess = false;
            previousTimestamp = 0;
            AlertGroupsArray = new List<List<DeviceReading>>();
            FinalAlertArray = new List<DeviceAlert>();
        }
        /// <summary>
        /// Acts only when a device is held: it clears SaveSuccess, disposes the device and drops
        /// the reference so a later call does nothing.
        /// </summary>
        public static void DeviceDispose()
        {
            if (connectToDevice != null)
            {
                SaveSuccess = false;
                connectToDevice.Dispose();
                connectToDevice = null;
            }
        }
        /// <summary>
        /// Empties readings and temperatures and zeroes the counters and periods; unlike Init it
        /// keeps TimeStampArray, the alert lists and previousTimestamp.
        /// </summary>
        static void Clear()
        {
            deviceReadings.Clear(); TemperatureArray.Clear();
            ActualRecord = 0;
            PositionCounter = 0;
            SamplingTimePeriod = 0; ReverseTimePeriod = 0;
        }
        /// <summary>
        /// Format 0 holds eight 2-byte absolute ambient values at bytes 4-19. A slot whose second
        /// byte has its top bit set fails checkFlag and gives no reading, but the offset still
        /// advances, so PacketInnerOrder keeps the slot index. Example: if slot 2 is flagged, the
        /// next reading has PacketInnerOrder 3 and the next Position.
        /// </summary>
        public static void CompressionCode_Zero(byte[] RawData, int PacketTimeStamp)
        {
            
            // The first ambient value starts at byte 4; none of the decoders read bytes 0-3.
            int initialByteAmbient = 4;
            try
            {
                for (int i = 0; i < 8; i++)
                {
                    if (checkFlag(RawData, initialByteAmbient, 0, 2))
                    {
                        DeviceReading reading = GetAmbientTemperature(RawData, initialByteAmbient);
                        reading.packetFormatCode = 0;
                        reading.TimeStampOrder = PacketTimeStamp;
                        reading.PacketInnerOrder = i;
                        PositionCounter++;
                        reading.Position = PositionCounter;
                        deviceReadings.Add(reading);
                    }
                    // The target check runs after every slot, skipped or not, so decoding can stop
                    // mid-packet once ActualRecord readings exist across all packets so far.
                    if (deviceReadings.Count == ActualRecord)
                    {
                        return;
                    }
                    initialByteAmbient = initialByteAmbient + 2;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Format 1 holds four 4-byte slots of ambient then probe: ambient at 4, 8, 12, 16 and
        /// probe at 6, 10, 14, 18. Only the ambient flag decides whether a slot is used; a flagged
        /// probe still gives a reading, with the no-data probe value and TempProbeFailFlag 1.
        /// </summary>
        public static void CompressionCode_One(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4;
            int initialByteProbe = 6;
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    if (checkFlag(RawData, initialByteAmbient, 0, 2))
                    {
                        DeviceReading reading = GetAmbientTemperature(RawData, initialByteAmbient);
                        reading.packetFormatCode = 1;
                        SetProbeTemprature(RawData, initialByteProbe, reading);
                        reading.TimeStampOrder = PacketTimeStamp;
                        reading.PacketInnerOrder = i;
                        PositionCounter++;
                        reading.Position = PositionCounter;
                        deviceReadings.Add(reading);
                    }
                    if (deviceReadings.Count == ActualRecord)
                    {

                        return;
                    }
                    initialByteAmbient = initialByteAmbient + 4;
                    initialByteProbe = initialByteProbe + 4;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Format 2 holds three 5-byte slots of ambient (2 bytes), probe (2) and humidity (1):
        /// ambient at 4, 9, 14, probe at 6, 11, 16 and humidity at 8, 13, 18. Probe and humidity
        /// each check their own flag and fall back to the no-data value independently.
        /// </summary>
        public static void CompressionCode_Two(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4;
            int initialByteProbe = 6;
            int initialHumidityByte = 8;
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    if (checkFlag(RawData, initialByteAmbient, 0, 2))
                    {
                        DeviceReading reading = GetAmbientTemperature(RawData, initialByteAmbient);
                        reading.packetFormatCode = 2;
                        SetProbeTemprature(RawData, initialByteProbe, reading);
                        CheckAndSetHumidity(RawData, initialHumidityByte, reading);
                        reading.TimeStampOrder = PacketTimeStamp;
                        reading.PacketInnerOrder = i;
                        PositionCounter++;
                        reading.Position = PositionCounter;
                        deviceReadings.Add(reading);
                    }
                    if (deviceReadings.Count == ActualRecord)
                    {
                        return;
                    }
                    initialByteAmbient = initialByteAmbient + 5;
                    initialByteProbe = initialByteProbe + 5;
                    initialHumidityByte = initialHumidityByte + 5;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Format 3 holds five 3-byte slots of ambient (2 bytes) and humidity (1): ambient at 4, 7,
        /// 10, 13, 16 and humidity at 6, 9, 12, 15, 18. The probe keeps the no-data value set by
        /// NewReading.
        /// </summary>
        public static void CompressionCode_Three(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4;
            int initialHumidityByte = 6;

            try
            {
                for (int i = 0; i < 5; i++)
                {
                    if (checkFlag(RawData, initialByteAmbient, 0, 2))
                    {
                        DeviceReading reading = GetAmbientTemperature(RawData, initialByteAmbient);
                        reading.packetFormatCode = 3;
                        CheckAndSetHumidity(RawData, initialHumidityByte, reading);
                        reading.TimeStampOrder = PacketTimeStamp;
                        reading.PacketInnerOrder = i;
                        PositionCounter++;
                        reading.Position = PositionCounter;
                        deviceReadings.Add(reading);
                    }
                    if (deviceReadings.Count == ActualRecord)
                    {
                        return;
                    }
                    initialByteAmbient = initialByteAmbient + 3;
                    initialHumidityByte = initialHumidityByte + 3;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Format 4 holds one absolute ambient value at bytes 4-5, then fourteen one-byte deltas at
        /// bytes 6-19, each applied to the value before it. No flag is checked in this format, so
        /// every delta byte up to the target count becomes a reading.
        /// </summary>
        public static void CompressionCode_Four(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4;
            // The delta width is finalByteAmbient - initialByteAmbient; after the shift below it
            // is 7 - 6 = 1 byte, and both ends move by one per delta, so it stays 1.
            int finalByteAmbient = 6;

            try
            {
                DeviceReading reading_Zero = GetAmbientTemperature(RawData, initialByteAmbient);
                reading_Zero.packetFormatCode = 4;
                // The deltas chain: each decoded value becomes the base for the next one, so a
                // wrong value carries into every later reading of the packet.
                float previousAmbient = reading_Zero.AmbientTemperature;
                reading_Zero.TimeStampOrder = PacketTimeStamp;
                reading_Zero.PacketInnerOrder = 0;
                PositionCounter++;
                reading_Zero.Position = PositionCounter;
                deviceReadings.Add(reading_Zero);
                initialByteAmbient = initialByteAmbient + 2;
                finalByteAmbient = finalByteAmbient + 1;
                if (deviceReadings.Count == ActualRecord)
                {
                    return;
                }
                for (int i = 0; i < 14; i++)
                {
                    int diff = finalByteAmbient - initialByteAmbient;
                    DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diff);
                    deltaReading.packetFormatCode = 4;
                    previousAmbient = deltaReading.AmbientTemperature;
                    deltaReading.TimeStampOrder = PacketTimeStamp;
                    deltaReading.PacketInnerOrder = i + 1;
                    initialByteAmbient = initialByteAmbient + 1;
                    finalByteAmbient = finalByteAmbient + 1;
                    PositionCounter++;
                    deltaReading.Position = PositionCounter;
                    deviceReadings.Add(deltaReading);
                    if (deviceReadings.Count == ActualRecord)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)

            {

                throw ex;
            }
        }

        /// <summary>
        /// Format 5 holds an absolute ambient at 4-5 and probe at 6-7, then six pairs of one-byte
        /// deltas: ambient at 8, 10, ..., 18 and probe at 9, 11, ..., 19. Only the base probe goes
        /// through a flag check; the base ambient and all deltas are decoded without one.
        /// </summary>
        public static void CompressionCode_Five(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4, finalByteAmbient = 6, initialByteProbe = 6, finalByteProbe = 8;


            try
            {
                DeviceReading reading_Zero = GetAmbientTemperature(RawData, initialByteAmbient);
                SetProbeTemprature(RawData, initialByteProbe, reading_Zero);
                reading_Zero.TimeStampOrder = PacketTimeStamp;
                reading_Zero.packetFormatCode = 5;
                reading_Zero.PacketInnerOrder = 0;
                // Moves to the first delta pair: ambient 4 to 8 with end 9, probe 6 to 9 with end
                // 10, so both widths are one byte.
                initialByteAmbient = initialByteAmbient + 4;
                finalByteAmbient = finalByteAmbient + 3;
                initialByteProbe = initialByteProbe + 3;
                finalByteProbe = finalByteProbe + 2;
                PositionCounter++;
                reading_Zero.Position = PositionCounter;
                deviceReadings.Add(reading_Zero);
                float previousAmbient = reading_Zero.AmbientTemperature;
                // If the base probe was flagged, previousProbe holds the no-data value and is
                // still passed as the base for the probe deltas.
                float previousProbe = reading_Zero.ProbeTemprature;
                if (deviceReadings.Count == ActualRecord)
                {

                    return;
                }
                for (int i = 0; i < 6; i++)
                {
                    int diffAmb = finalByteAmbient - initialByteAmbient;
                    DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diffAmb);
                    deltaReading.packetFormatCode = 5;
                    previousAmbient = deltaReading.AmbientTemperature;
                    int diffProb = finalByteProbe - initialByteProbe;
                    SetProbeTempratureByPreviousTemperature(RawData, initialByteProbe, previousProbe, deltaReading, diffProb);
                    previousProbe = deltaReading.ProbeTemprature;
                    deltaReading.TimeStampOrder = PacketTimeStamp;
                    deltaReading.PacketInnerOrder = i + 1;
                    initialByteAmbient = initialByteAmbient + 2;
                    finalByteAmbient = finalByteAmbient + 2;
                    initialByteProbe = initialByteProbe + 2;
                    finalByteProbe = finalByteProbe + 2;
                    PositionCounter++;
                    deltaReading.Position = PositionCounter;
                    deviceReadings.Add(deltaReading);
                    if (deviceReadings.Count == ActualRecord)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Format 6 layout by offset: the base ambient is at 4-5, the probe at 6-7 and humidity at
        /// 8. It is followed by two 5-byte groups, 9-13 and 14-18. Each group holds ambient delta,
        /// probe delta, ambient delta, probe delta and the humidity byte the two readings share.
        /// </summary>
        public static void CompressionCode_Six(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4, finalByteAmbient = 6, initialByteProbe = 6, finalByteProbe = 8, initialHumidityByte = 8, finalHumiditByte = 9;


            try
            {
                // Format 6 stores absolute ambient (4-5), probe (6-7) and humidity (8), then
                // alternates two delta readings per humidity byte: the first uses one half of the
                // humidity byte and the second the other half, tracked by isLowNibble.
                DeviceReading reading_Zero = GetAmbientTemperature(RawData, initialByteAmbient);
                reading_Zero.packetFormatCode = 6;
                SetProbeTemprature(RawData, initialByteProbe, reading_Zero);
                SetHumidity(RawData, initialHumidityByte, reading_Zero);
                reading_Zero.TimeStampOrder = PacketTimeStamp;
                reading_Zero.PacketInnerOrder = 0;
                PositionCounter++;
                reading_Zero.Position = PositionCounter;
                deviceReadings.Add(reading_Zero);
                if (deviceReadings.Count == ActualRecord)
                {

                    return;
                }
                // After the base, the first take reads ambient at 9, probe at 10 and humidity at
                // 13, each one byte wide.
                initialByteAmbient = initialByteAmbient + 5;
                finalByteAmbient = finalByteAmbient + 4;
                initialByteProbe = initialByteProbe + 4;
                finalByteProbe = finalByteProbe + 3;
                initialHumidityByte = initialHumidityByte + 5;
                finalHumiditByte = finalHumiditByte + 5;

                float previousAmbient = reading_Zero.AmbientTemperature;
                float previousProbe = reading_Zero.ProbeTemprature;
                float previousHumidity = reading_Zero.Humidity;
                bool isLowNibble = true;

                for (int i = 0; i < 2; i++)
                {
                    if (deviceReadings.Count == ActualRecord)
                    {
                        CompressionCode_Done();
                        return;
                    }
                    int diffAmb = finalByteAmbient - initialByteAmbient;
                    int diffProb = finalByteProbe - initialByteProbe;
                    int diffHumid = finalHumiditByte - initialHumidityByte;
                    string ambientHex = hextConverterData(RawData, initialByteAmbient, diffAmb);
                    string probeHex = hextConverterData(RawData, initialByteProbe, diffProb);
                    string humidityHex = hextConverterData(RawData, initialHumidityByte, diffHumid);
                    // A take is decoded when at least one of its ambient, probe or humidity bytes
                    // is not 0xFF; a take whose bytes are all 0xFF counts as empty.
                    if (
                            (ambientHex != "ff" && ambientHex != "<ff>")
                            ||
                            (probeHex != "ff" && probeHex != "<ff>")
                            ||
                            (humidityHex != "ff" && humidityHex != "<ff>")
                        )
                    {
                        DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diffAmb);
                        deltaReading.packetFormatCode = 6;
                        SetProbeTempratureByPreviousTemperature(RawData, initialByteProbe, previousProbe, deltaReading, diffProb);
                        // isLowNibble is true for the first reading of each pair and false for
                        // the second, so the two readings take opposite halves of the same
                        // humidity byte.
                        SetHumidityWithDifference(RawData, initialHumidityByte, diffHumid, previousHumidity, isLowNibble, deltaReading);
                        previousAmbient = deltaReading.AmbientTemperature;
                        previousProbe = deltaReading.ProbeTemprature;
                        previousHumidity = deltaReading.Humidity;
                        deltaReading.TimeStampOrder = PacketTimeStamp;
                        // Inner orders run 1, 2 for the first group and 3, 4 for the second, after
                        // the base at 0, so sorting keeps the order the bytes were stored in.
                        deltaReading.PacketInnerOrder = i * 2 + 1;
                        PositionCounter++;
                        deltaReading.Position = PositionCounter;
                        deviceReadings.Add(deltaReading);
                        if (deviceReadings.Count == ActualRecord)
                        {

                            return;
                        }
                        // The second take of the group reads ambient at 11 and probe at 12 with
                        // the same humidity byte at 13, now using the other half of it.
                        isLowNibble = false;
                        initialByteAmbient = initialByteAmbient + 2;
                        finalByteAmbient = finalByteAmbient + 2;
                        initialByteProbe = initialByteProbe + 2;
                        finalByteProbe = finalByteProbe + 2;
                    }
                    // If the first take was empty, no offset moved, so this take re-tests the same
                    // bytes and is skipped too. The next group also stays on those bytes, so an
                    // empty take ends decoding for this packet.
                    int diffAmb_Take2 = finalByteAmbient - initialByteAmbient;
                    int diffProb_Take2 = finalByteProbe - initialByteProbe;
                    int diffHumid_Take2 = finalHumiditByte - initialHumidityByte;
                    string ambientHex_Take2 = hextConverterData(RawData, initialByteAmbient, diffAmb_Take2);
                    string probeHex_Take2 = hextConverterData(RawData, initialByteProbe, diffProb_Take2);
                    string humidityHex_Take2 = hextConverterData(RawData, initialHumidityByte, diffHumid_Take2);
                    if (
                        (ambientHex_Take2 != "ff" && ambientHex_Take2 != "<ff>")
                        ||
                        (probeHex_Take2 != "ff" && probeHex_Take2 != "<ff>")
                        ||
                        (humidityHex_Take2 != "ff" && humidityHex_Take2 != "<ff>")
                    )
                    {
                        DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diffAmb_Take2);
                        deltaReading.packetFormatCode = 6;
                        SetProbeTempratureByPreviousTemperature(RawData, initialByteProbe, previousProbe, deltaReading, diffProb_Take2);
                        SetHumidityWithDifference(RawData, initialHumidityByte, diffHumid_Take2, previousHumidity, isLowNibble, deltaReading);
                        previousAmbient = deltaReading.AmbientTemperature;
                        previousProbe = deltaReading.ProbeTemprature;
                        previousHumidity = deltaReading.Humidity;
                        deltaReading.TimeStampOrder = PacketTimeStamp;
                        deltaReading.PacketInnerOrder = i * 2 + 2;
                        PositionCounter++;
                        deltaReading.Position = PositionCounter;
                        deviceReadings.Add(deltaReading);
                        if (deviceReadings.Count == ActualRecord)
                        {
                            return;
                        }
                        // Jumps to the next group: ambient 11 to 14, probe 12 to 15 and humidity
                        // 13 to 18, and the next first take starts again with isLowNibble true.
                        initialByteAmbient = initialByteAmbient + 3;
                        finalByteAmbient = finalByteAmbient + 3;
                        initialByteProbe = initialByteProbe + 3;
                        finalByteProbe = finalByteProbe + 3;
                        initialHumidityByte = initialHumidityByte + 5;
                        finalHumiditByte = finalHumiditByte + 5;
                        isLowNibble = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Format 7 layout by offset: the base ambient is at 4-5 and humidity at 6. It is followed
        /// by four 3-byte groups, 7-9, 10-12, 13-15 and 16-18. Each group holds two one-byte
        /// ambient deltas and then their shared humidity byte. Inner orders run 1 to 8 after the
        /// base at 0.
        /// </summary>
        public static void CompressionCode_Seven(byte[] RawData, int PacketTimeStamp)
        {
            int initialByteAmbient = 4, finalByteAmbient = 6, initialHumidityByte = 6, finalHumidityByte = 7;
            
            try
            {
                // Format 7 stores absolute ambient (4-5) and humidity (6), then up to 4 groups of
                // two one-byte ambient deltas that share one humidity byte, split into nibbles by
                // isLowNibble.
                DeviceReading reading_Zero = GetAmbientTemperature(RawData, initialByteAmbient);
                reading_Zero.packetFormatCode = 7;
                SetHumidity(RawData, initialHumidityByte, reading_Zero);
                reading_Zero.TimeStampOrder = PacketTimeStamp;
                reading_Zero.PacketInnerOrder = 0;
                PositionCounter++;
                reading_Zero.Position = PositionCounter;
                deviceReadings.Add(reading_Zero);
                if (deviceReadings.Count == ActualRecord)
                {
                    return;
                }
                // The first take reads the ambient delta at 7 and the humidity byte at 9.
                initialByteAmbient = initialByteAmbient + 3;
                finalByteAmbient = finalByteAmbient + 2;
                initialHumidityByte = initialHumidityByte + 3;
                finalHumidityByte = finalHumidityByte + 3;

                float previousAmbient = reading_Zero.AmbientTemperature;
                float previousHumidity = reading_Zero.Humidity;
                bool isLowNibble = true;
                for (int i = 0; i < 4; i++)
                {
                    if (deviceReadings.Count == ActualRecord)
                    {
                        CompressionCode_Done();
                        return;
                    }
                    int diffAmb = finalByteAmbient - initialByteAmbient;

                    string ambientHex = hextConverterData(RawData, initialByteAmbient, diffAmb);
     
                    int diffHumid= finalHumidityByte - initialHumidityByte;

                    string humidityHex = hextConverterData(RawData, initialHumidityByte, diffHumid);

                    // A take is decoded when its ambient byte or its humidity byte is not 0xFF.
                    if (
                        (ambientHex != "ff" && ambientHex != "<ff>")
                        ||
                        (humidityHex != "ff" && humidityHex != "<ff>")

                    )
                    {
                        DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diffAmb);
                        deltaReading.packetFormatCode = 7;
                        SetHumidityWithDifference(RawData, initialHumidityByte, diffHumid, previousHumidity, isLowNibble, deltaReading);
                        previousAmbient = deltaReading.AmbientTemperature;
                        previousHumidity = deltaReading.Humidity;
                        deltaReading.TimeStampOrder = PacketTimeStamp;
                        deltaReading.PacketInnerOrder = i * 2 + 1;
                        PositionCounter++;
                        deltaReading.Position = PositionCounter;
                        deviceReadings.Add(deltaReading);
                        if (deviceReadings.Count == ActualRecord)
                        {
                            return;
                        }
                        // The second take reads the next ambient byte, 8, with the same humidity
                        // byte 9 and the other nibble.
                        isLowNibble = false;
                        initialByteAmbient = initialByteAmbient + 1;
                        finalByteAmbient = finalByteAmbient + 1;
                    }
                    // If the first take was empty, no offset moved, so this and every later take
                    // re-test the same bytes and are skipped, which ends decoding for this packet.
                    int diffAmb_Take2 = finalByteAmbient - initialByteAmbient;
                    string ambientHex_Take2 = hextConverterData(RawData, initialByteAmbient, diffAmb_Take2);
                    int diffHumid_Take2 = finalHumidityByte - initialHumidityByte;
                    string humidityHex_Take2 = hextConverterData(RawData, initialHumidityByte, diffHumid_Take2);
                    if (
                        (ambientHex_Take2 != "ff" && ambientHex_Take2 != "<ff>")
                        ||
                        (humidityHex_Take2 != "ff" && humidityHex_Take2 != "<ff>")

                    )
                    {
                        DeviceReading deltaReading = GetAmbientTemperatureByPreviousTemperature(RawData, initialByteAmbient, previousAmbient, diffAmb_Take2);
                        deltaReading.packetFormatCode = 7;
                        SetHumidityWithDifference(RawData, initialHumidityByte, diffHumid_Take2, previousHumidity, isLowNibble, deltaReading);
                        previousAmbient = deltaReading.AmbientTemperature;
                        previousHumidity = deltaReading.Humidity;
                        deltaReading.TimeStampOrder = PacketTimeStamp;
                        deltaReading.PacketInnerOrder = i * 2 + 2;
                        PositionCounter++;
                        deltaReading.Position = PositionCounter;
                        deviceReadings.Add(deltaReading);
                        if (deviceReadings.Count == ActualRecord)
                        {
                            return;
                        }
                        // Jumps to the next group: ambient 8 to 10 and humidity 9 to 12, and
                        // isLowNibble goes back to true.
                        initialByteAmbient = initialByteAmbient + 2;
                        finalByteAmbient = finalByteAmbient + 2;

                        initialHumidityByte = initialHumidityByte + 3;
                        finalHumidityByte = finalHumidityByte + 3;
                        isLowNibble = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Finishes a read in a fixed order: sort, optional gap fill, dating and filtering, LastTS
        /// cut, alerts, then Save. Gap filling and dating both assume readings are already in
        /// packet-timestamp then inner order, which is why the sort comes first.
        /// </summary>
        public static void CompressionCode_Done(bool missMatchlogger = false)
        {

            // Orders by packet timestamp, then by position inside the packet, so packets decoded
            // in any order end up in time order.
            deviceReadings.Sort((a, b) =>
            {
                if (a.TimeStampOrder != b.TimeStampOrder)
                {
                    return a.TimeStampOrder.CompareTo(b.TimeStampOrder);
                }
                else
                {
                    return a.PacketInnerOrder.CompareTo(b.PacketInnerOrder);
                }
            });

            // The gap between consecutive packet timestamps is taken as the number of readings the
            // earlier packet should hold, and fillers make up any shortfall. Example: six readings
            // stamped 10 and the next stamped 18 give a gap of 8 and a count of 6. Two fillers
            // stamped 10, with inner orders 6 and 7, go in before the new reading.
            if (missMatchlogger)
            {

                List<DeviceReading> finalList = new List<DeviceReading>();
                for (int i = 0; i < deviceReadings.Count; i++)
                {
                    // previousTimestamp is static and only Init sets it to 0, so the first reading
                    // is compared with 0 or with the last timestamp left by an earlier call.
                    if (deviceReadings[i].TimeStampOrder == previousTimestamp)
                    {
                        finalList.Add(deviceReadings[i]);

                    }
                    else
                    {
                        int currentTimeStampBal = Convert.ToInt32(deviceReadings[i].TimeStampOrder) - previousTimestamp;
                        // The count comes from the full sorted list, not from finalList, so
                        // fillers added for that timestamp are not counted.
                        int count = deviceReadings.Where(x => x.TimeStampOrder == previousTimestamp).Count();
                        Console.WriteLine("Count of time stamp occurances: " + count);
                        if (currentTimeStampBal == count)
                        {
                            finalList.Add(deviceReadings[i]);
                        }
                        else
                        {
                            // Fillers carry the earlier timestamp, so they go before the current
                            // reading; the list is not re-sorted after this point.
                            int missingCount = currentTimeStampBal - count;
                            // When the packet already holds as many readings as the gap, or more,
                            // no fillers are added and the reading is simply kept.
                            if (missingCount > 0)
                            {
                                int position = count;

                                for (int j = 0; j < missingCount; j++)
                                {
                                    DeviceReading reading = new DeviceReading();
                                    reading.TimeStampOrder = previousTimestamp;
                                    reading.PacketInnerOrder = position;
                                    position++;
                                    reading.AmbientTemperature = noDataBogusValue;
                                    reading.Humidity = noDataBogusValue;
                                    reading.ProbeTemprature = noDataBogusValue;
                                    reading.TempProbeFailFlag = 0;
                                    reading.TempFailFlag = 0;
                                    reading.HumidityFailFlag = 0;
                                    finalList.Add(reading);
                                }
                            }
                            finalList.Add(deviceReadings[i]);
                        }
                    }
                    previousTimestamp = Convert.ToInt32(deviceReadings[i].TimeStampOrder);
                }
                deviceReadings = finalList;

                // Pads up to ActualRecord at the end with fillers stamped with the last packet
                // timestamp and inner orders from 0; they are appended as is and not sorted in.
                if (deviceReadings.Count < ActualRecord)
                {
                    int difference = Convert.ToInt32(ActualRecord) - deviceReadings.Count;
                    for (int z = 0; z < difference; z++)
                    {
                        DeviceReading reading = new DeviceReading();
                        reading.TimeStampOrder = previousTimestamp;
                        reading.PacketInnerOrder = z;
                        reading.AmbientTemperature = noDataBogusValue;
                        reading.Humidity = noDataBogusValue;
                        reading.ProbeTemprature = noDataBogusValue;
                        reading.TempProbeFailFlag = 0;
                        reading.TempFailFlag = 0;
                        reading.HumidityFailFlag = 0;
                        deviceReadings.Add(reading);
                    }
                }
            }


            deviceRead = new DeviceRead();
            deviceRead.RecordTS = DateTime.UtcNow;
            // The span covers every slot, including fillers and readings about to be dropped, so
            // each kept reading keeps its place in time.
            ReverseTimePeriod = deviceReadings.Count * SamplingTimePeriod;

            double samples = 0;
            List<DeviceReading> finalListNew = new List<DeviceReading>();
            for (int i = 0; i < deviceReadings.Count; i++)
            {
                // samples counts every slot, dropped or not, so both Position and the time offset
                // refer to the slot index.
                samples++;
                // A reading whose ambient value is outside the configured bounds is dropped whole,
                // even if its probe or humidity value is valid.
                if (IsTemperatureValueBogus(deviceReadings[i].AmbientTemperature))
                {
                    //Bogus values
                }
                else
                {
                    // Time back from now is (count - samples) periods. Example: with 4 slots and
                    // 300 s, ReverseTimePeriod is 1200; slot 1 is 900 s before now and slot 4 is
                    // exactly now.
                    double samplingSecond = (ReverseTimePeriod - (samples * SamplingTimePeriod));
                    // The new reading copies only the three values, the two orders and the
                    // computed times; fail flags and the decode-time Position are not carried
                    // over.
                    DeviceReading reading = new DeviceReading();
                    reading.AmbientTemperature = deviceReadings[i].AmbientTemperature;
                    if (IsTemperatureValueBogus(deviceReadings[i].ProbeTemprature, isAmbientTemp: false))
                    {
                        reading.ProbeTemprature = noDataBogusValue;
                    }
                    else
                    {
                        reading.ProbeTemprature = deviceReadings[i].ProbeTemprature;
                    }
                    reading.Position = samples;

                    // Decoded humidity is range-checked here; anything outside minHumidityValue to
                    // maxHumidityValue, or already no-data, is stored as the no-data value.
                    if (deviceReadings[i].Humidity == noDataBogusValue || deviceReadings[i].Humidity < minHumidityValue || deviceReadings[i].Humidity > maxHumidityValue)
                    {
                        reading.Humidity = noDataBogusValue;
                    }
                    else
                    {
                        reading.Humidity = deviceReadings[i].Humidity;
                    }

                    reading.TimeStampOrder = deviceReadings[i].TimeStampOrder;
                    reading.TS = DateTime.UtcNow.AddSeconds(-1 * samplingSecond);
                    // Milliseconds from the Unix epoch to TS; TS is built from UtcNow, so no
                    // time-zone shift applies.
                    reading.DateTimeInMillis = (reading.TS - new DateTime(1970, 1, 1)).TotalSeconds * 1000;
                    reading.PacketInnerOrder = deviceReadings[i].PacketInnerOrder;
                    finalListNew.Add(reading);

                }

            }




            deviceReadings = finalListNew;
            if (LastTS != null)
            {
                deviceReadings = deviceReadings.Where(x => x.TS > LastTS.Value).ToList();
            }
            // Alerts are built before Save because Save stores FinalAlertArray under the new
            // read's Id.
            GetAlertListFromDataReadings();
            Save();
        }
        /// <summary>
        /// True when the value is below minColdestValue or outside the ambient or probe bounds
        /// chosen by isAmbientTemp; all of these bounds come from the Constants class.
        /// </summary>
        private static bool IsTemperatureValueBogus(float temp, bool isAmbientTemp = true)
        {
            if (temp < minColdestValue || temp < (isAmbientTemp ? minAmbTempValue : minProbleTempValue) || temp > (isAmbientTemp ? maxAmbTempValue : maxProbeTempValue))
                return true;
            return false;
        }
        /// <summary>
        /// Runs the async database work on the thread pool and blocks until it finishes, so
        /// CompressionCode_Done returns only after saving. Device is stored first and deviceRead
        /// second, then sensorValue, readings and alerts, which all take deviceRead.Id. Any
        /// exception is written to the console and skips every later save.
        /// </summary>
        private static void Save()
        {

            Task.Run(async () =>
            {
                try
                {
                    Device.LastReadTs = DateTime.UtcNow;
                    // MKT is stored in sensorValue before inRangeorOutRange runs, because that
                    // method reads it to set the trip status.
                    sensorValue.MKT = Math.Round(DeviceDataCalculate.CalculateMKTManually(deviceReadings), 1);
                    Device.TripStatus = inRangeorOutRange();
                    Device.Arr_RawData = rawData_str;
                    Device.RawDataCount = rawDataCount;
                    Device.ActualReadCount = ActualRecord;
                    await localDBSvc.SaveAndUpdateAsync<Device>(Device);
                    deviceRead.RecordTS = Device.LastReadTs;
                    deviceRead.SerialNumber = Device.SerialNumber;
                    deviceRead.ShipmentName = Device.ShipmentName;
                    // Min and Max throw on an empty sequence. If no valid readings remain, the
                    // exception is caught below, the later saves for this run are skipped and
                    // SaveSuccess stays false.
                    deviceRead.StartTS = deviceReadings.Min(x => x.TS);
                    deviceRead.EndTS = deviceReadings.Max(x => x.TS);
                    deviceRead.DeviceId = Device.Id;
                    await localDBSvc.SaveAndUpdateAsync<DeviceRead>(deviceRead);
                    // Statistics leave out no-data values; when none remain, the fields keep
                    // whatever sensorValue already held.
                    float[] ambientArray = deviceReadings.Select(x => x.AmbientTemperature).ToArray();
                    ambientArray = ambientArray.Where(e => e != noDataBogusValue).ToArray();
                    if (ambientArray.Count() > 0)
                    {
                        sensorValue.MinimumTemp = Math.Round(ambientArray.Min(), 1);
                        sensorValue.MaximumTemp = Math.Round(ambientArray.Max(), 1);
                        sensorValue.AverageTemp = Math.Round(ambientArray.Average(), 1);
                    }
                    float[] probeArray = deviceReadings.Select(x => x.ProbeTemprature).ToArray();
                    probeArray = probeArray.Where(e => e != noDataBogusValue).ToArray();
                    if (probeArray != null && probeArray.Count() > 0)
                    {
                        sensorValue.MinimumProbe = Math.Round(probeArray.Min(), 1);
                        sensorValue.MaximumProbe = Math.Round(probeArray.Max(), 1);
                        sensorValue.AverageProbe = Math.Round(probeArray.Average(), 1);
                    }


                    float[] humidArray = deviceReadings.Select(x => x.Humidity).ToArray();
                    humidArray = humidArray.Where(e => e != noDataBogusValue).ToArray();
                    if (humidArray != null && humidArray.Count() > 0)
                    {
                        sensorValue.MinimumHumidity = Math.Round(humidArray.Min(), 1);
                        sensorValue.MaximumHumidity = Math.Round(humidArray.Max(), 1);
                        sensorValue.AverageHumidityt = Math.Round(humidArray.Average(), 1);
                    }
                    Console.WriteLine(sensorValue.MinimumTemp.ToString() + "...." + sensorValue.MaximumTemp.ToString() + "....." + sensorValue.AverageTemp.ToString());
                    Console.WriteLine(sensorValue.MinimumProbe.ToString() + "...." + sensorValue.MaximumProbe.ToString() + "....." + sensorValue.AverageProbe.ToString());
                    Console.WriteLine(sensorValue.MinimumHumidity.ToString() + "...." + sensorValue.MaximumHumidity.ToString() + "....." + sensorValue.AverageHumidityt.ToString());
                    sensorValue.DeviceReadId = deviceRead.Id;
                    // The current values come from the device record, not from the decoded
                    // readings.
                    sensorValue.Humidity = Device.CurrentHumidity;
                    sensorValue.ProbeTemprature = Device.CurrentProbe;
                    sensorValue.Temprature = Device.CurrentTemp;
                    // The duration comes from ReverseTimePeriod, so it covers every slot,
                    // including dropped and filler readings.
                    var (days, hours, mins, totalDuration) = DeviceDataCalculate.SecondsToHoursMinutesSecondsCombine(ReverseTimePeriod);
                    sensorValue.Days = days; sensorValue.Hours = hours; sensorValue.Minutes = mins; sensorValue.TotalDuration = totalDuration;
                    sensorValue.ActiveTS = DeviceDataCalculate.CalculateStartTime(ReverseTimePeriod);
                    await localDBSvc.SaveAndUpdateAsync<DeviceSensorValue>(sensorValue);
                    Console.WriteLine(sensorValue.TotalDuration + ">>>" + sensorValue.MKT.ToString() + ">>>" + sensorValue.ActiveTS.ToString());

                    // Each reading is linked to the read after deviceRead was saved, so they take
                    // the Id it holds at that point.
                    foreach (var reading in deviceReadings)
                    {
                        reading.DeviceReadId = deviceRead.Id;
                    }



                    await localDBSvc.SaveAsync<DeviceReading>(deviceReadings.ToArray());

                    foreach (var alert in FinalAlertArray)
                    {
                        alert.DeviceReadId = deviceRead.Id;
                    }
                    // Alerts are linked the same way; FinalAlertArray holds every alert built
                    // since the last Init.
                    await localDBSvc.SaveAsync<DeviceAlert>(FinalAlertArray.ToArray());
                    SaveSuccess = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("DeviceException..." + ex.StackTrace);
                }
            }).Wait();
        }
        private static int inRangeorOutRange()
        {
            int result = 0;
            // Returns OutOfRange if MKT is outside the low/high ambient range and InRange
            // otherwise. A missing MKT counts as 0.
            double mkt = sensorValue.MKT.HasValue ? sensorValue.MKT.Value : 0;
            if (mkt > Convert.ToDouble(sensorValue.HightAmbientRange))
            {
                result = (int)TripStatusEnum.OutOfRange;
            }
            else if (mkt < Convert.ToDouble(sensorValue.LowAmbientRange))
            {
                result = (int)TripStatusEnum.OutOfRange;
            }
            else
            {
                result = (int)TripStatusEnum.InRange;
            }
            return result;
        }
        /// <summary>
        /// Array.Copy throws when diff bytes from initialByte run past the end of RawData; the
        /// decoders' catch blocks rethrow that exception.
        /// </summary>
        private static string hextConverterData(byte[] RawData, int initialByte, int diff)
        {
            // This returns the bytes as lowercase hex without dashes, the form the empty-slot
            // tests compare with. Example: one byte 0xFF gives "ff".
            byte[] destBytes = new byte[diff];
            Array.Copy(RawData, initialByte, destBytes, 0, diff);
            return BitConverter.ToString(destBytes).Replace("-", "").ToLowerInvariant();
        }
        /// <summary>
        /// Decodes diffProb bytes from the probe offset as a change from previousProbe; unlike
        /// SetProbeTemprature it checks no flag and leaves TempProbeFailFlag unchanged.
        /// </summary>
        private static void SetProbeTempratureByPreviousTemperature(byte[] RawData, int initialByteProbe, float previousProbe, DeviceReading deviceReading,int diffProb)
        {
            byte[] destProbe = new byte[diffProb];
            Array.Copy(RawData, initialByteProbe, destProbe, 0, diffProb);
            deviceReading.ProbeTemprature = DeviceDataCalculate.CalculateTemperatureFromPreviousTemperature(previousProbe, destProbe);
        }
        /// <summary>
        /// A clear flag bit on the two probe bytes gives a decoded value with TempProbeFailFlag 0;
        /// a set bit gives the no-data value with TempProbeFailFlag 1.
        /// </summary>
        private static void SetProbeTemprature(byte[] RawData, int initialByteProbe, DeviceReading deviceReading)
        {
            if (checkFlag(RawData, initialByteProbe, 0, 2))
            {
                byte[] destProbe = new byte[2];
                Array.Copy(RawData, initialByteProbe, destProbe, 0, 2);
                deviceReading.ProbeTemprature = DeviceDataCalculate.CalculateTemperature(destProbe);
                deviceReading.TempProbeFailFlag = 0;
            }
            else
            {
                deviceReading.ProbeTemprature = noDataBogusValue;
                deviceReading.TempProbeFailFlag = 1;
            }
        }
        /// <summary>
        /// Decodes diff bytes as a change from previousAmbient; callers pass the previous decoded
        /// value, so deltas chain within a packet. The unrounded result is also logged in
        /// TemperatureArray.
        /// </summary>
        private static DeviceReading GetAmbientTemperatureByPreviousTemperature(byte[] RawData, int initialByteAmbient, float previousAmbient, int diff)
        {
            byte[] destAmbient = new byte[diff];
            Array.Copy(RawData, initialByteAmbient, destAmbient, 0, diff);
            float finalTemprature_Un_Rounded = DeviceDataCalculate.CalculateTemperatureFromPreviousTemperature(previousAmbient, destAmbient);

            TemperatureArray.Add(finalTemprature_Un_Rounded);
            return NewReading(finalTemprature_Un_Rounded);
        }
        /// <summary>
        /// Always reads two bytes and checks no flag; callers that need the flag test it before
        /// calling.
        /// </summary>
        private static DeviceReading GetAmbientTemperature(byte[] RawData, int initialByte)
        {
            byte[] destAmbient = new byte[2];
            Array.Copy(RawData, initialByte, destAmbient, 0, 2);
            float finalTemprature_Un_Rounded = DeviceDataCalculate.CalculateTemperature(destAmbient);
            TemperatureArray.Add(finalTemprature_Un_Rounded);

            return NewReading(finalTemprature_Un_Rounded);
        }
        /// <summary>
        /// Probe and humidity start as no-data, so formats without those fields store the no-data
        /// value for them. Only TempFailFlag is set here; the other fail flags keep their defaults.
        /// </summary>
        private static DeviceReading NewReading(float ambientFinalTemp)
        {
            return new DeviceReading
            {
                AmbientTemperature = ambientFinalTemp,
                ProbeTemprature = noDataBogusValue,
                Humidity = noDataBogusValue,
                TempFailFlag = 0,
            };
        }
        /// <summary>
        /// A clear top bit on the humidity byte leads to decoding with flag 0; a set top bit gives
        /// the no-data value and HumidityFailFlag 1.
        /// </summary>
        private static void CheckAndSetHumidity(byte[] RawData, int initialHumidityByte, DeviceReading deviceReading)
        {
            if (checkHumidityFlag(RawData, initialHumidityByte, 0, 1))
            {
                SetHumidity(RawData, initialHumidityByte, deviceReading);
            }
            else
            {
                deviceReading.Humidity = noDataBogusValue;
                deviceReading.HumidityFailFlag = 1;
            }
        }
        /// <summary>
        /// When previousHumidity is above maxHumidityValue the byte is not decoded and
        /// maxHumidityValue is stored. Otherwise the byte is decoded as a change using the nibble
        /// picked by isLowNibble.
        /// </summary>
        private static void SetHumidityWithDifference(byte[] RawData, int initialHumidityByte, int diff, float previousHumidity, bool isLowNibble, DeviceReading deviceReading)
        {
            if (previousHumidity <= maxHumidityValue)
            {
                byte[] destHumidity = new byte[diff];
                Array.Copy(RawData, initialHumidityByte, destHumidity, 0, diff);
                deviceReading.Humidity = DeviceDataCalculate.CalculateHumidityWithDifference(previousHumidity, destHumidity, isLowNibble);
            }
            else
            {
                deviceReading.Humidity = maxHumidityValue;
            }

        }
        /// <summary>
        /// Decodes one humidity byte and sets HumidityFailFlag to 0 without checking the flag bit.
        /// </summary>
        private static void SetHumidity(byte[] RawData, int initialHumidityByte, DeviceReading deviceReading)
        {
            deviceReading.HumidityFailFlag = 0;
            byte[] destHumidity = new byte[1];
            Array.Copy(RawData, initialHumidityByte, destHumidity, 0, 1);

            float humidty = DeviceDataCalculate.CalculateHumidity(destHumidity);
            // A value above maxHumidityValue is still stored unchanged by the branches below. Only
            // a value that compares false to every bound, such as NaN, is replaced with
            // maxHumidityValue. The real range check is in CompressionCode_Done.
            if (humidty <= maxHumidityValue)
                deviceReading.Humidity = humidty;
            else
            {
                if (humidty < minHumidityValue)
                {
                    deviceReading.Humidity = humidty;
                }
                else if (humidty > maxHumidityValue)
                {
                    deviceReading.Humidity = humidty;
                }
                else
                    deviceReading.Humidity = maxHumidityValue;
            }

        }



        /// <summary>
        /// True when bit 7 of the first copied byte is clear. Example: 0x45 gives true, 0xC5 gives
        /// false.
        /// </summary>
        private static bool checkHumidityFlag(byte[] RawData, int initialHumidityByte, int destinationIndex = 0, int length = 1)
        {
            byte[] destHumidity = new byte[length];
            Array.Copy(RawData, initialHumidityByte, destHumidity, destinationIndex, length);
            return ((destHumidity[0] >> 7) & 1) == 0;
        }

        /// <summary>
        /// Builds a little-endian 16-bit value and tests bit 15, which is bit 7 of the second byte.
        /// Example: 0x34, 0x82 gives 0x8234 and false; 0x34, 0x02 gives true.
        /// </summary>
        private static bool checkFlag(byte[] RawData, int initialByte, int destinationIndex = 0, int length = 2)
        {
            byte[] destBytes = new byte[length];
            Array.Copy(RawData, initialByte, destBytes, destinationIndex, length);
            return (((destBytes[0] + (destBytes[1] << 8)) & 0x8000) >> 15) == 0;
        }

        /// <summary>
        /// Splits the final readings into runs of consecutive readings that are all below or all
        /// above the ambient range, then turns each run into one alert. An in-range reading closes
        /// a run.
        /// </summary>
        public static void GetAlertListFromDataReadings()
        {
            double? minTemprature = sensorValue.LowAmbientRange;
            double? maxTemprature = sensorValue.HightAmbientRange;
            List<DeviceReading> tempreReadingsList = new List<DeviceReading>();
            foreach (var reading in deviceReadings)
            {
                // The bounds are nullable, so a comparison with a null bound is false; with both
                // bounds null no reading opens a run and no alert is made.
                if (reading.AmbientTemperature < minTemprature)
                {
                    if (tempreReadingsList.Count > 0)
                    {
                        var lastReading = tempreReadingsList.Last();
                        if (lastReading.AmbientTemperature < minTemprature)
                        {
                            tempreReadingsList.Add(reading);
                        }
                        else
                        {
                            // A reading on the other side of the range closes the current run and
                            // starts a new one, so a jump from below to above gives two alerts.
                            AlertGroupsArray.Add(tempreReadingsList);
                            tempreReadingsList = new List<DeviceReading>();
                            tempreReadingsList.Add(reading);
                        }
                    }
                    else
                    {
                        tempreReadingsList.Add(reading);
                    }
                }
                else if (reading.AmbientTemperature > maxTemprature)
                {
                    if (tempreReadingsList.Count > 0)
                    {
                        var lastReading = tempreReadingsList.Last();
                        if (lastReading.AmbientTemperature > maxTemprature)
                        {
                            tempreReadingsList.Add(reading);
                        }
                        else
                        {
                            AlertGroupsArray.Add(tempreReadingsList);
                            tempreReadingsList = new List<DeviceReading>();
                            tempreReadingsList.Add(reading);
                        }
                    }
                    else
                    {
                        tempreReadingsList.Add(reading);
                    }
                }
                else
                {
                    if (tempreReadingsList.Count > 0)
                    {
                        AlertGroupsArray.Add(tempreReadingsList);
                        tempreReadingsList = new List<DeviceReading>();
                    }
                }
            }
            // A run still open after the last reading is closed here so it also becomes an alert.
            if (tempreReadingsList.Count > 0)
            {
                AlertGroupsArray.Add(tempreReadingsList);
                tempreReadingsList = new List<DeviceReading>();
            }
            // Both alert lists are emptied only in Init, and this loop converts every group in
            // AlertGroupsArray, so Init has to run before each read.
            if (AlertGroupsArray.Count > 0)
            {
                foreach (var alertItem in AlertGroupsArray)
                {
                    // A single-reading alert lasts one sampling period, and its duration text
                    // always lists all four parts, zeros included.
                    if (alertItem.Count == 1)
                    {
                        DeviceReading readingMin = alertItem[0];
                        DeviceAlert alert = new DeviceAlert();
                        if (readingMin.AmbientTemperature < minTemprature)
                        {
                            alert.IsHigh = false;
                            alert.LowHighImage = "snow";
                        }
                        else if (readingMin.AmbientTemperature > maxTemprature)
                        {
                            alert.IsHigh = true;
                            alert.LowHighImage = "hot";
                        }
                        // Every alert end time is the last reading's time plus one sampling
                        // period. Example: a single reading at 10:00:00 with a period of 300 s
                        // gives an alert from 10:00:00 to 10:05:00.
                        if (readingMin.TS.ToString("MM - dd - yyy hh: mm:ss t\\M") != "")
                        {
                            DeviceReading readingMax = readingMin;
                            DateTime startDate = readingMin.TS;
                            DateTime endDate = readingMax.TS.AddSeconds(SamplingTimePeriod);
                            TimeSpan span = endDate.Subtract(startDate);
                            string duration = String.Format(
                                  "{0} Days {1} Hours {2} Mins {3} Seconds",
                                  span.Days, span.Hours, span.Minutes, span.Seconds);
                            alert.MaxDateTime = endDate;
                            alert.MinDateTime = startDate;
                            alert.TotalTimeDuration = duration;
                            FinalAlertArray.Add(alert);
                        }
                    }
                    else if (alertItem.Count > 1)
                    {
                        DeviceReading readingMin = alertItem[0];
                        DeviceReading readingMax = alertItem.Last();
                        DeviceAlert alert = new DeviceAlert();
                        // The whole run lies on one side of the range, so the first reading alone
                        // decides between a low and a high alert.
                        if (readingMin.AmbientTemperature < minTemprature)
                        {
                            alert.IsHigh = false;
                            alert.LowHighImage = "snow";
                        }
                        else if (readingMin.AmbientTemperature > maxTemprature)
                        {
                            alert.IsHigh = true;
                            alert.LowHighImage = "hot";
                        }
                        string minStr = readingMin.TS.ToString("MM - dd - yyy hh: mm:ss t\\M");
                        string maxStr = readingMax.TS.ToString("MM - dd - yyy hh: mm:ss t\\M");
                        if (minStr != "")
                        {
                            if (maxStr != "")
                            {
                                DateTime startDate = readingMin.TS;
                                DateTime endDate = readingMax.TS.AddSeconds(SamplingTimePeriod);
                                TimeSpan span = endDate.Subtract(startDate);
                                // Zero parts are left out here. Example: readings at 10:00, 10:05
                                // and 10:10 with 300 s run from 10:00 to 10:15 and give "15 Mins
                                // ", with a trailing space. A span with every part zero gives an
                                // empty string.
                                string day = (span.Days) != 0 ? string.Format("{0} Days ",
                                     span.Days) : "";
                                string hours = (span.Hours) != 0 ? string.Format("{0} Hours ", span.Hours) : "";
                                string mins = (span.Minutes) != 0 ? string.Format("{0} Mins ", span.Minutes) : "";
                                string seconds = (span.Seconds) != 0 ? string.Format("{0} Seconds", span.Seconds) : "";
                                string duration = day + hours + mins + seconds;
                                alert.MaxDateTime = endDate;
                                alert.MinDateTime = startDate;
                                alert.TotalTimeDuration = duration;
                                FinalAlertArray.Add(alert);
                            }
                        }
                    }

                }
            }
        }


        #region data base
        /// <summary>
        /// Runs of out-of-range readings built by GetAlertListFromDataReadings; created in Init and
        /// added to on every call.
        /// </summary>
        private static List<List<DeviceReading>> AlertGroupsArray;
        /// <summary>
        /// Alerts built from those runs; Save gives each the read's Id and stores them all.
        /// </summary>
        private static List<DeviceAlert> FinalAlertArray;
        /// <summary>
        /// Packet timestamp of the last reading seen by the gap-filling pass in
        /// CompressionCode_Done; only Init sets it back to 0.
        /// </summary>
        private static int previousTimestamp = 0;
        #endregion
    }
}
