using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Provider context handle, released by CryptReleaseContext.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class HCRYPTPROV : SafeHandle
    {
        public HCRYPTPROV()
            : base(IntPtr.Zero, true)
        {
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.CryptReleaseContextInternal(base.handle, 0);
        }

        public override bool IsInvalid
        {
            get { return (IntPtr.Zero == base.handle); }
        }

        /// <summary>
        /// Takes one more reference on the context; hProv gets the handle that the new holder
        /// releases, or zero when CryptContextAddRef fails.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public void AddRef(out IntPtr hProv)
        {
            hProv = NativeMethods.CryptContextAddRefInternal(base.handle, IntPtr.Zero, 0) ? base.handle : IntPtr.Zero;
        }
    }
}
