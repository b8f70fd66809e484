/*
 * Checks the enrolment round trip. Enroller.CreateRequest returns a base64 PKCS#10 request and
 * fills in a container name. The test parses the request with BouncyCastle, issues a certificate
 * for the request's own key through the Pki helpers, wraps it in a CMS SignedData and passes that
 * to Enroller.InstallCertificate. It then finds the certificate by thumbprint in the current
 * user's My store and removes every match before asserting, so a failing count does not leave the
 * certificate installed.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509.Extension;
using TORDALOR.Crypto;
using Xunit;

namespace Crypto.Tests
{
	public class EnrollerTests
	{
		[Fact]
		public void CreateRequestMakesSignedPkcs10AndInstallCertificatePutsTheIssuedCertificateInMy()
		{
			// The container starts as null and is passed by ref; the test expects CreateRequest to
			// fill it with a non-empty name.
			string container = null;
			// The usage list has empty entries between and after the two OIDs, and the extended
			// key usage check below expects only the two OIDs back, so empty entries must be
			// skipped.
			var request = new Pkcs10CertificationRequest(Convert.FromBase64String(
				Enroller.CreateRequest("CN=Иванов Иван, O=Org, C=RU", "1.3.6.1.5.5.7.3.2,,1.3.6.1.5.5.7.3.4,", ref container)));
			Assert.True(request.Verify());
			Assert.NotEmpty(container);
			var info = request.GetCertificationRequestInfo();
			// The expected text differs from the input only in dropping the space after each
			// comma, as BouncyCastle prints the name.
			Assert.Equal("CN=Иванов Иван,O=Org,C=RU", info.Subject.ToString());
			// The extensions are taken from the first value of the first request attribute, so the
			// extension request must come first.
			var ext = X509Extensions.GetInstance(AttributePkcs.GetInstance(info.Attributes[0]).AttrValues[0]);
			// These four key usage bits are expected even though the call passed only extended
			// usages.
			Assert.Equal(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment,
				KeyUsage.GetInstance(ext.GetExtension(X509Extensions.KeyUsage).GetParsedValue()).IntValue);
			Assert.Equal(new[] { "1.3.6.1.5.5.7.3.2", "1.3.6.1.5.5.7.3.4" }, ExtendedKeyUsage.GetInstance(ext.GetExtension(X509Extensions.ExtendedKeyUsage)
				.GetParsedValue()).GetAllUsages().Cast<DerObjectIdentifier>().Select(o => o.Id));

			var cert = Pki.Cert(info.Subject, new X509Name("CN=Test CA"), request.GetPublicKey(),
				Pki.Exts(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(request.GetPublicKey())), DateTime.UtcNow.Ticks);
			var pkcs7 = new CmsSignedDataGenerator();
			pkcs7.AddCertificates(Pki.Store(cert));
			// The signed content is empty and not encapsulated (false), so the message carries
			// nothing but the certificate.
			Enroller.InstallCertificate(Convert.ToBase64String(pkcs7.Generate(new CmsProcessableByteArray(new byte[0]), false).GetEncoded()));

			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			// Find returns a separate collection, so removing the certificates from the store does
			// not change the count checked afterwards.
			var found = store.Certificates.Find(X509FindType.FindByThumbprint, new X509Certificate2(cert.GetEncoded()).Thumbprint, false);
			foreach (var c in found)
				store.Remove(c);
			store.Close();
			Assert.Single(found);
		}
	}
}
