using System;
using System.Runtime.CompilerServices;
using System.Security;

namespace Mnemosyne
{
    /// <summary>
    /// The pointer and unsigned-length forms that every other overload of Memory ends in. The
    /// aligned forms expect both addresses aligned to the platform's word; the others accept any
    /// address.
    /// </summary>
    public static partial class Memory
    {
        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void CopyAligned(void* dest, void* source, uint length)
        {
            Unsafe.CopyBlock(dest, source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Copy(void* dest, void* source, uint length)
        {
            Unsafe.CopyBlockUnaligned(dest, source, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void SetAligned(void* dest, byte value, uint length)
        {
            Unsafe.InitBlock(dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Set(void* dest, byte value, uint length)
        {
            Unsafe.InitBlockUnaligned(dest, value, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void ZeroAligned(void* dest, uint length)
        {
            Unsafe.InitBlock(dest, 0, length);
        }

        [SecurityCritical]
        [CLSCompliant(false)]
        public unsafe static void Zero(void* dest, uint length)
        {
            Unsafe.InitBlockUnaligned(dest, 0, length);
        }
    }
}
