namespace System;

public static class RandomHelper
{
    /// <summary>
    /// A random int from minValue up to, not including, maxValue, as <see cref="Random.Next(int, int)" />.
    /// </summary>
    public static int Next(int minValue, int maxValue)
    {
        return Random.Shared.Next(minValue, maxValue);
    }
}
