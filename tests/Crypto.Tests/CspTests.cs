/*
 * Exercises the CSP wrapper classes end to end: GOST hashing through several entry points, the OID
 * tables that link key, hash and signature algorithms, the life of a key container, random bytes,
 * and signing a hash then verifying it with an exported public key. The static constructor points
 * container storage at a temp folder before any test runs. NewContainer gives each test a
 * container with a fresh GUID-based name, so tests never share one. Containers lists what the
 * provider reports through a verify context. Tests that create containers delete them again
 * through CCryptProv.DeleteKeySet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using TORDALOR.Crypto;
using TORDALOR.Crypto.NET;
using Xunit;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;

namespace Crypto.Tests
{
    /// <summary>The CSP jobs on the stand-in provider of stubs/native/advapi32.</summary>
    public class CspTests
    {
        // The example message M1 of GOST R 34.11-2012 and its 256-bit hash given there.
        static readonly byte[] M1 = Encoding.ASCII.GetBytes("012345678901234567890123456789012345678901234567890123456789012");
        /// <summary>
        /// The second constant is the same message under the older algorithm, so one input shows
        /// the two hash families apart.
        /// </summary>
        const string M1Hash2012 = "9d151eefd8590b89daa6ba6cb74af9275dd051026bb149a452fd84e5e57b5500";
        // M1 under CALG_GR3411: GOST R 34.11-94 with the CryptoPro parameters.
        const string M1Hash94 = "ed4693785c993d3396f5ec0ea21df299024f970a43729c7fa326dafc7d95a25b";

        static CspTests()
        {
            // A static constructor runs before the first test of the class touches the provider,
            // so every container these tests create lands under this one temp folder.
            Environment.SetEnvironmentVariable("CSP_CONTAINERS_DIR", Path.Combine(Path.GetTempPath(), "csp-tests"));
        }

        /// <summary>
        /// BitConverter gives "9D-15-..."; stripping the dashes and lowering the case matches the
        /// form of the hash constants.
        /// </summary>
        static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();

        static string NewContainer(uint type)
        {
            // The "N" format is 32 hex digits without dashes, so each call gets a new name and a
            // parallel or repeated test cannot hit an existing container.
            string name = "csp-" + Guid.NewGuid().ToString("N");
            using (var prov = new CCryptProv())
            using (var key = new CCryptUserSigKey())
            {
                // InitCreateKeySet makes the container; the signature key is then created in it,
                // so the container returned always holds a key. Each wrapper returns 0 on success.
                Assert.Equal(0, prov.InitCreateKeySet(type, name, null, 0));
                Assert.Equal(0, key.Create(prov));
            }
            return name;
        }

        static List<string> Containers(uint type)
        {
            var names = new List<string>();
            using (var prov = new CCryptProv())
            {
                Assert.Equal(0, prov.InitVerifyContext(type, null, 0));
                string name;
                // The first call passes flag 1 and every later call passes 2 (CRYPT_NEXT). The
                // loop ends at the first nonzero return, which covers both the end of the list and
                // any failure.
                for (uint flags = 1 /*CRYPT_FIRST*/; prov.GetParamLPSTR(2 /*PP_ENUMCONTAINERS*/, out name, flags) == 0; flags = 2)
                    names.Add(name);
            }
            return names;
        }

        class Extensions : CContainerExtensionEnumT
        {
            /// <summary>
            /// Found collects every extension in enumeration order.
            /// </summary>
            public readonly List<X509Extension> Found = new List<X509Extension>();
            /// <summary>
            /// Returning true asks the enumeration to go on to the next extension.
            /// </summary>
            public override bool OnContainerExtension(X509Extension ext) { Found.Add(ext); return true; }
        }

        [Fact]
        public void ComputeHashAndHashableStreamHashTheExampleMessage()
        {
            // The OID selects the 256-bit hash, which must reproduce the published example value.
            Assert.Equal(M1Hash2012, Hex(CMS.ComputeHash(M1, new Oid("1.2.643.7.1.1.2.2"))));
            using (var stream = new HashableStream(new MemoryStream()))
            {
                // Writing in two unequal pieces checks that the stream hashes all data passed
                // through it, not just the last write.
                stream.Write(M1, 0, 10);
                stream.Write(M1, 10, M1.Length - 10);
                Assert.Equal(M1Hash94, Hex(stream.HashValue));
            }
        }

        [Fact]
        public void AlgorithmOidOfACertificateComesFromTheProviderOfItsKey()
        {
            var name = new X509Name("CN=csp");
            // The certificate is self-issued over Pki.Key's public key. Both OIDs expected below
            // are found from the provider that handles that key, with the second argument choosing
            // which kind of algorithm to look up.
            var cert = Pki.Net(Pki.Cert(name, name, Pki.Key.Public));
            Assert.Equal("1.2.643.2.2.9", CMS.GetCryptAlgOID(cert, 1));
            Assert.Equal("1.2.643.2.2.3", CMS.GetCryptAlgOID(cert, 4));
        }

        [Theory]
        [InlineData("1.2.643.2.2.19", "1.2.643.2.2.9", "1.2.643.2.2.3", WinCryptEx.PROV_GOST_94_DH)]
        [InlineData("1.2.643.7.1.1.1.1", "1.2.643.7.1.1.2.2", "1.2.643.7.1.1.3.2", 80u)]
        [InlineData("1.2.643.7.1.1.1.2", "1.2.643.7.1.1.2.3", "1.2.643.7.1.1.3.3", 81u)]
        public void OidLookupsJoinKeyHashAndSignature(string key, string hash, string signature, uint type)
        {
            // Each row runs a round trip: key plus hash gives the signature OID, the signature OID
            // gives back the key and its one hash, and the hash OID opens a provider of the
            // expected type.
            string found;
            System.Collections.Specialized.OrderedDictionary hashes;
            Assert.Equal(0, CCryptOidInfo.FindSignatureAlgorithmOid(key, hash, out found));
            Assert.Equal(signature, found);
            Assert.Equal(0, CCryptOidInfo.FindPublicKeyAlgorithmOid(signature, out found));
            Assert.Equal(key, found);
            Assert.Equal(0, CCryptOidInfo.FindHashAlgorithmOids(signature, out hashes));
            // Exactly one hash must be listed for the signature, and it must be the one the row
            // started from.
            Assert.Equal(new[] { hash }, hashes.Keys.Cast<string>());
            using (var prov = CMS.GetCryptProvByAlgorithmOID(hash, 1))
            {
                uint provType;
                Assert.Equal(0, prov.GetProvType(out provType));
                Assert.Equal(type, provType);
            }
        }

        [Fact]
        public void ContainerIsMadeListedFoundAndDeleted()
        {
            // The container already holds a signature key from NewContainer, but no extensions.
            string name = NewContainer(80);
            using (var prov = new CCryptProv())
            {
                Assert.Equal(0, prov.Initialize(80, name, null, 0));
                var ext = new Extensions();
                // A fresh container enumerates successfully with no extensions, so Found starts
                // empty.
                Assert.Equal(0, ext.Enum(prov));
                Assert.Empty(ext.Found);
                // The extension is stored as given, then read back with the same OID, the same raw
                // bytes and the critical flag still set.
                Assert.Equal(0, prov.SetContainerExtension(new X509Extension("2.5.29.37", new byte[] { 0x30, 0x03, 0x06, 0x01, 0x2a }, true)));
                Assert.Equal(0, ext.Enum(prov));
                var found = Assert.Single(ext.Found);
                Assert.Equal("2.5.29.37", found.Oid.Value);
                Assert.Equal("300306012a", Hex(found.RawData));
                Assert.True(found.Critical);
            }
            // Listing, existence check and friendly-name lookup must all see the container before
            // deletion, and none of them may see it after.
            Assert.Contains(name, Containers(80));
            Assert.True(Key.IsContainerExists(name, null, 80));
            // A container with no friendly name of its own reports its container name.
            Assert.Equal(name, Key.GetContainerFriendlyName(name, null, 80, 0));
            Assert.Equal(0, CCryptProv.DeleteKeySet(80, name, null, 0));
            Assert.False(Key.IsContainerExists(name, null, 80));
            Assert.DoesNotContain(name, Containers(80));
        }

        [Fact]
        public void RandomBytesDifferAndNoNamedProviderIsRegistered()
        {
            // Two 32-byte draws match only with negligible chance.
            Assert.NotEqual(Utility.CryptGenRandom(32), Utility.CryptGenRandom(32));
            // With 3 as the argument the test expects a value from 0 to 2.
            Assert.InRange(Utility.CryptGenRandomNumber(3), 0, 2);
            // With no named provider registered, probing gives Unknown.
            Assert.Equal(CryptoProvider.Unknown, Utility.ProbeCSP());
        }

        [Fact]
        public void GostHashStartsAnewForEachHash()
        {
            using (var hash = new GostHash())
            {
                // Hashing twice with one instance must give the same value both times, so no state
                // from the first hash carries into the second.
                Assert.Equal(M1Hash94, Hex(hash.ComputeHash(M1)));
                Assert.Equal(M1Hash94, Hex(hash.ComputeHash(M1)));
            }
        }

        // The calls GostSignature makes: a set hash value signed with a container's key, verified with
        // the public key blob imported into a verify context.
        [Fact]
        public void SignatureOfAHashVerifiesAndFailsForAChangedHash()
        {
            // Created under the GOST 2001 provider type; the signing and verifying contexts below
            // must use that same type.
            string name = NewContainer(WinCryptEx.PROV_GOST_2001_DH);
            // This digest equals M1Hash94, as the GostHash test shows; the provider signs this
            // value as given and does not hash it again.
            byte[] digest = new GostHash().ComputeHash(M1), blob, signature;
            using (var prov = new CCryptProv())
            using (var key = new CCryptUserSigKey())
            using (var hash = new CCryptGOST3411Hash())
            {
                Assert.Equal(0, prov.Initialize(WinCryptEx.PROV_GOST_2001_DH, name, null, 0));
                Assert.Equal(0, key.Initialize(prov));
                // The public key blob is exported while the private key is still available; it is
                // the only thing carried over to the verifying half.
                Assert.Equal(0, key.ExportPublicKeyBlob(out blob));
                Assert.Equal(0, hash.Initialize(prov));
                // SetValue installs a precomputed digest in place of hashing data, which is the
                // step GostSignature relies on.
                Assert.Equal(0, hash.SetValue(digest));
                Assert.Equal(0, hash.Sign(out signature, 0, WinCrypt.AT_SIGNATURE));
            }
            // The container is deleted before verifying, so verification can only depend on the
            // exported blob.
            Assert.Equal(0, CCryptProv.DeleteKeySet(WinCryptEx.PROV_GOST_2001_DH, name, null, 0));
            using (var prov = new CCryptProv())
            using (var pub = new CCryptImportKey())
            {
                // A verify context needs no container, and the imported key is enough to check
                // signatures.
                Assert.Equal(0, prov.InitVerifyContext(WinCryptEx.PROV_GOST_2001_DH, null, 0));
                Assert.Equal(0, pub.Initialize(prov, blob, new CCryptKey(), 0));
                foreach (bool changed in new[] { false, true })
                    using (var hash = new CCryptGOST3411Hash())
                    {
                        Assert.Equal(0, hash.Initialize(prov));
                        // Reversing the digest gives a different value, since its bytes are not a
                        // palindrome, so the second round must fail.
                        Assert.Equal(0, hash.SetValue(changed ? digest.Reverse().ToArray() : digest));
                        // Each round gets its own copy of the signature, so both rounds start from
                        // identical bytes whatever the call does with its argument; a nonzero
                        // return is expected only for the changed hash.
                        Assert.Equal(changed, hash.VerifySignature((byte[])signature.Clone(), pub, 0) != 0);
                    }
            }
        }
    }
}
