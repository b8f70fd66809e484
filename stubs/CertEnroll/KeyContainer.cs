// Stand-in for the key containers of the Windows cryptographic provider behind CertEnroll and XEnroll:
// GOST R 34.10-2001 keys (provider type 75) kept as PKCS#8 files, requests and the store step done with BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CERTENROLLLib
{
    internal static class KeyContainer
    {
        const int PROV_GOST_2001_DH = 75, AT_KEYEXCHANGE = 1;

        static string Folder(bool machine) => Path.Combine(Environment.GetFolderPath(machine ?
            Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData), "CertEnroll");

        /// <summary>
        /// Unlike a Windows provider, only type 75 is accepted and each container is a plain file
        /// named after the container. Asking for a new key under a name whose file exists fails in
        /// FileMode.CreateNew with an IOException, not a CryptographicException.
        /// </summary>
        internal static ECPrivateKeyParameters Open(int providerType, int keySpec, bool machine, bool existing, ref string name)
        {
            if (providerType != PROV_GOST_2001_DH)
                throw new CryptographicException(unchecked((int)0x80090017)); // NTE_PROV_TYPE_NOT_DEF
            if (String.IsNullOrEmpty(name))
                name = Guid.NewGuid().ToString();
            string file = Path.Combine(Folder(machine), name + ".key");
            if (existing)
            {
                if (!File.Exists(file))
                    throw new CryptographicException(unchecked((int)0x80090016)); // NTE_BAD_KEYSET
                return (ECPrivateKeyParameters)PrivateKeyFactory.CreateKey(File.ReadAllBytes(file));
            }
            ECKeyPairGenerator gen = new ECKeyPairGenerator("ECGOST3410");
            gen.Init(new ECKeyGenerationParameters(keySpec == AT_KEYEXCHANGE ?
                CryptoProObjectIdentifiers.GostR3410x2001CryptoProXchA : CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, new SecureRandom()));
            ECPrivateKeyParameters key = (ECPrivateKeyParameters)gen.GenerateKeyPair().Private;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] der = PrivateKeyInfoFactory.CreatePrivateKeyInfo(key).GetEncoded();
            using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                fs.Write(der, 0, der.Length);
            return key;
        }

        static ECPoint PublicPoint(ECPrivateKeyParameters key) => key.Parameters.G.Multiply(key.D).Normalize();

        internal static string CreatePkcs10(ECPrivateKeyParameters key, X509Name subject, X509Extensions extensions)
        {
            ECPublicKeyParameters pub = new ECPublicKeyParameters("ECGOST3410", PublicPoint(key), key.PublicKeyParamSet);
            Asn1Set attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions)));
            return Convert.ToBase64String(new Pkcs10CertificationRequest(
                new Asn1SignatureFactory("GOST3411WITHECGOST3410", key), subject, pub, attributes).GetEncoded());
        }

        // Puts each certificate of the answer (a certificate or a PKCS#7) whose public key belongs to a container into My.
        internal static void Install(string base64, bool machine)
        {
            string dir = Folder(machine);
            List<ECPoint> keys = (Directory.Exists(dir) ? Directory.GetFiles(dir, "*.key") : new string[0])
                .Select(f => PublicPoint((ECPrivateKeyParameters)PrivateKeyFactory.CreateKey(File.ReadAllBytes(f)))).ToList();
            List<Org.BouncyCastle.X509.X509Certificate> certs = new X509CertificateParser().ReadCertificates(Convert.FromBase64String(base64))
                .Cast<Org.BouncyCastle.X509.X509Certificate>().Where(c => c.GetPublicKey() is ECPublicKeyParameters q &&
                    keys.Any(k => k.Equals(q.Q.Normalize()))).ToList();
            if (certs.Count == 0)
                throw new CryptographicException(unchecked((int)0x80092004)); // CRYPT_E_NOT_FOUND
            X509Store store = new X509Store(StoreName.My, machine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                // Certificates are added to My without being linked to their key container. The
                // enrollment libraries instead attach the private key to the installed
                // certificate.
                foreach (Org.BouncyCastle.X509.X509Certificate c in certs)
                    store.Add(new X509Certificate2(c.GetEncoded()));
            }
            finally
            {
                store.Close();
            }
        }
    }
}
