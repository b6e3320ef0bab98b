using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptInterop
{
    /// <summary>
    /// Status codes come back as uint, where zero means success, and are meant to be passed to
    /// ThrowOnError.
    /// </summary>
    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptOpenStorageProvider(out SafeNCryptProviderHandle hProvider, string? pszProviderName, uint dwFlags);

    /// <summary>
    /// SizeParamIndex 6 tells the marshaller that cbData holds the length of pbData.
    /// </summary>
    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
    public static extern uint NCryptImportKey(SafeNCryptProviderHandle hProvider, nint hImportKey, string? pszBlobType, nint pParameterList,  out SafeNCryptKeyHandle phKey, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] pbData, int cbData, uint dwFlags);

    /// <summary>
    /// Passing a null output buffer with cbOutput zero makes pcbResult report the needed size, so a
    /// buffer can be sized before a second call.
    /// </summary>
    [DllImport("ncrypt.dll")]
    public static extern uint NCryptEncrypt(SafeNCryptKeyHandle hKey, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[]? pbInput, int cbInput, nint pPaddingInfo, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] byte[]? pbOutput, int cbOutput, out int pcbResult, int dwFlags);

    [DllImport("ncrypt.dll")]
    public static extern uint NCryptFreeObject(nint hObject);

    /// <summary>
    /// For example, status 0 returns normally, while any other value throws with that value's
    /// decimal text as the message.
    /// </summary>
    public static void ThrowOnError(uint status)
    {
        if (status != 0)
            throw new InvalidOperationException(status.ToString());
    }

    [SecurityCritical]
    public sealed class SafeNCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeNCryptProviderHandle() : base(true) { }

        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>
        /// This returns true only when NCryptFreeObject reports zero, so a failed free is reported
        /// to the runtime.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(handle) == 0;
        }
    }

    [SecurityCritical]
    public sealed class SafeNCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeNCryptKeyHandle() : base(true) { }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            return NCryptFreeObject(handle) == 0;
        }
    }

    /// <summary>
    /// The field order follows the header of an RSA key blob, and the size fields are byte counts
    /// of the parts that follow it.
    /// </summary>
    public struct RsaKeyBlob
    {
        public uint Magic;
        public int BitLength;
        public int PublicExponentSize;
        public int ModulusSize;
        public int Prime1Size;
        public int Prime2Size;
    }
}
