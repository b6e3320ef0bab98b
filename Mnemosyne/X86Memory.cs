/*
 * Declares an internal static class with a flag field and a P/Invoke binding to the C runtime
 * memcpy in msvcrt.dll, called with the cdecl convention.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Mnemosyne
{
    static class X86Memory
    {
        static readonly bool CanUseMemCpy;



        [DllImport(
            "msvcrt.dll",
            EntryPoint = "memcpy",
            CallingConvention = CallingConvention.Cdecl,
            ExactSpelling = true
            )]
        [SuppressUnmanagedCodeSecurity]
        unsafe static extern void* memcpy(
            void* dest,
            void* src,
            nuint count
            );


    }
}
