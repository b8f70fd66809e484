/*
 * Signs and verifies like Signature, but picks the hash algorithm from an OID table instead of
 * fixing it. Signing looks up the hash by the certificate's public key algorithm OID. Verifying
 * takes a signature algorithm OID from the caller and asks CMS for a provider that supports the
 * resulting hash OID. In the verify methods, an OID outside the table throws NotSupportedException
 * before any provider is opened. Native failures go through Utility.ThrowIfFailed, while the
 * verify methods return their check result as an int.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Security.Cryptography.X509Certificates;


namespace TORDALOR.Crypto
{
	static class SignatureUni
	{
		/// <summary>
		/// Both the plain 3410 and the combined 3410_3411 OIDs of a family map to the same hash.
		/// The 94 and 2001 families share GOST_94_3411, while each 2012 size has its own hash; for
		/// example, GOST_2012_512_3410 gives GOST_2012_512_3411.
		/// </summary>
		static readonly Dictionary<string, string> _signHash = new Dictionary<string, string>
		{
			{ GostOids.GOST_94_3410.Id, GostOids.GOST_94_3411.Id },
			{ GostOids.GOST_94_3410_3411.Id, GostOids.GOST_94_3411.Id },
			{ GostOids.GOST_2001_3410.Id, GostOids.GOST_94_3411.Id },
			{ GostOids.GOST_2001_3410_3411.Id, GostOids.GOST_94_3411.Id },
			{ GostOids.GOST_2012_256_3410.Id, GostOids.GOST_2012_256_3411.Id },
			{ GostOids.GOST_2012_256_3410_3411.Id, GostOids.GOST_2012_256_3411.Id },
			{ GostOids.GOST_2012_512_3410.Id, GostOids.GOST_2012_512_3411.Id },
			{ GostOids.GOST_2012_512_3410_3411.Id, GostOids.GOST_2012_512_3411.Id },
		};

		/// <summary>
		/// An unmatched OID throws NotSupportedException with the OID as its message. A null OID
		/// makes the dictionary throw ArgumentNullException instead.
		/// </summary>
		public static string GetHashAlgorithmOid(string signatureAlgorithmOid)
		{
			string oid;
			if (_signHash.TryGetValue(signatureAlgorithmOid, out oid))
			{
				return oid;
			}

			throw new NotSupportedException(signatureAlgorithmOid);
		}

		public static byte[] Sign(X509Certificate2 certificate, Stream data)
		{
			using (var provider = new CCryptProv())
			{
				using (var hash = new CCryptUniHash())
				{
					uint keySpec;
					Utility.ThrowIfFailed(provider.Initialize(certificate, Properties.Settings.Default.UseCache ? (uint)1 : (uint)0, out keySpec));
					// The certificate's public key OID selects the hash. A key OID missing from
					// _signHash therefore fails here, after the provider has already been
					// initialized.
					Utility.ThrowIfFailed(hash.Initialize(provider, GetHashAlgorithmOid(certificate.PublicKey.Oid.Value)));

					var seg = new byte[32768];
					while (true)
					{
						int num = data.Read(seg, 0, seg.Length);
						if (num <= 0)
						{
							break;
						}
						Utility.ThrowIfFailed(hash.AddData(seg, (uint)num, 0));
					}

					byte[] signature;
					Utility.ThrowIfFailed(hash.Sign(out signature, 0, keySpec));
					return signature;
				}
			}
		}

		public static byte[] SignHash(X509Certificate2 certificate, byte[] hashValue)
		{
			using (var provider = new CCryptProv())
			{
				using (var hash = new CCryptUniHash())
				{
					uint keySpec;
					Utility.ThrowIfFailed(provider.Initialize(certificate, Properties.Settings.Default.UseCache ? (uint)1 : (uint)0, out keySpec));
					Utility.ThrowIfFailed(hash.Initialize(provider, GetHashAlgorithmOid(certificate.PublicKey.Oid.Value)));
					// Loads the caller's digest in place of streamed data; signing then proceeds
					// as in Sign.
					Utility.ThrowIfFailed(hash.SetValue(hashValue));

					byte[] signature;
					Utility.ThrowIfFailed(hash.Sign(out signature, 0, keySpec));
					return signature;
				}
			}
		}

		public static int Verify(byte[] publicKey, Stream data, byte[] signature, string signatureAlgorithmOid)
		{
			string hashOid = GetHashAlgorithmOid(signatureAlgorithmOid);

			// The provider is looked up by the hash OID within the hash algorithm group. This
			// matches the algorithm given to hash.Initialize below, and the public key is imported
			// into this same provider.
			using (var provider = CMS.GetCryptProvByAlgorithmOID(hashOid, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID))
			{
				using (var key = new CCryptImportKey())
				{
					using (var hash = new CCryptUniHash())
					{
						Utility.ThrowIfFailed(key.Initialize(provider, publicKey, new CCryptKey(), 0));
						Utility.ThrowIfFailed(hash.Initialize(provider, hashOid));

						var seg = new byte[32768];
						while (true)
						{
							int num = data.Read(seg, 0, seg.Length);
							if (num <= 0)
							{
								break;
							}
							Utility.ThrowIfFailed(hash.AddData(seg, (uint)num, 0));
						}

						// Returns the raw check result instead of throwing, just as
						// Signature.Verify does.
						return hash.VerifySignature(signature, key, 0);
					}
				}
			}
		}

		public static int VerifyHash(byte[] publicKey, byte[] hashValue, byte[] signature, string signatureAlgorithmOid)
		{
			string hashOid = GetHashAlgorithmOid(signatureAlgorithmOid);

			using (var provider = CMS.GetCryptProvByAlgorithmOID(hashOid, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID))
			{
				using (var key = new CCryptImportKey())
				{
					using (var hash = new CCryptUniHash())
					{
						Utility.ThrowIfFailed(key.Initialize(provider, publicKey, new CCryptKey(), 0));
						Utility.ThrowIfFailed(hash.Initialize(provider, hashOid));
						Utility.ThrowIfFailed(hash.SetValue(hashValue));
						return hash.VerifySignature(signature, key, 0);
					}
				}
			}
		}
	}
}
