/*
 * Wraps the Windows CNG key-storage API in ncrypt.dll so managed code can open a storage provider,
 * import a key blob into it and encrypt with the resulting key. Each native call returns a status
 * code that ThrowOnError turns into an exception when it is nonzero. Provider and key handles come
 * back as SafeHandle subclasses that free themselves through NCryptFreeObject. This means callers
 * open the provider first, import a key from it, and then pass that key handle to NCryptEncrypt.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Security;

internal static class Crypt32
{
    #region Error handling

    /// <summary>
    /// Every nonzero status throws, and the exception message is only the code's decimal value.
    /// </summary>
    public static void ThrowOnError(uint err)
    {
        if (err != 0)
            throw new InvalidOperationException(err.ToString());
    }

    #endregion

    #region Native Access

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(IntPtr hProvider);

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(
    SafeKeyHandle hKey,
    [MarshalAs(UnmanagedType.LPArray)] byte[] pbInput,
    int cbInput,
    IntPtr pPaddingInfo,
    [MarshalAs(UnmanagedType.LPArray)]
        byte[] pbOutput,
    int cbOutput,
    out int pcbResult,
    int dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
    SafeProviderHandle hProvider,
    IntPtr hImportKey,
    string pszBlobType,
    IntPtr pParameterList,
    out SafeKeyHandle phKey,
    [MarshalAs(UnmanagedType.LPArray)] byte[] pbData,
    int cbData,
    uint dwFlags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
    out SafeProviderHandle hProvider,
    string pszProviderName,
    uint dwFlags);

    #endregion

    #region SafeHandle wrappers

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle()
            : base(true)
        {
        }
        /// <summary>
        /// Only a zero handle counts as invalid, so a handle value of minus one would still be
        /// passed to NCryptFreeObject.
        /// </summary>
        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }
        protected override bool ReleaseHandle()
        {
            // Release succeeds only when NCryptFreeObject returns a zero status.
            return NCryptFreeObject(handle) == 0;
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
            get { return handle == IntPtr.Zero; }
        }
        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(handle) == 0;
        }
    }

    #endregion

    #region Strcutures

    public struct BCRYPT_KEY_BLOB_HEADER
    {
        public uint dwMagic;

        public int cbKey;
        public int cbKeyX;
        public int cbKeyY;

        public int cbPublicExp;
        public int cbModulus;
    };

    #endregion
}
