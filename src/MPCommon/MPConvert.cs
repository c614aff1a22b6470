using System;

namespace MPCommon
{
    /// <summary>
    /// Packs floats into small integers for the wire. Out-of-range values clamp; a byte keeps its
    /// top value for NaN, a ushort has no NaN and sends it as 0.
    /// </summary>
    public static class MPConvert
    {
        public const byte ByteNaN = byte.MaxValue;

        public static float UShortToFloat(ushort value) { return value; }

        public static ushort FloatToUShort(float value)
        {
            if (float.IsNaN(value) || value <= 0) { return 0; }
            if (value >= ushort.MaxValue) { return ushort.MaxValue; }
            return (ushort)Math.Round(value);
        }

        public static float ByteToFloat(byte value)
        {
            return value == ByteNaN ? float.NaN : value;
        }

        public static byte FloatToByte(float value)
        {
            if (float.IsNaN(value)) { return ByteNaN; }
            if (value <= 0) { return 0; }
            if (value >= ByteNaN - 1) { return ByteNaN - 1; }
            return (byte)Math.Round(value);
        }
    }
}
