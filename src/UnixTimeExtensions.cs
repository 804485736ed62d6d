/*
 * Turns a DateTime or DateTimeOffset into a 32-bit count measured from the Unix epoch.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class UnixTimeExtensions
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static readonly DateTimeOffset UnixEpochOffset = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

    public static uint ToUnixTime(this in DateTime value)
    {
        // Counts milliseconds, not seconds, masked to the low 32 bits, so the value wraps every
        // 2^32 ms, about 49.7 days.
        return (uint)(Convert.ToInt64(value.Subtract(UnixEpoch).TotalMilliseconds) & uint.MaxValue);
    }

    public static uint ToUnixTime(this in DateTimeOffset value)
    {
        return (uint)(Convert.ToInt64(value.Subtract(UnixEpochOffset).TotalMilliseconds) & uint.MaxValue);
    }
}
