/*
 * VTUnits' formatters are checked per unit system and per quantity, along with UnitConverter's
 * check that both units are of the same kind. Each theory fixes the culture so that decimals use a
 * dot.
 */
using System;
using System.Globalization;
using Assets.Scripts.Utils.Units;
using Xunit;

namespace Tests
{
    public class UnitsTests
    {
        /// <summary>
        /// In English units, 304 m is 997.4 ft and stays in feet, while 365.76 m is 1200 ft and
        /// shows as 0.227 mi rounded to 0.23. Climb stays in feet. Speed of 10 m/s is 36.0 km/h or
        /// 22.37 mi/h.
        /// </summary>
        [Theory]
        [InlineData("distance", 999, UnitSystem.Metric, "999 m")]
        [InlineData("distance", 1000, UnitSystem.Metric, "1.00 km")]
        [InlineData("distance", -1500, UnitSystem.Metric, "-1.50 km")]
        [InlineData("distance", 304, UnitSystem.English, "997 ft")]
        [InlineData("distance", 365.76, UnitSystem.English, "0.23 mi")]
        [InlineData("climb", 1234.4, UnitSystem.Metric, "1234 m")]
        [InlineData("climb", 1000, UnitSystem.English, "3281 ft")]
        [InlineData("speed", 10, UnitSystem.Metric, "36.0 km/h")]
        [InlineData("speed", 10, UnitSystem.English, "22.4 mi/h")]
        public void FormatsPerUnitSystem(string kind, double value, UnitSystem system, string expected)
        {
            // This sets the current thread's culture; a culture using commas would otherwise give
            // "1,00 km".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Func<double, UnitSystem, string> format = kind == "distance" ? VTUnits.FormatDistance
                : kind == "climb" ? VTUnits.FormatClimb : VTUnits.FormatSpeed;
            Assert.Equal(expected, format(value, system));
        }

        /// <summary>
        /// 1499 J rounds to 1 kJ. Memory steps by 1024, so 1572864 B is 1.5 MB and −2684354560 B is
        /// −2.5 GB.
        /// </summary>
        [Theory]
        [InlineData("energy", 999, "999 J")]
        [InlineData("energy", 1499, "1 kJ")]
        [InlineData("energy", 250000, "250 kJ")]
        [InlineData("power", 250.4, "250 W")]
        [InlineData("slope", -3.46, "-3.5 %")]
        [InlineData("heartRate", 142.6, "143 bpm")]
        [InlineData("cadence", 89.4, "89 rpm")]
        [InlineData("memory", 1023, "1023 B")]
        [InlineData("memory", 1024, "1 kB")]
        [InlineData("memory", 1572864, "1.5 MB")]
        [InlineData("memory", -2684354560, "-2.50 GB")]
        public void FormatsIndependentOfUnitSystem(string kind, double value, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case "energy": Assert.Equal(expected, VTUnits.FormatEnergy(value)); break;
                case "power": Assert.Equal(expected, VTUnits.FormatPower(value)); break;
                // FormatSlope takes a float, so the double is narrowed.
                case "slope": Assert.Equal(expected, VTUnits.FormatSlope((float)value)); break;
                case "heartRate": Assert.Equal(expected, VTUnits.FormatHeartRate(value)); break;
                case "cadence": Assert.Equal(expected, VTUnits.FormatCadence(value)); break;
                default: Assert.Equal(expected, VTUnits.FormatMemory(value)); break;
            }
        }

        [Fact]
        public void ConverterRejectsUnitOfAnotherKind()
        {
            // Joule is not a length unit.
            Assert.Throws<ArgumentException>(() => UnitConverter.ConvertLength(1, Unit.Meter, Unit.Joule));
        }
    }
}
