/*
 * Tests the crypto library's certificate store lookups, PKCS#10 request checks, CMS signer
 * extraction and Base64 stream conversion, using data made on the fly with BouncyCastle. The
 * static Pki helper holds one GOST R 34.10-2001 key pair, made once per process, that signs every
 * certificate and request it builds. So a request and a certificate built over Pki.Key.Public
 * share a public key. Each test starts from the run-unique Subject. The store test adds its
 * certificate to the current user's AddressBook and removes it again in a finally block, so the
 * store ends as it began.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using TORDALOR.Crypto;
using TORDALOR.Crypto.CryptoRoutines20;
using TORDALOR.Crypto.FZ63;
using Xunit;
using BcCert = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;

namespace Crypto.Tests
{
    /// <summary>GOST R 34.10-2001 keys, certificates and requests made with BouncyCastle.</summary>
    static class Pki
    {
        /// <summary>
        /// Signature algorithm name used for both certificates and requests; it has to fit the
        /// ECGOST3410 keys that NewKey makes.
        /// </summary>
        public const string Sig = "GOST3411WITHECGOST3410";
        /// <summary>
        /// Made the first time Pki is used and shared by every test, so every certificate that Cert
        /// makes is signed with this private key, whatever public key it carries.
        /// </summary>
        public static readonly AsymmetricCipherKeyPair Key = NewKey();

        public static AsymmetricCipherKeyPair NewKey()
        {
            // Each call draws a new pair on the CryptoPro-A parameter set with its own
            // SecureRandom, so a second key differs from Key.
            var g = new ECKeyPairGenerator("ECGOST3410");
            g.Init(new ECKeyGenerationParameters(CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, new SecureRandom()));
            return g.GenerateKeyPair();
        }

        /// <summary>
        /// Takes flat triples of OID, critical flag and value: Exts(o1, true, v1, o2, false, v2)
        /// adds two extensions. A count not divisible by three throws IndexOutOfRangeException on
        /// the last triple, and a wrong type in a slot throws InvalidCastException.
        /// </summary>
        public static X509Extensions Exts(params object[] oidCriticalValue)
        {
            var g = new X509ExtensionsGenerator();
            for (int i = 0; i < oidCriticalValue.Length; i += 3)
                g.AddExtension((DerObjectIdentifier)oidCriticalValue[i], (bool)oidCriticalValue[i + 1], (Asn1Encodable)oidCriticalValue[i + 2]);
            return g.Generate();
        }

        /// <summary>
        /// Validity runs from a day ago to a year ahead, so the certificate is current whenever the
        /// test runs. Issuer and subject are only names; a certificate passes as self-signed only
        /// when pub is Pki.Key.Public and issuer equals subject.
        /// </summary>
        public static BcCert Cert(X509Name subject, X509Name issuer, AsymmetricKeyParameter pub, X509Extensions exts = null, long serial = 1)
        {
            var g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(serial));
            g.SetSubjectDN(subject);
            g.SetIssuerDN(issuer);
            g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.AddYears(1));
            g.SetPublicKey(pub);
            // Each extension keeps its critical flag, and its parsed value is encoded again by the
            // generator.
            if (exts != null)
                foreach (DerObjectIdentifier oid in exts.ExtensionOids)
                    g.AddExtension(oid, exts.GetExtension(oid).IsCritical, exts.GetExtension(oid).GetParsedValue());
            return g.Generate(new Asn1SignatureFactory(Sig, Key.Private));
        }

        /// <summary>
        /// Goes through the DER bytes, so the .NET object holds exactly what BouncyCastle encoded.
        /// </summary>
        public static X509Certificate2 Net(BcCert c) => new X509Certificate2(c.GetEncoded());

        /// <summary>
        /// In-memory collection store, the form that CmsSignedDataGenerator.AddCertificates takes.
        /// </summary>
        public static IX509Store Store(params BcCert[] certs) => X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certs));

        public static byte[] Request(X509Name subject, X509Extensions exts = null)
        {
            // With no extensions the attribute set is empty; otherwise they all go into one PKCS#9
            // extension-request attribute, the standard PKCS#10 place for requested extensions.
            var attrs = exts == null ? new DerSet() : new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(exts)));
            return new Pkcs10CertificationRequest(Sig, subject, Key.Public, attrs, Key.Private).GetEncoded();
        }

        /// <summary>
        /// Wraps the DER in the NEW CERTIFICATE REQUEST header and footer with CRLF line ends and
        /// Base64 broken into 76-character lines. The request checks are fed both this text form
        /// and raw DER.
        /// </summary>
        public static byte[] Pem(byte[] request) => Encoding.ASCII.GetBytes("-----BEGIN NEW CERTIFICATE REQUEST-----\r\n"
            + Convert.ToBase64String(request, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END NEW CERTIFICATE REQUEST-----\r\n");
    }

    public class CertificateTests
    {
        /// <summary>
        /// A fresh GUID in the common name makes the subject unique to the run, so a lookup by
        /// subject can only find this run's certificate.
        /// </summary>
        static readonly X509Name Subject = new X509Name("CN=Cross " + Guid.NewGuid().ToString("N") + ",O=Test");

        [Fact]
        public void StoreLookupCacheInstallAndDelete()
        {
            // Mono's stores name the file by key identifier (its thumbprint needs a known hash)
            var cert = Pki.Net(Pki.Cert(Subject, Subject, Pki.Key.Public,
                Pki.Exts(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(Guid.NewGuid().ToByteArray()))));
            // Read before the certificate is stored, so the finally block can remove it by
            // thumbprint even when an assert fails.
            string thumbprint = cert.Thumbprint;
            // The wrapper is cast to X509Store to add the certificate; disposing it closes the
            // store before the lookups open it again.
            using (var store = new X509CertificateStore(StoreLocation.CurrentUser, StoreName.AddressBook, OpenFlags.ReadWrite))
                ((X509Store)store).Add(cert);
            try
            {
                // Lookup by thumbprint, then by subject name; the subject search must return
                // exactly one certificate.
                Assert.Equal(thumbprint, CertificateHelper.FindInStore(thumbprint, "AddressBook", StoreLocation.CurrentUser, OpenFlags.ReadOnly).Thumbprint);
                Assert.Equal(thumbprint, Assert.Single(CertificateHelper.FindInStore(cert.SubjectName, StoreLocation.CurrentUser, "AddressBook")).Thumbprint);
                // A SHA-1 thumbprint is 40 hex digits, so this gives 20 lower-case pairs joined by
                // spaces, e.g. "ab 12 …". GetCertificate must still find the certificate in that
                // form.
                string spaced = string.Join(" ", Enumerable.Range(0, 20).Select(i => thumbprint.Substring(i * 2, 2).ToLower()));
                Assert.Equal(thumbprint, CertificateStore.GetCertificate(spaced).Thumbprint);
                // no key of a pending request matches the certificate
                Assert.Equal("Не найден ключевой контейнер!",
                    Assert.Throws<CertificateNotFoundException>(() => CertificateHelper.InstallCertificateInStore(cert, StoreLocation.CurrentUser)).Message);
                // The certificate is only in AddressBook, so the lookup in My fails, and the
                // message quotes the thumbprint and the store name.
                Assert.Equal("Сертификат с отпечатком \"" + thumbprint + "\" не найден в хранилище \"My\".",
                    Assert.Throws<CertificateNotFoundException>(() => Key.GetCRYPT_KEY_PROV_INFO(thumbprint)).Message);

                // After deletion both store lookups give null, yet GetCachedCertificate with false
                // still returns the certificate. A certificate found earlier stays in that cache
                // after it is deleted from the store.
                CertificateHelper.DeleteCertificateFromStore(cert, StoreLocation.CurrentUser, "AddressBook");
                Assert.Null(CertificateHelper.FindInStore(cert, "AddressBook", StoreLocation.CurrentUser, OpenFlags.ReadOnly));
                Assert.Null(CertificateStore.GetFromWindowsStore(thumbprint, StoreName.AddressBook));
                Assert.Equal(thumbprint, CertificateStore.GetCachedCertificate(thumbprint, false).Thumbprint);
            }
            finally
            {
                // Removes by thumbprint, which also works when DeleteCertificateFromStore already
                // took the certificate out and the found collection is empty.
                using (var store = new X509CertificateStore(StoreLocation.CurrentUser, StoreName.AddressBook, OpenFlags.ReadWrite))
                    ((X509Store)store).RemoveRange(((X509Store)store).Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            }
        }

        /// <summary>
        /// With basicConstraints the set holds a critical BasicConstraints with path length zero
        /// plus the policy and signing-tool extensions. Without it the other two stay and only
        /// BasicConstraints is missing, which gives a one-field difference.
        /// </summary>
        static X509Extensions CrossExts(bool basicConstraints = true) => basicConstraints
            ? Pki.Exts(X509Extensions.BasicConstraints, true, new BasicConstraints(0),
                X509Extensions.CertificatePolicies, false, new DerSequence(new PolicyInformation(Oids.KC1)),
                Oids.SubjectSignTool, false, new SubjectSignTool("Tool 2.0"))
            : Pki.Exts(X509Extensions.CertificatePolicies, false, new DerSequence(new PolicyInformation(Oids.KC1)),
                Oids.SubjectSignTool, false, new SubjectSignTool("Tool 2.0"));

        [Fact]
        public void RequestInspection()
        {
            // The request and the certificate share subject, key and extensions, so every check
            // has to pass: CheckCrossRequest gives null and the FSS check lists no errors.
            byte[] request = Pki.Pem(Pki.Request(Subject, CrossExts()));
            var cert = Pki.Net(Pki.Cert(Subject, Subject, Pki.Key.Public, CrossExts()));

            Assert.True(Subject.Equivalent(CertificateHelper.GetCertRequestInfo(request).Subject));
            Assert.Null(CertificateHelper.CheckCrossRequest(cert, request));
            Assert.True(CertificateHelper.IsPublicKeyMatch(cert, request));
            Assert.Empty(CertificateHelper.CheckValidCertificateRequestFss(request));
        }

        [Fact]
        public void RequestWithSpoiledSignatureIsRefused()
        {
            byte[] request = Pki.Request(Subject, CrossExts());
            // The last byte of the DER lies in the signature bits, so the request still parses but
            // fails verification. Assert.Throws matches the exact type, so these calls must throw
            // a plain Exception, while IsPublicKeyMatch returns false instead.
            request[request.Length - 1] ^= 1;
            var cert = Pki.Net(Pki.Cert(Subject, Subject, Pki.Key.Public, CrossExts()));

            Assert.Throws<Exception>(() => CertificateHelper.GetCertRequestInfo(request));
            Assert.False(CertificateHelper.IsPublicKeyMatch(cert, request));
            Assert.Throws<Exception>(() => Utils.CheckValidCertificateRequest(request));
        }

        [Theory]
        [InlineData("CN=Other,O=Test", true, "\"Subject\"")]
        [InlineData(null, false, "BasicConstraints")]
        public void CheckCrossRequestReportsMismatch(string certSubject, bool basicConstraints, string expected)
        {
            // In the first case only the certificate's subject differs. In the second only the
            // request lacks BasicConstraints. The certificate itself always carries the full
            // extension set.
            byte[] request = Pki.Request(Subject, CrossExts(basicConstraints));
            var subject = certSubject == null ? Subject : new X509Name(certSubject);
            var cert = Pki.Net(Pki.Cert(subject, subject, Pki.Key.Public, CrossExts()));

            string error = CertificateHelper.CheckCrossRequest(cert, request);
            // Splitting on CRLF and expecting a single line checks that exactly one mismatch is
            // reported.
            Assert.Single(error.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains(expected, error);
        }

        [Theory]
        [InlineData("CN=A,1.2.643.3.141.1.1=1234567890,1.2.643.3.141.1.2=0001", null)]
        [InlineData("CN=A,1.2.643.3.141.1.1=1234567890", "1.2.643.3.141.1.2")]
        [InlineData("CN=A,1.2.643.3.141.1.1=1,1.2.643.3.141.1.1=2,1.2.643.3.141.1.2=0001", "более одного")]
        public void FssRequestNeedsOneRnsWithKp(string subject, string error)
        {
            // These requests carry no extensions, so only the subject attributes decide the
            // result. The expected text is null for a passing request, and otherwise a fragment of
            // the message of the single error.
            var errors = CertificateHelper.CheckValidCertificateRequestFss(Pki.Request(new X509Name(subject)));
            if (error == null)
                Assert.Empty(errors);
            else
                Assert.Contains(error, Assert.Single(errors).Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignerSubjectsOfCmsMessage(bool detached)
        {
            // When detached is false the data is encapsulated in the message. The certificate
            // store added to the message supplies the signer's subject, which is compared as DER
            // bytes.
            byte[] data = { 1, 2, 3, 4 };
            var cert = Pki.Cert(Subject, Subject, Pki.Key.Public);
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(Pki.Key.Private, cert, CmsSignedGenerator.DigestGost3411);
            gen.AddCertificates(Pki.Store(cert));
            byte[] signature = gen.Generate(new CmsProcessableByteArray(data), !detached).GetEncoded();

            byte[] expected = cert.SubjectDN.GetEncoded();
            Assert.Equal(expected, Assert.Single(CMSBouncyCastle.GetSignerSubjects(signature, data)));
            Assert.Equal(expected, Assert.Single(CMSBouncyCastle.GetSignerSubjectsOnly(signature, data)));
            // For a detached signature the data is required: null throws ArgumentNullException,
            // and wrong data leaves the signer's slot null rather than throwing.
            if (!detached) return;
            Assert.Throws<ArgumentNullException>(() => CMSBouncyCastle.GetSignerSubjects(signature, null));
            Assert.Null(Assert.Single(CMSBouncyCastle.GetSignerSubjects(signature, new byte[] { 9 })));
        }

        [Fact]
        public void SignerSubjectsLeaveNullForSignerWhoseCertificateIsMissing()
        {
            // Two signers sign the same encapsulated message, but only the second signer's
            // certificate is added to it. Serial 7 keeps the two issuer-and-serial pairs apart,
            // since both certificates name Subject as issuer and Cert's default serial is 1.
            var other = Pki.NewKey();
            var cert = Pki.Cert(Subject, Subject, Pki.Key.Public);
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(other.Private, Pki.Cert(new X509Name("CN=Absent"), Subject, other.Public, serial: 7), CmsSignedGenerator.DigestGost3411);
            gen.AddSigner(Pki.Key.Private, cert, CmsSignedGenerator.DigestGost3411);
            gen.AddCertificates(Pki.Store(cert));
            byte[] signature = gen.Generate(new CmsProcessableByteArray(new byte[] { 9 }), true).GetEncoded();

            // The content is encapsulated, so null data is accepted here, and only the slot of the
            // signer without a certificate is null.
            var subjects = CMSBouncyCastle.GetSignerSubjects(signature, null);
            Assert.Equal(2, subjects.Count);
            Assert.Equal(1, subjects.Count(s => s == null));
            Assert.Contains(subjects, s => s != null && s.SequenceEqual(cert.SubjectDN.GetEncoded()));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(7)]
        [InlineData(4096)]
        public void Base64StreamBothWays(int chunk)
        {
            // The certificate DER runs to a few hundred bytes, so writes of 1 and 7 bytes end in
            // the middle of a 3-byte group, while 4096 writes it all at once.
            byte[] der = Pki.Cert(Subject, Subject, Pki.Key.Public).GetEncoded();
            var text = new MemoryStream();
            var writer = new Base64BinaryStream(text, Base64BinaryStream.ConvertType.ToBase64);
            // a flush between writes, as a writer with autoflush makes, pads nothing mid-stream
            for (int i = 0; i < der.Length; i += chunk)
            {
                writer.Write(der, i, Math.Min(chunk, der.Length - i));
                writer.Flush();
            }
            writer.Close(false);
            string b64 = Convert.ToBase64String(der);
            // Expected text is 80-character lines, each followed by CRLF, except that a last
            // partial line has none. For example, 170 characters give 80+CRLF, 80+CRLF, then 10
            // with no CRLF, and 160 characters end with CRLF.
            string expected = string.Concat(Enumerable.Range(0, (b64.Length + 79) / 80)
                .Select(i => b64.Substring(i * 80, Math.Min(80, b64.Length - i * 80)) + (b64.Length - i * 80 > 80 || b64.Length % 80 == 0 ? "\r\n" : "")));
            Assert.Equal(expected, Encoding.ASCII.GetString(text.ToArray()));

            // Bare Base64 and the armoured form must both decode back to the same DER at every
            // chunk size.
            foreach (string input in new[] { expected, "-----BEGIN CERTIFICATE-----\r\n" + expected + "\r\n-----END CERTIFICATE-----\r\n" })
            {
                Assert.Equal(der, ReadAll(new Base64BinaryStream(new MemoryStream(Encoding.ASCII.GetBytes(input)), Base64BinaryStream.ConvertType.ToBinary), chunk));
                // Read as Base64, the text is passed through and ends before the trailer line.
                byte[] text64 = ReadAll(new Base64BinaryStream(new MemoryStream(Encoding.ASCII.GetBytes(input)), Base64BinaryStream.ConvertType.ToBase64), chunk);
                // The header line is dropped and the CRLF before the trailer is kept, so the
                // armoured input yields one more line end than the bare text.
                Assert.Equal(input == expected ? expected : expected + "\r\n", Encoding.ASCII.GetString(text64));
            }
        }

        /// <summary>
        /// Reads in chunk-sized pieces until Read returns 0, so reads of 1 or 7 bytes split Base64
        /// groups and lines.
        /// </summary>
        static byte[] ReadAll(Stream reader, int chunk)
        {
            var result = new MemoryStream();
            var buffer = new byte[chunk];
            int n;
            while ((n = reader.Read(buffer, 0, chunk)) > 0)
                result.Write(buffer, 0, n);
            return result.ToArray();
        }
    }
}
