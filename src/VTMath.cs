public static class VTMath
{
    /// <summary>
    /// The value at x on the line through (x0, y0) and (x1, y1).
    /// </summary>
    public static float Lerp(float x0, float y0, float x1, float y1, float x) {
        return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
    }
}
