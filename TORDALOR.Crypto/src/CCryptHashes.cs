using System;
using System.Linq;
using System.Text;

namespace TORDALOR.Crypto
{
    #region Implementations

    #region Deferred keys
    /// <summary>
    /// Builds a session key from the data already hashed into Hash, so the hash must be fed before
    /// Initialize is called.
    /// </summary>
    public class CCryptDerivedKey : CCryptKey
    {
        /// <summary>
        /// Initializes this key from an existing base data hash.
        /// </summary>
        /// <param name="Prov">The cryptographic provider used to do the derive</param>
        /// <param name="Hash">Base hash object from which this key will be derived</param>
        /// <param name="algid">The Algorithm ID for this key</param>
        /// <param name="dwFlags">Flags used when deriving the key</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, CCryptHash Hash, uint algid, uint dwFlags)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Hash == null)
                throw new ArgumentNullException("Hash");

            return HCRYPTKEY.CryptDeriveKey(Prov.GetHandle, algid, Hash.GetHandle, dwFlags, out m_hKey);
        }

        public int Initialize(CCryptProv Prov, CCryptHash Hash, uint algid)
        {
            // The default keeps the derived key exportable.
            return Initialize(Prov, Hash, algid, WinCrypt.CRYPT_EXPORTABLE);
        }
    }

    /// <summary>
    /// Represents a cryptographic session key that can be used for both encryption and signature.
    /// </summary>
    public class CCryptRandomKey : CCryptKey
    {
        /// <summary>
        /// Initializes this key as a random generated key. If this is a deferred key, it will not be initialized until SetX is called.
        /// </summary>
        /// <param name="Prov">The crypto provider used to initialize this key</param>
        /// <param name="algid">The Algorithm ID of this key</param>
        /// <param name="dwFlags">Either 0, CRYPT_EXPORTABLE, or CRYPT_NO_SALT</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, uint algid, uint dwFlags)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // Returns the HRESULT from key generation instead of throwing, so check the result
            // before using the key.
            return HCRYPTKEY.CryptGenKey(Prov.GetHandle, algid, dwFlags, out m_hKey);
        }

        public int Initialize(CCryptProv Prov, uint algid)
        {
            return Initialize(Prov, algid, WinCrypt.CRYPT_EXPORTABLE);
        }

    }
    /// <summary>
    /// Wraps the container's key-exchange key pair: Initialize opens the existing pair, Create
    /// generates a new one.
    /// </summary>
    public class CCryptUserExKey : CCryptKey
    {
        public int Initialize(CCryptProv Prov)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            return HCRYPTKEY.CryptGetUserKey(Prov.GetHandle, WinCrypt.AT_KEYEXCHANGE, out m_hKey);
        }

        public int Create(CCryptProv Prov)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // Flags 0 leave the upper 16 bits zero, so the provider's default key length is used,
            // and without CRYPT_EXPORTABLE the private key stays non-exportable.
            return HCRYPTKEY.CryptGenKey(Prov.GetHandle, WinCrypt.AT_KEYEXCHANGE, 0, out m_hKey);
        }
    }

    /// <summary>
    /// Represents a user key that can be used only for data hash signing.
    /// </summary>
    public class CCryptUserSigKey : CCryptKey
    {
        /// <summary>
        /// Initializes this key object from the specified user provider
        /// </summary>
        /// <param name="Prov">The provider from which to get this key</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            return HCRYPTKEY.CryptGetUserKey(Prov.GetHandle, WinCrypt.AT_SIGNATURE, out m_hKey);
        }

        public int Create(CCryptProv Prov)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // As for the exchange key, flags 0 mean the default length and a non-exportable
            // private key.
            return HCRYPTKEY.CryptGenKey(Prov.GetHandle, WinCrypt.AT_SIGNATURE, 0, out m_hKey);
        }
    }

    /// <summary>
    /// This is an imported key
    /// </summary>
    public class CCryptImportKey : CCryptKey
    {
        /// <summary>
        /// Initializes this key by importing it from a key BLOB. If the key BLOB was wrapped
        /// it may need to be decrypted first.
        /// </summary>
        /// <param name="Prov">The provider used to initialize this key</param>
        /// <param name="pbData">Key blob from which to load the key</param>
        /// <param name="PubKey">Key used to decrypt the key blob</param>
        /// <param name="dwFlags">Import flags</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, byte[] pbData, CCryptKey PubKey, uint dwFlags)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // PubKey must not be null here, even for blobs that are not encrypted. A null pbData
            // fails at the length read below.
            if (PubKey == null)
                throw new ArgumentNullException("PubKey");

            uint dwDataLen = (uint)pbData.Length;
            return HCRYPTKEY.CryptImportKey(Prov.GetHandle, pbData, dwDataLen, PubKey.GetHandle, dwFlags, out m_hKey);
        }
        /// <summary>
        /// Initializes this key as a known public key from a certificate context
        /// </summary>
        /// <param name="Prov">The provider used to initialize this key</param>
        /// <param name="Certificate">The certificate which contains a public key to use</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Certificate == null)
                throw new ArgumentNullException("Certificate");

            // The certificate needs part of the encoding and PCERT_CONTEXT structure
            // In the CERT_CONTEXT, pCertInfo follows dwCertEncodingType, pbCertEncoded and cbCertEncoded;
            // in the CERT_INFO, SubjectPublicKeyInfo follows the version, serial number,
            // signature algorithm, issuer, validity dates and subject.
            uint dwCertEncodingType = (uint)System.Runtime.InteropServices.Marshal.ReadInt32(Certificate.Handle);
            // pCertInfo is the fourth pointer-sized field, because dwCertEncodingType is padded to
            // pointer size. That puts it at offset 24 in a 64-bit process and 12 in a 32-bit one.
            IntPtr pCertInfo = System.Runtime.InteropServices.Marshal.ReadIntPtr(Certificate.Handle, System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size);
            // The skipped CERT_INFO fields come to ten pointer-sized slots plus 16 bytes for the
            // two FILETIMEs. That is 96 bytes in a 64-bit process and 56 in a 32-bit one.
            IntPtr pPublicKeyInfo = new IntPtr(pCertInfo.ToInt64() + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size + 4 + 4 + 4 + 4 + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size + System.IntPtr.Size);
            // The address points into the certificate's native memory, so Certificate must stay
            // alive until this call returns.
            return HCRYPTKEY.CryptImportPublicKeyInfo(Prov.GetHandle, dwCertEncodingType, pPublicKeyInfo, out m_hKey);
        }

        /// <summary>
        /// Initializes this key from a DER formatted blob and a known encoding, typically contained in a certificate.
        /// </summary>
        /// <param name="Prov">Provider used to initialize this key</param>
        /// <param name="dwCertEncodingType">Encoding type of the key specified in PublicKeyInfo</param>
        /// <param name="PublicKeyInfoDer">Byte array containing the certificate DER format public key info</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, uint dwCertEncodingType, byte[] PublicKeyInfoDer)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (PublicKeyInfoDer == null)
                throw new ArgumentNullException("PublicKeyInfoDer");

            // Decode the PUBLICKEYINFO structure
            HLOCAL pPublicKeyInfo;
            uint cbLen;
            // CRYPT_DECODE_ALLOC_FLAG makes the decoder allocate the CERT_PUBLIC_KEY_INFO itself,
            // so no size-query pass is needed.
            if (!NativeMethods.CryptDecodeObjectEx(dwCertEncodingType,
                WinCrypt.X509_PUBLIC_KEY_INFO, PublicKeyInfoDer,
                (uint)PublicKeyInfoDer.Length, WinCrypt.CRYPT_DECODE_ALLOC_FLAG,
                IntPtr.Zero, out pPublicKeyInfo, out cbLen))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return HCRYPTKEY.CryptImportPublicKeyInfo(Prov.GetHandle, dwCertEncodingType,
                pPublicKeyInfo.GetHandle, out m_hKey);

        }
    }

    public class CCryptKeyedHash : CCryptHash
    {
        /// <summary>
        /// Initializes this hash object with the specified algorithm and key.
        /// </summary>
        /// <param name="Prov">The default provider</param>
        /// <param name="Algid">The algorithm associated with this hash</param>
        /// <param name="Key">Key for hashing algorithms that need one. For WinCrypt.CALG_SSL3_SHAMD5, the key length must be equal to or greater than 384 bits</param>
        /// <param name="dwFlags">Hash creation flags</param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, uint Algid, CCryptKey Key, uint dwFlags)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Key == null)
                throw new ArgumentNullException("Key");

            // The key goes straight to CryptCreateHash; for CALG_SSL3_SHAMD5 it must be at least
            // 384 bits.
            return HCRYPTHASH.CryptCreateHash(Prov.GetHandle, Algid, Key.GetHandle, dwFlags, out m_hHash);
        }
    }

    /// <summary>
    /// Represents an MD5 hash object
    /// </summary>
    public class CCryptMD5Hash : CCryptHash
    {
        /// <summary>
        ///  Initializes an MD5 hash object and optionally adds a string to the data.
        /// </summary>
        /// <param name="Prov"></param>
        /// <param name="szText"></param>
        /// <returns></returns>
        public int Initialize(CCryptProv Prov, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_MD5, null, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            // Null or empty text leaves the hash empty. If AddString fails, the created hash
            // handle stays in place and that failure is returned.
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    public class CCryptMD4Hash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_MD4, null, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    public class CCryptMD2Hash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_MD2, null, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    public class CCryptSHAHash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_SHA, null, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    /// <summary>
    /// Uses the inherited Initialize, which creates a CALG_SHA hash.
    /// </summary>
    public class CCryptSHA1Hash : CCryptSHAHash
    { }

    /// <summary>
    /// Needs a key. The HMAC settings for the hash are not set here, so callers set them before
    /// adding data.
    /// </summary>
    public class CCryptHMACHash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, CCryptKey Key, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Key == null)
                throw new ArgumentNullException("Key");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_HMAC, Key.GetHandle, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    public class CCryptMACHash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, CCryptKey Key, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Key == null)
                throw new ArgumentNullException("Key");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_MAC, Key.GetHandle, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }
    public class CCryptSSL3SHAMD5Hash : CCryptHash
    {
        public int Initialize(CCryptProv Prov, CCryptKey Key, string szText)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            if (Key == null)
                throw new ArgumentNullException("Key");

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCrypt.CALG_SSL3_SHAMD5, Key.GetHandle, 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            if (szText != null && szText.Length > 0)
                return AddString(szText, 0);

            return 0;
        }
    }

    public class CCryptRandomDefferedKey : CCryptRandomKey
    {
        public new int Initialize(CCryptProv Prov, uint algid, uint dwFlags)
        {
            // CRYPT_PREGEN postpones generating the key material until Generate (SetX) is called.
            return base.Initialize(Prov, algid, dwFlags | WinCrypt.CRYPT_PREGEN);
        }

        /// <summary>
        /// This overload makes an exportable deferred key (CRYPT_EXPORTABLE | CRYPT_PREGEN).
        /// </summary>
        public new int Initialize(CCryptProv Prov, uint algid)
        {
            return base.Initialize(Prov, algid, WinCrypt.CRYPT_EXPORTABLE | WinCrypt.CRYPT_PREGEN);
        }

        public int Generate()
        {
            return SetX();
        }
    }

    public class CCryptUserKey : CCryptKey
    {

        public int Initialize(CCryptProv Prov, uint dwKeySpec)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            return HCRYPTKEY.CryptGetUserKey(Prov.GetHandle, dwKeySpec, out m_hKey);
        }

        public int Create(CCryptProv Prov, uint dwKeySpec, uint dwKeyLen, uint dwFlags)
        {
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // The upper 16 bits carry the key length in bits, so dwFlags must fit in the lower 16.
            // For example, 2048 becomes 0x08000000 before the flags are ORed in.
            return HCRYPTKEY.CryptGenKey(Prov.GetHandle, dwKeySpec, (dwKeyLen << 16) | dwFlags, out m_hKey);
        }
    }


    public class CCryptGOST3411Hash : CCryptHash
    {
        public int Initialize(CCryptProv Prov)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
                throw new System.InvalidOperationException();

            if (Prov == null)
                throw new ArgumentNullException("Prov");

            // Creates the GOST R 34.11 hash with a key that has never been set and without adding
            // any text.
            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, WinCryptEx.CALG_GR3411, new HCRYPTKEY(), 0, out m_hHash);
            if (WinError.FAILED(hr))
                return hr;
            return 0;
        }
    }
    #endregion

    #endregion
}
