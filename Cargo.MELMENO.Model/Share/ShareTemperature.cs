/*
 * One row of shareable readings, held entirely as strings: the time, ambient and probe temperature
 * each with a separate F field, and humidity.
 */
namespace Cargo.MELMENO.Model.Share
{
    public class ShareTemperature
    {
        #region All Properties

        public string Time { get; set; }

        public string AmbientTemperature { get; set; }

        public string AmbientTemperatureF { get; set; }
        
        public string ProbeTemperature { get; set; }

        public string ProbeTemperatureF { get; set; }
        
        public string Humidity { get; set; }

        #endregion
    }
}
