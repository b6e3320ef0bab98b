/*
 * Wraps Windows CNG calls from ncrypt.dll: open a storage provider, import a key blob under it,
 * and encrypt byte arrays with that key. Native handles come back as the two SafeHandle
 * subclasses, so the runtime frees each one with NCryptFreeObject when it is disposed or
 * finalized. Every extern returns a SECURITY_STATUS as uint, where 0 is success, and ThrowIfFailed
 * turns any other value into an exception. Callers open the provider first, pass its handle to
 * NCryptImportKey, then pass the key handle to NCryptEncrypt.
 */
using System;
using System.Runtime.InteropServices;
using MelveVia.Migrate.Common;
using Microsoft.Win32.SafeHandles;
using static MelveVia.Migrate.Migration.Core.DpapiNG;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Static P/Invoke surface; the handle classes and struct are nested so a using static import
    /// brings them in with the functions.
    /// </summary>
    internal static class DpapiNG
    {
        /// Return Type: SECURITY_STATUS->ULONG->unsigned int
        ///pProvider: NCRYPT_PROV_HANDLE*
        ///pszProviderName: LPCWSTR->WCHAR*
        ///dwFlags: DWORD->unsigned int
        [System.Runtime.InteropServices.DllImportAttribute("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern uint NCryptOpenStorageProvider(out DpapiNgProviderHandle phProvider, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszProviderName, uint dwFlags);

        /// Return Type: SECURITY_STATUS->ULONG->unsigned int
        ///hProvider: NCRYPT_PROV_HANDLE->ULONG_PTR->unsigned int
        ///pBuffer: NCryptBufferDesc*
        ///pwszName: LPCWSTR->WCHAR*
        ///hParentKey: NCRYPT_KEY_HANDLE->ULONG_PTR->unsigned int
        ///pbData: PBYTE->BYTE*
        ///cbData: DWORD->unsigned int
        ///dwFlags: DWORD->unsigned int
        [System.Runtime.InteropServices.DllImportAttribute("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern uint NCryptImportKey(DpapiNgProviderHandle hProvider, System.IntPtr hParentKey, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszBlobType, System.IntPtr pParameterList, out DpapiNgKeyHandle phKey, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pbData, int cbData, uint dwFlags);

        /// Return Type: SECURITY_STATUS->ULONG->unsigned int
        ///hKey: NCRYPT_KEY_HANDLE->ULONG_PTR->unsigned int
        ///pbInput: PBYTE->BYTE*
        ///cbInput: DWORD->unsigned int
        ///pPaddingInfo: void*
        ///pbOutput: PBYTE->BYTE*
        ///cbOutput: DWORD->unsigned int
        ///pcbResult: DWORD*
        ///dwFlags: DWORD->unsigned int
        [System.Runtime.InteropServices.DllImportAttribute("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
        public static extern uint NCryptEncrypt(DpapiNgKeyHandle hKey, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pbInput, int cbInput, System.IntPtr pPaddingInfo, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        /// Return Type: SECURITY_STATUS->ULONG->unsigned int
        ///hObject: NCRYPT_HANDLE->ULONG_PTR->unsigned int
        [System.Runtime.InteropServices.DllImportAttribute("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
        public static extern uint NCryptFreeObject(System.IntPtr hObject);

        /// <summary>
        /// Call this after every extern that returns a status; only 0 passes, and any other value
        /// throws.
        /// </summary>
        public static void ThrowIfFailed(uint result)
        {
            if (result != 0)
            {
                // The message is the status in decimal, not hex: for example, 0x80000001 becomes
                // "2147483649".
                throw new InvalidOperationException(result.ToString());
            }
        }

        [System.Security.SecurityCritical]  // auto-generated
        public sealed class DpapiNgProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Passing true means the handle owns the native object and ReleaseHandle runs once on
            /// dispose or finalize. The parameterless constructor lets the marshaler create the
            /// instance for the out parameter.
            /// </summary>
            public DpapiNgProviderHandle() : base(true) { }

            public override bool IsInvalid
            {
                // Only IntPtr.Zero counts as invalid, so a zero handle left by a failed open is
                // never passed to NCryptFreeObject.
                get { return this.handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                // Reports success to the runtime only when NCryptFreeObject returns status 0.
                return NCryptFreeObject(this.handle) == 0;
            }
        }

        [System.Security.SecurityCritical]  // auto-generated
        public sealed class DpapiNgKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Same ownership rules as the provider handle; key handles are also released through
            /// NCryptFreeObject.
            /// </summary>
            public DpapiNgKeyHandle() : base(true) { }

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
        /// Sequential layout makes the fields follow declaration order in memory, so reordering,
        /// removing or adding fields changes the bytes native code reads.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct NCryptBufferDesc
        {

            /// unsigned int
            public uint ulVersion;

            /// unsigned int
            public int cBuffers;

            /// NCryptBuffer*
            public int pBuffers;
            public int Version;
            public int ulMessageBufferCount;
            public int SecurityChannelBindings;
        }
    }
}
