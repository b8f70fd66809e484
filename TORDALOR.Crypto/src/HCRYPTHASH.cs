/*
 * Wraps a native CryptoAPI hash handle so that the hash is destroyed, and its provider context
 * released, when the wrapper is disposed or finalized. Each wrapper keeps the raw provider handle
 * in provhandle and holds its own reference to that context. CryptCreateHash takes that reference
 * from the HCRYPTHASH's HCRYPTPROV through AddRef. CryptDuplicateHash instead copies the source's
 * provhandle and adds a reference directly. Both factories return 0 on success, or an HRESULT
 * built from the last Win32 error.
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
    public class HCRYPTHASH : SafeHandle
    {
        /// <summary>
        /// Raw provider context handle that this hash holds a reference on. It stays zero until a
        /// factory succeeds, and ReleaseHandle passes it to CryptReleaseContextInternal.
        /// </summary>
        private IntPtr provhandle;
    
        public HCRYPTHASH()
            : base(IntPtr.Zero, true)
        {
            this.provhandle = IntPtr.Zero;
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // The hash is destroyed before the context reference is dropped, and a failure in
            // either step makes the release report false.
            bool bRet = NativeMethods.CryptDestroyHashInternal(base.handle);
            if (!NativeMethods.CryptReleaseContextInternal(this.provhandle, 0))
                bRet = false;
            return bRet;
        }

        public override bool IsInvalid
        {
            get
            {
                return (IntPtr.Zero == base.handle);
            }
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private void AddRef(HCRYPTPROV hProv)
        {
             hProv.AddRef(out this.provhandle);
        }

        public static int CryptCreateHash(
                            [In] HCRYPTPROV hProv, 
                            [In] uint Algid, 
                            [In] HCRYPTKEY hKey,
                            [In] uint dwFlags, 
                            [Out] out HCRYPTHASH phHash)
        {
            int err = 0;
            // Prepare should be first to avoid leak
            // Work around for partly trusted caller inline methods issue
            RuntimeHelpers.PrepareConstrainedRegions();
            // The try block is empty and the work is in finally, so a thread abort cannot fall
            // between creating the native hash and taking its provider reference.
            try
            {
            }
            finally
            {
                if (!NativeMethods.CryptCreateHashInternal(hProv, Algid, hKey, dwFlags, out phHash))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                    phHash.AddRef(hProv);
            }
            return err;
        }

        public static int CryptDuplicateHash(
                            [In] HCRYPTHASH hHash,
                            [In] IntPtr pdwReserved, 
                            [In] uint dwFlags, 
                            [Out] out HCRYPTHASH phHash)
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
                if (!NativeMethods.CryptDuplicateHashInternal(hHash, pdwReserved, dwFlags, out phHash))
                    err = AtlMethods.AtlHresultFromLastError();
                else
                {
                    phHash.provhandle = hHash.provhandle;
                    NativeMethods.CryptContextAddRefInternal(hHash.provhandle, IntPtr.Zero, 0);
                }
            }
            return err;
        }
    }
}
