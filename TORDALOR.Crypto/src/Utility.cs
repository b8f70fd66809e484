/*
 * Native helpers around the crypto provider: installing container certificates into the personal
 * store, finding where a certificate's key container lives, generating random bytes and numbers,
 * reading enum descriptions, and probing the registry for an installed provider. Installation
 * enumerates containers through a verify-only provider, opens each container by name and reads its
 * certificate for both key specs. It then links that certificate to its container and adds it to
 * the store. Provider type selection repeats the primary/secondary registry check used by
 * ThreadVerifyProvider.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace TORDALOR.Crypto
{
	public static class Utility
	{
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public static extern int RegOpenKeyEx(
			UIntPtr hKey,
			string subKey,
			int ulOptions,
			int samDesired,
			out UIntPtr hkResult);

		/// <summary>
		/// Installs the certificates of all CSP containers into the personal store
		/// </summary>
		/// <returns>The number of installed certificates</returns>
		public static int InstallAllPersonalCertificates()
		{
			int result = 0;

			// The StoreLocation setting also decides the machine keyset flag when providers are
			// opened, so the store and the containers stay on the same side.
			X509Store store = new X509Store("My", Properties.Settings.Default.StoreLocation);
			try
			{
				store.Open(OpenFlags.ReadWrite);

				string container;

				uint type = Properties.Settings.Default.VerifyProviderType;
				if ((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Defaults\Provider Types\Type " + type.ToString("000"), "Name", null) == null) 
					&& Properties.Settings.Default.VerifyProviderTypeSecondary != 0) 
				{ 
					type = Properties.Settings.Default.VerifyProviderTypeSecondary; 
				}

				CCryptProv provider = new CCryptProv();
				ThrowIfFailed(provider.InitVerifyContext(
					type, 
					null, 
					Properties.Settings.Default.StoreLocation == StoreLocation.LocalMachine
					? NativeMethods.CRYPT_MACHINE_KEYSET
					: 0));

				// GetParamLPSTR returns 0 on success. CRYPT_FIRST starts the container
				// enumeration, and CRYPT_NEXT continues it until a nonzero return ends the loop.
				if (provider.GetParamLPSTR(NativeMethods.PP_ENUMCONTAINERS, out container, NativeMethods.CRYPT_FIRST) == 0)
				{
					do
					{
						try
						{
							// Each success counts, so a container holding both a signature and an
							// exchange certificate adds 2. An exception is ignored and enumeration
							// moves on.
							if (InstallContainerCertificate(store, container, type, NativeMethods.AT_SIGNATURE)) result++;
							if (InstallContainerCertificate(store, container, type, NativeMethods.AT_KEYEXCHANGE)) result++;
						}
						catch { }
					}
					while (provider.GetParamLPSTR(NativeMethods.PP_ENUMCONTAINERS, out container, NativeMethods.CRYPT_NEXT) == 0);
				}
			}
			finally
			{
				store.Close();
			}

			return result;
		}

		/// <summary>
		/// Returns true only when the container's certificate was read, linked to its container and
		/// added to the store. Any exception or a failed property set returns false.
		/// </summary>
		static bool InstallContainerCertificate(X509Store store, string container, UInt32 dwProvType, UInt32 dwKeySpec)
		{
			try
			{
				CCryptProv provider = new CCryptProv();
				ThrowIfFailed(provider.Initialize(dwProvType, container, null,
					Properties.Settings.Default.StoreLocation == StoreLocation.LocalMachine
					? NativeMethods.CRYPT_MACHINE_KEYSET
					: 0));

				CCryptUserKey cert = new CCryptUserKey();
				ThrowIfFailed(cert.Initialize(provider, dwKeySpec));
				byte[] rawData;
				ThrowIfFailed(cert.GetCertificate(out rawData));

				X509Certificate2 certificate = new X509Certificate2(rawData);
				if (certificate == null) return false;

				// Setting CRYPT_KEY_PROV_INFO on the certificate context before store.Add ties the
				// stored certificate to this container, provider type and key spec. The provider
				// name is left null.
				CRYPT_KEY_PROV_INFO CertData;
				CertData.pwszContainerName = container;
				CertData.pwszProvName = null;
				CertData.dwProvType = dwProvType;
				CertData.cProvParam = 0;
				CertData.rgProvParam = System.IntPtr.Zero;
				CertData.dwKeySpec = dwKeySpec;
				CertData.dwFlags = 0;
				if (Properties.Settings.Default.StoreLocation == StoreLocation.LocalMachine) CertData.dwFlags |= NativeMethods.CRYPT_MACHINE_KEYSET;
				if (!NativeMethods.CertSetCertificateContextProperty_CRYPT_KEY_PROV_INFO(certificate.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, 0, ref CertData))
				{
					return false;
				}

				store.Add(certificate);

				return true;
			}
			catch { }

			return false;
		}

		static public void ThrowIfFailed(Int32 hr)
		{
			if (WinError.FAILED(hr))
			{
				throw new System.ComponentModel.Win32Exception(hr);
			}
		}

		/// <summary>
		/// Reads the key provider info property in two calls: first with a null buffer to learn its
		/// size, then into a buffer of that size. A null certificate, or one without the property,
		/// gives None.
		/// </summary>
		public static ContainerLocation GetContainerLocation(X509Certificate2 cert)
		{
			if (cert == null) return ContainerLocation.None;
			
			UInt32 pcbData = 0;
			if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(cert.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData))
			{
				return ContainerLocation.None;
			}

			IntPtr pvData = Marshal.AllocHGlobal(new IntPtr(pcbData));
			try
			{
				if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(cert.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pvData, ref pcbData))
				{
					return ContainerLocation.None;
				}

				// In CRYPT_KEY_PROV_INFO, dwFlags follows two string pointers and the 4-byte
				// dwProvType. The offset is therefore 12 in a 32-bit process and 20 in a 64-bit
				// one.
				UInt32 dwFlags = (UInt32)Marshal.ReadInt32(pvData, IntPtr.Size + IntPtr.Size + 4);
				if (NativeMethods.CRYPT_MACHINE_KEYSET == (dwFlags & NativeMethods.CRYPT_MACHINE_KEYSET))
				{
					return ContainerLocation.LocalMachine;
				}

				return ContainerLocation.CurrentUser;
			}
			finally
			{
				Marshal.FreeHGlobal(pvData);
			}
		}

		public static byte[] CryptGenRandom(uint length, uint providerType = WinCryptEx.PROV_GOST_2001_DH)
		{
			using (CCryptProv provider = new CCryptProv())
			{
				ThrowIfFailed(provider.InitVerifyContext(providerType, null, 0));
				byte[] result;
				ThrowIfFailed(provider.GenRandom(length, out result));

				return result;
			}
		}

		public static int CryptGenRandomNumber(int max)
		{
			// The remainder of a signed value can be negative. Adding max and taking the remainder
			// again moves it into 0..max-1: for example, -7 with max 5 gives -2 and then 3. A max
			// of zero throws DivideByZeroException.
			return (BitConverter.ToInt32(CryptGenRandom(4), 0) % max + max) % max;
		}

		public static string GetVariantName(System.Enum EnumVariant)
		{
			return System.Enum.GetName(EnumVariant.GetType(), EnumVariant);
		}

		/// <summary>
		/// Finds the field whose name equals the value's name and returns its first Description. A
		/// value with no DescriptionAttribute, or with no single field name such as combined flags,
		/// gives an empty string.
		/// </summary>
		public static string GetVariantDescription(System.Enum EnumVariant)
		{
			String result = "";

			foreach (System.Reflection.FieldInfo Field in EnumVariant.GetType().GetFields())
			{
				if (Field.Name == GetVariantName(EnumVariant))
				{
					System.ComponentModel.DescriptionAttribute[] Attribute =
						(System.ComponentModel.DescriptionAttribute[])Field.GetCustomAttributes
						(typeof(System.ComponentModel.DescriptionAttribute), false);

					if (Attribute.Length > 0) return Attribute[0].Description;

					break;
				}
			}

			return result;
		}


		private const UInt32 HKEY_LOCAL_MACHINE = 0x80000002;

		/// <summary>
		/// Tries provider registry keys in a fixed order and returns the value for the first key
		/// that opens (a return of 0). Two different keys map to the same value, and Unknown is
		/// returned when none opens.
		/// </summary>
		public static CryptoProvider ProbeCSP()
		{
			const int KEY_READ = 0x00020019;
			UIntPtr hkResult;

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.CryptoPro1;
			}

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\Crypto-Pro GOST R 34.10-2001 KC1 CSP", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.CryptoPro2;
			}

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\Crypto-Pro GOST R 34.10-2001 KC2 CSP", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.CryptoPro2;
			}

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\LISSI-CSP", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.Lissi;
			}

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\Infotecs Cryptographic Service Provider", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.Infotecs;
			}

			if (0 == RegOpenKeyEx(new UIntPtr(HKEY_LOCAL_MACHINE), @"SOFTWARE\Microsoft\Cryptography\Defaults\Provider\RCSP GOST R 34.10-2001", 0, KEY_READ, out hkResult))
			{
				return CryptoProvider.RCSP;
			}

			return CryptoProvider.Unknown;
		}
	}
}
