/*
 * Declares bindings to the Windows CNG key storage library for opening a storage provider,
 * importing a key blob under it and encrypting with the imported key. The provider handle returned
 * by NCryptOpenStorageProvider is passed to NCryptImportKey, whose key handle is then passed to
 * NCryptEncrypt. Each handle frees its native object through NCryptFreeObject when released.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native bindings for Windows CNG key storage (NCrypt) operations.
/// </summary>
internal static class NCryptInterop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EncryptionHeader
    {
        public uint Version;
        public int KeyLength;
        public int BlockSize;
        public int PaddingMode;
        public int ChainingMode; 
        public int DataLength; 
    }

    [System.Security.SecurityCritical]
    public sealed class SafeProviderHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes the wrapper own the native object, so releasing the wrapper calls
        /// ReleaseHandle.
        /// </summary>
        public SafeProviderHandle() : base(true) { }
        /// <summary>
        /// Only zero counts as invalid here, so a handle value of -1 is still released.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;
        /// <summary>
        /// Release succeeds only when NCryptFreeObject returns status zero.
        /// </summary>
        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    [System.Security.SecurityCritical]
    public sealed class SafeKeyHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle() : base(true) { }
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    public static void ThrowIfError(uint status)
    {
        // The message holds the status as a decimal number.
        if(status != 0) throw new InvalidOperationException(status.ToString());
    }


    [DllImport("ncrypt.dll", CallingConvention = CallingConvention.Winapi)]
    public static extern uint NCryptFreeObject(IntPtr hObject);

    [DllImport("ncrypt.dll", CallingConvention = CallingConvention.Winapi)]
    public static extern uint NCryptEncrypt(
        SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength,
        out int resultLength, int flags);

    /// <summary>
    /// CharSet.Unicode marshals blobType as a UTF-16 string.
    /// </summary>
    [DllImport("ncrypt.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        SafeProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, 
        out SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, uint flags);

    [DllImport("ncrypt.dll", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out SafeProviderHandle provider, string providerName, uint flags);
}
