/*
 * Thin static wrappers that forward CMS sign, verify, encrypt and decrypt calls to CMS with their
 * arguments unchanged, plus a Test routine. Test looks up a certificate in the current user's
 * store, writes a signature of a file to a second file, then verifies that signature against the
 * same certificate. It shows the call order a caller follows: sign into one stream, then reopen
 * both streams for verification.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.ComponentModel;

namespace TORDALOR.Crypto
{
    public class CMSAPI
    {        
        /// <summary>
        /// Data is the input and Message the output, while for Verify the two are given in the
        /// opposite order; Test passes null for ProgressNotifier.
        /// </summary>
        public static void Sign(X509Certificate2Collection Certificates, Stream Data, Stream Message, bool Detached, System.Security.Cryptography.X509Certificates.X509IncludeOption IncludeOption, CMS.ProgressNotifier ProgressNotifier)
        {
            CMS.Sign(Certificates, Data, Message, Detached, IncludeOption, ProgressNotifier);
        }

        /// <summary>
        /// Certificate is passed by ref, so CMS.Verify can hand back a different certificate object
        /// to the caller.
        /// </summary>
        public static void Verify(ref X509Certificate2 Certificate, Stream Message, Stream Data, bool Detached, CMS.ProgressNotifier ProgressNotifier)
        {
            CMS.Verify(ref Certificate, Message, Data, Detached, ProgressNotifier);
        }

        public static void Encrypt(X509Certificate2Collection Certificates, Stream Data, Stream Message, CMS.ProgressNotifier ProgressNotifier)
        {
            CMS.Encrypt(Certificates, Data, Message, ProgressNotifier);
        }

        public static void Decrypt(X509Certificate2 Certificate, Stream Message, Stream Data, CMS.ProgressNotifier ProgressNotifier)
        {
            CMS.Decrypt(Certificate, Message, Data, ProgressNotifier);
        }

        public static void Test()
        {
            X509Certificate2Collection cc = null;

            X509Store store = null;

            try
            {
                store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);

                // With validOnly set to true, Find returns only certificates that pass validation.
                // The store is closed in the finally block right after the search.
                cc = store.Certificates.Find(X509FindType.FindByThumbprint, "", true);
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                    store = null;
                }
            }

            using (FileStream f = new FileStream(@"d:\temp\1.txt", FileMode.Open))
            {
                using (FileStream sig = new FileStream(@"d:\temp\1.txt.sig", FileMode.Create))
                {
                    CMSAPI.Sign(cc, f, sig, false, System.Security.Cryptography.X509Certificates.X509IncludeOption.EndCertOnly, null);
                }
            }

            // The file is opened again because the Sign call read the first stream to its end and
            // the using block has disposed it.
            using (FileStream f = new FileStream(@"d:\temp\1.txt", FileMode.Open))
            {
                using (FileStream sig = new FileStream(@"d:\temp\1.txt.sig", FileMode.Open))
                {
                    // The first certificate from the search serves as the expected signer.
                    X509Certificate2 c = cc[0];

                    CMSAPI.Verify(ref c, sig, f, false, null);
                }
            }
        }        
    }
}
