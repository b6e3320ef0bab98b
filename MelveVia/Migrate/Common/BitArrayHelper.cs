using System;
using System.Collections;

namespace MelveVia.Migrate.Common
{
    public static class BitArrayHelper
    {
        /// <summary>
        /// Bit i adds 2^i; for example, bits 1,0,1 give 5. Because C# masks int shift counts to 5
        /// bits, bits past 31 fold back onto lower bits.
        /// </summary>
        public static int BitArrayToInt(BitArray bitArray)
        {
            ThrowIf.Argument.IsNull(bitArray, "bitArray");

            // Iterates over each binary digit.
            int sum = 0;
            for (int i = 0; i < bitArray.Length; ++i)
            {
                // Checks if the digit is one.
                if (bitArray[i])
                {
                    // Adds to the sum the value of the digit,  which is
                    // two to the power of the digit position.
                    sum |= 1 << i;
                }
            }

            return sum;
        }

        /// <summary>
        /// Bit 0 becomes the least significant digit, so 6 ("110") gives 0,1,1. A negative value
        /// yields 32 bits, since the base-2 string is its two's complement.
        /// </summary>
        public static BitArray IntToBitArray(int value)
        {
            // Converts to a base 2 String and then back to an array.
            string inputStr = Convert.ToString(value, 2);

            var output = new BitArray(inputStr.Length);

            // Saves the binary string backwards.
            for (int i = 0; i < inputStr.Length; ++i)
            {
                output[i] = (inputStr[inputStr.Length - i - 1] == '1');
            }

            return output;
        }

        /// <summary>
        /// Bit 0 is written first, so the text is reversed from binary notation: 6 gives "011".
        /// </summary>
        public static string BitArrayToString(BitArray bitArray)
        {
            ThrowIf.Argument.IsNull(bitArray, "bitArray");
            char[] bitChars = new char[bitArray.Length];

            for (int i = 0; i < bitArray.Length; ++i)
            {
                bitChars[i] = bitArray[i] ? '1' : '0';
            }

            return new string(bitChars);
        }
    }
}
