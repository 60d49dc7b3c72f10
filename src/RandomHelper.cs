using System;

public static class RandomHelper
{
    private static readonly Random random = new Random();

    /// <summary>
    /// A number from 0 up to, not including, maxValue. Safe to call from any thread.
    /// </summary>
    public static int NextInt(int maxValue)
    {
        lock (random)
        {
            return random.Next(maxValue);
        }
    }
}
