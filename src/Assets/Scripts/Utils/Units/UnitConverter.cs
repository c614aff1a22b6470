/*
 * Each Convert method multiplies the value by the source unit's factor to its base unit, then
 * divides by the target unit's factor. Both units must be of the method's kind; otherwise the
 * factor lookup throws an ArgumentException that names the unit and the kind.
 */
using System;

namespace Assets.Scripts.Utils.Units
{
    /// <summary>
    /// Converts between units of one kind through the factor of each to its base unit (metre,
    /// joule, metre per second, byte). Information is binary: 1 kB = 1024 B.
    /// </summary>
    public static class UnitConverter
    {
        public static double ConvertLength(double value, Unit from, Unit to)
        {
            // Example: 5 km to miles gives 5 * 1000 / 1609.344, which is about 3.107.
            return value * LengthFactor(from) / LengthFactor(to);
        }

        public static double ConvertEnergy(double value, Unit from, Unit to)
        {
            return value * EnergyFactor(from) / EnergyFactor(to);
        }

        public static double ConvertSpeed(double value, Unit from, Unit to)
        {
            return value * SpeedFactor(from) / SpeedFactor(to);
        }

        public static double ConvertInformation(double value, Unit from, Unit to)
        {
            // Example: 3 MB to kB gives 3 * 1048576 / 1024 = 3072.
            return value * InformationFactor(from) / InformationFactor(to);
        }

        private static double LengthFactor(Unit unit)
        {
            switch (unit)
            {
                case Unit.Millimeter: return 0.001;
                case Unit.Centimeter: return 0.01;
                case Unit.Meter: return 1;
                case Unit.Kilometer: return 1000;
                case Unit.Inch: return 0.0254;
                case Unit.Feet: return 0.3048;
                case Unit.Mile: return 1609.344;
                default: throw NotOfKind(unit, "length");
            }
        }

        private static double EnergyFactor(Unit unit)
        {
            switch (unit)
            {
                case Unit.Joule: return 1;
                case Unit.Kilojoule: return 1e3;
                case Unit.Megajoule: return 1e6;
                default: throw NotOfKind(unit, "energy");
            }
        }

        private static double SpeedFactor(Unit unit)
        {
            switch (unit)
            {
                case Unit.MetersPerSecond: return 1;
                // 1 km/h is 1000 m in 3600 s, so its factor is 1 / 3.6, about 0.2778 m/s.
                case Unit.KilometersPerHour: return 1 / 3.6;
                case Unit.MilesPerHour: return 0.44704;
                default: throw NotOfKind(unit, "speed");
            }
        }

        private static double InformationFactor(Unit unit)
        {
            switch (unit)
            {
                case Unit.Byte: return 1;
                case Unit.Kilobyte: return 1024;
                case Unit.Megabyte: return 1024 * 1024;
                // 1024 * 1024 * 1024 = 1073741824 is computed as an int constant. It is below
                // int.MaxValue, so it does not overflow before it widens to double.
                case Unit.Gigabyte: return 1024 * 1024 * 1024;
                default: throw NotOfKind(unit, "information");
            }
        }

        /// <summary>
        /// The exception is returned, not thrown, so each default case throws it itself and the
        /// compiler sees that every path of the switch ends.
        /// </summary>
        private static ArgumentException NotOfKind(Unit unit, string kind)
        {
            return new ArgumentException(string.Format("{0} is not a unit of {1}", unit, kind));
        }
    }
}
