namespace Cargo.MELMENO.Core.ValueConverters
{
    /// <summary>
    /// The plain formula; callers decide whether a value is converted (humidity and the 8888
    /// no-data value never are).
    /// </summary>
    public static class TemperatureConvert
    {
        public static float CelsiusToFahrenheit(float celsius)
        {
            return celsius * 9f / 5f + 32f;
        }
    }
}
