// Stand-in for the SpookilySharp package (not served): the two SpookyHasher calls that StringUtil makes.
// It hands on to the served System.IO.Hashing (xxHash over the string's UTF-16 code units): a stable,
// well-spread non-cryptographic hash, as the history keys and the shard positions need, not SpookyHash's values.
using System.IO.Hashing;
using System.Runtime.InteropServices;

namespace SpookilySharp;

public static class SpookyHasher
{
    public static long SpookyHash64(string message)
    {
        return unchecked((long)XxHash64.HashToUInt64(MemoryMarshal.AsBytes(message.AsSpan())));
    }

    public static int SpookyHash32(string message)
    {
        return unchecked((int)XxHash32.HashToUInt32(MemoryMarshal.AsBytes(message.AsSpan())));
    }
}
