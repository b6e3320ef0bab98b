/*
 * Declares the Windows CNG key storage functions from ncrypt.dll, together with safe handle types
 * that free their native objects. A provider handle from NCryptOpenStorageProvider is passed to
 * NCryptImportKey, and the key handle that call returns is what NCryptEncrypt takes. Each call
 * returns a status code, which ThrowIfError turns into an exception when it is not zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal static class NCryptNative
{
    #region PInvoke Types and defines
    /// <summary>
    /// Wraps a storage provider handle. Passing true to the base constructor makes the runtime call
    /// ReleaseHandle, which frees the handle with NCryptFreeObject and reports success only for
    /// status zero.
    /// </summary>
    [SecurityCritical]
    public sealed class NCryptProviderHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCryptProviderHandle() : base(true)
        { }

        /// <summary>
        /// Only zero counts as invalid here, so a handle value of -1 is treated as valid and would
        /// be released.
        /// </summary>
        public override bool IsInvalid
        {
            get { return this.handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(this.handle) == 0;
        }
    }
    /// <summary>
    /// Has the same release rules as the provider handle and receives the key produced by
    /// NCryptImportKey.
    /// </summary>
    [SecurityCritical]
    public sealed class NCryptKeyHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCryptKeyHandle() : base(true)
        {
        }

        public override bool IsInvalid
        {
            get { return this.handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(this.handle) == 0;
        }
    }

    public struct KeyBlobHeader
    {
        public UInt32 Version;
        public int Length;
        public int Offset;
        public int Reserved;
        public int Size;
        public int Count;
    }
    #endregion

    #region PInvoke methods

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(IntPtr hObject);

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(
        NCryptKeyHandle hKey,
        [MarshalAs(UnmanagedType.LPArray)]
        byte[] pbInput,
        int cbInput,
        IntPtr pPaddingInfo,
        [MarshalAs(UnmanagedType.LPArray)]
        byte[] pbOutput,
        int cbOutput,
        out int pcbResult,
        int dwFlags);


    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        NCryptProviderHandle hProvider,
        IntPtr hImportKey,
        string pszBlobType,
        IntPtr pParameterList,
        out NCryptKeyHandle phKey,
        [MarshalAs(UnmanagedType.LPArray)]
        byte[] pbData,
        int cbData,
        uint dwFlags);


    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        out NCryptProviderHandle phDeviceKey,
        string pszProviderName,
        uint dwFlags);

    #endregion

    #region Public Methods
    /// <summary>
    /// Zero means success. Any other status throws with only the number as its message, so status 5
    /// gives the message "5".
    /// </summary>
    public static void ThrowIfError(uint status)
    {
        if (status != 0)
            throw new System.InvalidOperationException(status.ToString());
    }
    #endregion
}
