using System;
using UnityEngine;

/// <summary>
/// Number helpers for grid positions and for display. Truncation cuts after the given precision
/// (1000: three decimals); a value a hair below a step, as rotation leaves it, counts as the step.
/// </summary>
public static class MathUtil
{
    private const double epsilon = 1e-3;

    public static float TruncateFloat(float value, int precision = 1000)
    {
        double scaled = value * (double)precision;
        return (float)(Math.Truncate(scaled + Math.Sign(scaled) * epsilon) / precision);
    }

    /// <summary>
    /// Cuts to a whole multiple of unit; unit 1 gives the integer part.
    /// </summary>
    public static int TruncateInt(float value, int unit)
    {
        return (int)(Math.Truncate(value / unit + Math.Sign(value) * epsilon) * unit);
    }

    public static Vector3 TruncateVector3(Vector3 value, int precision = 1000)
    {
        return new Vector3(TruncateFloat(value.x, precision), TruncateFloat(value.y, precision), TruncateFloat(value.z, precision));
    }

    public static float Max(float a, float b)
    {
        return a > b ? a : b;
    }

    public static float Min(float a, float b)
    {
        return a < b ? a : b;
    }

    public static string FormatVector3(Vector3 value)
    {
        return "(" + value.x.ToString("0.###") + ", " + value.y.ToString("0.###") + ", " + value.z.ToString("0.###") + ")";
    }
}
