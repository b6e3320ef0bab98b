internal static partial class ResourceStrings
{
    /// <summary>
    /// Set to a fixed value when the reader opens and checked at each decode; one value makes
    /// DecodeString return a three-character marker, and its snapshot decides whether the token
    /// pass runs and whether the decoded text is kept.
    /// </summary>
    private static int decoderState;

    /// <summary>
    /// Public key token of the executing assembly, or null when it has none; set when the reader
    /// opens and cleared when the reader is closed.
    /// </summary>
    private static byte[] publicKeyToken;

    /// <summary>
    /// Reader over the embedded resource; null before the first decode and again after the cache
    /// reaches its closing size, when the next miss reopens it.
    /// </summary>
    private static EmbeddedResourceReader reader;

    /// <summary>
    /// Increased by the static constructor, folded into the stream key once, then reset to zero.
    /// </summary>
    private static int seedOffset;

    /// <summary>
    /// The static constructor ORs in Initialized; key setup tests one bit of this value to decide
    /// how decoderState is set.
    /// </summary>
    private static LoadFlags loadFlags;

    /// <summary>
    /// Decoded strings by id; this instance is also the lock that guards the reader, the stream
    /// position and the fields set during setup.
    /// </summary>
    private static System.Collections.Concurrent.ConcurrentDictionary<int, string> cache;

    /// <summary>
    /// Key derived each time the reader opens; it unmasks entry offsets and lengths and, byte by
    /// byte, each per-entry header.
    /// </summary>
    private static int streamKey;

    /// <summary>
    /// Header bytes read once at the start of the resource and used unchanged for every entry; null
    /// when each entry has its own header.
    /// </summary>
    private static byte[] sharedHeader;

    /// <summary>
    /// Per-entry header size used when there is no shared header; -1 means each entry stores its
    /// own size word before its header.
    /// </summary>
    private static short headerLength;

    /// <summary>
    /// Creates the cache, adds a value to seedOffset and sets Initialized; this runs before any
    /// GetString call, so the first decode sees all three.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static ResourceStrings()
    {
        int offset;
        int seed = 620946324;
        offset = -1745315100 - seed;
        ResourceStrings.cache = 
            new System.Collections.Concurrent.ConcurrentDictionary<int, string>();
        ResourceStrings.seedOffset += ~-(-~~-(-~-~~(seed + -1429223617 - offset)));
        ResourceStrings.loadFlags = LoadFlags.Initialized | ResourceStrings.loadFlags;
    }

    /// <summary>
    /// The cache check runs outside the lock, so two threads missing the same id may both decode
    /// it; the later store leaves one equal, interned value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        if (ResourceStrings.cache.TryGetValue(id, out value))
        {
            return value;
        }
        return ResourceStrings.DecodeString(id, true);
    }

    /// <summary>
    /// Under the lock, seeks to an entry derived from id and reads its header, length and bytes;
    /// outside it, decrypts, optionally decompresses and builds the text. A redirect entry supplies
    /// another id, which is looked up in the cache or decoded on the next pass, and the result is
    /// then cached under that id rather than the one requested.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static string DecodeString(int id, bool cacheResult)
    {
        int seed = 1301782499;
        int mix = seed + 238005140;
        byte[] header = null;
        byte[] data = null;
        byte[] token = null;
        int length = 0;
        int flags = 0;
        int stateSnapshot = 0;
        int expectedState = 0;
        int check = 0;
        // A plain entry breaks out after one pass; a redirect loops again with the new id.
        while (true)
        {
            bool redirected = false;
            // The seek and the reads after it share one stream, so they must not interleave with
            // another thread's.
            lock (ResourceStrings.cache)
            {
                int key;
                if (ResourceStrings.reader == null)
                {
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    ResourceStrings.decoderState |= (seed ^ -372844312) + mix;
                    // The resource name has twelve characters: three integers, four bytes each,
                    // taken in a different byte order per integer.
                    System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder();
                    int part = -821436895 + seed ^ mix;
                    nameBuilder.Append((char)((byte)part)).Append((char)((byte)(part >> 8))).Append(
                        (char)((byte)(part >> 24))).Append((char)((byte)(part >> 16)));
                    part = (seed ^ -1741441240) + mix;
                    nameBuilder.Append((char)((byte)part)).Append((char)((byte)(part >> 24))).Append(
                        (char)((byte)(part >> 16))).Append((char)((byte)(part >> 8)));
                    part = -2104962541 - seed ^ mix;
                    nameBuilder.Append((char)((byte)(part >> 24))).Append((char)((byte)part)).Append(
                        (char)((byte)(part >> 16))).Append((char)((byte)(part >> 8)));
                    System.IO.Stream stream = assembly.GetManifestResourceStream(nameBuilder.ToString());
                    ResourceStrings.reader = new EmbeddedResourceReader(stream);
                    // The first 16-bit word, unmasked, is the shared header size; zero means there
                    // is no shared header, and a second word then gives the per-entry size.
                    short headerSize = (short)(ResourceStrings.reader.ReadInt16() ^ 
                        (short)(-~~-(-~-~~((-374397137 ^ seed) + mix))));
                    if (headerSize == 0)
                    {
                        ResourceStrings.headerLength = (short)(ResourceStrings.reader.ReadInt16() ^ (short)(-~~-~-~-~(-1453411262 - seed ^ mix)));
                    }
                    else
                    {
                        ResourceStrings.sharedHeader = ResourceStrings.reader.ReadBytes(headerSize);
                    }
                    ResourceStrings.publicKeyToken = ResourceStrings.GetPublicKeyToken(ResourceStrings.GetAssemblyName(assembly));
                    // seedOffset contributes to the key only here; once zeroed, a later reopen
                    // derives the key without it.
                    key = ResourceStrings.seedOffset;
                    ResourceStrings.seedOffset = 0;
                    key ^= 1770511731 + seed + mix;
                    // mixed becomes the MaskedIterator mask, and every value it yields is folded
                    // back into mixed and into step.
                    int mixed = 
                        ((seed ^ 2052028771) - mix ^ key) * (seed + 238010359 ^ mix) % (-210263463 - seed + mix);
                    int step = 238005257 + seed - mix;
                    SequenceGenerators.MaskedIterator generator = new SequenceGenerators.MaskedIterator((-374396060 ^ seed) + mix);
                    generator.Mask = mixed;
                    ITypedEnumerator<int> values = ((ITypedEnumerable<int>)generator).GetEnumerator();
                    try
                    {
                        // The enumerator yields at most seven values, so this loop ends although
                        // the doubling sequence beneath it does not.
                        while (values.AdvanceNext())
                        {
                            mixed ^= values.CurrentObject() - step;
                            step -= 3 + mixed >> 8;
                        }
                    }
                    finally
                    {
                        if (values != null)
                        {
                            values.ReleaseResources();
                        }
                    }
                    // Fixed masks are applied, then the folded value is added, giving the key kept
                    // in streamKey for later decodes.
                    key ^= (-1452981720 - seed ^ mix) + 
                        ~-(-~-~-~~-~((seed ^ 374396326) - mix));
                    key ^= -~-~~-~-(-~~(seed + -49542603 + mix));
                    key = mixed + key;
                    ResourceStrings.streamKey = key;
                    // decoderState is reduced with fixed masks and overwritten with a fixed value
                    // when the tested loadFlags bit is clear.
                    ResourceStrings.decoderState = ResourceStrings.decoderState & 
                        (-1580182552 - seed ^ mix) ^ (374405656 ^ seed) - mix;
                    if (((int)ResourceStrings.loadFlags & -~-~~-(-~~(-238005155 - seed + mix))) == 0)
                    {
                        ResourceStrings.decoderState = (seed ^ 374368466) - mix;
                    }
                }
                else
                {
                    key = ResourceStrings.streamKey;
                }
                // This state value returns the marker string without touching the stream.
                if (ResourceStrings.decoderState == (-1453358928 - seed ^ mix))
                {
                    char[] marker = new char[3];
                    marker[0] = (char)(238005228 + seed - mix);
                    marker[1] = '0';
                    marker[2] = (char)(-1453397230 - seed ^ mix);
                    return new string(marker);
                }
                // XOR undoes itself, so these masks turn the id back into the stream offset;
                // position also unmasks the size and length words that follow.
                int position = id ^ -711832443 + seed + mix ^ key;
                position ^= 637989536 - seed - mix;
                ResourceStrings.reader.GetStream().Position = position;
                // A shared header is used as read; a per-entry header is read below and unmasked
                // with the bytes of streamKey.
                if (ResourceStrings.sharedHeader != null)
                {
                    header = ResourceStrings.sharedHeader;
                }
                else
                {
                    short size;
                    // With headerLength -1 the size word's mask includes position, so each entry's
                    // size is unmasked with its own offset.
                    if (ResourceStrings.headerLength == -1)
                    {
                        size = (short)(ResourceStrings.reader.ReadInt16() ^ (seed ^ -374438769) + mix ^ position);
                    }
                    else
                    {
                        size = ResourceStrings.headerLength;
                    }
                    // A size of zero leaves header null, yet the decrypt step reads header[0] to
                    // header[2], so entries need headers of at least three bytes.
                    if (size == 0)
                    {
                        header = null;
                    }
                    else
                    {
                        header = ResourceStrings.reader.ReadBytes(size);
                        // Byte i is XORed with byte i & 3 of streamKey, lowest first: i = 5 uses
                        // bits 8 to 15.
                        for (int i = 0; i != header.Length; i++)
                        {
                            header[i] ^= (byte)(ResourceStrings.streamKey >> ((i & 3) << 3));
                        }
                    }
                }
                // The length word is unmasked with position, key and a fixed value; one special
                // result marks a redirect instead of a length.
                length = ResourceStrings.reader.ReadInt32() ^ position ^ ~-(-~~-~-~(-751858663 - seed - mix)) ^ key;
                if (length == (-374396060 ^ seed) + mix)
                {
                    byte[] target = ResourceStrings.reader.ReadBytes(4);
                    id = -612387796 - seed ^ mix ^ key;
                    // The four bytes are put together out of order, [2] lowest, then [0], [3], and
                    // [1] highest, and XORed with the negated mask to give the id to follow.
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    redirected = true;
                }
                else
                {
                    stateSnapshot = ResourceStrings.decoderState;
                    expectedState = seed + 239612954 - mix;
                    check = stateSnapshot - 12;
                    // The raw word keeps the flag bits tested after the lock; the masked value is
                    // the byte count to read.
                    flags = length;
                    length &= (-105960597 ^ seed) + mix;
                    data = ResourceStrings.reader.ReadBytes(length);
                    token = ResourceStrings.publicKeyToken;
                }
            }
            // Only a redirect continues: a cache hit for its target returns at once, otherwise the
            // next pass decodes the target.
            if (!redirected)
            {
                break;
            }
            string cached;
            if (ResourceStrings.cache.TryGetValue(id, out cached))
            {
                return cached;
            }
        }
        // Three flag bits from the raw length word: single-byte text, compression, and skipping
        // the cache.
        bool isSingleByte = (flags & -1909478508 + seed - mix) != 0;
        bool isCompressed = (flags & (seed ^ -1448137878) + mix) != 0;
        bool skipCache = (flags & (-916526246 - seed ^ mix)) != 0;
        // header[1] is the salt; header[0] and header[2] form the low 16 bits of the generator
        // seed, and previous shifted left by 3 is added to them.
        byte salt = header[1];
        int count = data.Length;
        // + binds tighter than ^, so this is (count + 11) ^ (7 + salt), cut to a byte.
        byte previous = (byte)(count + 11 ^ 7 + salt);
        uint generatorState = (header[0] | (uint)header[2] << 8) + ((uint)previous << 3);
        ushort keyStream = 0;
        // Each uint multiply-add step, wrapping modulo 2^32, gives 16 bits for two bytes: the even
        // byte uses the low 8 and the odd byte the high 8.
        for (int i = 0; i < count; i++)
        {
            if ((i & 1) == 0)
            {
                generatorState = generatorState * (uint)((375197847 ^ seed) - mix) + 
                    (uint)(-235474129 - seed + mix);
                keyStream = (ushort)(generatorState >> 16);
            }
            byte low = (byte)keyStream;
            keyStream >>= 8;
            byte currentByte = data[i];
            // Reads as currentByte ^ salt ^ (previous + 3) ^ low, where previous is the prior
            // encrypted byte, so each output depends on the input byte before it.
            data[i] = (byte)(currentByte ^ salt ^ previous + 3 ^ low);
            previous = currentByte;
        }
        // The token pass runs when a token exists and the state snapshot matches, or when there is
        // no token and the snapshot does not match.
        if ((token != null) != (stateSnapshot != expectedState))
        {
            for (int i = 0; i < length; i++)
            {
                byte tokenByte = token[7 & i];
                // Rotates the token byte left by three bits, so 0x81 becomes 0x0C; token bytes
                // repeat every eight data bytes.
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }
        int plainLength;
        byte[] plain;
        if (!isCompressed)
        {
            plainLength = length;
            plain = data;
        }
        else
        {
            // The first four bytes give the decompressed size, [2] lowest, then [3], [0], and [1]
            // highest; compressed data starts after them.
            plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[plainLength];
            ResourceStrings.Decompress(data, 4, plain);
        }
        string result;
        // check is the snapshot minus 12, so this holds only when the snapshot matched; otherwise
        // single-byte entries are read as two-byte text too.
        if (isSingleByte && check == expectedState - 12)
        {
            char[] chars = new char[plainLength];
            for (int i = 0; i < plainLength; i++)
            {
                chars[i] = (char)plain[i];
            }
            result = new string(chars);
        }
        else
        {
            // Bytes pair up little-endian into UTF-16 units: 0x41, 0x00 give 'A'.
            char[] chars = new char[plainLength / 2];
            int charIndex = 0;
            for (int i = 0; i < plainLength; i += 2)
            {
                chars[charIndex++] = (char)(plain[i] | plain[i + 1] << 8);
            }
            result = new string(chars);
        }
        // The same shift-and-add form is applied to check and, in the comparison, to expectedState
        // - 12; when they differ, the text is replaced by a number formatted with a one-character
        // format string built from a fixed value.
        check += (seed ^ 374395925) - mix + (check & 3) << 5;
        if (check != 
            expectedState - 12 + (-238005013 - seed + mix + (expectedState - 12 & 3) << 5))
        {
            int fallback = id + length ^ (375299820 ^ seed ^ mix) ^ 
                check & -1453395865 - seed - mix;
            System.Text.StringBuilder formatBuilder = new System.Text.StringBuilder();
            int formatChar = seed ^ 374396108 ^ mix;
            formatBuilder.Append((char)((byte)formatChar));
            result = fallback.ToString(formatBuilder.ToString());
        }
        // Interning lets repeated requests share one instance; entries flagged to skip the cache,
        // or calls with cacheResult false, are decoded again each time.
        if (!skipCache & cacheResult)
        {
            result = string.Intern(result);
            ResourceStrings.cache[id] = result;
            // At this cache size the stream is closed and the key material dropped; a later miss
            // repeats setup.
            if (ResourceStrings.cache.Count == 238005697 + seed - mix)
            {
                lock (ResourceStrings.cache)
                {
                    if (ResourceStrings.reader != null)
                    {
                        ResourceStrings.reader.Close();
                        ResourceStrings.reader = null;
                        ResourceStrings.sharedHeader = null;
                        ResourceStrings.publicKeyToken = null;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// If GetName throws, an AssemblyName is parsed from FullName instead.
    /// </summary>
    private static System.Reflection.AssemblyName GetAssemblyName(
        System.Reflection.Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return 
                new System.Reflection.AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(System.Reflection.AssemblyName name)
    {
        // An empty token becomes null, so callers test only for null.
        byte[] token = name.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }

    /// <summary>
    /// Fills target from source starting at offset. A flag byte comes before each group of eight
    /// items and is tested from bit 0 up; a set bit marks a two-byte back-reference, a clear bit
    /// one literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        int written = 0;
        int flagBit = 128;
        int flagBits = 0;
        int total = target.Length;
        while (written < total)
        {
            // flagBit starts at 128, so the first shift reaches 256 and loads the first flag byte.
            if ((flagBit <<= 1) == 256)
            {
                flagBit = 1;
                flagBits = source[offset++];
            }
            if ((flagBits & flagBit) != 0)
            {
                // Length is the top six bits of the first byte plus 3, so 3 to 66; distance is its
                // low two bits and the second byte, so 0 to 1023. Bytes 0x09, 0x05 give length 5
                // and distance 261.
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A reference before the start of target ends decompression and leaves the rest of
                // target zero.
                if (from < 0)
                {
                    return;
                }
                // Copying one byte at a time lets a reference overlap its own output: distance 1
                // and length 5 repeat the last byte five times.
                while ((count = count - 1) >= 0 && written < total)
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

    /// <summary>
    /// Little-endian reader that owns the resource stream; it must not be used after Close.
    /// </summary>
    private sealed class EmbeddedResourceReader
    {
        private System.IO.Stream stream;

        private byte[] buffer;

        public EmbeddedResourceReader(System.IO.Stream stream)
        {
            this.stream = stream;
            this.buffer = new byte[4];
        }

        public System.IO.Stream GetStream()
        {
            return this.stream;
        }

        /// <summary>
        /// Little-endian: bytes 0x34, 0x12 read as 0x1234.
        /// </summary>
        public short ReadInt16()
        {
            this.Fill(2);
            return (short)(this.buffer[0] | this.buffer[1] << 8);
        }

        public int ReadInt32()
        {
            this.Fill(4);
            return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Loops over short reads until count bytes fill the four-byte buffer, throwing
        /// EndOfStreamException if the stream ends first.
        /// </summary>
        private void Fill(int count)
        {
            int filled = 0;
            int read = 0;
            if (count == 1)
            {
                read = this.stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                this.buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = this.stream.Read(this.buffer, filled, count - filled);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                filled += read;
            }
            while (filled < count);
        }

        public void Close()
        {
            System.IO.Stream current = this.stream;
            this.stream = null;
            if (current != null)
            {
                current.Close();
            }
            this.buffer = null;
        }

        /// <summary>
        /// Unlike Fill, reaching the end of the stream is not an error: the result is cut to the
        /// bytes actually read. A negative count throws ArgumentOutOfRangeException.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int offset = 0;
            do
            {
                int read = this.stream.Read(result, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            }
            while (count > 0);
            if (offset != result.Length)
            {
                byte[] trimmed = new byte[offset];
                System.Buffer.BlockCopy(result, 0, trimmed, 0, offset);
                result = trimmed;
            }
            return result;
        }
    }
}
