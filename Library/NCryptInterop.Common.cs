/*
 * Declares bindings into ncrypt.dll for opening a key storage provider, importing a key blob and
 * encrypting a byte buffer, plus handle wrappers that free those objects. The calls chain
 * together: the provider handle from NCryptOpenStorageProvider feeds NCryptImportKey, and the key
 * handle it yields feeds NCryptEncrypt. Each binding returns a status code, which ThrowOnError
 * turns into an exception when it is nonzero.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;
internal static class NCryptInterop {
    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", SetLastError = false)]
    public static extern uint NCryptOpenStorageProvider(out SafeProviderHandle provider, [MarshalAs(UnmanagedType.LPWStr)] string providerName, uint flags);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", SetLastError = false)]
    public static extern uint NCryptFreeObject(IntPtr handle);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", SetLastError = false, CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        SafeProviderHandle provider,
        IntPtr importKey,
        [MarshalAs(UnmanagedType.LPWStr)] string blobType,
        IntPtr parameterList,
        out SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
        byte[] data,
        int dataSize,
        uint flags
    );
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt", SetLastError = false)]
    public static extern uint NCryptEncrypt(
        SafeKeyHandle key,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
        byte[] input,
        int inputSize,
        IntPtr paddingInfo,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)]
        byte[] output,
        int outputSize,
        out int resultSize,
        int flags
    );
    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid {
        public SafeProviderHandle() : base(ownsHandle: true) {
        }
        /// <summary>
        /// This override makes only zero count as invalid, so a handle of -1 still reaches
        /// ReleaseHandle.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() {
            // Release succeeds only when NCryptFreeObject returns a zero status; returning false
            // reports the failure to the runtime.
            return NCryptFreeObject(handle) == 0;
        }
    }
    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid {
        public SafeKeyHandle() : base(ownsHandle: true) {
        }
        public override bool IsInvalid => handle == IntPtr.Zero;
        protected override bool ReleaseHandle() {
            return NCryptFreeObject(handle) == 0;
        }
    }
    public static void ThrowOnError(uint status) {
        if (status != 0) {
            uint code = status;
            // The message is the status in decimal, so a status of 5 gives the message "5".
            throw new InvalidOperationException(code.ToString());
        }
    }
    /// <summary>
    /// Sequential layout keeps the fields in their declared order when the struct is marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyBlobInfo {
        public uint Flags;
        public int Size;
        public int Offset;
        public int Capacity;
        public int Reserved;
        public int Length;
    }
}
