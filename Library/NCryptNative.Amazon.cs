/*
 * Declares the Windows CNG key-storage calls in ncrypt.dll and the handle types that free what
 * those calls return. NCryptOpenStorageProvider yields a SafeProviderHandle, NCryptImportKey takes
 * it and yields a SafeKeyHandle, and NCryptEncrypt uses that key. Each handle type frees its
 * handle through NCryptFreeObject. The calls return status codes, and ThrowOnError turns any
 * nonzero code into an exception.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security;

internal static class NCryptNative
{

    #region Exported Functions

    /// <summary>
    /// Takes a raw IntPtr rather than a safe handle so ReleaseHandle can pass its own handle field
    /// while that handle is being released.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    public static extern UInt32 NCryptFreeObject(IntPtr hObject);

    /// <summary>
    /// The LPArray arrays reach native code only as pointers, so cbInput and cbOutput must match
    /// the array lengths. pcbResult receives the number of bytes produced.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern UInt32 NCryptEncrypt(
            SafeKeyHandle hKey,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pbInput,
            Int32 cbInput,
            IntPtr pPadding,
            [MarshalAs(UnmanagedType.LPArray)] byte[] pbOutput,
            Int32 cbOutput,
            out Int32 pcbResult,
            Int32 dwFlags);

    /// <summary>
    /// CharSet.Unicode marshals pszBlobType as UTF-16 for the wide-character entry point. The out
    /// phKey is wrapped directly in a SafeKeyHandle, so the imported key is freed when that handle
    /// is disposed or finalized.
    /// </summary>
    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern UInt32 NCryptImportKey(
                            SafeProviderHandle hProvider,
                            IntPtr hImportKey,
                            String pszBlobType,
                            IntPtr pParameterList,
                            out SafeKeyHandle phKey,
                            [MarshalAs(UnmanagedType.LPArray)] byte[] pbData,
                            Int32 cbData,
                            UInt32 dwFlags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern UInt32 NCryptOpenStorageProvider(
                                out SafeProviderHandle phProvider,
                                String pszProviderName,
                                uint dwFlags);

    #endregion // Exported Functions

    /// <summary>
    /// The exception message is the status in decimal. For example, a status of 5 gives the message
    /// "5"; a status of 0 returns without throwing.
    /// </summary>
    public static void ThrowOnError(uint status)
    {
        if (status != 0)  // non-zero indicates an error
        {
            throw new InvalidOperationException(status.ToString());
        }
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true to the base constructor marks the handle as owned, so ReleaseHandle runs
        /// when the handle is disposed or finalized.
        /// </summary>
        public SafeKeyHandle()
            : base(true)
        {
        }
        /// <summary>
        /// Overrides the base rule so only zero counts as invalid; a value of -1 would be treated
        /// as a live handle.
        /// </summary>
        public override bool IsInvalid
        {
            get { return (handle == IntPtr.Zero); }
        }

        /// <summary>
        /// Release succeeds only when NCryptFreeObject returns status 0.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return (NCryptFreeObject(handle) == 0);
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
            get { return (handle == IntPtr.Zero); }
        }

        protected override bool ReleaseHandle()
        {
            return (NCryptFreeObject(handle) == 0);
        }
    }

    /// <summary>
    /// C# structs default to sequential layout, so the field order here is the memory order when
    /// the struct is marshalled.
    /// </summary>
    public struct NativeBufferInfo
    {
        public UInt32 Version;
        public Int32 Count;
        public Int32 Size;
        public Int32 Flags;
        public Int32 Reserved;
        public Int32 Length;
    }
}
