/*
 * Supplies verify-only providers. The provider type comes from settings, with a fallback type when
 * the primary one is not registered. Every Provider read creates a new context that the caller
 * must dispose.
 */
using System;

using Microsoft.Win32;


namespace TORDALOR.Crypto
{
	class ThreadVerifyProvider
	{
		public static uint DefaultProviderType
		{
			get
			{
				uint type = Properties.Settings.Default.VerifyProviderType;
				// The type is zero-padded to three digits, so 75 becomes "Type 075". If that key
				// has no Name value and a nonzero secondary type is configured, the secondary type
				// is used.
				if ((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\Defaults\Provider Types\Type " + type.ToString("000"), "Name", null) == null) 
					&& Properties.Settings.Default.VerifyProviderTypeSecondary != 0) 
				{ 
					type = Properties.Settings.Default.VerifyProviderTypeSecondary; 
				}
				return type;
			}
		}

		public static CCryptProv Provider
		{
			get
			{
				var result = new CCryptProv();
				ThrowIfFailed(result.InitVerifyContext(DefaultProviderType, null, 0));
				return result;
			}
		}

		static void ThrowIfFailed(Int32 hr)
		{
			if (WinError.FAILED(hr))
			{
				throw new System.ComponentModel.Win32Exception(hr);
			}
		}
	}
}
