/*
 * Base64 encoder and decoder for strings, byte arrays and char arrays, using the standard alphabet
 * and '=' padding. Encoding takes the input three bytes at a time and emits four symbols. Decoding
 * reads four symbols at a time, writes three bytes, then lowers the reported length for each
 * padded position. The static decode table is built once from the same alphabet string the encoder
 * reads, so both directions share one symbol order.
 */
namespace MelveVia.Migrate.Common
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public sealed class Base64
        : EncodeBase
    {
        public const int BASE64_BLOCK_SIZE = 3072;
        /// <summary>
        /// Index 64 is the padding symbol, so the encoder emits padding by using the value 64, and
        /// the decoder sees padding as a decoded value of 64.
        /// </summary>
        const string encodeTable = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
        /// <summary>
        /// Holds 128 entries indexed by character code, filled by InitDecodeTable from encodeTable.
        /// </summary>
        static readonly byte[] decodeTable;

        #region ctors
            static Base64()
            {
                decodeTable = new byte[128];
                InitDecodeTable(decodeTable, Base64.encodeTable);
            }

            public Base64()
            {
            }
        #endregion

        #region String Encoders

        // directly encode the string.
        public static string Encode(byte[] input)
        {
            // The builder is sized to the expected output up front; an empty input skips the loop
            // and returns an empty string.
            StringBuilder result = new StringBuilder(CalculateEncodedLength(input.Length));

            int offset = 0;
            int count = input.Length;

            while (count != 0)
            {
                // The last group may hold only one or two bytes, and the symbols for the missing
                // bytes stay at 64, which maps to '='. Example: the single byte 0x4D gives b1 =
                // 0x4C >> 2 = 19 and b2 = 0x01 << 4 = 16, so the output is "TQ==".
                int actual = (count < 3) ? count : 3;

                byte b1 = (byte)((input[offset] & 0xfc) >> 2);
                byte b2 = (byte)((input[offset] & 0x03) << 4);
                byte b3 = 64;
                byte b4 = 64;

                if (actual >= 2)
                {
                    b2 |= (byte)((input[offset + 1] & 0xf0) >> 4);
                    b3 = (byte)((input[offset + 1] & 0x0f) << 2);

                    if (actual >= 3)
                    {
                        b3 |= (byte)((input[offset + 2] & 0xc0) >> 6);
                        b4 = (byte)(input[offset + 2] & 0x3f);
                    }
                }

                offset += actual;
                count -= actual;

                // encode... lots of fun
                result.Append(encodeTable[b1]);
                result.Append(encodeTable[b2]);
                result.Append(encodeTable[b3]);
                result.Append(encodeTable[b4]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Uses the same bit layout as Encode but stores each symbol as its ASCII code in output.
        /// The caller must size output to four bytes for every started group of three, and the
        /// return value is the number of bytes written.
        /// </summary>
        public static int EncodeAsciiBytes(byte[] input, byte[] output)
        {
            int encodedLength = 0;
            int offset = 0;
            int count = input.Length;

            while (count != 0)
            {
                int actual = (count < 3) ? count : 3;

                byte b1 = (byte)((input[offset] & 0xfc) >> 2);
                byte b2 = (byte)((input[offset] & 0x03) << 4);
                byte b3 = 64;
                byte b4 = 64;

                if (actual >= 2)
                {
                    b2 |= (byte)((input[offset + 1] & 0xf0) >> 4);
                    b3 = (byte)((input[offset + 1] & 0x0f) << 2);

                    if (actual >= 3)
                    {
                        b3 |= (byte)((input[offset + 2] & 0xc0) >> 6);
                        b4 = (byte)(input[offset + 2] & 0x3f);
                    }
                }

                offset += actual;
                count -= actual;

                output[encodedLength] = (byte)encodeTable[b1];
                ++encodedLength;
                output[encodedLength] = (byte)encodeTable[b2];
                ++encodedLength;
                output[encodedLength] = (byte)encodeTable[b3];
                ++encodedLength;
                output[encodedLength] = (byte)encodeTable[b4];
                ++encodedLength;
            }

            return encodedLength;
        }

        /// <summary>
        /// Decodes groups of four characters into output and returns the number of real bytes. The
        /// length argument caps how far offset may advance, and -1 means the whole array.
        /// </summary>
        public static int DecodeAsciiChars(char[] input, byte[] output, int length = -1, bool decodeUrlSafe = false)
        {
            int decodedLength = 0;
            int outputOffset = 0;

            int offset = 0;
            int count = input.Length;

            if (length == -1)
            {
                length = input.Length;
            }

            while (count != 0 && offset < length)
            {
                int index = offset;

                byte b1 = decodeTable[input[offset++]];
                byte b2 = decodeTable[input[offset++]];
                byte b3 = decodeTable[input[offset++]];
                byte b4 = decodeTable[input[offset++]];

                // count tracks what is left of the whole array, not of length, so the check below
                // applies only to the group that ends the array.
                count -= 4;
                if (count == 0)
                {
                    // The first two symbols of the final group are passed to EnsureNotPadding,
                    // together with the padding value 64 and their character positions.
                    EnsureNotPadding(b1, 64, index);
                    EnsureNotPadding(b2, 64, index + 1);
                }

                // Three bytes are always written per group, even when it is padded, so output
                // needs room for three bytes per group; only decodedLength tells the caller how
                // many are real.
                output[outputOffset] = (byte)(((b1 & 0x3f) << 2) | ((b2 & 0x30) >> 4));
                ++outputOffset;
                output[outputOffset] = (byte)(((b2 & 0x0f) << 4) | ((b3 & 0x3c) >> 2));
                ++outputOffset;
                output[outputOffset] = (byte)(((b3 & 0x03) << 6) | (b4 & 0x3f));
                ++outputOffset;

                // Example: "TQ==" decodes to b1 = 19, b2 = 16 and b3 = b4 = 64. The first byte is
                // (19 << 2) | (16 >> 4) = 77, and the two padding symbols drop the count from 3 to
                // 1.
                decodedLength += 3;
                if (b4 == 64)
                {
                    --decodedLength;
                    if (b3 == 64)
                    {
                        --decodedLength;
                    }
                }
            }
            return decodedLength;
        }

        /// <summary>
        /// Works like DecodeAsciiChars but over bytes. With decodeUrlSafe set, each symbol is read
        /// through GetUrlDecodedByte, which advances offset itself instead of the plain offset++.
        /// </summary>
        public static int DecodeAsciiBytes(byte[] input, byte[] output, int length = -1, bool decodeUrlSafe = false)
        {
            int decodedLength = 0;
            int outputOffset = 0;

            int offset = 0;
            int count = input.Length;

            if (length == -1)
            {
                length = input.Length;
            }

            while (count != 0 && offset < length)
            {
                int index = offset;

                byte b1 = decodeUrlSafe ? decodeTable[GetUrlDecodedByte(input, ref offset)] : decodeTable[input[offset++]];
                byte b2 = decodeUrlSafe ? decodeTable[GetUrlDecodedByte(input, ref offset)] : decodeTable[input[offset++]];
                byte b3 = decodeUrlSafe ? decodeTable[GetUrlDecodedByte(input, ref offset)] : decodeTable[input[offset++]];
                byte b4 = decodeUrlSafe ? decodeTable[GetUrlDecodedByte(input, ref offset)] : decodeTable[input[offset++]];

                count -= 4;
                if (count == 0)
                {
                    EnsureNotPadding(b1, 64, index);
                    EnsureNotPadding(b2, 64, index + 1);
                }

                // decode... decode... decode...
                output[outputOffset] = (byte)(((b1 & 0x3f) << 2) | ((b2 & 0x30) >> 4));
                ++outputOffset;
                output[outputOffset] = (byte)(((b2 & 0x0f) << 4) | ((b3 & 0x3c) >> 2));
                ++outputOffset;
                output[outputOffset] = (byte)(((b3 & 0x03) << 6) | (b4 & 0x3f));
                ++outputOffset;

                decodedLength += 3;
                if (b4 == 64)
                {
                    --decodedLength;
                    if (b3 == 64)
                    {
                        --decodedLength;
                    }
                }
            }
            return decodedLength;
        }

        /// <summary>
        /// Shortcut that runs DecodeAsciiBytes with URL-safe reading turned on.
        /// </summary>
        public static int DecodeUrlSafeAsciiBytes(byte[] input, byte[] output, int length = -1)
        {
            return Base64.DecodeAsciiBytes(input, output, length, true);
        }

        public static byte[] Decode(string input)
        {
            // validate the encoding before attempting to decode the string...
            ValidateEncoding(input, 4, encodeTable, true);

            List<byte> result = new List<byte>(CalculateDecodedLength(input.Length));

            int decodedLength = 0;

            int offset = 0;
            int count = input.Length;

            while (count != 0)
            {
                int index = offset;

                byte b1 = decodeTable[input[offset++]];
                byte b2 = decodeTable[input[offset++]];
                byte b3 = decodeTable[input[offset++]];
                byte b4 = decodeTable[input[offset++]];


                count -= 4;
                if (count == 0)
                {
                    EnsureNotPadding(b1, 64, index);
                    EnsureNotPadding(b2, 64, index + 1);
                }

                // decode... decode... decode...
                result.Add((byte)(((b1 & 0x3f) << 2) | ((b2 & 0x30) >> 4)));
                result.Add((byte)(((b2 & 0x0f) << 4) | ((b3 & 0x3c) >> 2)));
                result.Add((byte)(((b3 & 0x03) << 6) | (b4 & 0x3f)));

                decodedLength += 3;
                if (b4 == 64)
                {
                    --decodedLength;
                    if (b3 == 64)
                    {
                        --decodedLength;
                    }
                }
            }

            // The list holds three bytes for every group while decodedLength counts only the real
            // ones, so the difference is cut from the end. For "TQ==", two bytes are removed,
            // leaving 0x4D.
            if (decodedLength < result.Count)
            {
                int padCount = result.Count - decodedLength;
                result.RemoveRange(result.Count - padCount, padCount);
            }
            return result.ToArray();
        }
        #endregion String Encoders
    }
}
