using System;
using System.Collections.Generic;

/// <summary>
/// Points (x = training time, y = value) added in time order, joined by straight lines.
/// </summary>
public class LinearSpline
{
    private readonly List<double> xs = new List<double>();
    private readonly List<double> ys = new List<double>();
    // areas[i] = integral from the first point to point i
    private readonly List<double> areas = new List<double>();

    public int Count { get { return xs.Count; } }

    public double Start { get { return xs[0]; } }

    public double End { get { return xs[xs.Count - 1]; } }

    public double Min { get; private set; } = double.NaN;

    public double Max { get; private set; } = double.NaN;

    public void Add(double x, double y) {
        int n = xs.Count;
        areas.Add(n == 0 ? 0 : areas[n - 1] + (x - xs[n - 1]) * (y + ys[n - 1]) / 2);
        xs.Add(x);
        ys.Add(y);
        Min = n == 0 ? y : Math.Min(Min, y);
        Max = n == 0 ? y : Math.Max(Max, y);
    }

    /// <summary>
    /// The integral from the first point to x, x clamped to the data.
    /// </summary>
    private double AreaTo(double x, out double value) {
        int n = xs.Count;
        if (x <= xs[0]) {
            value = ys[0];
            return 0;
        }
        if (x >= xs[n - 1]) {
            value = ys[n - 1];
            return areas[n - 1];
        }
        int i = xs.BinarySearch(x);
        if (i >= 0) {
            value = ys[i];
            return areas[i];
        }
        i = ~i - 1;
        value = ys[i] + (ys[i + 1] - ys[i]) * (x - xs[i]) / (xs[i + 1] - xs[i]);
        return areas[i] + (x - xs[i]) * (ys[i] + value) / 2;
    }

    /// <summary>
    /// The integral over [from, to] clamped to the data; 0 with no points.
    /// </summary>
    public double Integral(double from, double to) {
        if (xs.Count == 0)
            return 0;
        return AreaTo(to, out double v1) - AreaTo(from, out double v0);
    }

    /// <summary>
    /// Time-weighted mean over [from, to] clamped to the data; the value there when the clamped
    /// window is empty, NaN with no points.
    /// </summary>
    public double Average(double from, double to) {
        if (xs.Count == 0)
            return double.NaN;
        from = Math.Max(from, Start);
        to = Math.Min(to, End);
        if (to <= from) {
            AreaTo(to, out double value);
            return value;
        }
        return Integral(from, to) / (to - from);
    }
}
