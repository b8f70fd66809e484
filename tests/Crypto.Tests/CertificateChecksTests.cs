/*
 * Tests CertificateHelper.IsRoot and IsCross on certificates built with Pki, and checks that
 * VerifySignature rejects null arguments.
 */
using System;
using Org.BouncyCastle.Asn1.X509;
using TORDALOR.Crypto;
using Xunit;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace Crypto.Tests
{
    /// <summary>Root and cross checks on BouncyCastle certificates; the signature check reads the handle (Windows only).</summary>
    public class CertificateChecksTests
    {
        static readonly X509Name Root = new X509Name("CN=Root CA,O=Test");
        static readonly X509Name Other = new X509Name("CN=Other CA,O=Test");
        /// <summary>
        /// A self-issued certificate (subject and issuer both Root) with the shared Pki.Key and no
        /// extensions.
        /// </summary>
        static readonly BcCert RootCert = Pki.Cert(Root, Root, Pki.Key.Public);

        /// <summary>
        /// A negative pathLen produces BasicConstraints(false), which has no CA flag; any other
        /// value produces a CA constraint with that path length.
        /// </summary>
        static X509Extensions Basic(bool critical, int pathLen) =>
            Pki.Exts(X509Extensions.BasicConstraints, critical, pathLen < 0 ? new BasicConstraints(false) : new BasicConstraints(pathLen));

        [Fact]
        public void RootAndCrossCertificates()
        {
            // A certificate with the root's subject and key, issued by Other, with critical
            // BasicConstraints and path length 0. These are the properties that make IsCross
            // return true.
            var cross = Pki.Cert(Root, Other, Pki.Key.Public, Basic(true, 0));
            Assert.True(CertificateHelper.IsRoot(RootCert));
            Assert.False(CertificateHelper.IsRoot(cross));
            Assert.True(CertificateHelper.IsCross(Pki.Net(RootCert), Pki.Net(cross)));
        }

        /// <summary>
        /// Each row breaks exactly one condition: a different subject, a new key, non-critical
        /// constraints, constraints without the CA flag, or (with null) no extensions at all.
        /// </summary>
        [Theory]
        [InlineData("CN=Other,O=Test", false, true, 0)]
        [InlineData(null, true, true, 0)]
        [InlineData(null, false, false, 0)]
        [InlineData(null, false, true, -1)]
        [InlineData(null, false, true, null)]
        public void NotCrossUnlessSameSubjectAndKeyWithCriticalZeroPathLength(string subject, bool otherKey, bool critical, int? pathLen)
        {
            var cert = Pki.Cert(subject == null ? Root : new X509Name(subject), Other, otherKey ? Pki.NewKey().Public : Pki.Key.Public,
                pathLen == null ? null : Basic(critical, pathLen.Value));
            Assert.False(CertificateHelper.IsCross(RootCert, cert));
        }

        [Fact]
        public void SignatureCheckNeedsBothCertificates()
        {
            var cert = Pki.Net(RootCert);
            // Only ParamName is checked. The null check fails before the signature is read, so
            // these asserts do not depend on Windows.
            Assert.Equal("issuerCertificate", Assert.Throws<ArgumentNullException>(() => CertificateHelper.VerifySignature(null, cert)).ParamName);
            Assert.Equal("certificate", Assert.Throws<ArgumentNullException>(() => CertificateHelper.VerifySignature(cert, null)).ParamName);
        }
    }
}
