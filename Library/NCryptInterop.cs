/*
 * Declares the Windows CNG key storage calls in ncrypt.dll, with handle wrappers that free
 * provider and key handles through NCryptFreeObject when disposed or finalized. The signatures
 * need a provider handle from NCryptOpenStorageProvider before NCryptImportKey, which in turn
 * gives the key handle that NCryptEncrypt takes. ThrowIfError turns a nonzero status into an
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal static class NCryptInterop
{
	[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
	public static extern uint NCryptFreeObject(IntPtr handle);

	/// <summary>
	/// The caller sizes the output buffer and states its length; resultLength receives the number
	/// of bytes actually produced.
	/// </summary>
	[DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
	public static extern uint NCryptEncrypt(SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
	public static extern uint NCryptImportKey(SafeProviderHandle provider, IntPtr importKey, string blobType, IntPtr parameterList, out SafeKeyHandle key, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, uint flags);

	[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
	public static extern uint NCryptOpenStorageProvider(out SafeProviderHandle provider, string providerName, uint flags);

	/// <summary>
	/// Zero means success; any other status is thrown with its decimal value as the message, so
	/// 0x80090016 appears as 2148073494.
	/// </summary>
	public static void ThrowIfError(uint status)
	{
		if (status != 0)
		{
			throw new InvalidOperationException(status.ToString());
		}
	}

	[SecurityCritical]
	public sealed class SafeProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Only zero counts as invalid here, so a handle value of -1 would still be released.
		/// </summary>
		public override bool IsInvalid => handle == IntPtr.Zero;

		public SafeProviderHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			// Returning false when NCryptFreeObject reports a nonzero status tells the runtime
			// that the release failed.
			return NCryptFreeObject(handle) == 0;
		}
	}

	[SecurityCritical]
	public sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public override bool IsInvalid => handle == IntPtr.Zero;

		public SafeKeyHandle()
			: base(ownsHandle: true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NCryptFreeObject(handle) == 0;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct NCryptBufferDescriptor
	{
		public uint Version;

		public int BufferCount;

		public int Flags;

		public int Offset;

		public int Length;

		public int Reserved;
	}
}
