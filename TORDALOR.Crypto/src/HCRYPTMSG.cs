/*
 * Wraps a CryptoAPI message handle in a CriticalHandle, so CryptMsgClose runs once when the handle
 * is disposed or finalized. A zero value counts as invalid and is never closed.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Cryptographic message handle, released by CryptMsgClose.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
    public class HCRYPTMSG : CriticalHandle
    {
        public HCRYPTMSG()
            : base(IntPtr.Zero)
        {
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // Passes the raw value because the wrapper itself is being released; the native result
            // reports whether the close succeeded.
            return NativeMethods.CryptMsgClose(base.handle);
        }

        public override bool IsInvalid
        {
            get { return (IntPtr.Zero == base.handle); }
        }
    }
}
