/*
 * Declares P/Invoke entry points into ncrypt.dll, the Windows CNG key storage library, along with
 * the handle and struct types they use. The signatures chain together: NCryptOpenStorageProvider
 * yields a SafeProviderHandle, NCryptImportKey takes it and yields a SafeKeyHandle, and
 * NCryptEncrypt works on that key handle. Each call returns a raw status code, which CheckStatus
 * turns into an exception. Both handle types release their native object through NCryptFreeObject
 * when disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptNative
{  

    #region NCRYPT Error Codes
    // Success
    const uint ERROR_SUCCESS = 0;

    #endregion

    #region Native Wrappers

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    static public extern uint NCryptFreeObject(IntPtr hObject);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    static public extern uint NCryptOpenStorageProvider([Out] out SafeProviderHandle phProvider,
                                                        string pszProviderName,
                                                        uint dwFlags);

    /// <summary>
    /// SizeParamIndex tells the marshaler which argument holds each array's length: cbInput (index
    /// 2) for pbInput and cbOutput (index 5) for pbOutput. pcbResult receives the byte count CNG
    /// reports. paddingInfo is a raw pointer, so callers can pass IntPtr.Zero.
    /// </summary>
    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    static public extern uint NCryptEncrypt(SafeKeyHandle hKey,
                                            [MarshalAs(UnmanagedType.LPArray,
                                             ArraySubType = UnmanagedType.I1,
                                             SizeParamIndex = 2)]Byte[] pbInput,
                                            int cbInput,
                                            IntPtr paddingInfo,
                                            [MarshalAs(UnmanagedType.LPArray,
                                             ArraySubType = UnmanagedType.I1,
                                             SizeParamIndex = 5)]Byte[] pbOutput,
                                            int cbOutput,
                                            out int pcbResult,
                                            int dwFlags);

    /// <summary>
    /// hImportKey and pParameterList are raw pointers. The length of pbData is taken from cbData
    /// (index 6). The resulting key comes back as a SafeKeyHandle, so it is freed when that handle
    /// is released.
    /// </summary>
    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    static public extern uint NCryptImportKey(SafeProviderHandle hProvider,
                                              IntPtr hImportKey,
                                              String pszBlobType,
                                              IntPtr pParameterList,
                                              [Out]out SafeKeyHandle hKey,
                                              [MarshalAs(UnmanagedType.LPArray,
                                               ArraySubType = UnmanagedType.I1,
                                               SizeParamIndex = 6)]Byte[] pbData,
                                              int cbData,
                                              uint dwFlags);
    #endregion

    /// <summary>
    /// Any nonzero status throws, with the code printed as an unsigned decimal; for example,
    /// 0x80000005 becomes the message "2147483653".
    /// </summary>
    static public void CheckStatus(uint errorCode)
    {
        if (errorCode != ERROR_SUCCESS)
        {
            uint err = errorCode;
            throw new InvalidOperationException(err.ToString());
        }
    }


    #region NCrypt Handles
    [SecurityCritical]
    public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true marks the handle as owning the native object, so the runtime calls
        /// ReleaseHandle.
        /// </summary>
        public SafeProviderHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Only zero counts as invalid here, so a handle value of -1 is treated as live and gets
        /// released.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// The release is reported as successful only when NCryptFreeObject returns zero.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return NCryptNative.NCryptFreeObject(handle) == 0;
        }
    }

    [SecurityCritical]
    public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeKeyHandle()
            : base(true)
        {
        }

        public override bool IsInvalid
        {
            get
            {
                return handle == IntPtr.Zero;
            }
        }

        protected override bool ReleaseHandle()
        {
            return NCryptNative.NCryptFreeObject(handle) == 0;
        }
    }
    #endregion

    #region Definitions
    /// <summary>
    /// Sequential layout keeps the six 4-byte fields in declared order, 24 bytes in all. None of
    /// the fields is a string, so CharSet has no effect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NativeKeyData
    {
        public uint Version;
        public int Flags;
        public int Length;
        public int Offset;
        public int Reserved;
        public int Size;
    }
    #endregion

}
