/*
 * Gives each thread its own System.Random, seeded from BetterRandom, and forwards every call to
 * the current thread's instance, so no Random is used by two threads at once.
 */
namespace Jaltalia.Probability;

using System;
using System.Threading;

public static class PseudoRandom
{
    private static readonly ThreadLocal<Random> random = new(() => new Random(BetterRandom.NextInt()));

    private static Random Random => random.Value ?? throw new InvalidOperationException();

    public static int NextInt()
    {
        return Random.Next();
    }

    public static double NextDouble()
    {
        return Random.NextDouble();
    }

    /// <summary>
    /// As with System.Random, maxValue is exclusive and must not be below minValue.
    /// </summary>
    public static int Next(int minValue, int maxValue)
    {
        return Random.Next(minValue, maxValue);
    }

    public static int Next(int maxValue)
    {
        return Random.Next(maxValue);
    }

    public static void NextBytes(byte[] buffer)
    {
        Random.NextBytes(buffer);
    }
}
