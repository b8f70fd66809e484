using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;

namespace TORDALOR.UI.WinForms.CertificateStore
{
    /// <summary>
    /// Certificate checks shared by the certificate picker and its grids.
    /// </summary>
    public static class CryptoRoutines
    {
        /// <summary>
        /// A null list puts no restriction. Otherwise the certificate must have the issuer name and
        /// serial number of one entry; both are compared without regard to case.
        /// </summary>
        public static bool CertificateSuitsIssuerSerials(X509Certificate2 Certificate, List<X509IssuerSerial> IssuerSerials)
        {
            if (IssuerSerials == null) return true;
            foreach (X509IssuerSerial IssuerSerial in IssuerSerials)
            {
                if (string.Equals(IssuerSerial.IssuerName, Certificate.Issuer, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(IssuerSerial.SerialNumber, Certificate.SerialNumber, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        public static bool CompareOids(Oid Oid1, Oid Oid2)
        {
            if (Oid1 == null || Oid2 == null) return Oid1 == Oid2;
            return Oid1.Value == Oid2.Value;
        }

        /// <summary>
        /// A certificate inside its validity period is used as it is. Outside it the user is asked
        /// whether to use it anyway.
        /// </summary>
        public static bool UseCertificateIfNotActive(X509Certificate2 Certificate)
        {
            DateTime Now = DateTime.Now;
            string Message;
            if (Now < Certificate.NotBefore)
                Message = string.Format(UIStrings.Certificate_NotBeforeError, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject), Certificate.NotBefore);
            else if (Now > Certificate.NotAfter)
                Message = string.Format(UIStrings.Certificate_NotAfterError, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject), Certificate.NotAfter);
            else
                return true;

            return MessageBox.Show(Message, UIStrings.MessageBox_Caption_Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// Uses the certificate's own comparison, which matches issuer and serial number.
        /// </summary>
        public static bool CompareCertificates(X509Certificate2 Certificate1, X509Certificate2 Certificate2)
        {
            if (Certificate1 == null || Certificate2 == null) return Certificate1 == Certificate2;
            return Certificate1.Equals(Certificate2);
        }
    }
}
