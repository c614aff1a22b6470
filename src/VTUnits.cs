using System;
using Assets.Scripts.Utils.Units;
using UnityEngine;

/// <summary> Utilities for formatting units for String representation. </summary>
public static class VTUnits
{
    // Metric units formatters:
    /// <summary> Meters formatter. </summary>
    public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter, 0);
    /// <summary> Kilometers formatter. </summary>
    public static readonly UnitFormatter KilometresFormatter = new UnitFormatter(Unit.Kilometer, 2);
    /// <summary> Meters bound where it swaps to kilometers formatting (if meters value exceeds it). </summary>
    private static readonly double MetersBound = UnitConverter.ConvertLength(1d, Unit.Kilometer, Unit.Meter);

    // Imperial units formatters:
    /// <summary> Feets formatter. </summary>
    public static readonly UnitFormatter FeetsFormatter = new UnitFormatter(Unit.Feet, 0);
    /// <summary> Miles formatter. </summary>
    public static readonly UnitFormatter MilesFormatter = new UnitFormatter(Unit.Mile, 2);
    /// <summary> Feet bound where it swaps to miles formatting (if feet value exceeds it). </summary>
    private static readonly double FeetsBound = 1000d;

    // Joules formatters:
    /// <summary> Joules formatter. </summary>
    public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule, 0);
    /// <summary> Kilojoules formatter. </summary>
    public static readonly UnitFormatter KilojoulesFormatter = new UnitFormatter(Unit.Kilojoule, 0);
    /// <summary> Joules bound where it swaps to kilojoules formatting (if joules value exceeds it). </summary>
    private static readonly double JoulesBound = UnitConverter.ConvertEnergy(1d, Unit.Kilojoule, Unit.Joule);

    // MetersPerSecond formatters (speed):
    /// <summary> Kilometers per hour formatter. </summary>
    public static readonly UnitFormatter KilometersPerHourFormatter = new UnitFormatter(Unit.KilometersPerHour, 1);
    /// <summary> Miles per hour formatter. </summary>
    public static readonly UnitFormatter MilesPerHourFormatter = new UnitFormatter(Unit.MilesPerHour, 1);

    // Watts formatters:
    /// <summary> Watts formatter. </summary>
    public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt, 0);

    // BeatsPerMinute formatter (heart rate):
    /// <summary> Beats per minute formatter. </summary>
    public static readonly UnitFormatter BeatsPerMinuteFormatter = new UnitFormatter(Unit.BeatsPerMinute, 0);

    // RevolutionsPerMinute formatter (cadence):
    /// <summary> Revolutions per minute formatter. </summary>
    public static readonly UnitFormatter RevolutionsPerMinuteFormatter = new UnitFormatter(Unit.RevolutionsPerMinute,
        0);

    /// <summary> Slope formatter. </summary>
    public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1);

    // Memory size:
    public static readonly UnitFormatter BytesFormatter = new UnitFormatter(Unit.Byte, 0);
    /// <summary>
    /// Each larger unit gets more decimals: whole kilobytes, one decimal for megabytes, two for
    /// gigabytes.
    /// </summary>
    public static readonly UnitFormatter KilobytesFormatter = new UnitFormatter(Unit.Kilobyte, 0);
    public static readonly UnitFormatter MegabytesFormatter = new UnitFormatter(Unit.Megabyte, 1);
    public static readonly UnitFormatter GigabytesFormatter = new UnitFormatter(Unit.Gigabyte, 2);

    /// <summary>
    /// All three bounds are expressed in bytes, so FormatMemoryParts compares them against the raw
    /// input without converting first.
    /// </summary>
    private static readonly double BytesBound = UnitConverter.ConvertInformation(1d, Unit.Kilobyte, Unit.Byte);
    private static readonly double KilobytesBound = UnitConverter.ConvertInformation(1d, Unit.Megabyte, Unit.Byte);
    private static readonly double MegabytesBound = UnitConverter.ConvertInformation(1d, Unit.Gigabyte, Unit.Byte);

    /// <summary> Gets formatted distance string (meters or kilometers) from meters for selected unit system. </summary>
    /// <param name="meters">   Value in <see cref="Unit.Meter"/>
    ///                         <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">    Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem)
    {
        // Any unit system other than Metric and English returns null instead of parts.
        switch (unitSystem)
        {
            case UnitSystem.Metric:
                // The bound is one kilometer expressed in meters and is compared by magnitude. So
                // 999 m stays in meters, while 1500 m and -1500 m both switch to kilometers with
                // two decimals, "1.50 km" and "-1.50 km".
                if (Math.Abs(meters) < MetersBound)
                {
                    // convert to meters
                    return MetersFormatter.FormatParts(meters);
                }
                else
                {
                    // convert to kilometers
                    var kilometres =
                        UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);
                    return KilometresFormatter.FormatParts(kilometres);
                }
            // The branch is chosen from the value in feet, but miles are converted from the
            // original meters, not from feets.
            case UnitSystem.English:
                var feets =
                    UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);
                // FeetsBound is a plain 1000 feet rather than one mile, so 1200 ft (365.76 m)
                // already shows as "0.23 mi".
                if (Math.Abs(feets) < FeetsBound)
                {
                    // convert to foots
                    return FeetsFormatter.FormatParts(feets);
                }
                else
                {
                    // convert to miles
                    var miles =
                        UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);
                    return MilesFormatter.FormatParts(miles);
                }
            default:
                return null;
        }
    }

    /// <summary> Gets formatted distance string (meters or kilometers) from meters for selected unit system. </summary>
    /// <param name="meters">   Value in <see cref="Unit.Meter"/>
    ///                         <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">    Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatDistance(double meters, UnitSystem unitSystem)
    {
        var parts = FormatDistanceParts(meters, unitSystem);
        // Uses the default Style1 layout, so the result reads like "1.50 km", with a space between
        // value and unit.
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted energy string (kilojoules or joules). </summary>
    /// <param name="joules">   Value in <see cref="Unit.Joule"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatEnergyParts(double joules)
    {
        // Values below one kilojoule, expressed in joules, stay in joules. Both formatters round
        // to whole numbers, so 1499 J reads as 1 kJ while 999 J stays in joules.
        if (Math.Abs(joules) < JoulesBound)
        {
            // convert to joules
            return JoulesFormatter.FormatParts(joules);
        }
        else
        {
            // convert to kilojoules
            var kilojoules =
                UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);
            return KilojoulesFormatter.FormatParts(kilojoules);
        }

    }

    /// <summary> Gets formatted energy string (kilojoules or joules). </summary>
    /// <param name="joules">   Value in <see cref="Unit.Joule"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatEnergy(double joules)
    {
        var parts = FormatEnergyParts(joules);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted elevation string (meters or feets) from meters. </summary>
    /// <param name="meters">   Value in <see cref="Unit.Meter"/>
    ///                         <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">    Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
    {
        switch (unitSystem)
        {
            // Climb never switches to kilometers or miles, however large the value.
            case UnitSystem.Metric:
                return MetersFormatter.FormatParts(meters);
            case UnitSystem.English:
                var feets =
                    UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);
                // Feet are rounded to whole numbers, like meters in the metric branch.
                return FeetsFormatter.FormatParts(feets);
            default:
                return null;
        }
    }

    /// <summary> Gets formatted elevation string (meters or feets) from meters. </summary>
    /// <param name="meters">   Value in <see cref="Unit.Meter"/>
    ///                         <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">    Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatClimb(double meters, UnitSystem unitSystem)
    {
        var parts = FormatClimbParts(meters, unitSystem);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted speed string (kilometers per hour or miles per hour)
    ///           from meters per second. </summary>
    /// <param name="metersPerSecond">  Value in <see cref="Unit.MetersPerSecond"/>
    ///                                 <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">       Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatSpeedParts(double metersPerSecond, UnitSystem unitSystem)
    {
        // Speed has no bound: it is always km/h or mi/h with one decimal.
        switch (unitSystem)
        {
            case UnitSystem.Metric:
                var kmh =
                    UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.KilometersPerHour);
                return KilometersPerHourFormatter.FormatParts(kmh);
            case UnitSystem.English:
                var mph =
                    UnitConverter.ConvertSpeed(metersPerSecond, Unit.MetersPerSecond, Unit.MilesPerHour);
                return MilesPerHourFormatter.FormatParts(mph);
            default:
                return null;
        }
    }

    /// <summary> Gets formatted speed string (kilometers per hour or miles per hour)
    ///           from meters per second. </summary>
    /// <param name="metersPerSecond">  Value in <see cref="Unit.MetersPerSecond"/>
    ///                                 <see cref="UnitFormatter.DecimalPlacesFormat.Fixed"/> </param>
    /// <param name="unitSystem">       Unit system. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatSpeed(double metersPerSecond, UnitSystem unitSystem)
    {
        var parts = FormatSpeedParts(metersPerSecond, unitSystem);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted power string. </summary>
    /// <param name="watts">    Value in <see cref="Unit.Watt"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatPowerParts(double watts)
    {
        // Power UnitFormatter is not changing based on unit system

        return WattsFormatter.FormatParts(watts);
    }

    /// <summary> Gets formatted power string. </summary>
    /// <param name="watts">    Value in <see cref="Unit.Watt"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatPower(double watts)
    {
        var parts = FormatPowerParts(watts);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted slope string. </summary>
    /// <param name="slope">   Value in <see cref="Unit.Percent"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatSlopeParts(float slope)
    {
        // Slope UnitFormatter is not changing based on unit system

        return SlopeFormatter.FormatParts(slope);
    }

    /// <summary> Gets formatted slope string. </summary>
    /// <param name="slope">   Value in <see cref="Unit.Percent"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatSlope(float slope)
    {
        // The float slope is widened to double and shown with one decimal and a % sign; for
        // example, 4.2 gives "4.2 %".
        var parts = FormatSlopeParts(slope);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted heart rate string. </summary>
    /// <param name="beatsPerMinute">    Value in <see cref="Unit.BeatsPerMinute"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatHeartRateParts(double beatsPerMinute)
    {
        // Heart rate UnitFormatter is not changing based on unit system

        return BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
    }

    /// <summary> Gets formatted heart rate string. </summary>
    /// <param name="beatsPerMinute">    Value in <see cref="Unit.BeatsPerMinute"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatHeartRate(double beatsPerMinute)
    {
        var parts = FormatHeartRateParts(beatsPerMinute);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted cadence string. </summary>
    /// <param name="revolutionsPerMinute">    Value in <see cref="Unit.RevolutionsPerMinute"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatCadenceParts(double revolutionsPerMinute)
    {
        // Cadence (revolutions per minute) UnitFormatter is not changing based on unit system

        return RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
    }

    /// <summary> Gets formatted cadence string. </summary>
    /// <param name="revolutionsPerMinute">    Value in <see cref="Unit.RevolutionsPerMinute"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatCadence(double revolutionsPerMinute)
    {
        var parts = FormatCadenceParts(revolutionsPerMinute);
        return UnitFormatter.Format(parts);
    }

    /// <summary> Gets formatted memory size string for bytes value. </summary>
    /// <param name="bytes">    Value in <see cref="Unit.Byte"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string[] FormatMemoryParts(double bytes)
    {
        // Bounds are checked smallest first, so each later branch only sees values at or above the
        // previous bound. Negative sizes are placed by magnitude.
        if (Math.Abs(bytes) < BytesBound)
        {
            return BytesFormatter.FormatParts(bytes);
        }
        else if (Math.Abs(bytes) < KilobytesBound)
        {
            var kilobytes =
                UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);
            return KilobytesFormatter.FormatParts(kilobytes);
        }
        else if (Math.Abs(bytes) < MegabytesBound)
        {
            var megabytes =
                UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);
            return MegabytesFormatter.FormatParts(megabytes);
        }
        else
        {
            // Anything at or above one gigabyte stays in gigabytes; there is no larger unit.
            var gigabytes =
                UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);
            return GigabytesFormatter.FormatParts(gigabytes);
        }
    }

    /// <summary> Gets formatted memory size string for bytes value. </summary>
    /// <param name="bytes">    Value in <see cref="Unit.Byte"/>. </param>
    /// <returns> Formatted string. </returns>
    public static string FormatMemory(double bytes)
    {
        var parts = FormatMemoryParts(bytes);
        return UnitFormatter.Format(parts);
    }
}
