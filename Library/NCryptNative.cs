using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;
#pragma warning disable CA2101 // Specify marshaling for P/Invoke string arguments

/// <summary>
/// P/Invoke bindings to the Windows CNG key storage functions in ncrypt.dll; each returns 0 on
/// success.
/// </summary>
internal static class NCryptNative
{
    #region Native Methods

    /// <summary>
    /// Description for NCryptOpenStorageProvider.
    /// <see href="https://learn.microsoft.com/en-us/windows/win32/api/ncrypt/nf-ncrypt-ncryptopenstorageprovider">Learn more about this API from learn.microsoft.com</see>.
    /// </summary>
    [DllImport(DLL_NAME_STR, CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(
        out NCryptProviderHandle phProvider,
        string? pszProviderName,
        uint dwFlags);

    /// <summary>
    /// Description for NCryptImportKey.
    /// <see href="https://learn.microsoft.com/en-us/windows/win32/api/ncrypt/nf-ncrypt-ncryptimportkey">Learn more about this API from learn.microsoft.com</see>.
    /// </summary>
    [DllImport(DLL_NAME_STR, CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(
        NCryptProviderHandle hProvider,
        nint hImportKey,
        string pszBlobType,
        nint pParameterList,
        out NCryptKeyHandle phKey,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbData,
        int cbData,
        uint dwFlags);

    /// <summary>
    /// Description for NCryptEncrypt.
    /// <see href="https://learn.microsoft.com/en-us/windows/win32/api/ncrypt/nf-ncrypt-ncryptencrypt">Learn more about this API from learn.microsoft.com</see>.
    /// </summary>
    [DllImport(DLL_NAME_STR)]
    public static extern uint NCryptEncrypt(
        NCryptKeyHandle hKey,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbInput,
        int cbInput,
        nint pPaddingInfo,
        [MarshalAs(UnmanagedType.LPArray)] byte[] pbOutput,
        int cbOutput,
        out int pcbResult,
        int dwFlags);

    /// <summary>
    /// Description for NCryptFreeObject.
    /// <see href="https://learn.microsoft.com/en-us/windows/win32/api/ncrypt/nf-ncrypt-ncryptfreeobject">Learn more about this API from learn.microsoft.com</see>.
    /// </summary>
    [DllImport(DLL_NAME_STR)]
    public static extern uint NCryptFreeObject(
        nint hObject);

    #endregion

    #region Constants

    /// <summary>
    /// Name of the DLL file that this class uses for PInvoke.
    /// </summary>
    private const string DLL_NAME_STR = "ncrypt.dll";
    private const uint ERROR_SUCCESS_CODE = 0;
    #endregion

    #region Native Structures

    public struct KeyNativeParams
    {
        public uint Flags;
        public int Offset;
        public int Length;
        public int Count;
        public int Value;
        public int Position;
    }

    #endregion

    #region Handles

    [SecurityCritical]
    public sealed class NCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCryptKeyHandle() : base(true)
        {
        }

        /// <summary>
        /// Unlike the base class, only zero counts as invalid, so a handle of -1 would still be
        /// released.
        /// </summary>
        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        /// <summary>
        /// The handle is freed through NCryptFreeObject; a nonzero status reports failure to the
        /// SafeHandle runtime.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(handle) == ERROR_SUCCESS_CODE;
        }
    }

    [SecurityCritical]
    public sealed class NCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public NCryptProviderHandle() : base(true)
        {
        }

        public override bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(handle) == ERROR_SUCCESS_CODE;
        }
    }

    #endregion

    #region Helper Functions

    /// <summary>
    /// Throws an exception when the native result code is non-zero.
    /// </summary>
    /// <param name="result">Result code returned by the native call.</param>
    public static void ThrowOnNativeError(uint result)
    {
        uint retVal = result;
        if (retVal != ERROR_SUCCESS_CODE)
        {
            throw new InvalidOperationException(retVal.ToString());
        }
    }


    #endregion
}
