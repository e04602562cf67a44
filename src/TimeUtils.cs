/*
 * Current UTC Unix time in seconds, and in whole minutes truncated toward zero.
 */
using System;

public static class TimeUtils
{
    public static long GetTotalSeconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static int GetTotalMinutes()
    {
        return (int)(GetTotalSeconds() / 60);
    }
}
