/*
 * Wraps a CryptoAPI hash handle in a disposable object and turns each native hash call into a
 * method that returns an HRESULT: 0 on success, or the converted last Win32 error. Every operation
 * except Detach first checks that the handle is non-null, valid and not closed, and throws
 * ObjectDisposedException if it is not. Variable-length results use a grow-and-retry pattern: a
 * 256-byte buffer is tried first, it is resized to the size the API reports on ERROR_MORE_DATA,
 * and it is trimmed to the final reported length. Ownership of the handle moves through the
 * constructors, Attach, Detach, Uninitialize and Dispose.
 */
using System;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography.Pkcs;
using Win32Error = TORDALOR.Crypto.WinError;

namespace TORDALOR.Crypto
{
    public class CCryptHash : IDisposable
    {
        /// <summary>
        /// The handle this instance owns. It is null after Detach or Uninitialize, and after a
        /// failed duplication in Attach. In those states every operation except Detach and Dispose
        /// throws ObjectDisposedException.
        /// </summary>
        internal HCRYPTHASH m_hHash;

        #region ctor, dtor, idisposable

        /// <summary>
        /// Starts with a freshly constructed handle object. Attach accepts it later only if that
        /// object reports itself invalid or closed.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public CCryptHash()
        {
            m_hHash = new HCRYPTHASH();
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public CCryptHash(CCryptHash hash)
        {
            if (null == hash)
            {
                throw new ArgumentNullException("hash");
            }

            // Duplicate throws if the source handle is not live. It returns null if the native
            // duplication fails, so this copy can end up unusable, and every later call on it
            // throws ObjectDisposedException.
            m_hHash = hash.Duplicate();
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public CCryptHash(HCRYPTHASH hHash, bool bTakeOwnership)
        {
            if (hHash == null)
            {
                throw new ArgumentNullException("hHash");
            }
            if (hHash.IsInvalid || hHash.IsClosed)
            {
                throw new ObjectDisposedException("hHash");
            }

            // With ownership, this object stores the caller's handle and will dispose it. Without
            // ownership, it duplicates the hash state into a handle of its own, and a failing
            // HRESULT is thrown as an exception, unlike Attach.
            if (bTakeOwnership)
            {
                m_hHash = hHash;
            }
            else
            {
                Marshal.ThrowExceptionForHR(HCRYPTHASH.CryptDuplicateHash(hHash, IntPtr.Zero, 0, out m_hHash));
            }
        }

        ~CCryptHash()
        {
            Dispose(false);
        }

        /// <summary>
        /// Throws InvalidOperationException only when a live handle is already held. A null,
        /// invalid or closed handle is replaced. hHash itself is not checked for null.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public void Attach(HCRYPTHASH hHash, bool bTakeOwnership)
        {
            if (m_hHash != null && !m_hHash.IsInvalid && !m_hHash.IsClosed)
            {
                throw new InvalidOperationException();
            }

            if (bTakeOwnership)
            {
                m_hHash = hHash;
            }
            else
            {
                // Cleared first so that a failed duplication leaves the field null rather than
                // holding a stale handle object. The error is swallowed, and the result shows up
                // only when later calls throw.
                m_hHash = null;
                if (WinError.FAILED(HCRYPTHASH.CryptDuplicateHash(hHash, IntPtr.Zero, 0, out m_hHash)))
                {
                    m_hHash = null;
                }
            }
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public HCRYPTHASH Detach()
        {
            // Hands the handle to the caller, who must then dispose it. Afterwards this instance's
            // Dispose does nothing and its other operations throw.
            HCRYPTHASH hTemp = m_hHash;
            m_hHash = null;
            return hTemp;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public HCRYPTHASH Duplicate()
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }
            HCRYPTHASH hTemp;
            if (WinError.FAILED(HCRYPTHASH.CryptDuplicateHash(m_hHash, IntPtr.Zero, 0, out hTemp)))
            {
                return null;
            }

            return hTemp;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 Uninitialize()
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }
            // Closes the native handle at once and drops the reference. A second call throws
            // ObjectDisposedException because the field is then null.
            m_hHash.Close();
            m_hHash = null;
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 Detach(out HCRYPTHASH phHash)
        {
            phHash = m_hHash;
            m_hHash = null;
            return 0;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs from both Dispose and the finalizer. It disposes the handle only when one is held
        /// and valid. The field is not cleared, so a detached or uninitialized instance has nothing
        /// to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_hHash != null && !m_hHash.IsInvalid)
                m_hHash.Dispose();
        }

        #endregion ctor, dtor, idisposable
        #endregion

        #region General Methods
        #region PInvoke
        //HRESULT CryptHashData([In] HCRYPTHASH hHash, [In, Size(dwDataLen)] const BYTE *pbData, [In] DWORD dwDataLen, [In] DWORD dwFlags)
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 AddData(Byte[] pbData, UInt32 dwDataLen, UInt32 dwFlags)
        {
            // The native call hashes dwDataLen bytes from pbData, so dwDataLen must not exceed
            // pbData.Length. Repeated calls feed more data into the same running hash.
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            if (!NativeMethods.CryptHashData(m_hHash,
                pbData,
                dwDataLen,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        //HRESULT CryptHashData([In] HCRYPTHASH hHash, [In, Size(dwDataLen)] const BYTE *pbData, [In] DWORD dwDataLen, [In] DWORD dwFlags)
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 AddString(String szData, UInt32 dwFlags)
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }
            if (szData == null)
            {
                throw new ArgumentNullException("szData");
            }

            // Hashes the UTF-16 code units with no terminator: "abc" gives 3 × 2 = 6 bytes. A null
            // string throws, while an empty string hashes zero bytes.
            UInt32 dwDataLen = (UInt32)(szData.Length * sizeof(Char));
            if (!NativeMethods.CryptHashData_LPCWSTR(m_hHash,
                szData,
                dwDataLen,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 GetParam(UInt32 dwParam, out Byte[] pbData, UInt32 dwFlags)
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            // Example: a 20-byte hash value fits at once, and the 256-byte array is trimmed to 20
            // below. A 300-byte value makes the first call fail with ERROR_MORE_DATA and set
            // dwDataLen to 300. The array is then grown to 300 and the call is made again.
            UInt32 dwDataLen = 256;		// default
            pbData = new byte[dwDataLen];
            if (!NativeMethods.CryptGetHashParam(m_hHash,
                dwParam,
                pbData,
                ref dwDataLen,
                dwFlags))
            {
                // Any error other than ERROR_MORE_DATA is returned straight away. A failure on the
                // second try is returned too, with pbData still holding the resized, unfilled
                // array.
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize<byte>(ref pbData, (Int32)dwDataLen);
                    if (!NativeMethods.CryptGetHashParam(m_hHash,
                        dwParam,
                        pbData,
                        ref dwDataLen,
                        dwFlags))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            // Trims the array to the length the last successful call reported, so callers see only
            // the bytes that were written.
            Array.Resize<byte>(ref pbData, (Int32)dwDataLen);
            return 0;
        }

        /// <summary>
        /// Fetches a four-byte parameter directly into pbData with no resize loop. dwDataLen starts
        /// at 4 to tell the API how much room there is.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 GetParam(UInt32 dwParam, out UInt32 pbData, UInt32 dwFlags)
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            UInt32 dwDataLen = sizeof(UInt32);		// default
            if (!NativeMethods.CryptGetHashParam_DWORD(m_hHash,
                dwParam,
                out pbData,
                ref dwDataLen,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 SetParam(UInt32 dwParam, Byte[] pbData, UInt32 dwFlags)
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            if (!NativeMethods.CryptSetHashParam(m_hHash,
                dwParam,
                pbData,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        #endregion PInvoke

        /// <summary>
        /// Parameter 1 is HP_ALGID, the hash's algorithm identifier.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 GetAlgId(out UInt32 pAlgId)
        {
            UInt32 dwAlgId;
            Int32 hr = GetParam(1, out dwAlgId, 0);
            pAlgId = dwAlgId;
            return hr;
        }

        /// <summary>
        /// Parameter 4 is HP_HASHSIZE, the length in bytes of the hash value.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 GetSize(out UInt32 pdwSize)
        {
            return GetParam(4, out pdwSize, 0);
        }

        /// <summary>
        /// Parameter 2 is HP_HASHVAL. Reading it finishes the hash in CryptoAPI, so no more data
        /// can be added afterwards.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 GetValue(out Byte[] pBuf)
        {
            return GetParam(2, out pBuf, 0);
        }

        /// <summary>
        /// Writes HP_HASHVAL, which replaces the hash value with pBuf, for example to sign a digest
        /// computed elsewhere.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 SetValue(Byte[] pBuf)
        {
            return SetParam(2, pBuf, 0);
        }
        #endregion

        #region HashData and VerifySignature
        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 Sign(out Byte[] pbSignature, UInt32 dwFlags, UInt32 dwKeySpec)
        {
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            // Signs the current hash with the private key named by dwKeySpec in the provider the
            // hash belongs to, passing no description string. The 256-byte first guess grows on
            // ERROR_MORE_DATA and is trimmed to the real signature length at the end, as in
            // GetParam.
            UInt32 cbSize = 256;
            pbSignature = new byte[cbSize];
            if (!NativeMethods.CryptSignHash(m_hHash,
                dwKeySpec,
                null,
                dwFlags,
                pbSignature,
                ref cbSize))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize(ref pbSignature, (int)cbSize);
                    if (!NativeMethods.CryptSignHash(m_hHash,
                        dwKeySpec,
                        null,
                        dwFlags,
                        pbSignature,
                        ref cbSize))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }

                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }
            Array.Resize(ref pbSignature, (int)cbSize);
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlhash.h")]
        public Int32 VerifySignature(Byte[] pbSignature, CCryptKey PubKey, UInt32 dwFlags)
        {
            // PubKey must be non-null and pbSignature must be non-null, because its Length is read
            // for the native call.
            if (m_hHash == null || m_hHash.IsInvalid || m_hHash.IsClosed)
            {
                throw new ObjectDisposedException("m_hHash");
            }

            if (PubKey == null)
            {
                throw new ArgumentNullException("PubKey");
            }

            // Returns 0 if the signature verifies in the byte order given. Otherwise a second
            // attempt is made with the bytes reversed, so a signature in the opposite byte order
            // to CryptoAPI's little-endian form is also accepted.
            if (!(NativeMethods.CryptVerifySignature(
                        m_hHash,
                        pbSignature,
                        (UInt32)(pbSignature.Length),
                        PubKey.GetHandle,
                        null,
                        dwFlags
                        )))
            {
                // Reverses the caller's array in place. The caller therefore sees reversed bytes
                // after either a second-try success or a failure. The HRESULT returned comes from
                // the second attempt.
                Array.Reverse(pbSignature);
                if (!NativeMethods.CryptVerifySignature(
                    m_hHash,
                    pbSignature,
                    (UInt32)(pbSignature.Length),
                    PubKey.GetHandle,
                    null,
                    dwFlags))
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Returns the held handle without giving up ownership, so disposing this instance also
        /// closes the handle that callers obtained here.
        /// </summary>
        public HCRYPTHASH GetHandle
        {
            get { return m_hHash; }
        }
    }
}
