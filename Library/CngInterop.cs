/*
 * Declares Windows CNG bindings to ncrypt.dll and safe handle types that release provider and key
 * handles through NCryptFreeObject. NCryptImportKey needs the provider handle from
 * NCryptOpenStorageProvider, and NCryptEncrypt needs the key handle that import returns. Each call
 * returns a status that ThrowOnError checks.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class CngInterop
{
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(IntPtr handle);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        out SafeProviderHandle provider, 
        string providerName, 
        uint flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        SafeProviderHandle provider, 
        IntPtr importKey,             
        string blobType,
        IntPtr parameterList,                     
        out SafeKeyHandle key, 
        byte[] data, 
        int dataLength, 
        uint flags);

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(
        SafeKeyHandle key, 
        byte[] input, 
        int inputLength,
        IntPtr paddingInfo, 
        byte[] output, 
        int outputLength, 
        out int resultLength, 
        int flags);

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle() : base(true) { }
        /// <summary>
        /// Overrides the base check so only IntPtr.Zero counts as invalid.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;
        /// <summary>
        /// The release counts as successful only when NCryptFreeObject returns a zero status.
        /// </summary>
        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle() : base(true) { }
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() => NCryptFreeObject(handle) == 0;
    }

    public struct CngBufferDescriptor
    {
        public uint Size;
        public int Type;
        public int Flags;
        public int Offset;
        public int Length;
        public int Reserved;
    }

    public static void ThrowOnError(uint status)
    {
        // Any nonzero status throws, and the message is the status written as a decimal number.
        // For example, a status of 5 gives the message "5".
        if (status != 0) { uint code = status; throw new InvalidOperationException(code.ToString()); }
    }
}
