/*
 * Enum flag tests and sets, done on 64-bit integer values.
 */
using System;

/// <summary>
/// Bit flags of an enum.
/// </summary>
public static class FlagsUtil
{
    public static bool IsSet<T>(T value, T flag) where T : struct, IConvertible
    {
        long bits = Convert.ToInt64(flag);
        // All bits of flag must be set. For value 0b101 and flag 0b100 this is true. A zero flag
        // is always true.
        return (Convert.ToInt64(value) & bits) == bits;
    }

    public static void Set<T>(ref T value, T flag) where T : struct, IConvertible
    {
        value = (T)Enum.ToObject(typeof(T), Convert.ToInt64(value) | Convert.ToInt64(flag));
    }
}
