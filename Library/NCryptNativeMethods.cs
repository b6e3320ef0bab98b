/*
 * Calls Windows CNG key storage functions in ncrypt.dll to open a storage provider, import a key
 * blob into it, encrypt with the resulting key, and free native objects. Each function returns a
 * status code where zero means success, and ThrowIfError turns any nonzero code into an
 * InvalidOperationException. Both safe handle classes release their handle through
 * NCryptFreeObject, so provider and key handles are freed when they are disposed or finalized. A
 * provider handle has to exist before a key can be imported into it, and the key handle is then
 * passed to the encrypt call.
 */
using System;
using System.Runtime.InteropServices;

internal static class NCryptNativeMethods
{
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint NCryptFreeObject(IntPtr handle);

    /// <summary>
    /// outputSize bounds the caller's output array, and resultSize receives the byte count that the
    /// call reports.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint NCryptEncrypt(
    NCryptNativeMethods.SafeKeyHandle key,
    [MarshalAs(UnmanagedType.LPArray)] byte[] input,
    int inputSize,
    IntPtr paddingInfo,
    [MarshalAs(UnmanagedType.LPArray)] byte[] output,
    int outputSize,
    out int resultSize,
    int flags);

    /// <summary>
    /// blobType is marshalled as a Unicode string because CharSet is Unicode; importKey and
    /// parameterList are passed as raw pointers.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        NCryptNativeMethods.SafeProviderHandle provider,
        IntPtr importKey,
        string blobType,
        IntPtr parameterList,
        out NCryptNativeMethods.SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] data,
        int dataSize,
        uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        out NCryptNativeMethods.SafeProviderHandle provider,
        string providerName,
        uint flags);

    public static void ThrowIfError(uint status)
    {
        if (status != 0)
        {
            uint code = status;
            // The message is the status formatted in decimal, so a status of 5 throws with the
            // message "5".
            throw new InvalidOperationException(code.ToString());
        }
    }

    [System.Security.SecurityCritical]
    public sealed class SafeKeyHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle()
        : base(ownsHandle: true)
        {
        }

        /// <summary>
        /// Overrides the base check so that only zero counts as invalid; a handle of -1 is treated
        /// as valid and goes through ReleaseHandle.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            // Release reports success only when NCryptFreeObject returns zero.
            return NCryptNativeMethods.NCryptFreeObject(handle) == 0;
        }
    }

    [System.Security.SecurityCritical]
    public sealed class SafeProviderHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle()
        : base(ownsHandle: true)
        {
        }

        /// <summary>
        /// As in the key handle, only zero is invalid here, so -1 still reaches ReleaseHandle.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return NCryptNativeMethods.NCryptFreeObject(handle) == 0;
        }
    }

    /// <summary>
    /// A C# struct is laid out sequentially by default, so these six fields stay in declaration
    /// order in memory.
    /// </summary>
    public struct KeyBlobHeader
    {
        public uint Version;

        public int Length;

        public int Offset;

        public int Size;

        public int Count;

        public int Reserved;
    }
}
