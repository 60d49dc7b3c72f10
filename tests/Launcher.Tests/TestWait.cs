using System;
using System.Diagnostics;
using System.Threading;

/// <summary>Bounded waits for work that finishes on other threads.</summary>
internal static class TestWait
{
    /// <summary>Polls the condition until it holds or the timeout ends; returns its last value.</summary>
    public static bool Until(Func<bool> condition, int timeoutMs = 10000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs)
            {
                return condition();
            }

            Thread.Sleep(20);
        }

        return true;
    }
}
