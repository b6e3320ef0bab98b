/*
 * Wraps Windows CNG key-storage calls from ncrypt.dll to open a storage provider, import a key
 * blob into it, encrypt with the imported key, and free native objects. Each native call returns a
 * status code, and ThrowIfFailed turns a nonzero code into an exception. A provider handle from
 * OpenStorageProvider must exist before ImportKey can produce a key handle. Both handle classes
 * free their handle through NCryptFreeObject when released.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptInterop {
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern uint FreeObject(IntPtr handle);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern uint Encrypt(NCryptInterop.KeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern uint ImportKey(NCryptInterop.Count provider, IntPtr importKey, string blobType, IntPtr parameterList, out NCryptInterop.KeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, uint flags);
    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern uint OpenStorageProvider(out NCryptInterop.Count provider, string providerName, uint flags);
    /// <summary>
    /// Zero means success; any other status throws, with the status as a decimal number in the
    /// message.
    /// </summary>
    public static void ThrowIfFailed(uint v) {
        if (v != 0u) {
            uint @as = v;
            throw new InvalidOperationException(@as.ToString());
        }
    }
    [SecurityCritical]
    public sealed class KeyHandle : SafeHandleZeroOrMinusOneIsInvalid {
        public KeyHandle() : base(true) {
        }
        /// <summary>
        /// Only zero counts as invalid here, while the base class also rejects minus one.
        /// </summary>
        public override bool IsInvalid {
            get {
                return handle == IntPtr.Zero;
            }
        }
        /// <summary>
        /// Release counts as successful only when NCryptFreeObject returns a zero status.
        /// </summary>
        protected override bool ReleaseHandle() {
            return NCryptInterop.FreeObject(handle) == 0u;
        }
    }
    [SecurityCritical]
    public sealed class Count : SafeHandleZeroOrMinusOneIsInvalid {
        public Count() : base(true) {
        }
        public override bool IsInvalid {
            get {
                return handle == IntPtr.Zero;
            }
        }
        protected override bool ReleaseHandle() {
            return NCryptInterop.FreeObject(handle) == 0u;
        }
    }
    public struct KeyHeader {
        public uint Version;
        public int Size;
        public int Magic;
        public int KeyLength;
        public int DataLength;
        public int Reserved;
    }
}
