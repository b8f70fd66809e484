using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Certificate context handle, released by CertFreeCertificateContext.
    /// </summary>
    [SecurityCritical]
    public sealed class PCCERT_CONTEXT : SafeHandleZeroOrMinusOneIsInvalid
    {
        public PCCERT_CONTEXT()
            : base(true)
        {
        }

        [SecurityCritical]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.CertFreeCertificateContext(handle);
        }
    }

    internal static class PCCERT_CONTEXTExtensions
    {
        /// <summary>
        /// The CERT_CONTEXT the handle points at; valid while the handle is open.
        /// </summary>
        internal static unsafe CERT_CONTEXT* ToCertContextPtr(this PCCERT_CONTEXT pCertContext)
        {
            return (CERT_CONTEXT*)pCertContext.DangerousGetHandle();
        }
    }
}
