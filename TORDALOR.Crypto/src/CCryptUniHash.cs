/*
 * Adds ways to start a hash object: from a provider and an algorithm ID, or from a hash OID that
 * is first turned into an algorithm ID through the OID info lookup.
 */
using System;
using System.Runtime.InteropServices;

namespace TORDALOR.Crypto
{
    public class CCryptUniHash : CCryptHash
    {
        /// <summary>
        /// Throws InvalidOperationException if a hash is already open and ArgumentNullException for
        /// a null provider. An empty HCRYPTKEY is passed as the key, so the hash uses no key. It
        /// returns 0 or the HRESULT from CryptCreateHash.
        /// </summary>
        public int Initialize(CCryptProv Prov, [In] uint algID)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
            {
                throw (new System.InvalidOperationException());
            }

            if (Prov == null)
            {
                throw new System.ArgumentNullException("Prov");
            }

            int hr = HCRYPTHASH.CryptCreateHash(Prov.GetHandle, algID, new HCRYPTKEY(), 0, out m_hHash);
            if (WinError.FAILED(hr))
            {
                return hr;
            }

            return 0;
        }
        /// <summary>
        /// Looks up the OID in CRYPT_HASH_ALG_OID_GROUP_ID and returns the lookup's HRESULT if that
        /// fails. On success it creates the hash through the algorithm ID overload.
        /// </summary>
        public int Initialize(CCryptProv Prov, [In] string oid)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
            {
                throw (new System.InvalidOperationException());
            }

            if (Prov == null)
            {
                throw new System.ArgumentNullException("Prov");
            }

            CCryptOidInfo ci = new CCryptOidInfo();
            int hr = ci.InitializeByOid(oid, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID);

            if (WinError.FAILED(hr))
            {
                return hr;
            }

            return Initialize(Prov, ci.Algid);
        }
    }
}
