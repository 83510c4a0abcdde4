using System.Linq;
using Cargo.MELMENO.Model.SqliteEntities;
using go_nfc_bt.Impl.Bluetooth;

namespace go_nfc_bt.Impl.NFC
{
    /// <summary>
    /// Statistics of a label's samples in °C, and the time they spent beyond its limits.
    /// </summary>
    public class LabelStatistics
    {
        private readonly NFCLable mLabel;

        public LabelStatistics(NFCLable label)
        {
            mLabel = label;
        }

        public double Max_degC()
        {
            return mLabel.GetReadings().Select(x => (double)x.TempC).DefaultIfEmpty(0).Max();
        }

        public double Min_degC()
        {
            return mLabel.GetReadings().Select(x => (double)x.TempC).DefaultIfEmpty(0).Min();
        }

        public double Average_degC()
        {
            return mLabel.GetReadings().Select(x => (double)x.TempC).DefaultIfEmpty(0).Average();
        }

        /// <summary>
        /// Mean kinetic temperature, computed as for Bluetooth loggers.
        /// </summary>
        public double mkt_degC()
        {
            return DeviceDataCalculate.CalculateMKTManually(mLabel.GetReadings().Select(x => new DeviceReading { AmbientTemperature = x.TempC, TS = x.TS }).ToList());
        }

        /// <summary>
        /// Time above the upper limit in minutes: the samples above it times the sampling period.
        /// Null when the label has no upper limit.
        /// </summary>
        public double? over_temp_degC_min()
        {
            var limit = mLabel.UpperLimit_degC();
            return limit.HasValue ? Minutes(x => x > limit.Value) : (double?)null;
        }

        /// <summary>Time below the lower limit in minutes; null when the label has no lower limit.</summary>
        public double? under_temp_degC_min()
        {
            var limit = mLabel.LowerLimit_degC();
            return limit.HasValue ? Minutes(x => x < limit.Value) : (double?)null;
        }

        private double Minutes(System.Func<float, bool> beyond)
        {
            return mLabel.GetReadings().Count(x => beyond(x.TempC)) * mLabel.SamplingPeriod_s() / 60.0;
        }
    }
}
