/*
 * Returns text for an integer id, from a concurrent cache when present and otherwise by decoding
 * an entry in a manifest resource of the executing assembly. The first uncached lookup opens the
 * resource, reads its header layout, gets the assembly's public key token and derives a key by
 * running Sequences.ChainedSequence, storing all of these in static fields for later calls. Each
 * lookup seeks to an offset computed from the id and key and reads a header, a length-and-flags
 * word and a body. Outside the lock it reverses the byte transforms, may decompress, builds a
 * string and usually interns and caches it.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text;
using System.Reflection;

internal static partial class ResourceStrings
{
    /// <summary>
    /// Check value set while the reader is opened, then compared with computed values to choose
    /// between normal decoding and the alternative outputs.
    /// </summary>
    private static int state;

    /// <summary>
    /// Token of the executing assembly's name, or null when it has none; its bytes are XORed over
    /// each body.
    /// </summary>
    private static byte[]? publicKeyToken;

    /// <summary>
    /// Null until the first uncached lookup, and null again after the cache reaches its close
    /// threshold; only used under the lock on cache.
    /// </summary>
    private static BinaryStreamReader? reader;

    /// <summary>
    /// Adjusted by the static constructor and folded into the key once, then reset to 0.
    /// </summary>
    private static int seed;

    /// <summary>
    /// Bit flags; the static constructor sets one, and the first load tests a mask on them to
    /// decide whether to overwrite state.
    /// </summary>
    private static LoadMode mode;

    /// <summary>
    /// Decoded strings keyed by id; also the lock object for every use of the reader and the stream
    /// position.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;

    /// <summary>
    /// Derived on the first load; mixed with each id to find its entry and XORed over per-entry
    /// headers.
    /// </summary>
    private static int key;

    /// <summary>
    /// Header used by every entry when the resource stores one up front; otherwise null and each
    /// entry has its own.
    /// </summary>
    private static byte[]? sharedHeader;

    /// <summary>
    /// Fixed per-entry header size, or -1 when each entry stores its size just before its header.
    /// </summary>
    private static short headerLength;

    /// <summary>
    /// Runs before the first GetString: creates the cache and sets the starting seed and mode bits
    /// that the first load consumes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        int num;
        int num2 = 163615022;
        num = (num2 ^ 1082670624);
        cache = new ConcurrentDictionary<int, string>();
        seed += ~-~-~-(-~~-~(251042461 - num2 ^ num));
        mode = (LoadMode)16 | mode;
    }

    /// <summary>
    /// Lock-free fast path: a cached id returns at once, and only a miss pays for reading and
    /// decoding.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        if (cache.TryGetValue(id, out string? result))
        {
            return result;
        }
        return Decrypt(id, true);
    }

    /// <summary>
    /// The loop only repeats to follow redirects: an entry whose length word equals a sentinel
    /// names another id, and decoding restarts with that id.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool addToCache)
    {
        int seedA = -1693441003;
        int seedB = seedA + -1271811365;
        bool redirected = false;
        while (true)
        {
            // After a redirect the target may already be cached, which avoids reading the stream
            // again.
            if (redirected && cache.TryGetValue(id, out string? cachedValue))
            {
                return cachedValue;
            }

            int keyValue;
            int length;
            int flags;
            int stateValue;
            int expectedState;
            int stateCheck;
            byte[]? header;
            byte[] data;
            byte[]? tokenKey;

            // Seeking and reading share one stream, so reads from several threads would interleave
            // positions without this lock.
            lock (cache)
            {
                // First uncached lookup, or first after the reader was closed: open the resource
                // and set up the key.
                if (reader == null)
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    state |= -362115705 - seedA - seedB;
                    // The resource name is built from single bytes of three computed integers,
                    // taken in the shown byte orders, eleven characters in all.
                    StringBuilder nameBuilder = new StringBuilder();
                    int chunk = (1864400036 + seedA ^ seedB);
                    nameBuilder.Append((char)((byte)chunk)).Append((char)((byte)(chunk >> 8)))
                        .Append((char)((byte)(chunk >> 24)))
                        .Append((char)((byte)(chunk >> 16)));
                    chunk = (-1103985001 ^ seedA) + seedB;
                    nameBuilder.Append((char)((byte)chunk)).Append((char)((byte)(chunk >> 24)))
                        .Append((char)((byte)(chunk >> 16)))
                        .Append((char)((byte)(chunk >> 8)));
                    chunk = (seedA + -1274833238 ^ seedB);
                    nameBuilder.Append((char)((byte)chunk)).Append((char)((byte)(chunk >> 16)))
                        .Append((char)((byte)(chunk >> 8)));
                    Stream resourceStream = executing.GetManifestResourceStream(nameBuilder.ToString())!;
                    reader = new BinaryStreamReader(resourceStream);
                    // Nonzero means a header of that many bytes shared by every entry; zero means
                    // a second word gives the per-entry header layout.
                    short headerSize = (short)((reader.ReadInt16() ^ (short)(-~~-(-~-~~((-732830124 ^ seedA) - seedB)))));
                    if (headerSize == 0)
                    {
                        headerLength = (short)((reader.ReadInt16() ^ (short)(~-~-(-~-~~-~(1271815182 - seedA ^ seedB)))));
                    }
                    else
                    {
                        sharedHeader = reader.ReadBytes(headerSize);
                    }
                    AssemblyName assemblyName = GetAssemblyName(executing);
                    publicKeyToken = GetPublicKeyToken(assemblyName);
                    // The key starts from seed, which is cleared at once so it counts only once.
                    int derived = seed;
                    derived ^= (1488246216 ^ seedA) + seedB;
                    seed = 0;
                    int mixed = seedA + -1874637340 - seedB ^ derived;
                    // accumulator first sets how many values the sequence chain yields, then
                    // absorbs each of them.
                    int accumulator = mixed * ((seedA ^ 732830120) + seedB) % (-1277790456 + seedA ^ seedB);
                    int step = (seedA ^ -732826768) - seedB;
                    IItemEnumerator<int> enumerator = ((IItemCollection<int>)new Sequences.ChainedSequence(363726073 + seedA | seedB)
                    {
                        count = accumulator
                    }).GetEnumerator();
                    // The finally block releases the enumerator and the sources it chains to even
                    // if mixing throws.
                    try
                    {
                        while (enumerator.Advance())
                        {
                            int value = enumerator.CurrentValue();
                            accumulator ^= value - step;
                            // step shrinks by (3 + accumulator) >> 8, so each round depends on
                            // every earlier value.
                            step -= 3 + accumulator >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Release();
                        }
                    }
                    derived ^= (seedA ^ -732109769) - seedB + ~-(-~~-(-~-~~(seedA + 363725769 + seedB)));
                    derived ^= -~-~~-(-~~-~(-1546588446 - seedA ^ seedB));
                    derived += accumulator;
                    state = (state & (1538133143 ^ seedA) + seedB ^ (seedA + -1271814049 ^ seedB));
                    // Stored so later lookups, which skip this block, use the same key.
                    key = derived;
                    // When the mode mask finds no bit set, state is overwritten with a value that
                    // changes the checks below.
                    if (((int)mode & -~~-(-~~-(-~~(732826901 ^ seedA | seedB)))) == 0)
                    {
                        state = -363749025 - seedA ^ seedB;
                    }
                    keyValue = derived;
                }
                else
                {
                    keyValue = key;
                }

                // This state value skips decoding and returns the same three-character string for
                // any id.
                if (state == seedA + -1271767403 - seedB)
                {
                    char[] placeholder = new char[3];
                    placeholder[0] = (char)(-732826947 ^ seedA ^ seedB);
                    placeholder[1] = '0';
                    placeholder[2] = (char)(-363725987 - seedA - seedB);
                    return new string(placeholder);
                }

                // The id XORed with constants and the key gives the entry's stream offset, where
                // every following read in this lock starts.
                int position = (id ^ 1793692368 + seedA + seedB ^ keyValue);
                position ^= seedA ^ -1460013661 ^ seedB;
                reader.GetStream().Position = (long)position;
                if (sharedHeader != null)
                {
                    header = sharedHeader;
                }
                else
                {
                    short headerSize;
                    // With headerLength -1 each entry begins with its own size word, itself XORed
                    // with the offset.
                    if (headerLength == -1)
                    {
                        headerSize = (short)((reader.ReadInt16() ^ 1271813286 - seedA + seedB ^ position));
                    }
                    else
                    {
                        headerSize = headerLength;
                    }
                    if (headerSize == 0)
                    {
                        header = null;
                    }
                    else
                    {
                        header = reader.ReadBytes(headerSize);
                        // Per-entry headers are XORed with the key's bytes in little-endian order,
                        // cycling every four: i = 5 gives (5 & 3) << 3 = 8, so byte 5 uses key >>
                        // 8.
                        for (int i = 0; i != header.Length; i++)
                        {
                            header[i] ^= (byte)(key >> ((i & 3) << 3));
                        }
                    }
                }

                // This word carries the body length in its low bits and flag bits above them,
                // XORed with the offset, a constant and the key.
                length = (reader.ReadInt32() ^ position ^ -~~-(-~-~~-~(2048330385 ^ seedA ^ seedB)) ^ keyValue);
                // Sentinel length: the entry is a redirect, and its next four bytes, in the shown
                // byte order, form another id.
                if (length == (1271811363 - seedA | seedB))
                {
                    byte[] target = reader.ReadBytes(4);
                    id = (seedA ^ -2048330391 ^ seedB ^ keyValue);
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    redirected = true;
                    continue;
                }
                // State values are copied while locked so the decoding below works from one
                // consistent snapshot.
                stateValue = state;
                expectedState = -362118261 - seedA - seedB;
                stateCheck = stateValue - 12;
                flags = length;
                // Masks off the flag bits, leaving the body byte count.
                length &= -609350374 ^ seedA ^ seedB;
                data = reader.ReadBytes(length);
                // Copied under the lock because closing the reader sets the field to null.
                tokenKey = publicKeyToken;
            }

            bool isAnsi = (flags & -875672283 - seedA + seedB) != 0;
            bool isCompressed = (flags & (-1806568731 ^ seedA ^ seedB)) != 0;
            bool skipCache = (flags & 1808682277 - seedA + seedB) != 0;

            // Decoding needs a header of at least three bytes: bytes 0 and 2 seed the generator
            // and byte 1 is mixed into every byte.
            byte headerByte = header![1];
            int dataLength = data.Length;
            byte previous = (byte)(11 + dataLength ^ headerByte + 7);
            uint generator = (header[0] | (uint)header[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            // A linear congruential generator steps on even indexes, and its high 16 bits give two
            // key bytes, low byte first, so bytes 0 and 1 share one step. Each byte is also XORed
            // with the previous encoded byte plus 3, so its output depends on the byte before it.
            for (int i = 0; i < dataLength; i++)
            {
                if ((1 & i) == 0)
                {
                    generator = generator * (uint)(seedA + -1271762696 ^ seedB) + (uint)(1274342376 - seedA + seedB);
                    keyStream = (ushort)(generator >> 16);
                }
                byte keyByte = (byte)keyStream;
                keyStream >>= 8;
                byte current = data[i];
                data[i] = (byte)(current ^ headerByte ^ previous + 3 ^ keyByte);
                previous = current;
            }

            // Reads as (token present) != (state differs from expected); with matching state the
            // token pass runs only when a token exists.
            if (tokenKey != null != !(stateValue == expectedState))
            {
                for (int i = 0; i < length; i++)
                {
                    byte tokenByte = tokenKey![i & 7];
                    // Rotates the token byte left by three bits, so 0x81 becomes 0x0C; token bytes
                    // repeat every eight positions.
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            byte[] plain;
            int plainLength;
            if (!isCompressed)
            {
                plain = data;
                plainLength = length;
            }
            else
            {
                // Compressed bodies start with the decoded length in four bytes, most significant
                // at index 1, then 0, 3 and 2; the data after them goes to Decompress.
                plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[plainLength];
                Decompress(data, 4, plain);
            }

            string text;
            // One byte per char when the flag is set; otherwise bytes pair up as little-endian
            // UTF-16 code units, giving half as many chars as bytes.
            if (isAnsi && stateCheck == expectedState - 12)
            {
                char[] chars = new char[plainLength];
                for (int i = 0; i < plainLength; i++)
                {
                    chars[i] = (char)plain[i];
                }
                text = new string(chars);
            }
            else
            {
                char[] chars = new char[plainLength / 2];
                int charIndex = 0;
                for (int i = 0; i < plainLength; i += 2)
                {
                    chars[charIndex++] = (char)(plain[i] | plain[1 + i] << 8);
                }
                text = new string(chars);
            }

            // The check value gets the same update as the expected value; a mismatch replaces the
            // text with a number formatted from the length, id and check value.
            stateCheck += (-732826982 ^ seedA ^ seedB) + (stateCheck & 3) << 5;
            if (stateCheck != expectedState - 12 + (-363725948 - seedA - seedB + (expectedState - 12 & 3) << 5))
            {
                int fallback = length + id ^ (seedA ^ -731924323 ^ seedB) ^ stateCheck & 1271812658 - seedA + seedB;
                StringBuilder formatBuilder = new StringBuilder();
                int formatChar = (seedA ^ -732826947 ^ seedB);
                formatBuilder.Append((char)((byte)formatChar));
                text = fallback.ToString(formatBuilder.ToString());
            }

            // Entries flagged to skip caching, and calls with addToCache false, are decoded again
            // on every request.
            if (!skipCache & addToCache)
            {
                // Interning makes equal strings share one instance; the key is the id after any
                // redirect, so the original id goes through the redirect again next time.
                text = string.Intern(text);
                cache[id] = text;
                // Once the cache holds a set number of entries, the reader, shared header and
                // token are released.
                if (cache.Count == 1271811447 - seedA + seedB)
                {
                    lock (cache)
                    {
                        // Checked again under the lock because another thread may have closed the
                        // reader already.
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                            sharedHeader = null;
                            publicKeyToken = null;
                        }
                    }
                }
            }
            return text;
        }
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName!);
        }
    }

    /// <summary>
    /// An empty token becomes null, so the token pass in Decrypt treats it as absent.
    /// </summary>
    private static byte[]? GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[]? token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }

    /// <summary>
    /// Expands a back-reference stream into buffer until it is full. A flag byte comes before every
    /// eight items and its bits are used from lowest to highest: a clear bit copies one literal
    /// byte, and a set bit reads two bytes giving a count of 3 to 66 and a 10-bit distance. For
    /// example, bytes 0x05 0x10 give count (5 &gt;&gt; 2) + 3 = 4 and distance 0x510 &amp; 1023 =
    /// 272.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] buffer)
    {
        int position = 0;
        int copyFrom = 0;
        int flags = 0;
        // Starting at 128 makes the first shift reach 256, which loads the first flag byte before
        // any item.
        int mask = 128;
        int end = buffer.Length;
        while (position < end)
        {
            if ((mask <<= 1) == 256)
            {
                mask = 1;
                flags = source[offset++];
            }
            if ((flags & mask) != 0)
            {
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                copyFrom = position - distance;
                // A distance reaching before the start of the buffer ends decoding, leaving the
                // remaining bytes zero.
                if (copyFrom < 0)
                {
                    return;
                }
                // Copying one byte at a time lets a distance smaller than the count repeat recent
                // output: distance 1 with count 4 writes the last byte four more times.
                while (--count >= 0 && position < end)
                {
                    buffer[position++] = buffer[copyFrom++];
                }
            }
            else
            {
                buffer[position++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// Little-endian reader over the resource stream, with a four-byte scratch buffer for integer
    /// reads.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream? stream;

        private byte[]? buffer;

        public BinaryStreamReader(Stream x)
        {
            stream = x;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream!;
        }

        public short ReadInt16()
        {
            FillBuffer(2);
            return (short)(buffer![0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            FillBuffer(4);
            return (int)buffer![0] | (int)buffer[1] << 8 | (int)buffer[2] << 16 | (int)buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Reads exactly x bytes into the scratch buffer, looping over partial reads and throwing
        /// EndOfStreamException if the stream ends first.
        /// </summary>
        private void FillBuffer(int x)
        {
            int num = 0;
            int num2 = 0;
            if (x == 1)
            {
                num2 = stream!.ReadByte();
                if (num2 == -1)
                {
                    ThrowEndOfStream();
                }
                buffer![0] = (byte)num2;
            }
            else
            {
                do
                {
                    num2 = stream!.Read(buffer!, num, checked(x - num));
                    if (num2 == 0)
                    {
                        ThrowEndOfStream();
                    }
                    checked
                    {
                        num += num2;
                    }
                }
                while (num < x);
            }
        }

        public void Close()
        {
            Stream? current = stream;
            stream = null;
            current?.Close();
            buffer = null;
        }

        /// <summary>
        /// Unlike the integer reads, a stream that ends early is not an error here: the result is
        /// trimmed to the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int x)
        {
            if (x < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] array = new byte[x];
            int num = 0;
            checked
            {
                int num2;
                do
                {
                    num2 = stream!.Read(array, num, x);
                    if (num2 == 0)
                    {
                        break;
                    }
                    num += num2;
                    x -= num2;
                }
                while (x > 0);
                if (num != array.Length)
                {
                    byte[] array2 = array[0..num];
                    array = array2;
                }
                return array;
            }
        }
    }
}
