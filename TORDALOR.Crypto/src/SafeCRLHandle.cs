/*
 * Wraps a native CRL context pointer in a SafeHandle so the runtime can release it, treating zero
 * and minus one as invalid. X509CRL creates these handles and reads the pointer back through
 * CRLContext. The context is passed to CertFreeCRLContext only when the handle was created as
 * owning.
 */
namespace TORDALOR.Crypto
{
    using System;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Permissions;

    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Provides a safe handle representation of a <see cref="X509CRL" />.
    /// </summary>
    [SecurityCritical]
    internal sealed class SafeCRLHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly bool _ownsHandle;

        /// <summary>
        /// ownsHandle goes to the base, which decides whether release runs at all, and is also kept
        /// in _ownsHandle, which ReleaseHandle checks a second time.
        /// </summary>
        internal SafeCRLHandle(
            IntPtr handle, bool ownsHandle = false)
            : base(ownsHandle)
        {
            _ownsHandle = ownsHandle;
            SetHandle(handle);
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            if (_ownsHandle)
            {
                NativeMethods.CertFreeCRLContext(
                                handle);
            }

            // Returning true reports a successful release even when the handle does not own the
            // context, so nothing is freed.
            return true;
        }
        internal static SafeCRLHandle InvalidHandle
        {
            get { return new SafeCRLHandle(IntPtr.Zero); }
        }

        internal IntPtr CRLContext
        {
            get
            {
                if (handle == IntPtr.Zero)
                    return IntPtr.Zero;

                return handle;
            }
        }
    }
}
