/*
 * Signs and verifies data with the CCryptGOST3411Hash hash through native provider wrappers.
 * Signing opens a provider bound to the certificate, which reports the key spec that the final
 * Sign call must use. Verifying imports a raw public key into a fresh verify-only provider from
 * ThreadVerifyProvider. Each method either streams data into the hash or loads a precomputed hash
 * value. Every native result except the verification result goes through ThrowIfFailed.
 */
using System;


namespace TORDALOR.Crypto
{
	static class Signature
	{

		/// <summary>
		/// Turns a code that WinError.FAILED reports as a failure into a Win32Exception carrying
		/// that code; success codes return silently.
		/// </summary>
		static public void ThrowIfFailed(Int32 hr)
		{
			if (WinError.FAILED(hr))
			{
				throw new System.ComponentModel.Win32Exception(hr);
			}
		}

		public static byte[] Sign(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.IO.Stream data)
		{
			uint keySpec = 0;

			using (CCryptProv provider = new CCryptProv())
			{
				// The flag is 1 when the UseCache setting is on and 0 otherwise. keySpec is
				// returned from this call and must be passed to hash.Sign later.
				ThrowIfFailed(provider.Initialize(certificate, Properties.Settings.Default.UseCache ? (uint)1 : (uint)0, out keySpec));

				using (CCryptGOST3411Hash hash = new CCryptGOST3411Hash())
				{
					ThrowIfFailed(hash.Initialize(provider));

					// Reads the stream from its current position in 32 KB chunks until Read
					// returns zero. Only the num bytes actually read are hashed, so a short final
					// chunk adds no leftover buffer bytes.
					byte[] seg = new byte[32768];
					while (true)
					{
						int num = data.Read(seg, 0, seg.Length);
						if (num <= 0)
						{
							break;
						}
						ThrowIfFailed(hash.AddData(seg, (uint)num, 0));
					}

					byte[] signature;
					ThrowIfFailed(hash.Sign(out signature, 0, keySpec));

					return signature;
				}
			}
		}

		public static byte[] SignHash(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, byte[] hashValue)
		{
			uint keySpec = 0;

			using (CCryptProv provider = new CCryptProv())
			{
				ThrowIfFailed(provider.Initialize(certificate, Properties.Settings.Default.UseCache ? (uint)1 : (uint)0, out keySpec));

				using (CCryptGOST3411Hash hash = new CCryptGOST3411Hash())
				{
					ThrowIfFailed(hash.Initialize(provider));
					// Loads the caller's precomputed value instead of hashing data, so hashValue
					// must already be the digest of the signed content.
					ThrowIfFailed(hash.SetValue(hashValue));

					byte[] signature;
					ThrowIfFailed(hash.Sign(out signature, 0, keySpec));

					return signature;
				}
			}
		}

		public static int Verify(byte[] publicKey, System.IO.Stream data, byte[] signature)
		{
			// Provider builds a new context on every read, so disposing it here affects no other
			// call.
			using (CCryptProv provider = ThreadVerifyProvider.Provider)
			{
				using (CCryptImportKey key = new CCryptImportKey())
				{
					using (CCryptGOST3411Hash hash = new CCryptGOST3411Hash())
					{
						ThrowIfFailed(key.Initialize(provider, publicKey, new CCryptKey(), 0));
						ThrowIfFailed(hash.Initialize(provider));
						byte[] seg = new byte[32768];
						while (true)
						{
							int num = data.Read(seg, 0, seg.Length);
							if (num <= 0)
							{
								break;
							}
							ThrowIfFailed(hash.AddData(seg, (uint)num, 0));
						}
						// The result is returned as a raw int rather than passed to ThrowIfFailed,
						// so whatever VerifySignature reports, including failure codes, reaches
						// the caller as a value.
						return hash.VerifySignature(signature, key, 0);
					}
				}
			}
		}

		public static int VerifyHash(byte[] publicKey, byte[] hashValue, byte[] signature)
		{
			using (CCryptProv provider = ThreadVerifyProvider.Provider)
			{
				using (CCryptImportKey key = new CCryptImportKey())
				{
					using (CCryptGOST3411Hash hash = new CCryptGOST3411Hash())
					{
						ThrowIfFailed(key.Initialize(provider, publicKey, new CCryptKey(), 0));
						ThrowIfFailed(hash.Initialize(provider));
						ThrowIfFailed(hash.SetValue(hashValue));
						return hash.VerifySignature(signature, key, 0);
					}
				}
			}
		}
	}
}
