/*
 * Returns strings by integer id and keeps each decoded one in a concurrent cache. On a miss,
 * LoadString opens an embedded resource once and derives a key from keySeed and the output of
 * NestedSequenceIterator. Under a lock it seeks to an offset computed from the id and reads a
 * header, flags and a data block, or follows a redirect to another id. Outside the lock it unmasks
 * the block, may apply the assembly's public key token, may decompress it, and builds one-byte or
 * two-byte characters. MailboxInfo formats its text from these strings.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Text;

internal static partial class StringTable
{
    /// <summary>
    /// Used both as the id cache and as the lock that guards the shared reader and its stream
    /// position.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// Set by the static constructor and consumed once: it is zeroed after the stream key is
    /// derived.
    /// </summary>
    private static int keySeed;
    /// <summary>
    /// Null until the first miss; set back to null when the stream is closed.
    /// </summary>
    private static BinaryStreamReader reader;
    private static int streamKey;
    private static byte[] fixedHeader;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Used only when there is no fixed header; -1 means each record carries its own header size.
    /// </summary>
    private static short headerLength;
    private static StringOptions options;
    /// <summary>
    /// Compared with computed values to choose a fixed fallback result and to decide between
    /// one-byte and two-byte characters.
    /// </summary>
    private static int state;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static StringTable()
    {
        int baseValue = 388633152;
        int adjusted = baseValue + -475477316;
        cache = new ConcurrentDictionary<int, string>();
        options = (StringOptions)16 | options;
        keySeed += -~-~~-(-~~(380753072 - baseValue - adjusted));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        if (cache.TryGetValue(id, out value))
            return value;
        return LoadString(id, true);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string LoadString(int id, bool cacheResult)
    {
        int seed = -1283244766;
        int offset = 296442166 - seed;
        string result = null;
        bool checkCache = false;
        int flags, rawFlags, stateCopy, marker, check;
        byte[] header, data, token;

        while (true)
        {
            if (checkCache && cache.TryGetValue(id, out result))
                return result;

            lock (cache)
            {
                int key;
                if (reader == null)
                {
                    Assembly executing = Assembly.GetExecutingAssembly();
                    state |= (-305949772 ^ seed) - offset;

                    var name = new StringBuilder();
                    int part = seed + 1385037118 + offset;
                    name.Append((char)(byte)(part >> 16)).Append((char)(byte)part).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8));
                    part = -1962977984 ^ seed ^ offset;
                    name.Append((char)(byte)part).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 24));
                    part = 1712636304 - seed - offset;
                    name.Append((char)(byte)part).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 16));
                    part = seed ^ -307551884 ^ offset;
                    name.Append((char)(byte)part);
                    // The resource name is assembled from bytes of computed integers.
                    Stream stream = executing.GetManifestResourceStream(name.ToString());
                    reader = new BinaryStreamReader(stream);

                    // A nonzero size means one header is read now and shared by every record; zero
                    // means a header length follows instead.
                    short headerSize = (short)(reader.ReadInt16() ^ (short)~-(-~~-~-~(-1432028363 + seed - offset)));
                    if (headerSize == 0)
                        headerLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(1432021269 - seed + offset))));
                    else
                        fixedHeader = reader.ReadBytes(headerSize);

                    // Null when the assembly has no public key token, which feeds the test for the
                    // token pass below.
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(executing));

                    key = keySeed;
                    key ^= -1149561689 ^ seed ^ offset;
                    keySeed = 0;
                    key ^= 1270511294 - seed - offset;

                    int mix = (-831896617 ^ seed) + offset ^ key;
                    int hash = (296437211 - seed ^ offset) * mix % ((seed ^ 284953851) + offset);
                    int step = seed + -1432035521 ^ offset;
                    // The iterator's values are folded into hash, which becomes part of the key.
                    // The finally releases the cursor chain even if MoveNext throws.
                    ICursor<int> cursor = ((ISequence<int>)new Iterators.NestedSequenceIterator(seed ^ 307551944 | offset) { Length = hash }).GetEnumerator();

                    try
                    {
                        while (cursor.MoveNext())
                        {
                            int value = cursor.ReadCurrent();
                            hash ^= value - step;
                            step -= 3 + hash >> 8;
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                            cursor.Release();
                    }

                    int extra = hash;

                    key ^= 297157224 - seed - offset + -~-~-~~-~(307552249 ^ seed ^ offset);
                    key ^= ~-~-(-~~-~(seed + 1266465577 - offset));
                    key += extra;
                    streamKey = key;

                    state = state & (seed ^ -497754556 ^ offset) ^ seed + -296435378 + offset;
                    if (((int)options & ~-~-(-~~-~(296442147 - seed - offset))) == 0)
                        state = (307999364 ^ seed) + offset;
                }
                else
                    key = streamKey;

                if (state == (296482000 - seed ^ offset))
                {
                    var chars = new char[3];
                    chars[0] = (char)(-296442078 + seed + offset);
                    chars[1] = '0';
                    chars[2] = (char)(296442222 - seed ^ offset);
                    return new string(chars);
                }

                int position = id ^ (seed ^ 1071005634) - offset ^ key;
                position ^= 1987670925 - seed + offset;

                // The stream position is shared, which is why the seek and all reads stay inside
                // the lock.
                reader.GetStream().Position = (long)position;

                if (fixedHeader != null)
                    header = fixedHeader;
                else
                {
                    short size;
                    if (headerLength == -1)
                        size = (short)(reader.ReadInt16() ^ seed + -1432040905 - offset ^ position);
                    else
                        size = headerLength;

                    if (size == 0)
                        header = null;
                    else
                    {
                        header = reader.ReadBytes(size);
                        // Header byte i is XORed with byte (i mod 4) of streamKey counted from the
                        // low end. For i = 5 the shift is (5 & 3) << 3 = 8, which selects the
                        // second-lowest byte.
                        for (int i = 0; i != header.Length; i++)
                            header[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                    }
                }

                flags = reader.ReadInt32() ^ position ^ ~-~-(-~~-~(1404915218 - seed ^ offset)) ^ key;

                // Redirect record: the next four bytes, in shuffled order, give another id.
                if (flags == (seed ^ 307551944 | offset))
                {
                    byte[] redirect = reader.ReadBytes(4);
                    id = -1399664117 + seed - offset ^ key;
                    id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                    checkCache = true;
                    continue;
                }

                // Copied under the lock so that decoding after the lock uses one consistent
                // snapshot.
                stateCopy = state;
                marker = (309547344 ^ seed) + offset;
                check = stateCopy - 12;
                rawFlags = flags;

                // The masked flags become the byte count of the data block.
                flags &= -1638619447 + seed ^ offset;
                data = reader.ReadBytes(flags);
                token = publicKeyToken;
            }
            break;
        }

        // Decrypt the string.
        bool narrow = (rawFlags & (1839931702 ^ seed) - offset) != 0;
        bool compressed = (rawFlags & 240428746 + seed + offset) != 0;
        bool transient = (rawFlags & (-1381293770 ^ seed ^ offset)) != 0;

        // Header bytes 0 to 2 are read here, so every record must have a header of at least three
        // bytes.
        byte salt = header[1];
        int count = data.Length;
        // Evaluates as (11 + count) ^ (salt + 7); for count 5 and salt 0 this gives 16 ^ 7 = 23.
        byte previous = (byte)(11 + count ^ salt + 7);
        uint generator = (header[0] | (uint)header[2] << 8) + ((uint)previous << 3);
        ushort pad = 0;
        // A new 16-bit pad is drawn from the generator every second byte; its low byte masks even
        // positions and its high byte odd ones. previous holds the undecoded byte, so decoding
        // byte i depends on stored byte i-1.
        for (int i = 0; i < count; i++)
        {
            if ((i & 1) == 0)
            {
                generator = generator * (uint)(-296228153 + seed + offset) + (uint)(-309477387 ^ seed ^ offset);
                pad = (ushort)(generator >> 16);
            }

            byte mask = (byte)pad;
            pad >>= 8;

            byte current = data[i];
            data[i] = (byte)(current ^ salt ^ previous + 3 ^ mask);
            previous = current;
        }

        // Runs when exactly one of the two conditions holds: a token is present, or marker differs
        // from the state snapshot.
        if ((token != null) != (marker != stateCopy))
        {
            for (int i = 0; i < flags; i++)
            {
                byte part = token[i & 7];
                // Rotates left by 3 bits; for example 0x81 becomes 0x0C.
                part = (byte)(part << 3 | part >> 5);
                data[i] = (byte)(data[i] ^ part);
            }
        }

        int length;
        byte[] plain;
        if (!compressed)
        {
            length = flags;
            plain = data;
        }
        else
        {
            // The first four bytes hold the decompressed length in shuffled byte order, and the
            // compressed data starts at offset 4.
            length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[length];
            Decompress(data, 4, plain);
        }

        if (narrow && check == marker - 12)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = (char)plain[i];
            result = new string(chars);
        }
        else
        {
            // Two-byte path: each pair forms one character, low byte first.
            var chars = new char[length / 2];
            int written = 0;
            for (int i = 0; i < length; i += 2)
                chars[written++] = (char)(plain[i] | plain[i + 1] << 8);
            result = new string(chars);
        }

        check += -296442039 + seed + offset + (3 & check) << 5;
        // On a mismatch the decoded text is replaced by a number formatted with a one-character
        // format string.
        if (check != marker - 12 + ((-307551927 ^ seed ^ offset) + (marker - 12 & 3) << 5))
        {
            int number = id + flags ^ seed + -295505598 + offset ^ check & (seed ^ -307551173 ^ offset);
            var format = new StringBuilder();
            int formatChar = 1432035686 - seed + offset;
            format.Append((char)(byte)formatChar);
            result = number.ToString(format.ToString());
        }

        // Transient records and calls with cacheResult false are returned without being interned
        // or cached.
        if (!transient & cacheResult)
        {
            result = string.Intern(result);
            cache[id] = result;

            // When the cache reaches a computed size, the stream is closed and the header and
            // token references are dropped under the lock.
            if (cache.Count == (-1432035260 + seed ^ offset))
                lock (cache)
                    if (reader != null)
                    {
                        reader.CloseStream();
                        reader = null;
                        fixedHeader = null;
                        publicKeyToken = null;
                    }
        }

        return result;
    }

    /// <summary>
    /// Falls back to parsing FullName if GetName throws.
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

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        // An empty token is turned into null, so the test above treats "no token" the same either
        // way.
        byte[] token = name.GetPublicKeyToken();
        if (token != null && token.Length == 0)
            token = null;

        return token;
    }

    /// <summary>
    /// Each control byte supplies eight flags, lowest bit first; bit starts at 128 so the first
    /// shift reaches 256 and loads a control byte. A set flag is a back-reference, a clear flag a
    /// literal. For the pair 0x0D 0x05 the copy length is (0x0D &gt;&gt; 2) + 3 = 6 and the
    /// distance is 0x0D05 &amp; 1023 = 261.
    /// </summary>
    private static void Decompress(byte[] source, int index, byte[] target)
    {
        int written = 0;
        int bit;
        int back;
        int control = 0;

        bit = 128;
        int size = target.Length;
        while (written < size)
        {
            if ((bit <<= 1) == 256)
            {
                bit = 1;
                control = source[index++];
            }

            if ((control & bit) != 0)
            {
                int runLength = (source[index] >> 2) + 3;
                int distance = (source[index] << 8 | source[index + 1]) & 1023;
                index += 2;

                back = written - distance;
                // A distance reaching before the start of the output stops decoding and leaves the
                // rest of target zero.
                if (back < 0)
                    return;

                // Bytes are copied one at a time, so a distance shorter than the length repeats
                // recent output.
                while (--runLength >= 0 && written < size)
                    target[written++] = target[back++];
            }
            else
                target[written++] = source[index++];
        }
    }

    /// <summary>
    /// Reads little-endian integers through a four-byte buffer.
    /// </summary>
    private sealed class BinaryStreamReader
    {
        private Stream stream;
        private byte[] buffer;

        public BinaryStreamReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream() => stream;

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | (buffer[1] << 8));
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24);
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until exactly count bytes are in the buffer and throws EndOfStreamException if the
        /// stream ends first.
        /// </summary>
        private void Fill(int count)
        {
            int filled = 0;
            int read = 0;

            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                    ThrowEndOfStream();

                buffer[0] = (byte)read;
                return;
            }

            do
            {
                read = stream.Read(buffer, filled, count - filled);
                if (read == 0)
                    ThrowEndOfStream();

                filled += read;
            } while (filled < count);
        }

        public void CloseStream()
        {
            var current = stream;
            stream = null;
            if (current != null)
                current.Close();

            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, this returns a shorter array when the stream ends early instead of
        /// throwing.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();

            var bytes = new byte[count];
            var total = 0;
            do
            {
                int read = stream.Read(bytes, total, count);
                if (read == 0) break;
                total += read;
                count -= read;
            } while (count > 0);

            if (total != bytes.Length)
            {
                var trimmed = new byte[total];
                Buffer.BlockCopy(bytes, 0, trimmed, 0, total);
                bytes = trimmed;
            }

            return bytes;
        }
    }
}

/// <summary>
/// Holds mailbox details in get and set pairs. Both kind fields start as Unknown; the other fields
/// start at null or 0.
/// </summary>
internal sealed class MailboxInfo
{
    private string userName;
    private string serverHost;
    private string mailboxPath;
    private int itemCount;
    private string sourceId;
    private FolderScope itemKind = FolderScope.Unknown;
    private CalendarKind folderType = CalendarKind.Unknown;

    public MailboxInfo()
    {
    }

    public string GetUserName() => userName;

    public void SetUserName(string value) => userName = value;

    public string GetServerHost() => serverHost;

    public void SetServerHost(string value) => serverHost = value;

    public string GetMailboxPath() => mailboxPath;

    public void SetMailboxPath(string value) => mailboxPath = value;

    public int GetItemCount() => itemCount;

    public void SetItemCount(int value) => itemCount = value;

    public FolderScope GetItemKind() => itemKind;

    public void SetItemKind(FolderScope value) => itemKind = value;

    public CalendarKind GetFolderType() => folderType;

    public void SetFolderType(CalendarKind value) => folderType = value;

    public string GetSourceId() => sourceId;

    public void SetSourceId(string value) => sourceId = value;

    /// <summary>
    /// Alternates label strings from StringTable with each value. A null string appends nothing,
    /// and enums appear through their ToString.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder(StringTable.GetString(1591311899));
        builder.Append(GetUserName());
        builder.Append(StringTable.GetString(1591311887));
        builder.Append(GetSourceId());
        builder.Append(StringTable.GetString(1591311998));
        builder.Append(GetServerHost());
        builder.Append(StringTable.GetString(1591311971));
        builder.Append(GetMailboxPath());
        builder.Append(StringTable.GetString(1591311952));
        builder.Append(GetFolderType());
        builder.Append(StringTable.GetString(1591311949));
        builder.Append(GetItemKind());
        builder.Append(StringTable.GetString(1591311776));
        builder.Append(GetItemCount());
        return builder.ToString();
    }
}
