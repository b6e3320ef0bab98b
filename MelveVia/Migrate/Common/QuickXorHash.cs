using System;
using System.Security.Cryptography;
using System.Text;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    ///     A hash algorithm for OneDrive.
    /// </summary>
    public class QuickXorHash : HashAlgorithm
    {
        #region Fields

        /// <summary>
        /// 160 bits is held in three ulongs. The last one uses only 32 bits, as 64 + 64 + 32.
        /// </summary>
        private const int WidthInBits = 160;
        private const int ShiftBy = 11;

        private ulong[] _data;
        private long _lengthSoFar;
        private int _shiftSoFar;
        #endregion

        #region Methods

        public QuickXorHash()
        {
            Initialize();
        }

        public new static QuickXorHash Create()
        {
            return new QuickXorHash();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            int currentShift = _shiftSoFar;
            int vectorArrayIndex, vectorOffset;

            //
            // The bitvector is made up of 160 bits to toggle.
            // To toggle the individual bits, we need to calculate the correct "vectorArrayIndex" (a number from 0 to 2, for the 3 ulongs) and
            //      a vectorOffset (the offset to shift within each ulong.)
            //
            vectorArrayIndex = currentShift / 64;
            vectorOffset = currentShift % 64;

            //
            // Now we need to iterate over each byte in the array to hash and toggle the corresponding bit in the bit vector.
            //
            // For all bits in the byte, we need to keep track of two things:
            //      - CurrentIndex: Tracks which ulong (0 - 2) these particular bits are going to get XORed to.
            //      - CurrentOffset: Tracks the offset we need to apply when we XOR these bits with the bit vector.
            //
            //
            // To save on complex arithmetic calculations/conditionals, we handle two cases in our loop:
            //      Case 1: If the offset is not the highest offset (meaning that the bits we have to XOR have to be on this ulong but don't get shifted off the edge):
            //          - Take our stuff and XOR it with our bit vector.
            //          - Increment the CurrentOffset by 11 (the sum of all shifts)
            //      Case 2: If the offset is the highest offset OR we need to both XOR it with part of the current ulong and part of the next ulong:
            //          - Keep 2 pieces of state:
            //              -  The bits that stay on the current word
            //              -  The bits that get shifted onto the next word
            //          - Apply the appropriate shift to the temp data and XOR it
            //          - Reduce the CurrentOffset by 64 (the number of bits in ulong)
            //
            // Each iteration in our foreach loop will increment the CurrentIndex and CurrentOffset according to the above two conditions.
            // For Case 2 we reset the CurrentOffset to the current value after shifting it back by the right number of bits.
            //
            //

            // The total number of bits we have to toggle in the bitvector.
            var totalBitsToToggle = Math.Min(cbSize, WidthInBits);

            // Iterate over all of the bits in the "array", XORing with the bit vector.
            for (int i = 0; i < totalBitsToToggle; i++)
            {
                // We need to handle the last ulong differently because it only has 32 bits.
                bool isLastUlong = vectorArrayIndex == _data.Length - 1;

                // The highest offset is the number of bits in a ulong.
                int highestOffset = isLastUlong ? 32 : 64;

                // If we have room for a whole byte before the shift in this ulong
                if (vectorOffset <= highestOffset - 8)
                {
                    // Iterate over ALL of the bytes (in all of the ulongs) and XOR and store back in the same ulong.
                    for (int j = ibStart + i; j < cbSize + ibStart; j += WidthInBits)
                        _data[vectorArrayIndex] ^= (ulong)array[j] << vectorOffset;
                }
                else
                {
                    // Otherwise we have only a certain number of bits we should take from the byte and place
                    // Them in the current ulong and XOR the rest into the next one.
                    int nextIndex = isLastUlong ? 0 : vectorArrayIndex + 1;
                    // The bits that overflow the current word wrap into the next one. From the
                    // last word they wrap to word 0.
                    byte rightShift = (byte)(highestOffset - vectorOffset);

                    byte xoredByte = 0;
                    // Iterate over ALL of the bytes (in all of the ulongs) to XOR.
                    for (int j = ibStart + i; j < cbSize + ibStart; j += WidthInBits)
                        xoredByte ^= array[j];

                    _data[vectorArrayIndex] ^= (ulong)xoredByte << vectorOffset;
                    _data[nextIndex] ^= (ulong)xoredByte >> rightShift;
                }

                // Update where we're going to set the next bit.
                vectorOffset += ShiftBy;
                // Crossing the end of a word moves to the next word, and from the last word back
                // to word 0.
                for (; vectorOffset >= highestOffset; vectorOffset -= highestOffset)
                    vectorArrayIndex = isLastUlong ? 0 : vectorArrayIndex + 1;
            }

            // Carries the shift across calls. For example, cbSize 5 adds 55. Only cbSize mod 160
            // counts, because 160 × 11 is a whole number of 160-bit cycles.
            _shiftSoFar = (_shiftSoFar + ShiftBy * (cbSize % WidthInBits)) % WidthInBits;

            _lengthSoFar += cbSize;
        }

        protected override byte[] HashFinal()
        {
            // 20 bytes.
            byte[] rgbHash = new byte[(WidthInBits - 1) / 8 + 1];
            {
                // Little-endian encode our data.
                for (int vectorArrayIndex = 0; vectorArrayIndex < _data.Length - 1; vectorArrayIndex++)
                    Buffer.BlockCopy(BitConverter.GetBytes(_data[vectorArrayIndex]), 0, rgbHash, vectorArrayIndex * sizeof(ulong), 8);
                // Copies only 4 bytes of the last ulong, matching its 32 used bits.
                Buffer.BlockCopy(BitConverter.GetBytes(_data[_data.Length - 1]), 0,
                    rgbHash, (_data.Length - 1) * sizeof(ulong),
                    rgbHash.Length - (_data.Length - 1) * sizeof(ulong));

                // XOR the file length with the least significant bits in little-endian format.
                // Since we only need the least significant bits, we don't need bitshift.
                var lengthBytes = BitConverter.GetBytes(_lengthSoFar);
                // The 8 length bytes are XORed into the last 8 hash bytes, 12 to 19.
                for (int i = 0; i < lengthBytes.Length; i++)
                    rgbHash[(WidthInBits / 8) - lengthBytes.Length + i] ^= lengthBytes[i];


            }

            return rgbHash;
        }


        public sealed override void Initialize()
        {
            // Three ulongs, all starting at zero. The hash object can be reused once this reset
            // has run.
            _data = new ulong[(WidthInBits - 1) / 64 + 1];
            _shiftSoFar = 0;
            _lengthSoFar = 0;
        }
        #endregion

        #region Properties

        public override int HashSize => WidthInBits;
        #endregion
    }
}
