using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Memory the system allocated for the caller (CRYPT_DECODE_ALLOC_FLAG), released by LocalFree.
    /// </summary>
    [SecurityCritical]
    public sealed class HLOCAL : SafeHandleZeroOrMinusOneIsInvalid
    {
        public HLOCAL()
            : base(true)
        {
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            return IntPtr.Zero == NativeMethods.LocalFree(handle);
        }

        public IntPtr GetHandle
        {
            get { return handle; }
        }
    }
}
