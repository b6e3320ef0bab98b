/*
 * Declares Windows CNG calls in ncrypt.dll that open a key storage provider, import a key blob
 * into it, encrypt with the resulting key and free these objects. Provider and key handles are
 * safe handles that free themselves through NCryptFreeObject when released. The native calls
 * return a status code, which ThrowIfFailed turns into an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptNative
{
	[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
	public static extern uint NCryptFreeObject(IntPtr hObject);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
	public static extern uint NCryptEncrypt(NCryptNative.NCryptKeyHandle hKey, [MarshalAs(UnmanagedType.LPArray)] byte[] pbInput, int cbInput, IntPtr pPaddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
	public static extern uint NCryptImportKey(NCryptNative.NCryptProviderHandle hProvider, IntPtr hImportKey, string pszBlobType, IntPtr pParameterList, out NCryptNative.NCryptKeyHandle phKey, [MarshalAs(UnmanagedType.LPArray)] byte[] pbData, int cbData, uint dwFlags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
	public static extern uint NCryptOpenStorageProvider(out NCryptNative.NCryptProviderHandle phProvider, string pszProviderName, uint dwFlags);

	/// <summary>
	/// Zero means success; any other status throws an InvalidOperationException whose message is
	/// the status number in decimal.
	/// </summary>
	public static void ThrowIfFailed(uint v)
	{
		if (v != 0)
		{
			uint num = v;
			throw new InvalidOperationException(num.ToString());
		}
	}

	[SecurityCritical]
	public sealed class NCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Only a zero handle counts as invalid here, so unlike the base class, -1 is treated as a
		/// live handle.
		/// </summary>
		public override bool IsInvalid
		{
			get
			{
				return base.handle == IntPtr.Zero;
			}
		}

		public NCryptProviderHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			// Release counts as successful only when NCryptFreeObject returns a zero status.
			return NCryptFreeObject(base.handle) == 0;
		}
	}

	[SecurityCritical]
	public sealed class NCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public override bool IsInvalid
		{
			get
			{
				return base.handle == IntPtr.Zero;
			}
		}

		public NCryptKeyHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NCryptFreeObject(base.handle) == 0;
		}
	}

	/// <summary>
	/// Field order matches the BCRYPT_RSAKEY_BLOB header, which in the CNG blob format is followed
	/// by the exponent, modulus and primes of these byte lengths.
	/// </summary>
	public struct BCryptRsaKeyBlob
	{
		public uint Magic;

		public int BitLength;

		public int PublicExponentLength;

		public int ModulusLength;

		public int Prime1Length;

		public int Prime2Length;
	}
}
