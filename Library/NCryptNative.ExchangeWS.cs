/*
 * Declares P/Invoke entry points into ncrypt.dll for opening a key storage provider, importing a
 * key blob and encrypting with the imported key. It also declares safe-handle wrappers that free
 * those native objects through NCryptFreeObject when the runtime releases them. The expected order
 * is: open a provider, import a key into a SafeKeyHandle from that provider, then call
 * NCryptEncrypt. Each call returns a status code, and ThrowOnError turns a nonzero code into an
 * exception.
 */
using System;

using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

static internal class NCryptNative
{
    [DllImport("ncrypt.dll", SetLastError = false)]
    public static extern uint NCryptFreeObject(
        IntPtr hObject);

	
	[DllImport("ncrypt.dll", SetLastError = false)]
	public static extern uint NCryptEncrypt(
		SafeKeyHandle hKey,
		[MarshalAs(UnmanagedType.LPArray)] byte[] pbInput,
		int cbInput,
		IntPtr pPaddingInfo,
		[MarshalAs(UnmanagedType.LPArray)] byte[] pbOutput,
		int cbOutput,
		out int pcbResult,
		int dwFlags);

	/// <summary>
	/// SetLastError is false on these imports, so failures surface only through the returned
	/// status, which callers check with ThrowOnError.
	/// </summary>
	[DllImport("ncrypt.dll", SetLastError = false)]
    public static extern uint NCryptImportKey(
        SafeProviderHandle hProvider,
        IntPtr hImportKey,
        [MarshalAs(UnmanagedType.LPWStr)]String pszBlobType,
        IntPtr pParameterList,
        out SafeKeyHandle phKey,
        [MarshalAs(UnmanagedType.LPArray)]
        Byte[] pbData,
        int cbData,
        uint dwFlags);

    [DllImport("ncrypt.dll", SetLastError = false)]
    public static extern uint NCryptOpenStorageProvider(
        out SafeProviderHandle phProvider,
        [MarshalAs(UnmanagedType.LPWStr)]String pszProviderName,
        uint dwFlags);
	
	/// <summary>
	/// Any nonzero status counts as failure, and the exception message holds only the numeric code
	/// in decimal.
	/// </summary>
	static public void ThrowOnError(uint code)
    {
        if (0 != code)
        {
            throw new System.InvalidOperationException($"{code}");
        }
    }

    [SecurityCritical]
    sealed public class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeProviderHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Narrows the base rule so that only a zero handle counts as invalid; a handle of minus
        /// one would still be passed to NCryptFreeObject on release.
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                return handle == IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reports success only when NCryptFreeObject returns zero, and a false return lets the
        /// runtime signal that the release failed.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return (NCryptNative.NCryptFreeObject(handle) == 0);
        }
    }
    
    [SecurityCritical]
    sealed public class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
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

        /// <summary>
        /// Same release rule as the provider handle: the key object is freed through
        /// NCryptFreeObject, and success means a zero status.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return (NCryptNative.NCryptFreeObject(handle) == 0);
        }
    }
	public struct CryptKeyInfo
	{
		public uint flags;
		public int size;
		public int offset;
		public int length;
		public int reserved;
		public int count;
	}
}
