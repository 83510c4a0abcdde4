using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;
using go_nfc_bt.Impl.Bluetooth;

namespace go_nfc_bt.Impl.NFC
{
    /// <summary>
    /// Decodes the memory image of an NFC temperature label. The map below is the M24LR64 layout
    /// (OffsetsAccessor's offsets); on an ST25DV64 every field sits 64 bytes higher, the two fields
    /// OffsetsAccessor has no getter for too. Numbers are little-endian.
    ///   23  sampling period, seconds (4 bytes; FF FF FF FF = unset)
    ///   27  wait before alert: consecutive samples beyond a limit that raise an alert (1 byte)
    ///   28  activation time, Unix epoch milliseconds (8 bytes; 0 or all FF = not activated)
    ///   36  top count limit: the upper limit, a temperature (2 bytes; FF FF = none)
    ///   39  next address: the byte after the last reading (2 bytes)
    ///   41  EEPROM: the size of the label's memory in bytes; the readings stop at its end (2 bytes)
    ///   43  serial number, 9 ASCII bytes; 52 part number, 12 ASCII bytes (00 or FF padded)
    ///   64  resets: how often the logger was restarted (2 bytes)
    ///   72  bottom count limit: the lower limit, a temperature (2 bytes; FF FF = none)
    ///   128 readings, one temperature of 2 bytes per sample, the first at the activation time
    /// A temperature is the two bytes that DeviceDataCalculate reads for a Bluetooth logger's
    /// current temperature: byte 1 whole degrees Celsius with bit 7 as the minus sign, byte 0 the
    /// decimal digits of the fraction (19 05 is 5.25, 32 85 is -5.50).
    /// On iOS the serial and part number come at the iOS offsets of OffsetsAccessor.
    /// </summary>
    public class NFCLable
    {
        private const int SamplingPeriodOffset = 23;
        private const int ActivationOffset = 28;

        private readonly byte[] mRaw;
        private readonly int mBase;
        private readonly OffsetsAccessor mOffsets;
        private readonly List<DeviceTemperature> mReadings;

        /// <param name="rawTag">The tag memory from address 0.</param>
        /// <param name="isST25DV64">True for an ST25DV64 tag, false for an M24LR64.</param>
        public NFCLable(byte[] rawTag, bool isST25DV64)
        {
            mRaw = rawTag ?? new byte[0];
            mBase = isST25DV64 ? 64 : 0;
            mOffsets = new OffsetsAccessor(isST25DV64);
            mReadings = DecodeReadings();
        }

        /// <summary>
        /// The samples in time order; empty when the label holds none or was not activated.
        /// </summary>
        public List<DeviceTemperature> GetReadings()
        {
            return mReadings;
        }

        public string GetSerialNumber()
        {
            return ReadText(mOffsets.getSerialNumberOffset(), 9);
        }

        public string GetPartNumber()
        {
            return ReadText(mOffsets.getPartNumberOffset(), 12);
        }

        /// <summary>
        /// The activation time (UTC), from the epoch milliseconds on the label.
        /// </summary>
        public DateTime Activation_Timestamp_Epoch_MS()
        {
            long ms = HasBytes(mBase + ActivationOffset, 8) ? (long)BitConverter.ToUInt64(mRaw, mBase + ActivationOffset) : 0;
            return DateTimeOffset.FromUnixTimeMilliseconds(Math.Min(Math.Max(ms, 0), 253402300799999)).UtcDateTime;
        }

        /// <summary>The sampling period in seconds; 0 when unset.</summary>
        internal int SamplingPeriod_s()
        {
            return HasBytes(mBase + SamplingPeriodOffset, 4) ? DeviceDataCalculate.TemperatureSamplingPeriod(Slice(mBase + SamplingPeriodOffset, 4)) : 0;
        }

        /// <summary>Lower limit in °C; null when none is set.</summary>
        internal double? LowerLimit_degC()
        {
            return ReadLimit(mOffsets.getBottomCountLimitOffset());
        }

        /// <summary>Upper limit in °C; null when none is set.</summary>
        internal double? UpperLimit_degC()
        {
            return ReadLimit(mOffsets.getTopCountLimitOffset());
        }

        public IEnumerable<AlertActivation> AlertActivationsLower()
        {
            var limit = LowerLimit_degC();
            return limit.HasValue ? Activations(t => t < limit.Value, AlertCalculatorType.kTypeLower) : Enumerable.Empty<AlertActivation>();
        }

        public IEnumerable<AlertActivation> AlertActivationsUpper()
        {
            var limit = UpperLimit_degC();
            return limit.HasValue ? Activations(t => t > limit.Value, AlertCalculatorType.kTypeUpper) : Enumerable.Empty<AlertActivation>();
        }

        /// <summary>
        /// One activation per run of consecutive samples beyond the limit that lasts at least the
        /// wait-before-alert count (at least one sample).
        /// </summary>
        private IEnumerable<AlertActivation> Activations(Func<float, bool> beyond, AlertCalculatorType type)
        {
            int wait = Math.Max(1, HasBytes(mOffsets.getWaitBeforeAlertOffset(), 1) ? mRaw[mOffsets.getWaitBeforeAlertOffset()] : 0);
            var activations = new List<AlertActivation>();
            int run = 0;
            foreach (var reading in mReadings)
            {
                run = beyond(reading.TempC) ? run + 1 : 0;
                if (run == wait)
                    activations.Add(new AlertActivation { type = type });
            }
            return activations;
        }

        private List<DeviceTemperature> DecodeReadings()
        {
            var readings = new List<DeviceTemperature>();
            int end = Math.Min(Math.Min(ReadUInt16(mOffsets.getNextAddressOffset()), ReadUInt16(mOffsets.getEEPROM_Offset())), mRaw.Length);
            int period = SamplingPeriod_s();
            DateTime activation = Activation_Timestamp_Epoch_MS();
            if (period == 0 || activation == DateTimeOffset.FromUnixTimeMilliseconds(0).UtcDateTime)
                return readings;
            for (int i = 0, address = mOffsets.getRawDataOffset(); address + 2 <= end; i++, address += 2)
            {
                readings.Add(new DeviceTemperature(Temperature(address), activation.AddSeconds((double)i * period), TemperatureTypeEnum.AmbientRange));
            }
            return readings;
        }

        private float Temperature(int offset)
        {
            return (float)DeviceDataCalculate.CalculateCurrentAmbientTemperature(Slice(offset, 2), false);
        }

        private double? ReadLimit(int offset)
        {
            if (!HasBytes(offset, 2) || (mRaw[offset] == 0xFF && mRaw[offset + 1] == 0xFF))
                return null;
            return Temperature(offset);
        }

        private int ReadUInt16(int offset)
        {
            return HasBytes(offset, 2) ? BitConverter.ToUInt16(mRaw, offset) : 0;
        }

        // A copy: DeviceDataCalculate reverses some of the arrays it is given.
        private byte[] Slice(int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(mRaw, offset, bytes, 0, length);
            return bytes;
        }

        private string ReadText(int offset, int length)
        {
            if (!HasBytes(offset, 1))
                return string.Empty;
            int count = 0;
            while (count < length && HasBytes(offset + count, 1) && mRaw[offset + count] != 0x00 && mRaw[offset + count] != 0xFF)
                count++;
            return Encoding.ASCII.GetString(mRaw, offset, count).Trim();
        }

        private bool HasBytes(int offset, int length)
        {
            return offset >= 0 && offset + length <= mRaw.Length;
        }
    }

    /// <summary>
    /// One alert raised on the label: a run of samples beyond the lower or upper limit.
    /// </summary>
    public class AlertActivation
    {
        public AlertCalculatorType type;
    }
}
