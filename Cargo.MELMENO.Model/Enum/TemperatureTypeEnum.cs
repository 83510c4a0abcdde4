/*
 * Humidity (3) is the kind that DeviceTemperature neither converts to Fahrenheit nor shows in
 * degrees.
 */
using System;
namespace Cargo.MELMENO.Model.Enum
{
    public enum TemperatureTypeEnum
    {
        Temperature = 0,
        AmbientRange,
        ProbeRange,
        Humidity
    }
}
