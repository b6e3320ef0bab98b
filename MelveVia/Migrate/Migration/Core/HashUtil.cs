/*
 * Computes a 128-bit MurmurHash3-style hash of a string or byte array and returns it as two 64-bit
 * halves. A string is turned into UTF-8 bytes and passed to the byte overload, which mixes the
 * data in three stages: full 16-byte blocks, the 1 to 15 leftover bytes, and a final avalanche.
 * The same input and seed always give the same pair, and changing the seed changes the result.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace MelveVia.Migrate.Migration.Core;

public static class HashUtil
{
    public static (ulong low, ulong high) Murmur3_128(string value, ulong seed = 0)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        return Murmur3_128(Encoding.UTF8.GetBytes(value), seed);
    }

    public static (ulong low, ulong high) Murmur3_128(byte[] data, ulong seed = 0)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));

        const ulong c1 = 0x87C37B91114253D5UL;
        const ulong c2 = 0x4CF5AD432745937FUL;

        ulong h1 = seed;
        ulong h2 = seed;

        int length = data.Length;
        // Each block is read as two 8-byte words, and each word is mixed into its own half of the
        // state.
        int blockCount = length / 16;

        // Body
        for (int i = 0; i < blockCount; i++)
        {
            int blockOffset = i * 16;

            ulong k1k = BitConverter.ToUInt64(data, blockOffset);
            ulong k2k = BitConverter.ToUInt64(data, blockOffset + 8);

            k1k *= c1;
            k1k = RotateLeft(k1k, 31);
            k1k *= c2;
            h1 ^= k1k;

            h1 = RotateLeft(h1, 27);
            h1 += h2;
            h1 = h1 * 5 + 0x52dce729;

            k2k *= c2;
            k2k = RotateLeft(k2k, 33);
            k2k *= c1;
            h2 ^= k2k;

            h2 = RotateLeft(h2, 31);
            h2 += h1;
            h2 = h2 * 5 + 0x38495ab5;
        }

        // Tail
        ulong k1 = 0;
        ulong k2 = 0;
        // For example, a 21-byte input gives blockCount 1, tail 5 and tailStart 16. The switch
        // enters at case 5 and falls through to case 1, XOR-ing bytes 16 to 20 into k1. Here k2
        // stays 0 and h2 is left alone, because only tails longer than 8 bytes reach the k2 cases.
        int tail = length & 15;
        int tailStart = blockCount * 16;

        switch (tail)
        {
            case 15: k2 ^= (ulong)data[tailStart + 14] << 48; goto case 14;
            case 14: k2 ^= (ulong)data[tailStart + 13] << 40; goto case 13;
            case 13: k2 ^= (ulong)data[tailStart + 12] << 32; goto case 12;
            case 12: k2 ^= (ulong)data[tailStart + 11] << 24; goto case 11;
            case 11: k2 ^= (ulong)data[tailStart + 10] << 16; goto case 10;
            case 10: k2 ^= (ulong)data[tailStart + 9] << 8; goto case 9;
            case 9:
                k2 ^= data[tailStart + 8];
                k2 *= c2;
                k2 = RotateLeft(k2, 33);
                k2 *= c1;
                h2 ^= k2;
                goto case 8;

            case 8: k1 ^= (ulong)data[tailStart + 7] << 56; goto case 7;
            case 7: k1 ^= (ulong)data[tailStart + 6] << 48; goto case 6;
            case 6: k1 ^= (ulong)data[tailStart + 5] << 40; goto case 5;
            case 5: k1 ^= (ulong)data[tailStart + 4] << 32; goto case 4;
            case 4: k1 ^= (ulong)data[tailStart + 3] << 24; goto case 3;
            case 3: k1 ^= (ulong)data[tailStart + 2] << 16; goto case 2;
            case 2: k1 ^= (ulong)data[tailStart + 1] << 8; goto case 1;
            case 1:
                k1 ^= data[tailStart];
                k1 *= c1;
                k1 = RotateLeft(k1, 31);
                k1 *= c2;
                h1 ^= k1;
                break;
        }

        // Finalization
        h1 ^= (ulong)length;
        h2 ^= (ulong)length;

        h1 += h2;
        h2 += h1;

        h1 = FinalMix(h1);
        h2 = FinalMix(h2);

        h1 += h2;
        h2 += h1;

        return (h1, h2);
    }

    private static ulong RotateLeft(ulong x, int r)
    {
        return (x << r) | (x >> (64 - r));
    }

    private static ulong FinalMix(ulong k)
    {
        k ^= k >> 33;
        k *= 0xff51afd7ed558ccdUL;
        k ^= k >> 33;
        k *= 0xc4ceb9fe1a85ec53UL;
        k ^= k >> 33;
        return k;
    }
}
