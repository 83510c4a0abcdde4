using System.Linq;
using Cargo.MELMENO.Model.SqliteEntities;
using go_nfc_bt.Impl.Bluetooth;

namespace go_nfc_bt.Impl.NFC
{
    /// <summary>
    /// Statistics of a label's samples in °C, and its limits.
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

        /// <summary>The label's upper limit in °C; null when it has none.</summary>
        public double? over_temp_degC_min()
        {
            return mLabel.UpperLimit_degC();
        }

        /// <summary>The label's lower limit in °C; null when it has none.</summary>
        public double? under_temp_degC_min()
        {
            return mLabel.LowerLimit_degC();
        }
    }
}
