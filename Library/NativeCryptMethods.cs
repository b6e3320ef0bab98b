/*
 * Declares ncrypt.dll entry points for opening a key storage provider, importing a key blob and
 * encrypting with the resulting key. Native status codes are checked by ThrowOnError, where any
 * nonzero value is a failure. Provider and key handles are wrapped in SafeHandle subclasses that
 * release the native object through NCryptFreeObject.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NativeCryptMethods
{
    #region P Invoke declarations
    /// <summary>
    /// cbOutput gives the size of pbOutput, and pcbResult receives the number of bytes written;
    /// padding info is passed as a raw pointer that the caller must prepare.
    /// </summary>
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(
      SafeNCryptKeyHandle hKey, [MarshalAsAttribute(UnmanagedType.LPArray)] byte[] pbInput,
      int cbInput, IntPtr pPaddingInfo, [MarshalAsAttribute(UnmanagedType.LPArray)] byte[] pbOutput,
      int cbOutput, out int pcbResult, int dwFlags);

    /// <summary>
    /// The new key comes back in phKey as a SafeNCryptKeyHandle, so it is freed when that handle is
    /// disposed or finalized.
    /// </summary>
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptImportKey(
      SafeNCryptProviderHandle hProvider, IntPtr hImportKey,
      [MarshalAsAttribute(UnmanagedType.LPWStr)] string pszBlobType, IntPtr pParameterList,
      out SafeNCryptKeyHandle phKey, [MarshalAsAttribute(UnmanagedType.LPArray)] byte[] pbData,
      int cbData, uint dwFlags);


    [DllImport("ncrypt.dll")]
    public static extern uint NCryptOpenStorageProvider(
      out SafeNCryptProviderHandle phProvider,
      [MarshalAsAttribute(UnmanagedType.LPWStr)] string pszProviderName, uint dwFlags);

    /// <summary>
    /// Both safe handle classes below use this to free their native object.
    /// </summary>
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(IntPtr hObject);
    #endregion

    // Throw an exception if an ncrypt method fails.
    public static void ThrowOnError(UInt32 result)
    {
        // The exception message is only the decimal form of the status code.
        if (result != 0)
        {
            UInt32 myResult = result;
            throw new InvalidOperationException(myResult.ToString());
        }
    }


    // Safe handles for ncrypt data structures.
    [SecurityCritical]
    public sealed class SafeNCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true marks the handle as owned, so ReleaseHandle runs when it is disposed or
        /// finalized.
        /// </summary>
        public SafeNCryptProviderHandle() : base(true) { }

        public override bool IsInvalid
        {
            get
            {
                // Only zero counts as invalid here, which narrows the base class rule that also
                // treats minus one as invalid.
                return handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            uint result = NCryptFreeObject(handle);
            // Release is reported as successful only when the native call returns zero.
            return result == 0;
        }
    }

    [SecurityCritical]
    public sealed class SafeNCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Ownership and release work as in SafeNCryptProviderHandle.
        /// </summary>
        public SafeNCryptKeyHandle() : base(true) { }

        public override bool IsInvalid
        {
            get
            {
                return handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            uint result = NCryptFreeObject(handle);
            return result == 0;
        }
    }

    // OAEP padding info, as defined here: https://learn.microsoft.com/windows/win32/api/ncrypt/ns-ncrypt-bcrypt_oaep_padding_info
    [StructLayout(LayoutKind.Sequential)]
    public struct NCrypt_BCRYPT_OAEP_PADDING_INFO
    {
        public UInt32 Flags;
        public int Version;
        public int cbLabel;
        public int pszAlgId;
        public int pbOutput;
        public int Checksum;
    }
}
