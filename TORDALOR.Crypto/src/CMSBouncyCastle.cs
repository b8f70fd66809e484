/*
 * Reads a CMS SignedData blob with Bouncy Castle and returns, for each signer in the order the
 * signer store yields them, the DER-encoded subject name of a certificate carried in the blob, or
 * null. GetSignerSubjects only takes a certificate whose public key verifies that signer's
 * signature over the content. GetSignerSubjectsOnly takes the first certificate matching the
 * signer identifier without checking the signature. Both use the content embedded in the signature
 * when there is some, and otherwise rebuild the blob around the data argument.
 */
using System;
using TORDALOR.Crypto;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using System.Collections;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Math;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Реализует некоторые функции работы с CMS подписями
    /// </summary>
    public class CMSBouncyCastle
    {
        public static List<byte[]> GetSignerSubjects(byte[] signature, byte[] data)
        {
            if (signature == null)
                throw new ArgumentNullException("signature");

            // When the blob carries no content, SignedContent is null and the blob is rebuilt
            // around data, so the signer digests have content to be checked against; data is
            // ignored when content is embedded.
            CmsSignedData cms = new CmsSignedData(signature);
            if (cms.SignedContent == null)
            {
                if (data == null)
                    throw new ArgumentNullException("data");

                cms = new CmsSignedData(new CmsProcessableByteArray(data), signature);
            }
            IX509Store x509Certs = cms.GetCertificates("COLLECTION");
            SignerInformationStore signers = cms.GetSignerInfos();
            List<byte[]> subjects = new List<byte[]>(signers.Count);
            foreach (SignerInformation signer in signers.GetSigners())
            {
                // Collects the carried certificates that match this signer's identifier; there may
                // be none or several.
                ArrayList certList = new ArrayList(x509Certs.GetMatches(signer.SignerID));

                X509Certificate cert = null;

                foreach (X509Certificate crt in certList)
                {
                    // Only a certificate whose key verifies the signature is used; a failed
                    // verification, also one whose digest does not match the data, moves on to
                    // the next match.
                    try
                    {
                        if (signer.Verify(crt.GetPublicKey()))
                        {
                            cert = crt;
                            break;
                        }
                    }
                    catch (CmsException) { }
                }
                // One entry is added per signer, null when no candidate verified, so each list
                // index lines up with the signer order.
                subjects.Add(cert == null ? null : cert.SubjectDN.GetEncoded());
            }

            return subjects;
        }

        public static List<byte[]> GetSignerSubjectsOnly(byte[] signature, byte[] data)
        {
            if (signature == null)
                throw new ArgumentNullException("signature");

            CmsSignedData cms = new CmsSignedData(signature);
            if (cms.SignedContent == null)
            {
                if (data == null)
                    throw new ArgumentNullException("data");

                cms = new CmsSignedData(new CmsProcessableByteArray(data), signature);
            }
            IX509Store x509Certs = cms.GetCertificates("COLLECTION");
            SignerInformationStore signers = cms.GetSignerInfos();
            List<byte[]> subjects = new List<byte[]>(signers.Count);
            foreach (SignerInformation signer in signers.GetSigners())
            {
                ArrayList certList = new ArrayList(x509Certs.GetMatches(signer.SignerID));
                // The first match is taken unverified; the entry is null only when no carried
                // certificate matches the signer.
                subjects.Add(certList.Count == 0 ? null : ((X509Certificate)certList[0]).SubjectDN.GetEncoded());
            }
            return subjects;
        }
    }
}
