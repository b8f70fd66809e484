/*
 * Wraps a native CryptoAPI key handle with the same lifetime rules as the hash wrapper: the key is
 * destroyed, and its provider context reference released, when the wrapper is disposed or
 * finalized. Generating a key, getting the user key, importing, importing public key info and
 * deriving all follow one pattern. Each calls the native function inside a constrained finally
 * block, then on success records the provider in provhandle through AddRef. Duplication instead
 * copies provhandle from the source key and adds a context reference itself. Every factory returns
 * 0 on success, otherwise the HRESULT from AtlMethods.AtlHresultFromLastError.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace TORDALOR.Crypto
{
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class HCRYPTKEY : SafeHandle
    {
        /// <summary>
        /// Raw provider handle whose reference this key owns. It is zero until a factory succeeds,
        /// so a failed factory adds no context reference for ReleaseHandle to drop.
        /// </summary>
        private IntPtr provhandle;

        /// <summary>
        /// Starts with a zero handle, which IsInvalid treats as invalid, and owns the handle, so
        /// the runtime calls ReleaseHandle once a non-zero key is set.
        /// </summary>
        public HCRYPTKEY()
            : base(IntPtr.Zero, true)
        {
            this.provhandle = IntPtr.Zero;
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // Both native calls run even if destroying the key fails, so the context reference is
            // still dropped; the result is true only when both succeed.
            bool bRet = NativeMethods.CryptDestroyKeyInternal(base.handle);
            if (!NativeMethods.CryptReleaseContextInternal(this.provhandle, 0))
                bRet = false;
            return bRet;
        }

        public override bool IsInvalid
        {
            get
            {
                // Only a zero handle is invalid, and SafeHandle skips ReleaseHandle for it, so
                // provhandle is not released for a key that was never created.
                return (IntPtr.Zero == base.handle);
            }
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private void AddRef(HCRYPTPROV hProv)
        {
             // Called only from the factories' finally blocks after the native call succeeds, so
             // the key and its context reference are set up together.
             hProv.AddRef(out this.provhandle);
        }

        public static int CryptGenKey(
                            [In] HCRYPTPROV hProv, 
                            [In] uint Algid, 
                            [In] uint dwFlags, 
                            [Out] out HCRYPTKEY phKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // On failure the last Win32 error is read at once, before any other call can
                // overwrite it.
                if (!NativeMethods.CryptGenKeyInternal(hProv, Algid, dwFlags, out phKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phKey.AddRef(hProv);
            }
            return err;
        }

        public static int CryptGetUserKey(
                            [In] HCRYPTPROV hProv, 
                            [In] uint dwKeySpec, 
                            [Out] out HCRYPTKEY phUserKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                if (!NativeMethods.CryptGetUserKeyInternal(hProv, dwKeySpec, out phUserKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phUserKey.AddRef(hProv);
            }
            return err;
        }

        public static int CryptImportKey(
                            [In] HCRYPTPROV hProv,
                            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] byte[] pbData,
                            [In] uint dwDataLen, 
                            [In] HCRYPTKEY hPubKey,
                            [In] uint dwFlags, 
                            [Out] out HCRYPTKEY phKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            { 
            }
            finally
            {
                // dwDataLen is passed to the native call apart from pbData, so the caller, not the
                // array's Length, sets how many bytes are read.
                if (!NativeMethods.CryptImportKeyInternal(hProv, pbData, dwDataLen, hPubKey, dwFlags, out phKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phKey.AddRef(hProv);
            }
            return err;
        }

        public static int CryptImportPublicKeyInfo(
                            [In] HCRYPTPROV hProv, 
                            [In] uint dwCertEncodingType, 
                            [In] IntPtr pInfo,
                            [Out] out HCRYPTKEY phKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                if (!NativeMethods.CryptImportPublicKeyInfo(hProv, dwCertEncodingType, pInfo, out phKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phKey.AddRef(hProv);
            }
            return err;
        }

        public static int CryptDeriveKey(
                            [In] HCRYPTPROV hProv,
                            [In] uint Algid,
                            [In] HCRYPTHASH hBaseData, 
                            [In] uint dwFlags, 
                            [Out] out HCRYPTKEY phKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // The new key takes its context reference from hProv, not from the provider of
                // hBaseData.
                if (!NativeMethods.CryptDeriveKeyInternal(hProv, Algid, hBaseData, dwFlags, out phKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phKey.AddRef(hProv);
            }
            return err;
        }

        public static int CryptDuplicateKey(
                            [In] HCRYPTKEY hKey,
                            [In] IntPtr pdwReserved, 
                            [In] uint dwFlags, 
                            [Out] out HCRYPTKEY phKey)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                if (!NativeMethods.CryptDuplicateKeyInternal(hKey, pdwReserved, dwFlags, out phKey))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                {
                    // The duplicate shares the source key's provider handle and adds its own
                    // reference to it, so each of the two keys can release the context once in
                    // ReleaseHandle.
                    phKey.provhandle = hKey.provhandle;
                    NativeMethods.CryptContextAddRefInternal(hKey.provhandle, IntPtr.Zero, 0);
                }
            }
            return err;
        }
    }
}
