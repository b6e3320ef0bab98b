/*
 * Wraps the native ncrypt.dll functions needed to open a key storage provider, import a key into
 * it, encrypt with that key and free the resulting objects. The provider handle from
 * NCryptOpenStorageProvider is passed to NCryptImportKey, whose key handle is then passed to
 * NCryptEncrypt. Both handle classes free their native object through NCryptFreeObject when
 * disposed or finalized. Each native call returns a status that ThrowIfFailed turns into an
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class CngNativeMethods
{
    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes the handle own its native object, so ReleaseHandle runs when it is
        /// disposed or finalized.
        /// </summary>
        public SafeProviderHandle() : base(true)
        {
        }

        /// <summary>
        /// Only zero counts as invalid here, so a handle value of -1 is treated as valid despite
        /// the base class.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return base.handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// Release succeeds only when NCryptFreeObject returns a zero status.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return CngNativeMethods.NCryptFreeObject(base.handle) == 0U;
        }
    }

    public struct CipherModeInfo
    {
        public uint Size;

        public int Version;

        public int Offset;

        public int Length;

        public int Flags;

        public int Count;
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle() : base(true)
        {
        }

        public override bool IsInvalid
        {
            get
            {
                return base.handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            return CngNativeMethods.NCryptFreeObject(base.handle) == 0U;
        }
    }

    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint NCryptFreeObject(IntPtr handle);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint NCryptEncrypt(CngNativeMethods.SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(CngNativeMethods.SafeProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, out CngNativeMethods.SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out CngNativeMethods.SafeProviderHandle provider, string providerName, uint flags);

    /// <summary>
    /// Any nonzero status throws with the number as the message, so a status of 5 gives the message
    /// "5"; zero returns quietly.
    /// </summary>
    public static void ThrowIfFailed(uint v)
    {
        if (v != 0U)
        {
            uint num = v;
            throw new InvalidOperationException(num.ToString());
        }
    }
}
