/*
 * Converts certificates between BouncyCastle and .NET X509Certificate2 objects, and reads the
 * certificates or CRLs of a BouncyCastle IX509Store into lists. Both conversion directions go
 * through the DER encoding: one side's encoded bytes are parsed by the other, so the result is a
 * separate new object. The store readers wrap every failure in a CmsException, so callers catch a
 * single exception type.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Cms;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;


namespace TORDALOR.Crypto
{
    public static class BouncyCastleEx
	{
		/// <summary>
		/// This class cannot be created directly, only subclassed, because its only constructor is
		/// protected. It serves as a holder for a static OID value.
		/// </summary>
		public abstract class MicrosoftObjectIdentifiers
		{
			protected MicrosoftObjectIdentifiers()
			{}

			public static readonly DerObjectIdentifier Pkcs9AtExtendedCertificateAttributes = new DerObjectIdentifier("1.3.6.1.4.1.311.2.1.14");
		}

		/// <summary>
		/// Walks every certificate in the store (a null selector matches all) and re-parses each
		/// one's encoded form as a .NET certificate. An empty store gives an empty collection.
		/// </summary>
		public static X509Certificate2Collection ConvertCertificates(IX509Store CertificateStore)
		{
			X509Certificate2Collection certificates = new X509Certificate2Collection();

			foreach (X509Certificate certificate in CertificateStore.GetMatches(null))
			{
				certificates.Add(new X509Certificate2(certificate.GetEncoded()));
			}

			return certificates;
		}
        public static X509Certificate2 ConvertCertificate(this X509Certificate Certificate)
        {
			if (Certificate == null)
			{
				throw new ArgumentNullException("Certificate");
			}

			return new X509Certificate2(Certificate.GetEncoded());
        }
		public static X509Certificate ConvertCertificate(this X509Certificate2 Certificate)
		{
			if (Certificate == null)
			{
				throw new ArgumentNullException("Certificate");
			}

			X509CertificateParser ParserObject = new X509CertificateParser();

			return ParserObject.ReadCertificate(Certificate.RawData);
		}

        /// <summary>
        /// A null store yields an empty list rather than an exception. The typed foreach casts each
        /// match, so a non-certificate entry throws and is rethrown as "error processing certs".
        /// </summary>
        public static List<X509Certificate> GetCertificatesFromStore(this Org.BouncyCastle.X509.Store.IX509Store store)
		{
			try
			{
				List<X509Certificate> CertificateList = new List<X509Certificate>();

				if (store != null)
				{
					foreach (X509Certificate cert in store.GetMatches(null))
					{
						CertificateList.Add(cert);
					}
				}

				return CertificateList;
			}
			catch (CertificateEncodingException outerException)
			{
				throw new CmsException("error encoding certs", outerException);
			}
			catch (Exception outerException)
			{
				throw new CmsException("error processing certs", outerException);
			}
		}
        /// <summary>
        /// Follows the same pattern as the certificate reader. A null store gives an empty list,
        /// and a CrlException or any other failure surfaces as a CmsException.
        /// </summary>
        public static List<X509Crl> GetCrlsFromStore(this Org.BouncyCastle.X509.Store.IX509Store store)
		{
			try
			{
				List<X509Crl> CrlList = new List<X509Crl>();

				if (store != null)
				{
					foreach (X509Crl crl in store.GetMatches(null))
					{
						CrlList.Add(crl);
					}
				}

				return CrlList;
			}
			catch (CrlException outerException)
			{
				throw new CmsException("error encoding crls", outerException);
			}
			catch (Exception outerException)
			{
				throw new CmsException("error processing crls", outerException);
			}
		}
    }
}
