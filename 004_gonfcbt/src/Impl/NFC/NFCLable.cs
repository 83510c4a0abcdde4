using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cargo.MELMENO.Model;
using Cargo.MELMENO.Model.Enum;

namespace go_nfc_bt.Impl.NFC
{
    /// <summary>
    /// Decodes the memory image of an NFC temperature label. Fields sit at the OffsetsAccessor
    /// offsets (M24LR64; the ST25DV64 layout is the same 64 bytes higher); the fields it has no
    /// getter for keep that spacing too. All numbers are little-endian:
    ///   23  sampling period, seconds (UInt32)
    ///   27  wait before alert, consecutive samples beyond a limit (byte)
    ///   28  activation time, Unix epoch milliseconds (UInt64)
    ///   36  top count limit, raw temperature (Int16; FF FF = none)
    ///   39  next address: the byte after the last written reading (UInt16)
    ///   43  serial number, 9 ASCII bytes; 52 part number, 12 ASCII bytes (zero or FF padded)
    ///   72  bottom count limit, raw temperature (Int16; FF FF = none)
    ///   128 readings, one raw temperature (Int16) per sample, from the activation time on
    /// A raw temperature is hundredths of a degree Celsius.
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
            int wait = Math.Max(1, (int)ReadByte(mOffsets.getWaitBeforeAlertOffset()));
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
            int start = mOffsets.getRawDataOffset();
            int next = HasBytes(mOffsets.getNextAddressOffset(), 2) ? BitConverter.ToUInt16(mRaw, mOffsets.getNextAddressOffset()) : 0;
            int end = Math.Min(next, mRaw.Length);
            uint period = HasBytes(mBase + SamplingPeriodOffset, 4) ? BitConverter.ToUInt32(mRaw, mBase + SamplingPeriodOffset) : 0;
            DateTime activation = Activation_Timestamp_Epoch_MS();
            if (period == 0 || activation == DateTimeOffset.FromUnixTimeMilliseconds(0).UtcDateTime)
                return readings;
            for (int i = 0, address = start; address + 2 <= end; i++, address += 2)
            {
                readings.Add(new DeviceTemperature(BitConverter.ToInt16(mRaw, address) / 100f, activation.AddSeconds((double)i * period), TemperatureTypeEnum.AmbientRange));
            }
            return readings;
        }

        private double? ReadLimit(int offset)
        {
            if (!HasBytes(offset, 2) || (mRaw[offset] == 0xFF && mRaw[offset + 1] == 0xFF))
                return null;
            return BitConverter.ToInt16(mRaw, offset) / 100d;
        }

        private byte ReadByte(int offset)
        {
            return HasBytes(offset, 1) ? mRaw[offset] : (byte)0;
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
