/*
 * Declares ncrypt.dll bindings for opening a key storage provider, importing a key blob into it,
 * encrypting with the resulting key, and freeing native objects. The provider handle from
 * NCryptOpenStorageProvider is passed to NCryptImportKey, and the key handle it returns is then
 * passed to NCryptEncrypt. Both handle types free themselves through NCryptFreeObject. Each call
 * returns a status code that callers can hand to ThrowOnError.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

internal static class CngNativeMethods
{
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(IntPtr hObject);

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(SafeKeyHandle hKey,
        [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputSize, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output,
        int outputSize, out int result, int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(SafeProviderHandle hProvider, IntPtr hImportKey, [MarshalAs(UnmanagedType.LPWStr)] string blobType,
        IntPtr parameterList, out SafeKeyHandle hKey, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize, uint flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out SafeProviderHandle hProvider, [MarshalAs(UnmanagedType.LPWStr)] string providerName, uint flags);

    /// <summary>
    /// Any nonzero status throws, with the numeric code as the message, and zero passes through as
    /// success.
    /// </summary>
    public static void ThrowOnError(uint i)
    {
        if (i != 0)
            throw new InvalidOperationException("" + i);
    }

    /// <summary>
    /// Sequential layout keeps the fields in their declared order, so the struct can line up with a
    /// native buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyBlobHeader
    {
        public uint Flags;
        public int BufferLength;
        public int BufferType;
        public int Reserved;
        public int Offset;
        public int Length;
    }

    [System.Security.SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle() : base(true)
        {
        }

        /// <summary>
        /// This override makes only zero count as invalid, so a handle of minus one would be
        /// treated as valid and freed.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>
        /// Returns false when NCryptFreeObject reports a nonzero status, which signals that the
        /// release failed.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return CngNativeMethods.NCryptFreeObject(handle) == 0;
        }
    }

    [System.Security.SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle() : base(true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return CngNativeMethods.NCryptFreeObject(handle) == 0;
        }
    }
}
