/*
 * Builds CMS messages in memory with BouncyCastle and checks what TORDALOR.Crypto's CMS helpers
 * read from them. The messages are signed with fresh RSA keys and certificates from Pki whose
 * issuer is their own subject. Key, Cert, Token and Table are the shared builders, and each test
 * makes its own keys and certificates, so no state passes between tests. The cases cover a signer
 * with a countersigner, a signer without signed attributes, adding digest algorithms, detached
 * detection, and timestamp tokens whose TSA certificate is in the token, in the message or
 * nowhere.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using TORDALOR.Crypto;
using Xunit;
using Attr = Org.BouncyCastle.Asn1.Cms.Attribute;
using Cms = Org.BouncyCastle.Asn1.Cms;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Crypto.Tests
{
    public class CmsTests
    {
        /// <summary>
        /// These are the signed bytes in every test. Token hashes the same bytes, so each timestamp
        /// imprint matches the signed content.
        /// </summary>
        static readonly byte[] Content = { 1, 2, 3, 4, 5 };

        static AsymmetricCipherKeyPair Key()
        {
            var g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            // Each call makes a new 1024-bit RSA pair, so no two certificates in a test share a
            // key.
            return g.GenerateKeyPair();
        }

        /// <summary>
        /// The cn text is joined after "CN=" as it stands, so a caller can add more name parts.
        /// With tsa set, the certificate gets a critical extended key usage of timestamping only,
        /// which RFC 3161 asks of a TSA certificate.
        /// </summary>
        static X509Certificate Cert(string cn, AsymmetricCipherKeyPair key, bool tsa = false) =>
            Pki.Cert(new X509Name("CN=" + cn), new X509Name("CN=" + cn), key.Public,
                tsa ? Pki.Exts(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping)) : null);

        static byte[] Token(AsymmetricCipherKeyPair key, X509Certificate cert, bool embed)
        {
            var g = new TimeStampTokenGenerator(key.Private, cert, TspAlgorithms.Sha256, "1.2.3.4");
            g.SetCertificates(Pki.Store(cert));
            var r = new TimeStampRequestGenerator();
            r.SetCertReq(embed);
            var request = r.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", Content));
            // The imprint is the SHA-256 of Content, the token serial is always 1 and the time is
            // the current UTC time.
            return g.Generate(request, BigInteger.One, DateTime.UtcNow).GetEncoded();
        }

        static Org.BouncyCastle.Asn1.Cms.AttributeTable Table(DerObjectIdentifier oid, byte[] value)
        {
            // Decodes the value and wraps it as the only attribute of a table, to be used as a
            // signer's signed or unsigned attributes.
            return new Org.BouncyCastle.Asn1.Cms.AttributeTable(new DerSet(new Attr(oid, new DerSet(Asn1Object.FromByteArray(value)))));
        }

        [Fact]
        public void GetSignaturesParsesSignerAndCounterSignature()
        {
            var key = Key(); var cert = Cert("Signer", key);
            var key2 = Key(); var cert2 = Cert("Counter signer", key2);
            var g = new CmsSignedDataGenerator();
            g.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256);
            // Both certificates go into the message, so the countersigner's certificate can be
            // found there as well as the signer's.
            g.AddCertificates(Pki.Store(cert, cert2));
            var signed = g.Generate(new CmsProcessableByteArray(Content), true);
            var signer = signed.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            var cg = new CmsSignedDataGenerator();
            cg.AddSigner(key2.Private, cert2, CmsSignedGenerator.DigestSha256);
            var counter = cg.GenerateCounterSigners(signer);
            // The countersignature is made over the first signer and attached to its unsigned
            // attributes. AddCounterSigners and ReplaceSigners return new objects, so both results
            // must be reassigned or the message would have no countersignature.
            signer = SignerInformation.AddCounterSigners(signer, counter);
            signed = CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(new ArrayList { signer }));

            var signatures = CMS.GetSignatures(signed.GetEncoded());

            var s = Assert.Single(signatures);
            var c1 = new X509Certificate2(cert.GetEncoded());
            Assert.Equal(c1.SerialNumber, s.IssuerSerial.SerialNumber);
            Assert.Equal(c1.Issuer, s.IssuerSerial.IssuerName);
            Assert.Equal(c1.Thumbprint, s.Certificate.Thumbprint);
            Assert.Equal(CmsSignedGenerator.DigestSha256, s.HashAlgorithmOID);
            Assert.Equal(DigestUtilities.CalculateDigest("SHA256", Content), s.MessageDigest);
            Assert.Equal(signer.GetSignature(), s.EncryptedHash);
            // CMSG_SIGNER_INFO must equal the DER of the signer's own SignerInfo byte for byte,
            // and the countersignature's likewise below.
            Assert.Equal(signer.ToSignerInfo().GetDerEncoded(), s.CMSG_SIGNER_INFO);
            var cs = Assert.Single(s.GetCounterSignatures());
            Assert.Equal((uint)CMS.Signature.SignatureKind.CounterSignature, cs.Kind);
            Assert.Same(s, cs.Parent);
            // The countersignature refers back to the same parent object, is first at index 0 and
            // has no nested signatures.
            Assert.Equal(0, cs.Index);
            Assert.Equal(new X509Certificate2(cert2.GetEncoded()).Thumbprint, cs.Certificate.Thumbprint);
            Assert.Equal(counter.GetSigners().Cast<SignerInformation>().Single().ToSignerInfo().GetDerEncoded(), cs.CMSG_SIGNER_INFO);
            Assert.Empty(cs.InnerSignatures);
        }

        [Fact]
        public void GetSignaturesListsSignerWithoutSignedAttributes()
        {
            var key = Key(); var cert = Cert("Signer", key);
            var g = new CmsSignedDataGenerator();
            // Passing null attribute generators leaves the signer without signed attributes, as
            // the next line confirms. With no message-digest attribute to read, the test checks
            // only identity, digest algorithm and signature value.
            g.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256, (CmsAttributeTableGenerator)null, null);
            var signed = g.Generate(new CmsProcessableByteArray(Content), true);
            var signer = signed.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            Assert.Null(signer.SignedAttributes);

            var s = Assert.Single(CMS.GetSignatures(signed.GetEncoded()));
            var c1 = new X509Certificate2(cert.GetEncoded());
            Assert.Equal(c1.SerialNumber, s.IssuerSerial.SerialNumber);
            Assert.Equal(c1.Issuer, s.IssuerSerial.IssuerName);
            Assert.Equal(CmsSignedGenerator.DigestSha256, s.HashAlgorithmOID);
            Assert.Equal(signer.GetSignature(), s.EncryptedHash);
        }

        [Fact]
        public void AddMessgeDigestAlgorithmsAddsOnlyOidsTheMessageLacks()
        {
            var key = Key(); var cert = Cert("Signer", key);
            var g = new CmsSignedDataGenerator();
            g.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256);
            // Decodes the generated message down to its SignedData so that its parts can be reused
            // in the rebuilt message.
            var sd = Cms.SignedData.GetInstance(g.Generate(new CmsProcessableByteArray(Content), true).ContentInfo.Content);
            // digestAlgorithms written without parameters, as GOST ones normally are
            var message = new Cms.ContentInfo(Cms.CmsObjectIdentifiers.SignedData, new Cms.SignedData(
                new DerSet(new AlgorithmIdentifier(new DerObjectIdentifier(CmsSignedGenerator.DigestSha256))),
                sd.EncapContentInfo, sd.Certificates, sd.CRLs, sd.SignerInfos)).GetEncoded();

            // The message lists SHA-256 only, so asking for SHA-256 and SHA-1 must add just SHA-1.
            // The list is sorted before comparing because its order is not fixed. As strings,
            // SHA-1's 1.3.14.3.2.26 sorts before SHA-256's 2.16.840.1.101.3.4.2.1, which gives the
            // expected order.
            var result = CMS.AddMessgeDigestAlgorithms(message, new[] { CmsSignedGenerator.DigestSha256, CmsSignedGenerator.DigestSha1 });
            Assert.Equal(new[] { CmsSignedGenerator.DigestSha1, CmsSignedGenerator.DigestSha256 }, CMS.GetMessgeDigestAlgorithms(result).OrderBy(o => o));
            // When the message already has every OID asked for, it must come back unchanged, byte
            // for byte.
            Assert.Equal(message, CMS.AddMessgeDigestAlgorithms(message, new[] { CmsSignedGenerator.DigestSha256 }));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void IsDetached(bool detached)
        {
            var key = Key(); var cert = Cert("Signer", key);
            var g = new CmsSignedDataGenerator();
            g.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256);
            // Generate's second argument says whether to encapsulate the content, so it is the
            // opposite of detached.
            var signed = g.Generate(new CmsProcessableByteArray(Content), !detached);
            Assert.Equal(detached, CMS.IsDetached(new MemoryStream(signed.GetEncoded())));
        }

        [Theory]
        [InlineData(true, false, true)]   // the TSA certificate in the token
        [InlineData(false, true, true)]   // only in the message: found in the pool
        [InlineData(false, false, false)] // nowhere: not valid
        public void GetSignatureTimeStamps(bool inToken, bool inMessage, bool valid)
        {
            // The cn text becomes CN=Signer,O=Verifier,C=RU, a subject with three parts.
            var key = Key(); var cert = Cert("Signer,O=Verifier,C=RU", key);
            var tsaKey = Key(); var tsa = Cert("TSA", tsaKey, true);
            // Both tokens stamp Content and carry the TSA certificate only when inToken is set.
            // The content timestamp goes into the signed attributes and the signature timestamp
            // into the unsigned ones.
            var signed = Table(PkcsObjectIdentifiers.IdAAEtsContentTimestamp, Token(tsaKey, tsa, inToken));
            var unsigned = Table(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, Token(tsaKey, tsa, inToken));
            var g = new CmsSignedDataGenerator();
            g.AddSigner(key.Private, cert, CmsSignedGenerator.DigestSha256, signed, unsigned);
            // With inMessage set, the TSA certificate joins the message's certificates. That is
            // the pool searched when the token itself lacks the certificate.
            g.AddCertificates(inMessage ? Pki.Store(cert, tsa) : Pki.Store(cert));
            // The message is generated detached, so the timestamps are read from the attributes
            // alone.
            var message = g.Generate(new CmsProcessableByteArray(Content), false).GetEncoded();

            var result = Assert.Single(CMS.GetSignatureTimeStamps(new MemoryStream(message)));

            var c1 = new X509Certificate2(cert.GetEncoded());
            Assert.Equal(c1.SerialNumber, result.IssuerSerial.SerialNumber);
            Assert.Equal(c1.Issuer, result.IssuerSerial.IssuerName);
            // The content timestamp, from the signed attributes, must come before the signature
            // timestamp.
            Assert.Equal(new[] { CMS.Signature.SignatureKind.MessageTimeStamp, CMS.Signature.SignatureKind.SignatureTimeStamp }, result.TimeStamps.Select(t => t.Kind).ToArray());
            foreach (var t in result.TimeStamps)
            {
                Assert.Equal(valid, t.Valid);
                // Validity follows whether the TSA certificate was found in the token or in the
                // message. When it was found in neither, TSACertificate must be null.
                Assert.Equal(valid ? new X509Certificate2(tsa.GetEncoded()).Thumbprint : null, t.TSACertificate?.Thumbprint);
            }
        }
    }
}
