/*
 * P/Invoke bindings to ncrypt.dll. A caller opens a storage provider, imports a key blob through
 * that provider, and encrypts with the resulting key. Provider and key handles come back as safe
 * handle types that call NCryptFreeObject when released. ThrowIfError turns the numeric status
 * returned by each call into an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCrypt
{
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint NCryptFreeObject(IntPtr handle);

    /// <summary>
    /// The byte counts are passed separately from the arrays, so they must not exceed the array
    /// lengths; resultSize receives the number of bytes produced.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint NCryptEncrypt(NCrypt.SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputSize, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputSize, out int resultSize, int flags);

    /// <summary>
    /// The blob type string is marshalled as UTF-16, and the imported key is returned already
    /// wrapped in a SafeKeyHandle.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(NCrypt.SafeProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, out NCrypt.SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out NCrypt.SafeProviderHandle provider, string providerName, uint flags);

    /// <summary>
    /// Zero means success; any other status is thrown with its decimal value as the message, so
    /// status 5 gives "5".
    /// </summary>
    public static void ThrowIfError(uint status)
    {
        if (status == 0U)
        {
            return;
        }

        throw new InvalidOperationException(status.ToString());
    }

    public struct KeyBlobHeader
    {
        public uint Size;

        public int Magic;

        public int Length;

        public int Offset;

        public int Capacity;

        public int Reserved;
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true marks the handle as owned, so ReleaseHandle runs on dispose or
        /// finalization.
        /// </summary>
        public SafeKeyHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Only zero counts as invalid here, so a handle of -1 is treated as live and released.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            // A nonzero status from NCryptFreeObject is reported to the runtime as a failed
            // release.
            return NCrypt.NCryptFreeObject(this.handle) == 0U;
        }
    }

    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle()
            : base(true)
        {
        }

        public override bool IsInvalid
        {
            get
            {
                return this.handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            // This matches the key handle's release logic.
            return NCrypt.NCryptFreeObject(this.handle) == 0U;
        }
    }
}
