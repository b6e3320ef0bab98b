/*
 * Exposes byte-level copy, fill and zero operations on raw memory through overloads that take the
 * address as void*, nint or nuint and the length as int or uint. The nint and nuint overloads only
 * cast the address to void* and forward with the same length type, so every call ends at a void*
 * overload. The void* overloads taking int reject negative lengths and then forward as uint. Each
 * operation therefore validates lengths in one place, however the address was passed, and each
 * Aligned variant stays a separate path from its plain counterpart at every layer.
 */
using System;
using System.Security;

namespace Mnemosyne
{
    public static partial class Memory
    {
        /// <summary>
        /// Both fields are static readonly, so only a field initializer or static constructor of
        /// this partial class can assign them; the members here neither read nor write them.
        /// </summary>
        static readonly bool X86Net;
        static readonly nuint AlignmentMask;

        /// <summary>
        /// CLSCompliant(false) is needed because void* parameters are not CLS-compliant; the uint
        /// and nuint overloads carry it for their unsigned types, while the nint overloads taking
        /// int do not need it.
        /// </summary>
        [CLSCompliant(false)]
        [SecurityCritical]
        public unsafe static void CopyAligned(
            void* dest, 
            void* source, 
            int length)
        {
            // The check must come before the cast: a length of -1 cast to uint becomes 4294967295,
            // which the uint overload would take as a request for about 4 GiB. A length of 0
            // passes and forwards as 0.
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");

            // Hands off to the void* uint overload; the Copy pair below follows the same
            // check-then-cast path.
            CopyAligned(dest, source, (uint)length);
        }

        [CLSCompliant(false)]
        [SecurityCritical]
        public unsafe static void Copy(
            void* dest, 
            void* source, 
            int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");

            Copy(dest, source, (uint)length);
        }

        /// <summary>
        /// Casts the address to void* and calls the void* int overload, so a negative length from
        /// this entry point is rejected there rather than here.
        /// </summary>
        [SecurityCritical]
        public unsafe static void CopyAligned(nint dest, nint source, int length)
        {
            CopyAligned((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        public unsafe static void Copy(nint dest, nint source, int length)
        {
            Copy((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        public unsafe static void SetAligned(nint dest, byte value, int length)
        {
            SetAligned((void*)dest, value, length);
        }

        [SecurityCritical]
        public unsafe static void Set(nint dest, byte value, int length)
        {
            Set((void*)dest, value, length);
        }

        [SecurityCritical]
        public unsafe static void ZeroAligned(nint dest, int length)
        {
            ZeroAligned((void*)dest, length);
        }

        [SecurityCritical]
        public unsafe static void Zero(nint dest, int length)
        {
            Zero((void*)dest, length);
        }

        /// <summary>
        /// A uint length cannot be negative, so this and the other uint wrappers skip the int
        /// overloads and call the void* uint overload directly.
        /// </summary>
        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void CopyAligned(nint dest, nint source, uint length)
        {
            CopyAligned((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Copy(nint dest, nint source, uint length)
        {
            Copy((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void SetAligned(nint dest, byte value, uint length)
        {
            SetAligned((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Set(nint dest, byte value, uint length)
        {
            Set((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void ZeroAligned(nint dest, uint length)
        {
            ZeroAligned((void*)dest, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Zero(nint dest, uint length)
        {
            Zero((void*)dest, length);
        }

        /// <summary>
        /// The nuint wrappers mirror the nint ones and differ only in the address type.
        /// </summary>
        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void CopyAligned(nuint dest, nuint source, int length)
        {
            CopyAligned((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Copy(nuint dest, nuint source, int length)
        {
            Copy((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void SetAligned(nuint dest, byte value, int length)
        {
            SetAligned((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Set(nuint dest, byte value, int length)
        {
            Set((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void ZeroAligned(nuint dest, int length)
        {
            ZeroAligned((void*)dest, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Zero(nuint dest, int length)
        {
            Zero((void*)dest, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void CopyAligned(nuint dest, nuint source, uint length)
        {
            CopyAligned((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Copy(nuint dest, nuint source, uint length)
        {
            Copy((void*)dest, (void*)source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void SetAligned(nuint dest, byte value, uint length)
        {
            SetAligned((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Set(nuint dest, byte value, uint length)
        {
            Set((void*)dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void ZeroAligned(nuint dest, uint length)
        {
            ZeroAligned((void*)dest, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Zero(nuint dest, uint length)
        {
            Zero((void*)dest, length);
        }

        /// <summary>
        /// Like the int-length copy overloads, this throws ArgumentOutOfRangeException naming
        /// length for a negative value and otherwise forwards the same value as uint.
        /// </summary>
        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void SetAligned(void* dest, byte value, int length)
        {
            if (length<0)
                throw new ArgumentOutOfRangeException("length");

            SetAligned(dest, value, (uint)length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Set(void* dest, byte value, int length)
        {
            if (length<0)
                throw new ArgumentOutOfRangeException("length");

            Set(dest, value, (uint)length);
        }

        /// <summary>
        /// Every int-length zeroing wrapper above ends here or at Zero below, so these two checks
        /// guard all of them.
        /// </summary>
        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void ZeroAligned(void* dest, int length)
        {
            if (length<0)
                throw new ArgumentOutOfRangeException("length");

            ZeroAligned(dest, (uint)length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Zero(void* dest, int length)
        {
            if (length<0)
                throw new ArgumentOutOfRangeException("length");

            Zero(dest, (uint)length);
        }
    }
}
