/*
 * Declares P/Invoke bindings to the Windows CNG key storage functions in ncrypt.dll, used to open
 * a storage provider, import a key and encrypt with it. It also defines handle wrappers that free
 * those objects. A caller opens a provider handle and passes it to NCryptImportKey to get a key
 * handle. It then hands that key to NCryptEncrypt, checking each returned status with
 * ThrowIfFailed. Both handle classes release through NCryptFreeObject when disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptNative
{
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint NCryptFreeObject(nint handle);

    /// <summary>
    /// The byte arrays are marshaled as pointers to their first element, inputSize and outputSize
    /// give the counts the native side uses, and resultSize receives the byte count it reports.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint NCryptEncrypt(
        NCryptNative.SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] input,
        int inputSize,
        nint paddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] output,
        int outputSize,
        out int resultSize,
        int flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        NCryptNative.SafeProviderHandle provider,
        nint importKey,
        string blobType,
        nint parameterList,
        out NCryptNative.SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray)] byte[] data,
        int dataSize,
        uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        out NCryptNative.SafeProviderHandle provider,
        string providerName,
        uint flags);

    /// <summary>
    /// Any non-zero status becomes an InvalidOperationException whose message is the status in
    /// decimal, so callers see a number rather than a named error; zero returns silently.
    /// </summary>
    public static void ThrowIfFailed(uint status)
    {
        if (status != 0)
            throw new
                InvalidOperationException(
                    status.ToString());
    }

    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle() : base(true) { }

        /// <summary>
        /// Only zero counts as invalid here, so a handle value of -1 is still passed to
        /// NCryptFreeObject when released.
        /// </summary>
        public override bool IsInvalid => handle == nint.Zero;

        /// <summary>
        /// Reports success to the runtime only when NCryptFreeObject returns status zero.
        /// </summary>
        protected override bool ReleaseHandle() =>
            NCryptNative.NCryptFreeObject(handle) == 0;
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle() : base(true) { }

        public override bool IsInvalid => handle == nint.Zero;

        protected override bool ReleaseHandle() =>
            NCryptNative.NCryptFreeObject(handle) == 0;
    }

    public struct KeyBlobHeader
    {
        public uint Version;
        public int Size;
        public int Kind;
        public int Flags;
        public int Count;
        public int Reserved;
    }
}
