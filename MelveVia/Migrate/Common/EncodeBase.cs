namespace MelveVia.Migrate.Common
{
    using System;

    /// <summary>
    /// Shared helpers of the block encoders (Base64): lengths, the decode table and validation.
    /// </summary>
    public abstract class EncodeBase
    {
        /// <summary>
        /// Every 3 input bytes (the last group padded) become 4 characters.
        /// </summary>
        public static int CalculateEncodedLength(int length)
        {
            return (length + 2) / 3 * 4;
        }

        /// <summary>
        /// Every 4 characters become up to 3 bytes; the decoders write 3 bytes for each quartet.
        /// </summary>
        public static int CalculateDecodedLength(int length)
        {
            return (length + 3) / 4 * 3;
        }

        protected static void InitDecodeTable(byte[] decodeTable, string encodeTable)
        {
            for (int i = 0; i < encodeTable.Length; ++i)
            {
                decodeTable[encodeTable[i]] = (byte)i;
            }
        }

        protected static void EnsureNotPadding(byte value, byte padding, int position)
        {
            if (value == padding)
            {
                throw new BadCharacterException($"Padding character found at position {position}");
            }
        }

        /// <summary>
        /// Reads the character at offset and moves past it, turning the URL-safe '-' and '_' into
        /// '+' and '/'. Past the end it gives the padding character, since URL-safe text may omit it.
        /// </summary>
        protected static byte GetUrlDecodedByte(byte[] input, ref int offset)
        {
            if (offset >= input.Length)
            {
                ++offset;
                return (byte)'=';
            }

            byte value = input[offset++];
            switch (value)
            {
                case (byte)'-':
                    return (byte)'+';
                case (byte)'_':
                    return (byte)'/';
                default:
                    return value;
            }
        }

        /// <summary>
        /// The length must be a multiple of blockSize and every character must be in the table;
        /// the table's last character is the padding, allowed only at the end when allowPadding is set.
        /// </summary>
        protected static void ValidateEncoding(string input, int blockSize, string encodeTable, bool allowPadding)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (input.Length % blockSize != 0)
            {
                throw new BadLengthException($"Encoded length {input.Length} is not a multiple of {blockSize}");
            }

            char padding = encodeTable[encodeTable.Length - 1];
            bool paddingSeen = false;
            for (int i = 0; i < input.Length; ++i)
            {
                char c = input[i];
                if (allowPadding && c == padding)
                {
                    paddingSeen = true;
                    continue;
                }

                if (paddingSeen || encodeTable.IndexOf(c) < 0 || c == padding)
                {
                    throw new BadCharacterException($"Invalid character '{c}' at position {i}");
                }
            }
        }
    }
}
