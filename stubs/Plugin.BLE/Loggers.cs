// Stand-in for the Bluetooth data loggers (there are none here): a logger description file (JSON,
// see the README) made into simulated peripherals. Each advertises the manufacturer data that the
// app's scan parses, serves a GATT service whose characteristics sit at the indexes the app reads,
// and sends its readings as notification packets in the packet formats 0-7 that the app decodes.
// This side only encodes; the app's own code decodes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;

namespace Plugin.BLE.Simulation
{
    public sealed class LoggerReading
    {
        public double Ambient { get; set; }
        /// <summary>Null: no probe.</summary>
        public double? Probe { get; set; }
        /// <summary>Null: no humidity sensor.</summary>
        public int? Humidity { get; set; }
    }

    public sealed class LoggerLimits
    {
        public double Low { get; set; }
        public double High { get; set; }
    }

    public sealed class LoggerDescription
    {
        public string Serial { get; set; }
        public string Shipment { get; set; } = "";
        /// <summary>1 or 2: how temperatures are encoded.</summary>
        public int Schema { get; set; } = 2;
        public int Battery { get; set; } = 100;
        /// <summary>The values it advertises; the last reading when left out.</summary>
        public LoggerReading Current { get; set; }
        /// <summary>Seconds between readings.</summary>
        public int SamplingPeriod { get; set; } = 300;
        public LoggerLimits Alarm { get; set; } = new LoggerLimits { Low = 2, High = 8 };
        /// <summary>Packet format codes, used in turn from the first packet on.</summary>
        public List<int> Formats { get; set; } = new List<int> { 0 };
        public List<LoggerReading> Readings { get; set; } = new List<LoggerReading>();
        /// <summary>How many packets it sends before it goes quiet; all when left out.</summary>
        public int? PacketsSent { get; set; }
        /// <summary>Seconds between notification packets.</summary>
        public double PacketSeconds { get; set; } = 0.02;
        /// <summary>How long a connection takes to open.</summary>
        public double ConnectSeconds { get; set; }
    }

    public static class SimulatedLoggers
    {
        static readonly Guid LoggerService = Uuid(0xfff0);

        /// <summary>Reads a file holding a JSON array of loggers; a description the formats cannot carry is an InvalidDataException.</summary>
        public static List<SimulatedPeripheral> Load(string path)
        {
            List<LoggerDescription> loggers;
            try
            {
                loggers = JsonConvert.DeserializeObject<List<LoggerDescription>>(File.ReadAllText(path), new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            catch (JsonException e)
            {
                throw new InvalidDataException(path + ": " + e.Message);
            }
            return loggers.Select(Build).ToList();
        }

        static SimulatedPeripheral Build(LoggerDescription logger)
        {
            var current = logger.Current ?? logger.Readings.LastOrDefault() ?? new LoggerReading();
            var data = new byte[28];
            data[0] = 0xFF; // company id 0xFFFF: none assigned
            data[1] = 0xFF;
            data[3] = (byte)logger.Schema;
            data[10] = (byte)logger.Battery;
            Current(current.Ambient).CopyTo(data, 11);
            (current.Probe.HasValue ? Current(current.Probe.Value) : new byte[] { 0x00, 0xFD }).CopyTo(data, 13);
            data[15] = (byte)((current.Humidity ?? 0) & 0x7F);
            var shipment = Encoding.UTF8.GetBytes(logger.Shipment ?? "");
            Array.Copy(shipment, 0, data, 16, Math.Min(12, shipment.Length));

            var peripheral = new SimulatedPeripheral("Go" + logger.Serial, new[]
            {
                new AdvertisementRecord(AdvertisementRecordType.UuidsComplete16Bit, new byte[] { 0xd7, 0xfd }),
                new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, data)
            }) { ConnectTime = TimeSpan.FromSeconds(logger.ConnectSeconds) };

            var count = logger.Readings.Count;
            var name = new byte[20];
            Array.Copy(shipment, name, Math.Min(20, shipment.Length));
            var values = new[]
            {
                new byte[0],
                Current(logger.Alarm.Low).Concat(Current(logger.Alarm.High)).ToArray(),
                BitConverter.GetBytes((uint)logger.SamplingPeriod),
                new byte[0],
                name,
                BitConverter.GetBytes((uint)(count * logger.SamplingPeriod)).Concat(BitConverter.GetBytes((uint)count)).ToArray(),
                new byte[0],
                new byte[0],
                null
            };
            var service = peripheral.AddService(LoggerService);
            for (int i = 0; i < values.Length; i++)
                service.AddCharacteristic(Uuid(0xfff1 + i), values[i]);
            var packets = Packets(logger);
            service.Characteristics[8].Notifications.AddRange(packets.Take(logger.PacketsSent ?? packets.Count));
            service.Characteristics[8].NotificationInterval = TimeSpan.FromSeconds(logger.PacketSeconds);
            return peripheral;
        }

        static Guid Uuid(int uuid16) => new Guid($"0000{uuid16:x4}-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// A value as the advertisement and the alarm limits carry it: byte 1 the whole degrees
        /// (bit 7 the sign), byte 0 the decimals read as a decimal number: 25.25 is 19 19, -3.5 is 05 83.
        /// </summary>
        static byte[] Current(double value)
        {
            var parts = Math.Abs(value).ToString("0.##", CultureInfo.InvariantCulture).Split('.');
            int whole = int.Parse(parts[0], CultureInfo.InvariantCulture);
            if (whole > 127 || parts.Length > 1 && parts[1].StartsWith("0"))
                throw new InvalidDataException($"{value} cannot be advertised (at most 127, decimals not starting with 0)");
            return new[] { (byte)(parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0), (byte)(whole | (value < 0 ? 0x80 : 0)) };
        }

        /// <summary>
        /// The notification packets, 20 bytes each: byte 0 the format code, bytes 2-3 (little-endian)
        /// the index of the packet's first reading, then the readings from byte 4 on. Each packet
        /// holds as many readings as its format takes (formats 6 and 7 fewer when a step does not
        /// fit); unused bytes are FF.
        /// </summary>
        static List<byte[]> Packets(LoggerDescription logger)
        {
            var encoder = new Encoder(logger.Schema);
            var readings = logger.Readings;
            var packets = new List<byte[]>();
            for (int first = 0; first < readings.Count;)
            {
                int format = logger.Formats[packets.Count % logger.Formats.Count];
                var packet = Enumerable.Repeat((byte)0xFF, 20).ToArray();
                packet[0] = (byte)format;
                packet[1] = 0;
                packet[2] = (byte)first;
                packet[3] = (byte)(first >> 8);
                var next = readings.Skip(first).ToList();
                int taken;
                try
                {
                    taken = encoder.Fill(packet, format, next);
                }
                catch (InvalidDataException e)
                {
                    throw new InvalidDataException($"logger {logger.Serial}, reading {first + 1}: {e.Message}");
                }
                packets.Add(packet);
                first += taken;
            }
            return packets;
        }

        sealed class Encoder
        {
            readonly int schema;

            public Encoder(int schema) { this.schema = schema; }

            /// <summary>Writes readings into the packet as the format lays them out; returns how many it holds.</summary>
            public int Fill(byte[] p, int format, List<LoggerReading> r)
            {
                int n = 0;
                switch (format)
                {
                    case 0: // ambient words at 4, 6, ... 18
                        for (; n < 8 && n < r.Count; n++)
                            Word(p, 4 + 2 * n, r[n].Ambient);
                        return n;
                    case 1: // (ambient, probe) at 4/6, 8/10, 12/14, 16/18
                        for (; n < 4 && n < r.Count; n++)
                        {
                            Word(p, 4 + 4 * n, r[n].Ambient);
                            Word(p, 6 + 4 * n, r[n].Probe);
                        }
                        return n;
                    case 2: // (ambient, probe, humidity) at 4/6/8, 9/11/13, 14/16/18
                        for (; n < 3 && n < r.Count; n++)
                        {
                            Word(p, 4 + 5 * n, r[n].Ambient);
                            Word(p, 6 + 5 * n, r[n].Probe);
                            p[8 + 5 * n] = r[n].Humidity.HasValue ? (byte)(r[n].Humidity & 0x7F) : (byte)0xFF;
                        }
                        return n;
                    case 3: // (ambient, humidity) at 4/6, 7/9, 10/12, 13/15, 16/18
                        for (; n < 5 && n < r.Count; n++)
                        {
                            Word(p, 4 + 3 * n, r[n].Ambient);
                            p[6 + 3 * n] = r[n].Humidity.HasValue ? (byte)(r[n].Humidity & 0x7F) : (byte)0xFF;
                        }
                        return n;
                    case 4: // ambient word at 4, then ambient deltas at 6..19
                        Word(p, 4, r[0].Ambient);
                        for (n = 1; n < 15 && n < r.Count; n++)
                            p[5 + n] = Require(Delta(r[n - 1].Ambient, r[n].Ambient), n, "ambient");
                        return n;
                    case 5: // ambient and probe words at 4 and 6, then (ambient, probe) deltas at 8/9 ... 18/19
                        Word(p, 4, r[0].Ambient);
                        Word(p, 6, r[0].Probe);
                        for (n = 1; n < 7 && n < r.Count; n++)
                        {
                            p[6 + 2 * n] = Require(Delta(r[n - 1].Ambient, r[n].Ambient), n, "ambient");
                            p[7 + 2 * n] = Require(Delta(r[n - 1].Probe, r[n].Probe), n, "probe");
                        }
                        return n;
                    case 6: // ambient, probe words and humidity at 4, 6, 8; then pairs of (ambient, probe) deltas at 9/10 11/12 and 14/15 16/17 sharing the humidity deltas at 13 and 18
                        Word(p, 4, r[0].Ambient);
                        Word(p, 6, r[0].Probe);
                        p[8] = (byte)(NeedHumidity(r[0], 6) & 0x7F);
                        return 1 + Pairs(p, r, 6);
                    case 7: // ambient word and humidity at 4 and 6; then pairs of ambient deltas at 7/8, 10/11, 13/14, 16/17 sharing the humidity deltas at 9, 12, 15, 18
                        Word(p, 4, r[0].Ambient);
                        p[6] = (byte)(NeedHumidity(r[0], 7) & 0x7F);
                        return 1 + Pairs(p, r, 7);
                }
                throw new InvalidDataException($"no packet format {format}");
            }

            /// <summary>
            /// Formats 6 and 7: pairs of delta readings after the first, each pair sharing one byte
            /// of humidity steps (low nibble the first reading's, high nibble the second's). A pair
            /// whose steps do not fit ends the packet early: its bytes and the rest stay FF, which
            /// the decoder reads as empty.
            /// </summary>
            int Pairs(byte[] p, List<LoggerReading> r, int format)
            {
                bool probe = format == 6;
                int pairs = probe ? 2 : 4, step = probe ? 5 : 3, width = probe ? 2 : 1, n = 1;
                for (int pair = 0; pair < pairs && n < r.Count; pair++)
                {
                    int count = Math.Min(2, r.Count - n), humidity = 0xFF;
                    var bytes = Enumerable.Repeat((byte)0xFF, step).ToArray();
                    bool fits = true;
                    for (int k = 0; k < count && fits; k++)
                    {
                        LoggerReading before = r[n + k - 1], reading = r[n + k];
                        int? ambient = Delta(before.Ambient, reading.Ambient), probeStep = probe ? Delta(before.Probe, reading.Probe) : 0;
                        int? humidityStep = Nibble(NeedHumidity(reading, format) - NeedHumidity(before, format));
                        fits = ambient.HasValue && probeStep.HasValue && humidityStep.HasValue;
                        if (!fits)
                            break;
                        bytes[k * width] = (byte)ambient;
                        if (probe)
                            bytes[k * width + 1] = (byte)probeStep;
                        humidity = k == 0 ? 0xF0 | humidityStep.Value : humidity & 0x0F | humidityStep.Value << 4;
                    }
                    bytes[step - 1] = (byte)humidity;
                    // A reading whose bytes are all FF would read as an empty slot.
                    for (int k = 0; k < count && fits; k++)
                        fits = bytes.Skip(k * width).Take(width).Any(b => b != 0xFF) || humidity != 0xFF;
                    if (!fits)
                        break;
                    Array.Copy(bytes, 0, p, (probe ? 9 : 7) + pair * step, step);
                    n += count;
                }
                return n - 1;
            }

            static int NeedHumidity(LoggerReading reading, int format) =>
                reading.Humidity ?? throw new InvalidDataException($"format {format} carries humidity in every reading");

            static byte Require(int? delta, int n, string what) =>
                (byte)(delta ?? throw new InvalidDataException($"the {what} step to its reading {n + 1} in the packet does not fit one byte"));

            /// <summary>A temperature word, little-endian; null (no sensor) sets the flag bit 15.</summary>
            void Word(byte[] p, int at, double? value)
            {
                int word = value.HasValue ? Absolute(value.Value) : 0xFFFF;
                p[at] = (byte)word;
                p[at + 1] = (byte)(word >> 8);
            }

            /// <summary>In sixteenths of a degree.</summary>
            static int Sixteenths(double value) => (int)Math.Round(value * 16);

            int Absolute(double value)
            {
                int s = Sixteenths(value);
                if (schema == 2)
                {
                    // 12-bit two's complement in sixteenths
                    if (s < -2048 || s > 2047)
                        throw new InvalidDataException($"{value} is outside schema 2's range");
                    return s & 0xFFF;
                }
                // whole degrees + 50 in bits 4-11, sixteenths (away from zero) in bits 0-3
                int whole = s / 16, fraction = Math.Abs(s % 16);
                if (whole + 50 < 0 || whole + 50 > 255 || s < 0 && whole == 0)
                    throw new InvalidDataException($"{value} is outside schema 1's range (-50 to 205, not between -1 and 0)");
                return (whole + 50) << 4 | fraction;
            }

            /// <summary>The one-byte step from the previous value to this one, null when it does not fit.</summary>
            int? Delta(double? previous, double? value)
            {
                if (!previous.HasValue || !value.HasValue)
                    return previous.HasValue == value.HasValue ? 0 : (int?)null;
                int from = Sixteenths(previous.Value), to = Sixteenths(value.Value);
                if (schema == 2)
                {
                    // bit 7 minus, bits 0-6 the change in sixteenths
                    int change = to - from;
                    return Math.Abs(change) > 0x7F ? (int?)null : (change < 0 ? 0x80 : 0) | Math.Abs(change);
                }
                // bit 7 add / clear subtract, bits 4-6 whole degrees of the change applied to the
                // previous value cut to whole degrees, bits 0-3 the new sixteenths
                int whole = to / 16, fraction = Math.Abs(to % 16);
                if (to < 0 && whole == 0)
                    return null;
                float start = from / 16f;
                for (int degrees = 0; degrees < 8; degrees++)
                {
                    if ((int)(start + degrees) == whole)
                        return 0x80 | degrees << 4 | fraction;
                    if ((int)(start - degrees) == whole)
                        return degrees << 4 | fraction;
                }
                return null;
            }

            /// <summary>A humidity step as a nibble: bits 0-2 the change, bit 3 set for up.</summary>
            static int? Nibble(int change) => Math.Abs(change) > 7 ? (int?)null : (change > 0 ? 8 : 0) | Math.Abs(change);
        }
    }
}
