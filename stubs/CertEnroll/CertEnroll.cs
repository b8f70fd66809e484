// Stand-in for the CertEnroll COM library (CERTENROLLLib, Windows 8 and later): the members Enroller calls,
// building the PKCS#10 request with BouncyCastle over the key containers of KeyContainer.cs.
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;

namespace CERTENROLLLib
{
    public enum X509KeySpec { XCN_AT_KEYEXCHANGE = 1 }
    public enum X509PrivateKeyUsageFlags { XCN_NCRYPT_ALLOW_SIGNING_FLAG = 2 }
    public enum X509ProviderType { }
    public enum X509PrivateKeyExportFlags { XCN_NCRYPT_ALLOW_EXPORT_FLAG = 1 }
    public enum X509CertificateEnrollmentContext { ContextUser = 1, ContextMachine = 2 }
    public enum X500NameFlags { XCN_CERT_NAME_STR_NONE = 0 }
    public enum EncodingType { XCN_CRYPT_STRING_BASE64 = 1 }
    public enum InstallResponseRestrictionFlags { AllowUntrustedRoot = 4 }

    // The bits of the X.509 KeyUsage extension.
    public enum X509KeyUsageFlags
    {
        XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE = KeyUsage.DataEncipherment,
        XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE = KeyUsage.KeyEncipherment,
        XCN_CERT_NON_REPUDIATION_KEY_USAGE = KeyUsage.NonRepudiation,
        XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE = KeyUsage.DigitalSignature
    }

    public class CX509PrivateKey
    {
        public X509KeySpec KeySpec { get; set; }
        public X509PrivateKeyUsageFlags KeyUsage { get; set; }
        public X509ProviderType ProviderType { get; set; }
        public bool MachineContext { get; set; }
        public bool Existing { get; set; }
        public string ContainerName { get; set; }
        public X509PrivateKeyExportFlags ExportPolicy { get; set; }

        internal ECPrivateKeyParameters Open()
        {
            string name = ContainerName;
            ECPrivateKeyParameters key = KeyContainer.Open((int)ProviderType, (int)KeySpec, MachineContext, Existing, ref name);
            ContainerName = name;
            return key;
        }
    }

    public class CObjectId
    {
        internal DerObjectIdentifier Oid;

        public void InitializeFromValue(string strValue) => Oid = new DerObjectIdentifier(strValue);
    }

    public class CObjectIds
    {
        internal readonly List<CObjectId> Items = new List<CObjectId>();

        public int Count => Items.Count;

        public void Add(CObjectId pVal) => Items.Add(pVal);
    }

    public class CX509Extension
    {
        internal DerObjectIdentifier Oid;
        internal bool Critical;
        internal Asn1Encodable Value;
    }

    public class CX509ExtensionKeyUsage : CX509Extension
    {
        public void InitializeEncode(X509KeyUsageFlags UsageFlags)
        {
            Oid = X509Extensions.KeyUsage;
            Critical = true;
            Value = new KeyUsage((int)UsageFlags);
        }
    }

    public class CX509ExtensionEnhancedKeyUsage : CX509Extension
    {
        public void InitializeEncode(CObjectIds pValue)
        {
            Oid = X509Extensions.ExtendedKeyUsage;
            Value = new ExtendedKeyUsage(pValue.Items.Select(o => o.Oid).ToList());
        }
    }

    public class CX509Extensions
    {
        internal readonly List<CX509Extension> Items = new List<CX509Extension>();

        public void Add(CX509Extension pVal) => Items.Add(pVal);
    }

    public class CX500DistinguishedName
    {
        internal X509Name Name;

        /// <summary>
        /// The name flags are ignored in this stub, and the text is always parsed by BouncyCastle's
        /// X509Name. In CertEnroll, X500NameFlags decide how the string is parsed.
        /// </summary>
        public void Encode(string strName, X500NameFlags NameFlags) => Name = new X509Name(strName);
    }

    public class CX509CertificateRequestPkcs10
    {
        internal CX509PrivateKey PrivateKey;

        public CX509Extensions X509Extensions { get; } = new CX509Extensions();
        public CX500DistinguishedName Subject { get; set; }

        /// <summary>
        /// Only the key is stored; the context and template name are ignored. The key container is
        /// not opened until CreateRequest.
        /// </summary>
        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext Context, CX509PrivateKey pKey, string strTemplateName)
        {
            PrivateKey = pKey;
        }
    }

    public interface IX509Enrollment
    {
        void InitializeFromRequest(CX509CertificateRequestPkcs10 pRequest);
        string CreateRequest(EncodingType Encoding);
        void Initialize(X509CertificateEnrollmentContext Context);
        void InstallResponse(InstallResponseRestrictionFlags Restrictions, string strResponse, EncodingType Encoding, string strPassword);
    }

    public class CX509Enrollment : IX509Enrollment
    {
        CX509CertificateRequestPkcs10 request;
        bool machine;

        public void InitializeFromRequest(CX509CertificateRequestPkcs10 pRequest) => request = pRequest;

        /// <summary>
        /// Encoding is ignored, so the result is always Base64, unlike CertEnroll, which writes the
        /// encoding asked for. Each call opens the container again.
        /// </summary>
        public string CreateRequest(EncodingType Encoding)
        {
            X509ExtensionsGenerator extensions = new X509ExtensionsGenerator();
            foreach (CX509Extension e in request.X509Extensions.Items)
                extensions.AddExtension(e.Oid, e.Critical, e.Value);
            return KeyContainer.CreatePkcs10(request.PrivateKey.Open(), request.Subject.Name, extensions.Generate());
        }

        public void Initialize(X509CertificateEnrollmentContext Context) => machine = Context == X509CertificateEnrollmentContext.ContextMachine;

        /// <summary>
        /// Restrictions, encoding and password are ignored; the response must be Base64.
        /// </summary>
        public void InstallResponse(InstallResponseRestrictionFlags Restrictions, string strResponse, EncodingType Encoding, string strPassword) =>
            KeyContainer.Install(strResponse, machine);
    }
}
