/*
 * Exposes the crypto library's application-scoped settings through one shared instance. Each
 * property reads its value by key from the settings store and falls back to its
 * DefaultSettingValue when the configuration gives none.
 */
using System.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace TORDALOR.Crypto.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads go through one lock.
        /// Default always returns this same object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Passed as CRYPT_ACQUIRE_CACHE_FLAG when a certificate's private key is acquired.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseCache
        {
            get { return (bool)this["UseCache"]; }
        }

        /// <summary>
        /// Chosen when no location is given in configuration.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("CurrentUser")]
        public StoreLocation StoreLocation
        {
            get { return (StoreLocation)this["StoreLocation"]; }
        }

        /// <summary>
        /// WinCryptEx.PROV_GOST_2001_DH.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("75")]
        public uint VerifyProviderType
        {
            // The cast unboxes the stored value, so the setting must convert to uint. A negative
            // or non-numeric value in configuration fails when the settings are loaded.
            get { return (uint)this["VerifyProviderType"]; }
        }

        /// <summary>
        /// WinCryptEx.PROV_GOST_94_DH, used when the first type is not registered.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("71")]
        public uint VerifyProviderTypeSecondary
        {
            get { return (uint)this["VerifyProviderTypeSecondary"]; }
        }
    }
}
