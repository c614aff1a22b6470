/*
 * Turns a number and a Unit into display text. FormatValue builds a .NET custom numeric format
 * string from a decimal-place count and a Fixed or Floating choice, FormatUnit maps the Unit to
 * its symbol, and Format joins the two with or without a space. The instance methods use the
 * formatter's own Unit, DecimalPlaces and DecimalPlacesFormat, while the static overloads take
 * these as arguments. A caller can get the value and the symbol apart from FormatParts and join
 * them later with Format(string[]).
 */
using Assets.Scripts.Utils.Units;

/// <summary>
/// Style1 puts a space between value and symbol ("5 km"); Style2 puts none ("5km").
/// </summary>
public enum UnitFormat
{
    Style1,
    Style2
}

public enum DecimalPlacesFormat
{
    /// <summary>
    /// With 2 places, Fixed pads to exactly two digits (1.5 gives "1.50"), while Floating drops
    /// trailing zeros (1.5 gives "1.5", 2.0 gives "2").
    /// </summary>
    Fixed,
    Floating
}

public class UnitFormatter
{
    public const string UnitKilometer = "km";
    public const string UnitMeter = "m";
    public const string UnitMile = "mi";
    public const string UnitFeet = "ft";

    public UnitFormatter(Unit unit, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
    {
        Unit = unit;
        DecimalPlaces = decimalPlaces;
        DecimalPlacesFormat = decimalPlacesFormat;
    }

    public Unit Unit { get; set; }
    public int DecimalPlaces { get; set; }
    public DecimalPlacesFormat DecimalPlacesFormat { get; set; }

    private const UnitFormat DefaultUnitFormat = UnitFormat.Style1;
    private const DecimalPlacesFormat DefaultDecimalPlacesFormat = global::DecimalPlacesFormat.Fixed;

    /// <summary>
    /// Returns a two-element array of value text and unit symbol; the symbol is null for Unit.None
    /// or an unmapped unit and empty for Unit.One.
    /// </summary>
    public string[] FormatParts(double value)
    {
        string valueString = FormatValue(value);
        string unitString = FormatUnit(Unit);

        return new[] { valueString, unitString };
    }

    public string Format(double value, UnitFormat unitFormat = UnitFormat.Style1)
    {
        string valueString = FormatValue(value);
        string unitString = FormatUnit(Unit);

        return Format(valueString, unitString, unitFormat);
    }

    public string FormatValue(double value)
    {
        return FormatValue(value, DecimalPlaces, DecimalPlacesFormat);
    }

    /// <summary>
    /// Reads only the first two elements, so the array from FormatParts fits; a shorter array
    /// throws IndexOutOfRangeException.
    /// </summary>
    public static string Format(string[] parts, UnitFormat unitFormat = UnitFormat.Style1)
    {
        return Format(parts[0], parts[1], unitFormat);
    }

    /// <summary>
    /// string.Format writes a null symbol as empty text, so Style1 with Unit.None still ends with a
    /// trailing space ("5 "); unknown styles fall back to Style1.
    /// </summary>
    public static string Format(string valueString, string unitString, UnitFormat unitFormat = DefaultUnitFormat)
    {
        switch (unitFormat)
        {
            case UnitFormat.Style1:
                return string.Format("{0} {1}", valueString, unitString);
            case UnitFormat.Style2:
                return string.Format("{0}{1}", valueString, unitString);
            default:
                return string.Format("{0} {1}", valueString, unitString);
        }
    }

    /// <summary>
    /// A negative decimalPlaces makes the string constructor throw ArgumentOutOfRangeException; the
    /// decimal separator comes from the current culture.
    /// </summary>
    public static string FormatValue(double value, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DefaultDecimalPlacesFormat)
    {
        // Starting at '0' gives Fixed behaviour for any enum value outside the two cases.
        char formatChar = '0';
        switch (decimalPlacesFormat)
        {
            case DecimalPlacesFormat.Fixed:
                formatChar = '0';
                break;
            case DecimalPlacesFormat.Floating:
                formatChar = '#';
                break;
        }

        // The doubled braces turn into literal braces, so 2 places gives "{0:0.00}" for Fixed and
        // "{0:0.##}" for Floating.
        string format = string.Format("{{0:0.{0}}}", new string(formatChar, decimalPlaces));
        return string.Format(format, value);
    }

    public static string FormatUnit(Unit unit)
    {
        switch (unit)
        {
            case Unit.None:
                // Unit.None gives null while Unit.One gives an empty string; Format prints both as
                // no symbol, but callers testing parts[1] see a difference.
                return null;
            case Unit.One:
                return string.Empty;
            case Unit.Percent:
                return "%";
            case Unit.Nanosecond:
                return "ns";
            case Unit.Microsecond:
                return "μs";
            case Unit.Millisecond:
                return "ms";
            case Unit.Second:
                return "s";
            case Unit.Minute:
                return "min";
            case Unit.Hour:
                return "h";
            case Unit.Day:
                return "d";
            case Unit.Millimeter:
                return "mm";
            case Unit.Centimeter:
                return "cm";
            case Unit.Meter:
                return UnitMeter;
            case Unit.Kilometer:
                return UnitKilometer;
            case Unit.Inch:
                return "in";
            case Unit.Feet:
                return UnitFeet;
            case Unit.Mile:
                return UnitMile;
            case Unit.Kilogram:
                return "kg";
            case Unit.Pound:
                return "lb";
            case Unit.Watt:
                return "W";
            case Unit.Kilowatt:
                return "kW";
            case Unit.Joule:
                return "J";
            case Unit.Kilojoule:
                return "kJ";
            case Unit.Megajoule:
                return "MJ";
            case Unit.MetersPerSecond:
                return "mps";  // use mps instead of m/s
            case Unit.KilometersPerHour:
                return "km/h";
            case Unit.MilesPerHour:
                return "mi/h";
            case Unit.BeatsPerMinute:
                return "bpm";
            case Unit.RevolutionsPerMinute:
                return "rpm";
            case Unit.Fahrenheit:
                return "°F";
            case Unit.Celcius:
                return "°C";
            case Unit.Byte:
                return "B";
            case Unit.Kilobyte:
                return "kB";
            case Unit.Megabyte:
                return "MB";
            case Unit.Gigabyte:
                return "GB";
            // Any Unit value not listed above yields null, the same as Unit.None.
            default:
                return null;
        }
    }
}
