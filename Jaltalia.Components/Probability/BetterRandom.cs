/*
 * Produces non-negative ints and doubles in [0, 1) from a cryptographic generator, with a
 * per-thread generator and 4-byte buffer so threads never share the buffer.
 */
namespace Jaltalia.Probability;

using System;
using System.Security.Cryptography;
using System.Threading;

public static class BetterRandom
{
    private static readonly ThreadLocal<RandomNumberGenerator> cryptoRandom = new(RandomNumberGenerator.Create);
    private static readonly ThreadLocal<byte[]> bytes = new(() => new byte[4]);

    public static int NextInt()
    {
        cryptoRandom.Value!.GetBytes(bytes.Value);
        return BitConverter.ToInt32(bytes.Value!, 0) & 0x7FFFFFFF;
    }

    public static double NextDouble()
    {
        double d;
        do
        {
            // 21 masked bits shifted above 31 non-negative bits form a 52-bit value, which the
            // division scales into [0, 1).
            d = ((((long)(NextInt() & 0x1FFFFF)) << 31) | ((long)NextInt())) / 4.503599627370496E+15;
        } while (d == 1.0);

        return d;
    }
}
