/*
 * Tests the checks for qualified certificates and requests, and the helpers that read the Russian
 * registration numbers out of distinguished names. Certificates come from the shared Pki helpers,
 * with names built by Name so that numeric attributes under 1.2.643 are encoded as NumericString.
 * QualifiedExts supplies the extension set a qualified certificate carries, with the certificate
 * policies as the one varying part. The theories hold pairs of valid numbers and copies with one
 * digit changed, so each checksum rule is tested both to accept and to reject.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using TORDALOR.Crypto;
using TORDALOR.Crypto.FZ63;
using Xunit;

namespace Crypto.Tests
{
    public class FZ63Tests
    {
        /// <summary>INN, SNILS, OGRN and the like as NumericString, as qualified certificates carry them.</summary>
        class NumericConverter : X509DefaultEntryConverter
        {
            /// <summary>
            /// Only attribute OIDs under the 1.2.643 arc get NumericString; every other attribute
            /// keeps the default encoding, such as CN.
            /// </summary>
            public override Asn1Object GetConvertedValue(DerObjectIdentifier oid, string value) =>
                oid.Id.StartsWith("1.2.643.") ? new DerNumericString(value) : base.GetConvertedValue(oid, value);
        }

        /// <summary>
        /// X509Name takes the converter at construction, so it decides the encoding of every value
        /// in the name.
        /// </summary>
        static X509Name Name(string dn) => new X509Name(dn, new NumericConverter());

        /// <summary>
        /// The issuer name holds 7707083893 under 1.2.643.100.4, which later reads back as the
        /// issuer's INNLE component, and an OGRN that the OgrnChecksum theory accepts.
        /// </summary>
        const string CA = "CN=Test CA,O=Test CA,1.2.643.100.4=7707083893,1.2.643.100.1=1027700132195";
        /// <summary>
        /// SNILS 11223344595 sits under 1.2.643.100.3 and the 12-digit INN under 1.2.643.3.131.1.1.
        /// The name helper is expected to join SURNAME and GIVENNAME, not to copy CN.
        /// </summary>
        const string Person = "CN=Иванов Иван,SURNAME=Иванов,GIVENNAME=Иван Иванович,1.2.643.3.131.1.1=500100732259,1.2.643.100.3=11223344595";

        /// <summary>
        /// Pki.Exts takes triples of OID, critical flag and value. Only KeyUsage is critical, each
        /// policy OID becomes its own PolicyInformation, and the authority key identifier names the
        /// CA with serial 1, which GetAuthorityCertSerialNumber returns as the single byte 1.
        /// </summary>
        static X509Extensions QualifiedExts(params DerObjectIdentifier[] policies) => Pki.Exts(
            Oids.SubjectSignTool, false, new SubjectSignTool("СКЗИ 4.0"),
            Oids.IssuerSignTool, false, new IssuerSignTool(new DerUtf8String("СКЗИ 4.0"), new DerUtf8String("УЦ 2.0"), new DerUtf8String("СФ/124-1"), new DerUtf8String("СФ/128-2")),
            X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier((byte[])null, new GeneralNames(new GeneralName(Name(CA))), BigInteger.One),
            X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation),
            X509Extensions.CertificatePolicies, false, new DerSequence(policies.Select(p => (Asn1Encodable)new PolicyInformation(p)).ToArray()),
            Oids.IdentificationKind, false, new DerInteger(0));

        [Fact]
        public void QualifiedCertificateChecksAndNameParts()
        {
            var cert = Pki.Net(Pki.Cert(Name(Person), Name(CA), Pki.Key.Public, QualifiedExts(Oids.KC1, Oids.KC2), 2));

            // A certificate carrying every required part passes both checks: the list check
            // returns no errors and the throwing check returns null.
            Assert.Empty(Utils.IsValidCertificate(cert.ConvertCertificate()));
            Assert.Null(Utils.ValidateCertificate(cert));
            Assert.True(Utils.IsQualifiedCertificate(cert));
            Assert.Equal("УЦ 2.0", Utils.GetIssuerSignToolStrings(cert).cATool);
            // With policies KC1 and KC2 present, the highest is KC2, which matches crypto tool
            // class 2.
            Assert.Equal(Oids.KC2, Utils.GetMaxCertificatePolicy(cert));
            Assert.Equal(2, Utils.GetCryptToolMaxClass(cert));
            Assert.Equal(new byte[] { 1 }, Utils.GetAuthorityCertSerialNumber(cert));

            Assert.Equal("11223344595", Helper.GetSubjectComponentBouncyCastle(cert, Oids.SNILS.Id));
            Assert.Equal("7707083893", Helper.GetIssuerComponentBouncyCastle(cert, Oids.INNLE.Id));
            Assert.Equal("500100732259", Helper.GetInnFromCertificate(cert));
            // The full name comes from the surname plus the given names, not from the shorter CN.
            Assert.Equal("Иванов Иван Иванович", Helper.GetFioFromNameComponent(cert.SubjectName.Name));
        }

        [Fact]
        public void QualifiedCertificateWithOverlongNameIsRejected()
        {
            // The CN is replaced with 65 characters; exactly one error comes back and it names the
            // CN attribute.
            var cert = Pki.Net(Pki.Cert(Name(Person.Replace("CN=Иванов Иван", "CN=" + new string('И', 65))), Name(CA), Pki.Key.Public, QualifiedExts(Oids.KC1), 5));
            Assert.Contains("CN (2.5.4.3)", Assert.Single(Utils.IsValidCertificate(cert.ConvertCertificate())).Message);
        }

        [Fact]
        public void SerialNumberToHexReadsAnUnsignedNumber()
        {
            // The leading byte 0x80 has its high bit set. Read as signed, it would give a negative
            // number, so "8001" shows the bytes are read as unsigned.
            Assert.Equal("8001", Helper.SerialNumberToHEX(new byte[] { 0x80, 0x01 }));
        }

        /// <summary>
        /// In each row one number is valid and the other has one digit changed: SNILS ending 94 in
        /// place of 95 in the first row, and the INN's 11th digit 5 made 4 in the second. The error
        /// message must name the faulty field.
        /// </summary>
        [Theory]
        [InlineData("CN=A,1.2.643.3.131.1.1=500100732259,1.2.643.100.3=11223344594", "СНИЛС")]
        [InlineData("CN=A,1.2.643.3.131.1.1=500100732249,1.2.643.100.3=11223344595", "ИНН")]
        public void QualifiedCertificateWithBadNumberIsRejected(string subject, string field)
        {
            var cert = Pki.Net(Pki.Cert(Name(subject), Name(CA), Pki.Key.Public, QualifiedExts(Oids.KC1), 3));
            Assert.Contains(field, Assert.ThrowsAny<Exception>(() => Utils.ValidateCertificate(cert)).Message);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void QualifiedRequestNeedsExtendedKeyUsage(bool eku)
        {
            // The critical key usage extension is always present; the client-auth extended key
            // usage is appended only when eku is true.
            var ku = new object[] { X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature) };
            var exts = Pki.Exts(eku ? ku.Concat(new object[] { X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPClientAuth) }).ToArray() : ku);
            // The request goes through Pki.Pem, so the checker reads PEM text, not DER.
            var errors = Utils.CheckValidCertificateRequest(Pki.Pem(Pki.Request(Name(Person), exts)));
            if (eku)
                Assert.Empty(errors);
            else
                Assert.Contains("ExtendedKeyUsage", Assert.Single(errors).Message);
        }

        [Fact]
        public void QualifiedRequestTakesUsagesFromEitherAttribute()
        {
            var usages = Pki.Exts(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature),
                X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPClientAuth));
            // DER sorts the set by encoding, so the longer attribute without usages is read last.
            var other = Pki.Exts(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(new byte[64]));
            // The usages are in the PKCS#9 extension request attribute and the other extension is
            // in the Microsoft attribute. The request is valid only if the checker finds the
            // usages even though another extension attribute follows them.
            var attrs = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(usages)),
                new AttributePkcs(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes, new DerSet(other)));
            // The attributes go into the request and are signed as they are, so the order DER gave
            // them is what the checker sees.
            var request = new Pkcs10CertificationRequest(Pki.Sig, Name(Person), Pki.Key.Public, attrs, Pki.Key.Private);
            Assert.Empty(Utils.CheckValidCertificateRequest(Pki.Pem(request.GetEncoded())));
        }

        /// <summary>
        /// Policies are 1.2.643.100.113.N. The maximum is found only when the classes start at 1
        /// with no gaps: {1} gives 1 and {1,2,3} gives 3, while {1,3} and {2} throw.
        /// </summary>
        [Theory]
        [InlineData(new[] { "1" }, "1.2.643.100.113.1")]
        [InlineData(new[] { "1", "2", "3" }, "1.2.643.100.113.3")]
        [InlineData(new[] { "1", "3" }, null)]
        [InlineData(new[] { "2" }, null)]
        public void MaxPolicyNeedsLeadingRunOfClasses(string[] classes, string max)
        {
            var cert = Pki.Net(Pki.Cert(Name(Person), Name(CA), Pki.Key.Public,
                QualifiedExts(classes.Select(c => new DerObjectIdentifier("1.2.643.100.113." + c)).ToArray()), 4));
            if (max == null)
                Assert.Throws<FZ63Exception>(() => Utils.GetMaxCertificatePolicy(cert));
            else
                Assert.Equal(max, Utils.GetMaxCertificatePolicy(cert).Id);
        }

        /// <summary>
        /// 7707083893 with weights 2,4,10,3,5,9,4,6,8 over its first nine digits sums to 267, and
        /// 267 mod 11 is 3, its last digit. Ending in 4 it throws, and eight digits throw. With
        /// juridical true, the zero-padded 12-digit form is expected to pass, while the bare
        /// 10-digit form gives false.
        /// </summary>
        [Theory]
        [InlineData("7707083893", null, true)]
        [InlineData("007707083893", true, true)]
        [InlineData("7707083893", true, false)]
        [InlineData("500100732259", false, true)]
        [InlineData("7707083894", null, null)]
        [InlineData("500100732250", false, null)]
        [InlineData("77070838", null, null)]
        public void InnChecksum(string inn, bool? juridical, bool? valid)
        {
            if (valid == null)
                Assert.ThrowsAny<Exception>(() => Utils.IsValidInn(inn, juridical));
            else
                Assert.Equal(valid.Value, Utils.IsValidInn(inn, juridical));
        }

        /// <summary>
        /// For 1027700132195, the first twelve digits mod 11 give 5 (alternating digit sum from the
        /// right), which matches the last digit. Changing the last digit to 4 or the first digit to
        /// 3 breaks that. All zeros give remainder 0 and pass.
        /// </summary>
        [Theory]
        [InlineData("1027700132195", true)]
        [InlineData("1027700132194", false)]
        [InlineData("3027700132195", false)]
        [InlineData("0000000000000", true)]
        public void OgrnChecksum(string ogrn, bool valid)
        {
            if (valid)
                Utils.CheckOgrn(ogrn);
            else
                Assert.ThrowsAny<Exception>(() => Utils.CheckOgrn(ogrn));
        }

        /// <summary>
        /// The valid OGRNIP and a copy with its last digit raised by one show the check digit is
        /// tested; a changed leading digit is rejected as well.
        /// </summary>
        [Theory]
        [InlineData("304500116000157", true)]
        [InlineData("304500116000158", false)]
        [InlineData("504500116000157", false)]
        public void OgrnipChecksum(string ogrnip, bool valid)
        {
            if (valid)
                Utils.CheckOgrnip(ogrnip);
            else
                Assert.ThrowsAny<Exception>(() => Utils.CheckOgrnip(ogrnip));
        }

        /// <summary>
        /// For 11223344595, the first nine digits weighted 9 down to 1 sum to 95, the final two
        /// digits. The rows with 96, an 11-digit number of mostly zeros, and ten digits must throw.
        /// </summary>
        [Theory]
        [InlineData("11223344595", true)]
        [InlineData("11223344596", false)]
        [InlineData("00000000100", false)]
        [InlineData("1122334459", false)]
        public void SnilsChecksum(string snils, bool valid)
        {
            if (valid)
                Assert.True(Utils.CheckSnils(snils));
            else
                Assert.ThrowsAny<Exception>(() => Utils.CheckSnils(snils));
        }

        /// <summary>
        /// The type follows from which numbers appear. An INN with an INNLE (1.2.643.100.4) gives
        /// Juridical, and so does a zero-padded INN alone. An INN plus an OGRNIP (1.2.643.100.5)
        /// gives IP, an INN alone gives Individual, and an INN with an OGRN (1.2.643.100.1) but no
        /// INNLE gives None.
        /// </summary>
        [Theory]
        [InlineData("CN=A,1.2.643.100.4=7707083893,1.2.643.3.131.1.1=500100732259", Utils.PersonType.Juridical)]
        [InlineData("CN=A,1.2.643.3.131.1.1=007707083893", Utils.PersonType.Juridical)]
        [InlineData("CN=A,1.2.643.3.131.1.1=500100732259,1.2.643.100.5=304500116000157", Utils.PersonType.IP)]
        [InlineData("CN=A,1.2.643.3.131.1.1=500100732259", Utils.PersonType.Individual)]
        [InlineData("CN=A,1.2.643.3.131.1.1=500100732259,1.2.643.100.1=1027700132195", Utils.PersonType.None)]
        public void PersonTypeFromSubject(string dn, Utils.PersonType type)
        {
            // GetPersonType reads the raw ASN.1 sequence of the name; the first argument is the
            // label for this name.
            Assert.Equal(type, Utils.GetPersonType("Subject", (DerSequence)Name(dn).ToAsn1Object()));
        }

        [Fact]
        public void PersonTypeNeedsExactlyOneInn()
        {
            // A name with no INN of any kind gives no type at all; it throws an FZ63Exception with
            // Error severity.
            var e = Assert.Throws<FZ63Exception>(() => Utils.GetPersonType("Subject", (DerSequence)Name("CN=A,O=B").ToAsn1Object()));
            Assert.Equal(FZ63Exception.SeverityType.Error, e.Severity);
        }

        /// <summary>
        /// These names use the ", " separated string form. The rows show the short keys SN, G and
        /// T, the OID. prefix being matched by the bare OID, and an empty string for a component
        /// that is absent.
        /// </summary>
        [Theory]
        [InlineData("CN=Иванов Иван, SN=Иванов, G=Иван, O=Org", "SN", "Иванов")]
        [InlineData("CN=Иванов Иван, SN=Иванов, G=Иван, O=Org", "CN", "Иванов Иван")]
        [InlineData("ST=Moscow, T=Boss, CN=A", "T", "Boss")]
        [InlineData("CN=A, OID.1.2.643.100.3=11223344595, O=Org", "1.2.643.100.3", "11223344595")]
        [InlineData("CN=A, O=Org", "SN", "")]
        public void NameComponentParsing(string name, string component, string value)
        {
            Assert.Equal(value, Helper.GetNameComponent(name, component));
        }

        [Fact]
        public void FioFromSubjectWithoutSurnameIsTheCommonName()
        {
            // Without a surname component the whole CN is returned as the name.
            Assert.Equal("ООО Ромашка", Helper.GetFioFromNameComponent("CN=ООО Ромашка, O=Org"));
        }

        /// <summary>
        /// The INNLE of the CA name is returned as it is, a zero-padded 12-digit INN loses its two
        /// leading zeros, and a name with neither gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(CA, "7707083893")]
        [InlineData("CN=A,1.2.643.3.131.1.1=007707083893", "7707083893")]
        [InlineData("CN=A,O=B", "")]
        public void InnFromCertificate(string subject, string inn)
        {
            Assert.Equal(inn, Helper.GetInnFromCertificate(Pki.Net(Pki.Cert(Name(subject), Name(CA), Pki.Key.Public))));
        }

        [Theory]
        [InlineData(new[] { "1.3.6.1.5.5.7.3.2", "1.2.643.3.126.12.3" }, true)]
        [InlineData(new[] { "1.3.6.1.5.5.7.3.2" }, false)]
        [InlineData(new string[0], false)]
        public void AbonentRegistrationNeedsEku(string[] usages, bool allowed)
        {
            // For an empty row no extension set is passed at all, so a certificate with no
            // extended key usage must also be refused.
            var exts = usages.Length == 0 ? null : Pki.Exts(X509Extensions.ExtendedKeyUsage, false,
                new ExtendedKeyUsage((System.Collections.IEnumerable)usages.Select(u => new DerObjectIdentifier(u)).ToList()));
            // Registration is allowed only when client auth and 1.2.643.3.126.12.3 are both
            // present; client auth alone is not enough.
            Assert.Equal(allowed, Helper.HaveRightsToRegAbonent(Pki.Net(Pki.Cert(Name(Person), Name(CA), Pki.Key.Public, exts))));
        }
    }
}
