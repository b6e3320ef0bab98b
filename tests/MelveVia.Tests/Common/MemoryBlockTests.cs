/*
 * Checks that Memory's copy, set and zero calls touch only the requested byte range, whether given
 * native ints, unsigned native ints or raw pointers. It also checks that each call refuses a
 * negative int length with ArgumentOutOfRangeException before it writes anything.
 */
using System;
using Mnemosyne;
using Xunit;

namespace MelveVia.Tests.Common
{
    // Mnemosyne (026): the block copy, fill and zero that every address form of Memory ends in;
    // an int length is checked before it is handed on as an unsigned count.
    public unsafe class MemoryBlockTests
    {
        [Fact]
        public void Copy_fill_and_zero_reach_exactly_the_bytes_asked_for_through_each_address_form()
        {
            byte[] source = { 1, 2, 3, 4, 5, 6, 7, 8 };
            var target = new byte[8];
            fixed (byte* s = source, t = target)
            {
                // Copies five bytes starting at source index 1 (values 2 to 6) into target indexes
                // 0 to 4, so target indexes 5 to 7 stay zero.
                Memory.Copy((nint)t, (nint)s + 1, 5);
                Assert.Equal(new byte[] { 2, 3, 4, 5, 6, 0, 0, 0 }, target);

                // Set writes 9 at target indexes 5 and 6, and Zero clears index 0 only.
                // CopyAligned with length zero copies nothing, which the unchanged source array
                // confirms.
                Memory.Set((nuint)t + 5, 9, 2u);
                Memory.Zero(t, 1);
                Memory.CopyAligned((nint)s, (nint)s + 4, 0);
                Assert.Equal(new byte[] { 0, 3, 4, 5, 6, 9, 9, 0 }, target);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, source);
            }
        }

        [Fact]
        public void A_negative_length_is_refused_before_it_becomes_a_four_gigabyte_count()
        {
            var block = new byte[] { 7, 7, 7, 7 };
            fixed (byte* b = block)
            {
                byte* p = b;
                Assert.Throws<ArgumentOutOfRangeException>(() => Memory.Copy((nint)p, (nint)p + 2, -1));
                Assert.Throws<ArgumentOutOfRangeException>(() => Memory.CopyAligned((nuint)p, (nuint)p, -1));
                Assert.Throws<ArgumentOutOfRangeException>(() => Memory.SetAligned((nint)p, 0, -1));
                Assert.Throws<ArgumentOutOfRangeException>(() => Memory.Zero((nuint)p, -1));
                Assert.Throws<ArgumentOutOfRangeException>(() => Memory.ZeroAligned(p, -1));
            }

            // The block still holds all sevens, so every refusal came before any byte was written.
            Assert.Equal(new byte[] { 7, 7, 7, 7 }, block);
        }
    }
}
