/*
 * Maps integer ids to strings that are stored encoded in an embedded manifest resource of the
 * executing assembly. Resolve checks a concurrent cache first, and Decrypt opens the resource
 * lazily under a lock and derives a key once. Decrypt then seeks to an offset computed from the id
 * and key, reads a key block, a length word and a payload, and unmasks the payload. It may also
 * XOR the bytes with the assembly's public key token or decompress them before turning them into
 * chars. Results are interned and cached, and once the cache reaches a fixed count the stream and
 * its related state are released.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MelveVia.Migrate.Migration.Box;

internal static partial class StringResolver
{
    /// <summary>
    /// Status word that is set while loading; one specific value makes Decrypt return a fixed
    /// three-character string, and its snapshot also steers the token pass and the char width.
    /// </summary>
    private static int _state;

    /// <summary>
    /// Public key token of the executing assembly, or null when the assembly has no token; it is
    /// cleared when the reader is released.
    /// </summary>
    private static byte[] _publicKeyToken;

    /// <summary>
    /// Null means the loading branch in Decrypt must run; it is set back to null once the cache is
    /// full.
    /// </summary>
    private static ResourceReader _reader;

    /// <summary>
    /// Set by the static constructor and zeroed the first time the key is derived, so its
    /// contribution is used once.
    /// </summary>
    private static int _keyOffset;

    /// <summary>
    /// The static constructor sets the Loaded bit; during loading, a bit test on this decides
    /// whether _state is overwritten.
    /// </summary>
    private static ResolverFlags _flags;

    /// <summary>
    /// Lock-free lookup target for Resolve; locking on it also serializes every seek and read on
    /// the shared stream.
    /// </summary>
    private static ConcurrentDictionary<int, string> _cache;

    private static int _key;

    /// <summary>
    /// Key block read from the resource header when the header length is nonzero; when it is set,
    /// every entry uses it instead of reading its own block.
    /// </summary>
    private static byte[] _sharedBlock;

    /// <summary>
    /// Used only when there is no shared block; -1 means each entry stores its own block length
    /// after the seek.
    /// </summary>
    private static short _blockLength;

    /// <summary>
    /// Runs before any Resolve call, so the cache is never null on the lock-free path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int primary = 2077176439;
        int secondary = primary ^ -1991308141;
        _cache = new ConcurrentDictionary<int, string>();
        _keyOffset += -~-~-~-~~-~(892312186 - primary + secondary);
        _flags = ResolverFlags.Loaded | _flags;
    }

    /// <summary>
    /// Cache hits return without locking; a miss goes to Decrypt with caching allowed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Resolve(int id)
    {
        if (_cache.TryGetValue(id, out string value))
        {
            return value;
        }

        return Decrypt(id, allowCache: true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decrypt(int id, bool allowCache)
    {
        int primary = -839702727;
        int secondary = -1190392780 ^ primary;
        int key;
        int length;
        int rawLength;
        int stateSnapshot;
        int marker;
        int fallbackState;
        byte[] data;
        byte[] block;
        byte[] token;
        string text = null;
        bool retry = false;
        // The loop repeats only for a redirect entry; on later passes the cache is checked again
        // for the redirected id before any stream work.
        while (true)
        {
            if (retry && _cache.TryGetValue(id, out text))
            {
                return text;
            }

            retry = true;
            // Seeks and reads share one stream and one buffer, so positioning and reading must
            // happen together under this lock.
            lock (_cache)
            {
                if (_reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.GetCallingAssembly();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        assembly = executingAssembly;
                    }

                    _state |= 1493995182 - primary + secondary;
                    StringBuilder nameBuilder = new StringBuilder();
                    int part = (primary ^ 363480897) - secondary;
                    nameBuilder.Append((char)(byte)part).Append((char)(byte)(part >> 8))
                        .Append((char)(byte)(part >> 24))
                        .Append((char)(byte)(part >> 16));
                    part = 1053367810 + primary ^ secondary;
                    nameBuilder.Append((char)(byte)part).Append((char)(byte)(part >> 24))
                        .Append((char)(byte)(part >> 16))
                        .Append((char)(byte)(part >> 8));
                    part = (primary ^ 949356388) + secondary;
                    nameBuilder.Append((char)(byte)(part >> 24)).Append((char)(byte)part)
                        .Append((char)(byte)(part >> 16))
                        .Append((char)(byte)(part >> 8));
                    part = 50;
                    nameBuilder.Append((char)(byte)part);
                    // Opens the resource whose name is assembled from the characters appended
                    // above.
                    Stream stream = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());
                    _reader = new ResourceReader(stream);
                    // A nonzero header length means a shared key block of that many bytes follows;
                    // zero means a 16-bit block length follows instead.
                    short headerLength = (short)(_reader.ReadInt16() ^ (short)(-~-~~-(-~~(-1492392526 + primary - secondary))));
                    if (headerLength == 0)
                    {
                        _blockLength = (short)(_reader.ReadInt16() ^ (short)(-~-~-~~-~((1190361929 ^ primary) + secondary)));
                    }
                    else
                    {
                        _sharedBlock = _reader.ReadBytes(headerLength);
                    }

                    assembly = executingAssembly;
                    AssemblyName assemblyName = GetAssemblyName(assembly);
                    _publicKeyToken = GetPublicKeyToken(assemblyName);
                    // The key starts from _keyOffset, and the field is zeroed right after being
                    // read.
                    key = _keyOffset;
                    _keyOffset = 0;
                    key ^= 1440291603 - primary - secondary;
                    int mixed = -1726003005 + primary + secondary ^ key;
                    int accumulator = mixed * (1123182323 - primary - secondary) % (primary + -1486536793 ^ secondary);
                    int offset = 1492384929 - primary + secondary;
                    // Folds each value from XorSequence into the accumulator as value minus
                    // offset; offset then drops by (3 + accumulator) >> 8, since + binds tighter
                    // than >>.
                    var enumerator = ((IIterable<int>)new MelveVia.Migrate.Migration.Box.SequenceGenerators.XorSequence(-1123177030 + primary ^ secondary)
                    {
                        Seed = accumulator
                    }).GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            int value = enumerator.Current();
                            accumulator ^= value - offset;
                            offset -= 3 + accumulator >> 8;
                        }
                    }
                    finally
                    {
                        // Disposing in finally releases the nested sequence enumerators even if
                        // MoveNext throws.
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }

                    key ^= (primary ^ 1190697244) + secondary + ~-(-~-~~-(-~~(1492385020 - primary ^ secondary)));
                    key ^= ~-~-(-~~-(-~~(645115104 + primary - secondary)));
                    key = accumulator + key;
                    // Stores the derived key so later calls made while the reader is open take the
                    // else branch and skip derivation.
                    _key = key;
                    _state = _state & 1760820126 - primary + secondary ^ primary + -1492378024 - secondary;
                    if (((int)_flags & -~-~~-(-~~(1492384821 - primary ^ secondary))) == 0)
                    {
                        _state = (primary ^ 1190307732) + secondary;
                    }
                }
                else
                {
                    key = _key;
                }

                // This state value short-circuits to a fixed three-character string, which is
                // returned without caching.
                if (_state == (1123198960 - primary ^ secondary))
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)((-1190392740 ^ primary) - secondary);
                    fallback[1] = '0';
                    fallback[2] = (char)(-1123176942 + primary + secondary);
                    text = new string(fallback);
                    return text;
                }

                // The entry offset is the id XORed with the key and constants; the seek is
                // absolute from the stream start.
                int position = id ^ (1525403630 - primary ^ secondary) ^ key;
                position ^= primary + 968209664 + secondary;
                _reader.GetStream().Position = (long)position;
                if (_sharedBlock != null)
                {
                    block = _sharedBlock;
                }
                else
                {
                    short blockLength;
                    if (_blockLength == -1)
                    {
                        blockLength = (short)(_reader.ReadInt16() ^ (1123181944 - primary ^ secondary) ^ position);
                    }
                    else
                    {
                        blockLength = _blockLength;
                    }

                    if (blockLength == 0)
                    {
                        block = null;
                    }
                    else
                    {
                        block = _reader.ReadBytes(blockLength);
                        for (int i = 0; i != block.Length; i++)
                        {
                            // Cycles through the key's four bytes from low to high; for example i
                            // = 5 gives (5 & 3) << 3 = 8, so the second byte is used.
                            block[i] ^= (byte)(_key >> ((i & 3) << 3));
                        }
                    }
                }

                // One special length value marks a redirect: the next four bytes give a new id,
                // and the loop runs again with it.
                length = _reader.ReadInt32() ^ position ^ ~-~-(-~~-~(primary + 746213023 - secondary)) ^ key;
                if (length == (primary ^ 1190392776) + secondary)
                {
                    byte[] redirect = _reader.ReadBytes(4);
                    id = -597572232 - primary ^ secondary ^ key;
                    // Byte order of the redirect: [2] supplies bits 0-7, [0] bits 8-15, [3] bits
                    // 16-23 and [1] bits 24-31, and the result is XORed with the negated derived
                    // value.
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    continue;
                }

                fallbackState = -1490776998 + primary - secondary;
                // Snapshots are taken inside the lock so that decoding after the lock sees one
                // consistent state.
                stateSnapshot = _state;
                marker = stateSnapshot - 12;
                rawLength = length;
                // The masked part of the length word is the payload size; rawLength keeps the flag
                // bits tested after the loop.
                length &= -1225526325 ^ primary ^ secondary;
                data = _reader.ReadBytes(length);
                token = _publicKeyToken;
            }

            break;
        }

        // Three flag bits in the raw length word select one-byte chars, compression, and skipping
        // the cache.
        bool isSingleByte = (rawLength & -1024306618 - primary - secondary) != 0;
        bool isCompressed = (rawLength & (primary ^ -116650956 ^ secondary)) != 0;
        bool skipCache = (rawLength & primary + -955513900 - secondary) != 0;
        byte[] keyBlock = block;
        byte[] payload = data;
        int index = 0;
        ushort mask = 0;
        byte salt = keyBlock[1];
        int payloadLength = payload.Length;
        // + binds before ^, so with payloadLength 5 and salt 2 the seed byte is 16 ^ 9 = 25.
        byte previous = (byte)(payloadLength + 11 ^ 7 + salt);
        uint state = (keyBlock[0] | (uint)keyBlock[2] << 8) + ((uint)previous << 3);
        // A linear congruential state advances on even indexes, and its upper 16 bits give two
        // mask bytes, used low byte first. Each output byte XORs the salt, the previous encoded
        // byte plus 3, and the mask byte, so every byte depends on the encoded byte before it.
        while (index < payloadLength)
        {
            if ((1 & index) == 0)
            {
                state = state * (uint)(-1190178871 ^ primary ^ secondary) + (uint)(-1489853801 + primary - secondary);
                mask = (ushort)(state >> 16);
            }

            byte maskByte = (byte)mask;
            mask >>= 8;
            byte current = payload[index];
            payload[index] = (byte)(salt ^ current ^ previous + 3 ^ maskByte);
            index = 1 + index;
            previous = current;
        }

        data = payload;
        // The token pass runs when a token is present and the snapshot equals fallbackState, or
        // when no token is present and they differ. Each byte is XORed with token[i mod 8] rotated
        // left by 3 bits, for example 0x81 becomes 0x0C.
        if ((token != null) != !(stateSnapshot == fallbackState))
        {
            for (int i = 0; i < length; i++)
            {
                byte tokenByte = token[7 & i];
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }

        int byteCount;
        byte[] decoded;
        if (!isCompressed)
        {
            byteCount = length;
            decoded = data;
        }
        else
        {
            // The first four bytes hold the decompressed size in byte order [2], [3], [0], [1]
            // from low to high, and compressed data starts at offset 4.
            byteCount = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            decoded = new byte[byteCount];
            Decompress(data, 4, decoded);
        }

        // Because marker is the snapshot minus 12, this tests the snapshot against fallbackState;
        // one-byte mode maps each byte to one char, and the other mode reads little-endian pairs,
        // so 0x41, 0x00 gives char code 0x41.
        if (isSingleByte && marker == fallbackState - 12)
        {
            char[] chars = new char[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                chars[i] = (char)decoded[i];
            }

            text = new string(chars);
        }
        else
        {
            char[] chars = new char[byteCount / 2];
            int charIndex = 0;
            for (int i = 0; i < byteCount; i = 2 + i)
            {
                chars[charIndex++] = (char)(decoded[i] | decoded[i + 1] << 8);
            }

            text = new string(chars);
        }

        // When the adjusted marker differs from the same adjustment applied to fallbackState - 12,
        // the decoded text is replaced by a number derived from id, length and marker, formatted
        // with a one-character format string.
        marker += (1123177131 - primary ^ secondary) + (3 & marker) << 5;
        if (marker != fallbackState - 12 + ((primary ^ 1190392395) + secondary + (fallbackState - 12 & 3) << 5))
        {
            int numeric = id + length ^ 1124113598 - primary - secondary ^ marker & -1123175737 + primary + secondary;
            StringBuilder formatBuilder = new StringBuilder();
            int formatChar = 1123177118 - primary - secondary;
            formatBuilder.Append((char)(byte)formatChar);
            text = numeric.ToString(formatBuilder.ToString());
        }

        // Interning makes equal resolved strings share one instance; entries flagged to skip the
        // cache are decoded again on every call.
        if (!skipCache & allowCache)
        {
            text = string.Intern(text);
            _cache[id] = text;
            if (_cache.Count == (primary + -1492385030 ^ secondary))
            {
                // Rechecks _reader under the lock, so only one thread closes the stream and clears
                // the block and token.
                lock (_cache)
                {
                    if (_reader != null)
                    {
                        _reader.CloseStream();
                        _reader = null;
                        _sharedBlock = null;
                        _publicKeyToken = null;
                    }
                }
            }
        }

        return text;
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
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        // An empty token is turned into null, so "no token" has one form for the token test in
        // Decrypt.
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }

        return token;
    }

    /// <summary>
    /// LZ-style expansion into a target of known size. Each control byte gives flags for the next
    /// eight items, tested from bit 0 up; a clear bit copies one literal byte. A set bit reads two
    /// bytes as a back-reference: bytes 0x04, 0x05 give count (4 &gt;&gt; 2) + 3 = 4 and distance
    /// 0x0405 &amp; 1023 = 5, and the copy goes byte by byte so overlaps repeat. A distance that
    /// reaches before the output start stops decoding and leaves the rest zero.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        // Starting at 128 makes the first shift hit 256, so a control byte is read before the
        // first item.
        int bit = 128;
        int control = 0;
        int length = target.Length;
        while (written < length)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = source[offset++];
            }

            if ((control & bit) != 0)
            {
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                if (from < 0)
                {
                    return;
                }

                while (--count >= 0 && written < length)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[offset++];
            }
        }
    }

    private enum ResolverFlags
    {
        Loaded = 16
    }

    /// <summary>
    /// Little-endian reader over the resource stream with one reusable four-byte buffer; the
    /// fixed-width reads throw at end of stream, while ReadBytes returns a shorter array instead.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream _stream;

        private byte[] _buffer;

        public ResourceReader(Stream stream)
        {
            _stream = stream;
            _buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(_buffer[0] | _buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            // Bytes 01 02 03 04 read as 0x04030201.
            return _buffer[0] | _buffer[1] << 8 | _buffer[2] << 16 | _buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        private void Fill(int count)
        {
            int offset = 0;
            int read;
            if (count == 1)
            {
                read = _stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }

                _buffer[0] = (byte)read;
                return;
            }

            // Loops because Stream.Read may return fewer bytes than requested.
            do
            {
                read = _stream.Read(_buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }

                offset += read;
            }
            while (offset < count);
        }

        public void CloseStream()
        {
            Stream stream = _stream;
            // The field is nulled before Close, so a second call does nothing.
            _stream = null;
            if (stream != null)
            {
                stream.Close();
            }

            _buffer = null;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            byte[] result = new byte[count];
            int total = 0;
            do
            {
                // Stops early at end of stream; the result is then trimmed to the bytes actually
                // read.
                int read = _stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }

                total += read;
                count -= read;
            }
            while (count > 0);

            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }

            return result;
        }
    }
}
