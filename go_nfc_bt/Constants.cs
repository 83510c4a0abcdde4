/*
 * Holds shared numeric limits as public static floats, used without an instance: min/max bounds
 * for ambient temperature, probe temperature and humidity.
 */
namespace go_nfc_bt
{
    public class Constants
    {
        public Constants()
        {
        }
        /// <summary>
        /// These fields are static and not readonly, so any caller can reassign them.
        /// </summary>
        public static float noDataBogusValue = 8888;
        public static float minColdestValue = -273;
        public static float minAmbTempValue = -40;
        public static float maxAmbTempValue = 120;
        public static float minProbleTempValue = -100;
        public static float maxProbeTempValue = 150;
        public static float minHumidityValue = 0;
        public static float maxHumidityValue = 100;


    }
}
