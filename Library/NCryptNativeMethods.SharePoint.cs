/*
 * P/Invoke declarations into the Windows CNG library ncrypt.dll, plus two SafeHandle wrappers that
 * free provider and key handles through NCryptFreeObject. A provider handle from
 * NCryptOpenStorageProvider is needed to import a key blob into a SafeKeyHandle, which
 * NCryptEncrypt then uses. Each native call returns a uint status for ThrowIfError to check.
 */
using System;
using System.Runtime.InteropServices;

internal static class NCryptNativeMethods
{
	public struct KeyBlobHeader
	{
		public uint Version;
		public int HeaderSize;
		public int KeyLength;
		public int Flags;
		public int Algorithm;
		public int Reserved;
	}

	[DllImport("ncrypt.dll")]
	public extern static uint NCryptFreeObject(IntPtr handle);

	/// <summary>
	/// resultSize receives the number of bytes written to output.
	/// </summary>
	[DllImport("ncrypt.dll")]
	public extern static uint NCryptEncrypt(SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputSize, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputSize, out int resultSize, int flags);

	[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
	public extern static uint NCryptImportKey(SafeProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, out SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataSize, uint flags);

	[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
	public extern static uint NCryptOpenStorageProvider(out SafeProviderHandle provider, string providerName, uint flags);

	public static void ThrowIfError(uint status)
	{
		// Zero means success; any other status throws with its numeric value as the message text.
		if (status == default)
		{
			return;
		}

		var errorCode = status;
		throw new InvalidOperationException(errorCode.ToString());
	}

	[System.Security.SecurityCritical]
	public sealed class SafeKeyHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Passing true makes the handle owned, so disposal or finalization runs ReleaseHandle.
		/// </summary>
		public SafeKeyHandle() : base(true) { }

		public override bool IsInvalid
		{
			// Only zero counts as invalid here, overriding the base rule that also rejects minus
			// one.
			get { return handle == IntPtr.Zero; }
		}

		protected override bool ReleaseHandle()
		{
			// Release succeeds only when NCryptFreeObject returns a zero status.
			return NCryptFreeObject(handle) == 0;
		}
	}

	[System.Security.SecurityCritical]
	public sealed class SafeProviderHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
	{
		public SafeProviderHandle() : base(true) { }

		public override bool IsInvalid
		{
			get { return handle == IntPtr.Zero; }
		}

		protected override bool ReleaseHandle()
		{
			return NCryptFreeObject(handle) == 0;
		}
	}

}
