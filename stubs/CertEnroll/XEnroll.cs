// Stand-in for the XEnroll COM library (XENROLLLib, Windows before 8): the members Enroller calls,
// building the PKCS#10 request with BouncyCastle over the key containers of KeyContainer.cs.
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using CERTENROLLLib;

namespace XENROLLLib
{
    public class CEnroll
    {
        const int AT_KEYEXCHANGE = 1, CRYPT_MACHINE_KEYSET = 32;

        public int ProviderType { get; set; }
        public int KeySpec { get; set; }
        public int LimitExchangeKeyToEncipherment { get; set; }
        public int UseExistingKeySet { get; set; }
        public string ContainerName { get; set; }
        public int GenKeyFlags { get; set; }
        public int ProviderFlags { get; set; }

        public void Reset()
        {
            ProviderType = KeySpec = LimitExchangeKeyToEncipherment = UseExistingKeySet = GenKeyFlags = ProviderFlags = 0;
            ContainerName = null;
        }

        // Usage is the comma-separated list of extended key usage OIDs; an exchange key may also sign unless limited.
        public string createPKCS10(string DNName, string Usage)
        {
            string name = ContainerName;
            var key = KeyContainer.Open(ProviderType, KeySpec, (ProviderFlags & CRYPT_MACHINE_KEYSET) != 0, UseExistingKeySet != 0, ref name);
            ContainerName = name;
            int usage = KeyUsage.DigitalSignature | KeyUsage.NonRepudiation;
            if (KeySpec == AT_KEYEXCHANGE)
                usage = KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment | (LimitExchangeKeyToEncipherment == 0 ? usage : 0);
            X509ExtensionsGenerator extensions = new X509ExtensionsGenerator();
            extensions.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(usage));
            DerObjectIdentifier[] ekus = Usage.Split(',').Where(s => s.Length > 0).Select(s => new DerObjectIdentifier(s)).ToArray();
            if (ekus.Length > 0)
                extensions.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(ekus));
            return KeyContainer.CreatePkcs10(key, new X509Name(DNName), extensions.Generate());
        }

        public void acceptResponse(string strResponse) => KeyContainer.Install(strResponse, (ProviderFlags & CRYPT_MACHINE_KEYSET) != 0);
    }
}
