/*
 * Turns raw bytes from a device into temperatures, humidity, counts and periods, and formats
 * durations for display. The range and ambient readers build a decimal string from an integer byte
 * and a digits byte, then parse it with the invariant culture. CalculateTemperature and the two
 * difference methods decode packed bit fields, and their layout depends on the shared
 * DeviceDataCompression.SchemaInfo, so that value must be set before they are called. A difference
 * decoder takes the value decoded for the previous sample, so each result feeds the next call.
 * CalculateMKTManually screens readings through IsTemperatureValueBogus before averaging.
 */
using Cargo.MELMENO.Model.SqliteEntities;
using go_nfc_bt.Resx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace go_nfc_bt.Impl.Bluetooth
{
    static class DeviceDataCalculate
    {
        /// <summary>
        /// Reads bytes 2 and 3, so rangeData needs at least 4 bytes. Byte 3 is the integer part, and a
        /// set top bit makes it negative with the low 7 bits as magnitude. Byte 2 is appended as
        /// decimal digits, not as a binary fraction: 0x05 and 0x19 give "5.25", and 0x85 and 0x19
        /// give -5.25.
        /// </summary>
        internal static double CalculateHighTemperature(byte[] rangeData)
        {
            byte[] HighTemppValue = new byte[2];
            Array.Copy(rangeData, 2, HighTemppValue, 0, 2);
            byte[] byteArray = new byte[1];
            Array.Copy(HighTemppValue, 1, byteArray, 0, 1);
            // Convert.ToString(byte, 2) drops leading zeros, so a string shorter than 8 characters
            // means the top bit is clear and the byte is used as is, while a full 8 characters
            // means the sign bit is set.
            string Binary = Convert.ToString(byteArray[0], 2);
            var signbit = Binary[0];
            string finalTemp = "";
            if (Binary.Length < 8 == true)
            {
                var intpart = byteArray[0].ToString();
                finalTemp = finalTemp + intpart;
            }
            else if (signbit.ToString() == "1")
            {
                // Removing the first character drops the sign bit and the remaining digits are
                // read as the 7-bit magnitude, so 0x85 gives -5.
                var intpart = Convert.ToInt32(Binary.Remove(0, 1), 2);
                finalTemp = finalTemp + "-" + intpart.ToString();
            }
            else
            {
                var intpart = byteArray[0].ToString();
                finalTemp = finalTemp + "." + intpart;
            }

            byte[] decimalpart = new byte[1];
            Array.Copy(HighTemppValue, 0, decimalpart, 0, 1);
            finalTemp = finalTemp + "." + decimalpart[0].ToString();
            // The invariant culture makes the '.' joined above count as the decimal point whatever
            // the device locale is.
            return double.Parse(finalTemp, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same decoding as CalculateHighTemperature but from bytes 0 and 1, so two bytes are
        /// enough: byte 1 is the signed integer part and byte 0 the digits after the point, so
        /// bytes 0x0A, 0x82 give "-2.10", read as -2.1.
        /// </summary>
        internal static double CalculateLowTemperature(byte[] rangeData)
        {
            byte[] LowTempValue = new byte[2];
            Array.Copy(rangeData, 0, LowTempValue, 0, 2);
            byte[] byteArray = new byte[1];
            Array.Copy(LowTempValue, 1, byteArray, 0, 1);
            string Binary = Convert.ToString(byteArray[0], 2);
            var signbit = Binary[0];
            string finalTemp = "";
            if (Binary.Length < 8 == true)
            {
                var intpart = byteArray[0].ToString();
                finalTemp = finalTemp + intpart;
            }
            else if (signbit.ToString() == "1")
            {
                var intpart = Convert.ToInt32(Binary.Remove(0, 1), 2);
                finalTemp = finalTemp + "-" + intpart.ToString();
            }
            else
            {
                var intpart = byteArray[0].ToString();
                finalTemp = finalTemp + "." + intpart;
            }

            byte[] decimalpart = new byte[1];
            Array.Copy(LowTempValue, 0, decimalpart, 0, 1);
            finalTemp = finalTemp + "." + decimalpart[0].ToString();
            return double.Parse(finalTemp, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decodes a two-byte reading the same way: byte 1 is sign plus 7-bit integer, byte 0 the
        /// digits after the point, so bytes 0x32, 0x14 give "20.50", read as 20.5.
        /// </summary>
        internal static double CalculateCurrentAmbientTemperature(byte[] currentValue, bool forProbe)
        {
            if (forProbe)
            {
                // For a probe, the whole array as hex must equal 00FD, that is exactly the two
                // bytes 0x00 then 0xFD, to be reported as no data; any longer array never matches.
                string error_value = BitConverter.ToString(currentValue).Replace("-", string.Empty);
                if (error_value == "00fd" || error_value == "00FD")
                {
                    return Constants.noDataBogusValue;
                }
            }
            byte[] SignedIntegerByte = new byte[1];
            Array.Copy(currentValue, 1, SignedIntegerByte, 0, 1);
            var Binaryvalue = Convert.ToString(SignedIntegerByte[0], 2);
            var Sign = Binaryvalue[0];
            string finalvalue = "";
            if (Binaryvalue.Length < 8 == true)
            {
                var intpart = SignedIntegerByte[0].ToString();
                finalvalue = finalvalue + intpart;
            }
            else if (Sign.ToString() == "1")
            {
                var intpart = Convert.ToInt32(Binaryvalue.Remove(0, 1), 2);
                finalvalue = finalvalue + "-" + intpart.ToString();
            }
            else
            {
                var intpart = SignedIntegerByte[0].ToString();
                finalvalue = finalvalue + "." + intpart;
            }
            byte[] DecimalByte = new byte[1];
            Array.Copy(currentValue, 0, DecimalByte, 0, 1);
            finalvalue = finalvalue + "." + DecimalByte[0].ToString();
            return double.Parse(finalvalue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the array as a little-endian hex number: bytes 0x3C, 0x00, 0x00, 0x00 reverse to
        /// "0000003C" and give 60, while four 0xFF bytes mean unset and yield 0.
        /// </summary>
        internal static int TemperatureSamplingPeriod(byte[] SamplingValue)
        {
            int result = 0;
            byte[] intarray = SamplingValue;
            // intarray is the same object as the argument, so Array.Reverse reorders the caller's
            // array in place and the caller sees the reversed bytes afterwards.
            Array.Reverse(intarray);
            string hexvalue = BitConverter.ToString(intarray).Replace("-", "");
            if (string.Equals(hexvalue, "ffffffff", StringComparison.OrdinalIgnoreCase))
            {
                result = 0;
            }
            else
            {
                // Base-16 Convert.ToInt32 reads the digits as a 32-bit pattern, so a value with
                // the top bit set comes back negative, and more than four bytes throw
                // OverflowException.
                result = Convert.ToInt32(hexvalue, 16);
            }

            return result;
        }

        /// <summary>
        /// Same little-endian read as TemperatureSamplingPeriod without the all-0xFF check, so four
        /// 0xFF bytes give -1; the input array is also reversed in place.
        /// </summary>
        internal static int CalculateRecord(byte[] recordData)
        {
            byte[] intarray = recordData;
            Array.Reverse(intarray, 0, intarray.Length);
            var hexvalue = BitConverter.ToString(intarray).Replace("-", "");
            return Convert.ToInt32(hexvalue, 16);
        }

        /// <summary>
        /// Same steps as TemperatureSamplingPeriod: little-endian, all 0xFF gives 0, and the input
        /// array is reversed in place.
        /// </summary>
        internal static int CalculateTimePeriod(byte[] TimePeriodValue)
        {
            int result = 0;
            byte[] intarray = TimePeriodValue;
            Array.Reverse(intarray);
            string hexvalue = BitConverter.ToString(intarray).Replace("-", "");
            if (string.Equals(hexvalue, "ffffffff", StringComparison.OrdinalIgnoreCase))
            {
                result = 0;
            }
            else
            {
                result = Convert.ToInt32(hexvalue, 16);
            }

            return result;
        }

        internal static float CalculateTemperature(byte[] temperatureBytes)
        {
            double finalTemperature;
            int intDegree;
            double decimalDegree;
            int temperature = temperatureBytes[0];
            // The first two bytes form a little-endian 16-bit value; any later bytes are ignored.
            temperature += (temperatureBytes[1] << 8);

            if (DeviceDataCompression.SchemaInfo == 2)
            {
                intDegree = temperature & 0xFFF;
                // Schema 2 holds a 12-bit two's complement count of sixteenths of a degree: 0x190
                // = 400 gives 25.0, and with bit 11 set, ORing in 0xFFFFF000 sign-extends, so
                // 0xFF0 becomes -16 and gives -1.0.
                if ((temperature & 0x0800) == 0)
                {
                    finalTemperature = intDegree / 16.0;
                }
                else
                {
                    // negative value, two's complement
                    intDegree = (int)(temperature | 0xFFFFF000);
                    finalTemperature = intDegree / 16.0;
                }
            }
            else
            {
                // Other schemas put whole degrees offset by 50 in bits 4-11 and sixteenths in the
                // low nibble: 0x4B8 gives 75 - 50 = 25 plus 8 × 0.0625, so 25.5.
                intDegree = ((temperature & 0xFF0) >> 4) - 50;
                decimalDegree = ((temperature & 0x0f) * 0.0625);
                // For negative whole degrees the fraction moves away from zero: 0x2C4 gives 44 -
                // 50 = -6 and 0.25, so -6.25; a whole part of 0 always yields a positive value.
                if (intDegree < 0)
                {
                    finalTemperature = intDegree - decimalDegree;
                }
                else
                {
                    finalTemperature = intDegree + decimalDegree;
                }
            }
            return (float)finalTemperature;
        }

        internal static float CalculateHumidity(byte[] humidityByte)
        {
            // Shifting left one bit, keeping the low 8 binary digits and shifting back clears bit
            // 7, so the result is the low 7 bits: 0xB2 gives 50.
            string binaryvalue = Convert.ToString(humidityByte[0] << 1, 2);
            if (binaryvalue.Length > 8)
            {
                binaryvalue = binaryvalue.Substring(binaryvalue.Length - 8);
            }
            return Convert.ToByte(binaryvalue, 2) >> 1;
        }

        public static float CalculateTemperatureFromPreviousTemperature(float PreviuosTemp, byte[] differenceByte)
        {
            // Bit 7 of the single difference byte is the direction flag in both schemas.
            var difference = differenceByte[0];
            var isMinus = difference & 0x80;
            double decimalPart;
            float finalTemperature;
            if (DeviceDataCompression.SchemaInfo == 2)
            {
                // Schema 2 takes the low 7 bits as sixteenths of a degree, subtracted when bit 7
                // is set: 0x88 takes 0.5 off the previous value and 0x08 adds 0.5.
                decimalPart = ((difference) & 0x7F) * 0.0625;       //0.0625
                if (isMinus == 0x80)
                {
                    finalTemperature = PreviuosTemp - (float)decimalPart;
                }
                else
                {
                    finalTemperature = PreviuosTemp + (float)decimalPart;
                }
                System.Console.WriteLine($"finalTemperature Float Value {finalTemperature}");
            }
            else
            {
                // Other schemas take bits 4-6 as whole degrees and the low nibble as sixteenths;
                // here a set bit 7 adds the whole degrees and a clear bit subtracts them.
                var intDifference = ((difference) & 0x70) >> 4;
                decimalPart = (((difference) & 0x0f) * 0.0625);
                int intPart;
                if (isMinus == 0x80)
                {
                    intPart = (int)(PreviuosTemp + intDifference);
                }
                else
                {
                    intPart = (int)(PreviuosTemp - intDifference);
                }

                // The cast truncates toward zero, dropping the previous value's fraction, and the
                // new fraction then goes away from zero: previous 20.5 and byte 0x24 give
                // (int)(20.5 - 2) = 18 plus 0.25, so 18.25.
                if (intPart < 0)
                {
                    finalTemperature = intPart - (float)decimalPart;
                }
                else
                {
                    finalTemperature = intPart + (float)decimalPart;
                }
                System.Console.WriteLine($"finalTemperature Float Value {finalTemperature}");
            }
            return finalTemperature;
        }

        /// <summary>
        /// Each nibble of the byte carries one humidity change: its low 3 bits are whole units and
        /// its top bit the direction, 1 adding and 0 subtracting; isLowNibble picks bits 0-3,
        /// otherwise bits 4-7.
        /// </summary>
        public static float CalculateHumidityWithDifference(float previoushumidity, byte[] differenceByte, bool isLowNibble)
        {
            var data = differenceByte[0];
            var tempData = differenceByte[0];
            int difference;
            int incrementOrDecrementFlag;
            if (isLowNibble)
            {
                // Shifting left 5, keeping 8 digits and shifting right 5 leaves bits 0-2; the
                // shift by 4 and then 7 below isolates bit 3 as the direction.
                string binaryvalue = Convert.ToString(data << 5, 2);
                if (binaryvalue.Length > 8)
                {
                    binaryvalue = binaryvalue.Substring(binaryvalue.Length - 8);
                }
                difference = Convert.ToByte(binaryvalue, 2) >> 5;

                string directionBits = Convert.ToString(tempData << 4, 2);
                if (directionBits.Length > 8)
                {
                    directionBits = directionBits.Substring(directionBits.Length - 8);
                }
                incrementOrDecrementFlag = Convert.ToByte(directionBits, 2) >> 7;
            }
            else
            {
                // Shifting left 1, keeping 8 digits and shifting right 5 leaves bits 4-6, and bit
                // 7 is the direction; for 0xA3 the high nibble gives +2 and the low nibble -3.
                string binaryvalue = Convert.ToString(data << 1, 2);
                if (binaryvalue.Length > 8)
                {
                    binaryvalue = binaryvalue.Substring(binaryvalue.Length - 8);
                }
                difference = Convert.ToByte(binaryvalue, 2) >> 5;
                incrementOrDecrementFlag = (tempData) >> 7;
            }

            float finalHumidityValue;
            if (incrementOrDecrementFlag == 1)
            {
                finalHumidityValue = previoushumidity + difference;
            }
            else
            {
                finalHumidityValue = previoushumidity - difference;
            }
            return finalHumidityValue;
        }

        /// <summary>
        /// Mean kinetic temperature is ΔH/R divided by minus the log of the mean of exp(-ΔH/RT)
        /// with T in kelvin, then converted back to Celsius; both constants are in kJ, so their
        /// ratio is 10000 K.
        /// </summary>
        public static double CalculateMKTManually(List<DeviceReading> deviceReadings)
        {
            double activationEnergy = 83.144;
            double universalGasConstant = 0.0083144;
            double meanKineticTemperature = 0;
            double exponentialSum = 0;
            int readingsCount = 0;

            for (int i = 0; i < deviceReadings.Count; i++)
            {
                // Out-of-range readings are left out of the sum and of the count.
                if (!IsTemperatureValueBogus(deviceReadings[i].AmbientTemperature, true))
                {
                    var gasConstantTimesKelvin = universalGasConstant * (deviceReadings[i].AmbientTemperature + 273.15);
                    exponentialSum = exponentialSum + (Math.Exp(-activationEnergy / (gasConstantTimesKelvin)));
                    readingsCount++;
                }
            }

            // The divisor is the count of readings in the sum. A list with none returns 0.
            if (readingsCount > 0)
            {
                // If every counted reading is 25 °C, the mean exponential is exp(-ΔH/(R·298.15)),
                // its negative log is ΔH/(R·298.15), and the result is 298.15 - 273.15 = 25.
                meanKineticTemperature = ((activationEnergy / universalGasConstant) / -Math.Log(exponentialSum / readingsCount)) - 273.15;
            }

            return meanKineticTemperature;
        }

        /// <summary>
        /// Expects two-digit strings: a part equal to "00" is left out, and each part kept is
        /// followed by its localized unit and a space, so the result ends in a space or is empty
        /// when all three are "00".
        /// </summary>
        public static string GetLocalizedTotalDuration(string days, string hours, string mins)
        {
            string durationString = "";
            if (days != "00")
            {
                durationString = durationString + days + " " + Resources.Days + " ";
            }
            if (hours != "00")
            {
                durationString = durationString + hours + " " + Resources.Hours + " ";
            }
            if (mins != "00")
            {
                durationString = durationString + mins + " " + Resources.Minutes + " ";
            }

            return durationString;
        }

        /// <summary>
        /// Splits seconds into two-digit days, hours and minutes plus the text
        /// GetLocalizedTotalDuration would build from them: 93784 gives "01", "02", "03" and "01
        /// Days 02 Hours 03 Minutes " using the Resources unit words.
        /// </summary>
        public static (string, string, string, string) SecondsToHoursMinutesSecondsCombine(double seconds)
        {
            string days = Math.Truncate(seconds / (24 * 3600)).ToString();
            string hours = Math.Truncate((seconds % (24 * 3600)) / 3600).ToString();
            string mins = Math.Truncate((seconds % (24 * 3600)) % 3600 / 60).ToString();
            string secs = ((seconds % (24 * 3600)) % 3600 % 60).ToString();
            // ToString follows the current culture, so a comma decimal separator is turned into a
            // point first, and the lines after cut off everything from the point onward.
            if (days.Contains(","))
            {
                days = days.Replace(",", ".");
            }
            if (mins.Contains(","))
            {
                mins = mins.Replace(",", ".");
            }
            if (hours.Contains(","))
            {
                hours = hours.Replace(",", ".");
            }
            if (secs.Contains(","))
            {
                secs = secs.Replace(",", ".");
            }

            days = days.Contains(".") ? days.Substring(0, days.IndexOf(".")) : days;
            hours = hours.Contains(".") ? hours.Substring(0, hours.IndexOf(".")) : hours;
            mins = mins.Contains(".") ? mins.Substring(0, mins.IndexOf(".")) : mins;
            secs = secs.Contains(".") ? secs.Substring(0, secs.IndexOf(".")) : secs;

            // Single digits get a leading zero; 100 days or more keep three digits.
            if (days.Length == 1)
            {
                days = "0" + days;
            }
            if (hours.Length == 1)
            {
                hours = "0" + hours;
            }
            if (mins.Length == 1)
            {
                mins = "0" + mins;
            }
            if (secs.Length == 1)
            {
                secs = "0" + secs;
            }

            string durationString = "";
            if (days != "00")
            {
                durationString = durationString + days + " " + Resources.Days + " ";
            }
            if (hours != "00")
            {
                durationString = durationString + hours + " " + Resources.Hours + " ";
            }
            if (mins != "00")
            {
                durationString = durationString + mins + " " + Resources.Minutes + " ";
            }

            return (days, hours, mins, durationString);
        }

        public static DateTime CalculateStartTime(double reverseTimePeriod)
        {
            // Counts back the given number of seconds from the current UTC time, so 3600 gives one
            // hour ago, in UTC.
            return DateTime.UtcNow.AddSeconds(-1 * reverseTimePeriod);
        }

        /// <summary>
        /// A value is rejected below Constants.minColdestValue, below the ambient or probe minimum,
        /// or above the matching maximum; a value equal to a bound passes.
        /// </summary>
        private static bool IsTemperatureValueBogus(float temp, bool isAmbientTemp)
        {
            if (temp < Constants.minColdestValue || temp < (isAmbientTemp ? Constants.minAmbTempValue : Constants.minProbleTempValue) || temp > (isAmbientTemp ? Constants.maxAmbTempValue : Constants.maxProbeTempValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
