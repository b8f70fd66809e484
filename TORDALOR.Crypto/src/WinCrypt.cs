/*
 * Holds CryptoAPI constants from wincrypt.h and HRESULT helpers from winerror.h for the native
 * calls. The names match the headers so values can be checked against them. WinError's converters
 * let Win32 error codes and HRESULTs be tested with one SUCCEEDED/FAILED pair.
 */
using System;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Constants of wincrypt.h. The GOST ones are in WinCryptEx, the ones passed straight to the
    /// native calls in NativeMethods.
    /// </summary>
    public static class WinCrypt
    {
        public const uint X509_ASN_ENCODING = 0x00000001;

        // Algorithm classes and identifiers
        public const uint ALG_CLASS_SIGNATURE = (1 << 13);
        public const uint CALG_MD2 = 0x8001;
        public const uint CALG_MD4 = 0x8002;
        public const uint CALG_MD5 = 0x8003;
        public const uint CALG_SHA = 0x8004;
        public const uint CALG_MAC = 0x8005;
        public const uint CALG_SSL3_SHAMD5 = 0x8008;
        public const uint CALG_HMAC = 0x8009;

        /// <summary>
        /// Keeps only bits 13 to 15 of an algorithm id. For example, CALG_MD5 0x8003 &amp; 0xE000
        /// gives 0x8000, and a result equal to ALG_CLASS_SIGNATURE (0x2000) marks a signature
        /// algorithm.
        /// </summary>
        public static uint GET_ALG_CLASS(uint x)
        {
            return x & (7 << 13);
        }

        /// <summary>
        /// Key specs that select which of a container's two key pairs a call works on.
        /// </summary>
        public const uint AT_KEYEXCHANGE = 1;
        public const uint AT_SIGNATURE = 2;

        // Key generation and blob types
        public const uint CRYPT_EXPORTABLE = 0x00000001;
        public const uint CRYPT_PREGEN = 0x00000040;
        public const uint SIMPLEBLOB = 0x1;
        public const uint PUBLICKEYBLOB = 0x6;
        public const uint PRIVATEKEYBLOB = 0x7;

        // Key parameters
        public const uint KP_IV = 1;
        /// <summary>
        /// Parameter ids for CryptGetKeyParam and CryptSetKeyParam.
        /// </summary>
        public const uint KP_SALT = 2;
        public const uint KP_PADDING = 3;
        public const uint KP_MODE = 4;
        public const uint KP_MODE_BITS = 5;
        public const uint KP_PERMISSIONS = 6;
        public const uint KP_ALGID = 7;
        public const uint KP_BLOCKLEN = 8;
        public const uint KP_KEYLEN = 9;
        public const uint KP_P = 11;
        public const uint KP_G = 12;
        public const uint KP_Q = 13;
        public const uint KP_X = 14;
        public const uint KP_EFFECTIVE_KEYLEN = 19;
        public const uint KP_CERTIFICATE = 26;

        /// <summary>
        /// Parameter id for CryptGetProvParam. It enumerates the provider's algorithms one call at
        /// a time.
        /// </summary>
        public const uint PP_ENUMALGS = 1;

        // Certificate properties and name types
        public const uint CERT_SHA1_HASH_PROP_ID = 3;
        /// <summary>
        /// Property ids for CertGetCertificateContextProperty. Each selects a stored value such as
        /// the SHA-1 hash.
        /// </summary>
        public const uint CERT_KEY_IDENTIFIER_PROP_ID = 20;
        public const uint CERT_NAME_EMAIL_TYPE = 1;
        public const uint CERT_NAME_RDN_TYPE = 2;
        public const uint CERT_NAME_ATTR_TYPE = 3;
        public const uint CERT_NAME_SIMPLE_DISPLAY_TYPE = 4;
        public const uint CERT_NAME_FRIENDLY_DISPLAY_TYPE = 5;
        public const uint CERT_NAME_DNS_TYPE = 6;
        public const uint CERT_NAME_URL_TYPE = 7;
        public const uint CERT_NAME_UPN_TYPE = 8;
        public const uint CERT_NAME_ISSUER_FLAG = 0x1;
        public const uint CERT_QUERY_OBJECT_BLOB = 0x00000002;

        // Messages
        public const uint CMSG_ENVELOPED = 3;
        public const uint CMSG_VERIFY_SIGNER_CERT = 2;
        public const uint CMSG_CTRL_VERIFY_SIGNATURE_EX = 19;

        // Predefined structure types (LPCSTR values that are small integers)
        public const uint CRYPT_DECODE_ALLOC_FLAG = 0x8000;
        /// <summary>
        /// The native API reads these small values as structure-type ids and never dereferences
        /// them as strings. That is why they are IntPtr and not string.
        /// </summary>
        public static readonly IntPtr X509_PUBLIC_KEY_INFO = (IntPtr)8;
        public static readonly IntPtr PKCS_UTC_TIME = (IntPtr)17;
        public static readonly IntPtr PKCS_ATTRIBUTES = (IntPtr)22;
        public static readonly IntPtr X509_AUTHORITY_KEY_ID2 = (IntPtr)31;
        public static readonly IntPtr PKCS7_SIGNER_INFO = (IntPtr)500;
        public static readonly IntPtr CMS_SIGNER_INFO = (IntPtr)501;
    }

    /// <summary>
    /// HRESULT helpers and codes of winerror.h.
    /// </summary>
    public static class WinError
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int NTE_BAD_ALGID = unchecked((int)0x80090008);
        public const int NTE_NOT_FOUND = unchecked((int)0x80090011);

        /// <summary>
        /// These are plain Win32 codes, not HRESULTs. Being positive, they pass SUCCEEDED, so
        /// convert them with HRESULT_FROM_WIN32 before testing.
        /// </summary>
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// Any value that is not negative counts as success, so S_FALSE (1) succeeds as well.
        /// </summary>
        public static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }

        public static bool FAILED(int hr)
        {
            return hr < 0;
        }

        /// <summary>
        /// Win32 error code as HRESULT (FACILITY_WIN32); 0 and values that are HRESULTs already
        /// pass unchanged, as the macro does.
        /// </summary>
        public static int HRESULT_FROM_WIN32(uint x)
        {
            // Values that are zero or negative as int come back unchanged. Otherwise the low 16
            // bits get facility 7 and the failure bit. For example, 234 (ERROR_MORE_DATA) becomes
            // 0x800700EA, and 0x80090008 passes as it is.
            return (int)x <= 0 ? (int)x : (int)((x & 0x0000FFFF) | (7 << 16) | 0x80000000);
        }
    }
}
