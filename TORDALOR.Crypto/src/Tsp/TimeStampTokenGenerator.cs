/*
 * Builds RFC 3161 time-stamp tokens that are signed through CMS.SignTimeStampResponse with an
 * X509Certificate2 holding a private key, instead of with a BouncyCastle signer. The base
 * BouncyCastle generator is kept only as storage for settings made through its setters. Those
 * settings are read back from its private fields by reflection. Generate hides the base method, so
 * it runs only when called through this type, as Response.GenerateTimeStampResponse does. It fills
 * a TstInfo from the request and the settings, then signs its DER encoding together with the
 * certificates and CRLs from the stores.
 */
namespace TORDALOR.Crypto.Tsp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using Org.BouncyCastle.Asn1.Tsp;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Asn1.Oiw;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Tsp;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Store;

    using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
    using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

    /// <summary>
    /// Класс формирования штампов времени.
    /// </summary>
    public class TimeStampTokenGenerator : Org.BouncyCastle.Tsp.TimeStampTokenGenerator
    {
        /// <summary>
        /// The certificate must have a private key, since Generate signs with it; the constructor
        /// rejects one without.
        /// </summary>
        protected X509Certificate2 certificate;
        protected string tsaPolicyOID;
        /// <summary>
        /// signedAttr and unsignedAttr may be null and are passed unchanged to
        /// CMS.SignTimeStampResponse.
        /// </summary>
        protected AttributeTable signedAttr;
        protected AttributeTable unsignedAttr;

        // BouncyCastle keeps what SetAccuracy*, SetOrdering, SetTsa, SetCertificates and SetCrls set
        // in private fields of the base generator.
        int accuracySeconds => BaseField<int>("accuracySeconds");
        int accuracyMillis => BaseField<int>("accuracyMillis");
        int accuracyMicros => BaseField<int>("accuracyMicros");
        bool ordering => BaseField<bool>("ordering");
        GeneralName tsa => BaseField<GeneralName>("tsa");
        IX509Store x509Certs => BaseField<IX509Store>("x509Certs");
        IX509Store x509Crls => BaseField<IX509Store>("x509Crls");

        /// <summary>
        /// The name must match a private instance field declared on the BouncyCastle base class
        /// exactly; the value is read from this object and cast to T.
        /// </summary>
        T BaseField<T>(string name)
        {
            return (T)typeof(Org.BouncyCastle.Tsp.TimeStampTokenGenerator).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
        }

        /// <summary>
        /// certificate.ConvertCertificate runs in the base call before the null check below, so a
        /// null certificate fails there first. The base is given no signer: it only keeps the
        /// settings, and tokens are signed in Generate below.
        /// </summary>
        public TimeStampTokenGenerator(
            X509Certificate2 certificate,
            string tsaPolicyOID,
            AttributeTable signedAttr = null,
            AttributeTable unsignedAttr = null)
            : base(new SignerInfoGeneratorBuilder().Build(null, certificate.ConvertCertificate()), Asn1DigestFactory.Get(OiwObjectIdentifiers.IdSha1), null, false)
        {
            // Checked after the base call, so only a certificate without a private key, or an
            // empty policy, reaches these exceptions.
            if (certificate == null || !certificate.HasPrivateKey)
            {
                throw new ArgumentException(@"certificate");
            }

            if (string.IsNullOrEmpty(tsaPolicyOID))
            {
                throw new ArgumentNullException(@"tsaPolicyOID");
            }

            this.certificate = certificate;
            this.tsaPolicyOID = tsaPolicyOID;
            this.unsignedAttr = unsignedAttr;
            this.signedAttr = signedAttr;
        }

        /// <summary>
        /// Declared with new, not override: a caller holding a reference typed as the BouncyCastle
        /// base class gets the base Generate instead of this one.
        /// </summary>
        public new TimeStampToken Generate(TimeStampRequest request, BigInteger serialNumber, DateTime genTime)
        {
            // The hash algorithm OID comes from the request and is paired with DER NULL
            // parameters, followed by the digest as the request carried it.
            var messageImprint = new MessageImprint(
                    new AlgorithmIdentifier(new DerObjectIdentifier(request.MessageImprintAlgOid), DerNull.Instance),
                    request.GetMessageImprintDigest());

            Accuracy accuracy = null;
            // Accuracy is added only if some component is positive, and each zero component is
            // left out; for example 1 second, 0 milliseconds and 500 microseconds give Accuracy(1,
            // null, 500).
            if (accuracySeconds > 0 || accuracyMillis > 0 || accuracyMicros > 0)
            {
                DerInteger seconds = null;
                if (accuracySeconds > 0)
                {
                    seconds = new DerInteger(accuracySeconds);
                }

                DerInteger millis = null;
                if (accuracyMillis > 0)
                {
                    millis = new DerInteger(accuracyMillis);
                }

                DerInteger micros = null;
                if (accuracyMicros > 0)
                {
                    micros = new DerInteger(accuracyMicros);
                }

                accuracy = new Accuracy(seconds, millis, micros);
            }

            // Ordering appears in the token only when it is true; false is expressed by leaving
            // the field out.
            DerBoolean derOrdering = null;
            if (ordering)
            {
                derOrdering = DerBoolean.GetInstance(ordering);
            }

            DerInteger derNonce = null;
            if (request.Nonce != null)
            {
                derNonce = new DerInteger(request.Nonce);
            }

            var derTsaPolicyOid = new DerObjectIdentifier(tsaPolicyOID);

            // A policy named in the request replaces the policy given to the constructor.
            if (request.ReqPolicy != null)
            {
                derTsaPolicyOid = new DerObjectIdentifier(request.ReqPolicy);
            }

            // The request's extensions are read through reflection on the property named
            // Extensions; if the value is not an X509Extensions, the as-cast passes null to
            // TstInfo and the token carries no extensions.
            object x509SExt = request.GetType().GetProperty(@"Extensions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic).GetValue(request, null);

            var tstInfo = new TstInfo(
                derTsaPolicyOid,
                messageImprint,
                new DerInteger(serialNumber),
                new DerGeneralizedTime(genTime),
                accuracy, derOrdering, derNonce,
                tsa,
                x509SExt as X509Extensions);

            try
            {
                // The stores come from the base generator's SetCertificates and SetCrls; each
                // certificate and CRL is passed on as its DER encoding.
                var certs = this.x509Certs.GetCertificatesFromStore();
                var encCerts = new List<byte[]>(certs.Count);

                foreach (X509Certificate cert in certs)
                {
                    encCerts.Add(cert.GetEncoded());
                }

                var crls = this.x509Crls.GetCrlsFromStore();
                var encCrls = new List<byte[]>(crls.Count);

                foreach (X509Crl crl in crls)
                {
                    encCrls.Add(crl.GetEncoded());
                }

                // The TstInfo DER is wrapped in an octet string, and that string's encoding is
                // what gets signed.
                var derTstInfo = new DerOctetString(tstInfo.GetDerEncoded());
                var cmsSignedData = new CmsSignedData(CMS.SignTimeStampResponse(certificate, derTstInfo.GetEncoded(), encCerts, encCrls, signedAttr, unsignedAttr));
                return new TimeStampToken(cmsSignedData);
            }
            catch (CmsException e)
            {
                // Each failure type is rethrown as TspException with the original as inner
                // exception, so callers need to handle only that one type.
                throw new TspException("Error generating time-stamp token", e);
            }
            catch (IOException e)
            {
                throw new TspException("Exception encoding info", e);
            }
            catch (X509StoreException e)
            {
                throw new TspException("Exception handling CertStore", e);
            }
        }
    }
}
