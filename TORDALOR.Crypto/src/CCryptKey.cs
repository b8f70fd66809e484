/*
 * Wraps one native CryptoAPI key handle and exposes encryption, decryption, blob export and
 * key-parameter access on it. Each instance keeps that handle in m_hKey; nearly every operation
 * first checks that it is non-null, valid and not closed, and throws ObjectDisposedException
 * otherwise. Native failures come back as HRESULT-style ints (0 on success) from
 * AtlHresultFromLastError instead of exceptions. Calls that fill a buffer start with a guessed
 * size, retry once with the size reported on ERROR_MORE_DATA, then trim the array to the returned
 * length. The many typed getters and setters funnel into the three GetParam/SetParam shapes: byte
 * array, uint and ANSI string.
 */
using System;
using System.Linq;
using System.Text;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Base for the key classes whose Initialize or Create methods fill m_hKey as an out argument;
    /// those methods refuse to run while the current handle is still live.
    /// </summary>
    public class CCryptKey : IDisposable
    {
        #region Data members

        /// <summary>
        /// The handle this object owns. It becomes null after Detach, Uninitialize or a failed
        /// Attach duplicate, and it is disposed by Dispose or the finalizer.
        /// </summary>
        internal HCRYPTKEY m_hKey;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty HCRYPTKEY object rather than null, so m_hKey is never null until a
        /// method clears it.
        /// </summary>
        public CCryptKey()
        {
            m_hKey = new HCRYPTKEY();
        }

        /// <summary>
        /// Copies through Duplicate, which throws if the source has no live handle and returns null
        /// when the native duplicate fails, so m_hKey can end up null.
        /// </summary>
        public CCryptKey(CCryptKey key)
        {
            if (key == null)
                throw new ArgumentNullException("key");

            m_hKey = key.Duplicate();
        }

        /// <summary>
        /// With bTakeOwnership true the caller's handle object is stored directly, and disposing
        /// this key also releases it; with false an independent duplicate is made.
        /// </summary>
        public CCryptKey(HCRYPTKEY hKey, bool bTakeOwnership)
        {
            if (bTakeOwnership)
                m_hKey = hKey;
            else
            {
                int hr = HCRYPTKEY.CryptDuplicateKey(hKey, IntPtr.Zero, 0, out m_hKey);
                // Throws only for a failing HRESULT; a zero result passes straight through.
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Runs only when Dispose() was never called, because Dispose suppresses finalization.
        /// </summary>
        ~CCryptKey()
        {
            Dispose(false);
        }

        #endregion

        #region Interface methods

        /// <summary>
        ///  Attaches this key to an existing key handle.
        /// </summary>
        /// <param name="hKey"></param>
        /// <param name="bTakeOwnership"></param>
        public void Attach(HCRYPTKEY hKey, bool bTakeOwnership)
        {
            // Attaching over a live handle is refused, so an owned key is never silently replaced
            // and lost.
            if (m_hKey != null && !m_hKey.IsInvalid && !m_hKey.IsClosed)
                throw new System.InvalidOperationException();

            if (bTakeOwnership)
                m_hKey = hKey;
            else
            {
                // Cleared first so that a failed duplicate leaves no stale handle behind.
                m_hKey = null;
                int hr = HCRYPTKEY.CryptDuplicateKey(hKey, IntPtr.Zero, 0, out m_hKey);
                // The failure code is not returned; the only sign afterwards is a null m_hKey.
                if (WinError.FAILED(hr))
                    m_hKey = null;

            }
        }

        /// <summary>
        /// Detaches the key handle from this key and returns it.
        /// </summary>
        /// <returns></returns>
        public HCRYPTKEY Detach()
        {
            // Ownership passes to the caller; with m_hKey null, this object's Dispose no longer
            // touches the handle.
            HCRYPTKEY h = m_hKey;
            m_hKey = null;
            return h;
        }

        /// <summary>
        ///  Returns a duplicate of this key.
        /// </summary>
        /// <returns></returns>
        public HCRYPTKEY Duplicate()
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            HCRYPTKEY hDup;
            int hr = HCRYPTKEY.CryptDuplicateKey(m_hKey, IntPtr.Zero, 0, out hDup);
            // Signals failure by returning null rather than an error code.
            if (WinError.FAILED(hr))
                return null;

            return hDup;
        }

        /// <summary>
        ///  Uninitializes this instance.
        /// </summary>
        /// <returns></returns>
        public int Uninitialize()
        {
            // A second call throws, because the handle is nulled after Close.
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            m_hKey.Close();
            m_hKey = null;
            return 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Both the explicit and the finalizer paths release the handle the same way; the disposing
        /// flag does not change what is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_hKey != null && !m_hKey.IsInvalid)
            {
                m_hKey.Dispose();
            }
        }

        /// <summary>
        /// Works in place on pbData: pdwDataLen carries the plaintext length in and the ciphertext
        /// length out, while pbData.Length is passed as the capacity. For example, 10 bytes of data
        /// in a 32-byte array means pdwDataLen = 10 and capacity 32. When final is set, the last
        /// block is padded.
        /// </summary>
        public int Encrypt(bool final, byte[] pbData, ref uint pdwDataLen, CCryptHash Hash)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            if (Hash == null)
                throw new ArgumentNullException("Hash");

            uint dwDataLen = (uint)pbData.Length;
            if (!NativeMethods.CryptEncrypt(m_hKey, Hash.GetHandle, final, 0, pbData, ref pdwDataLen, dwDataLen))
                return AtlMethods.AtlHresultFromLastError();
            return 0;
        }

        /// <summary>
        /// One-shot encryption into a new array; the input array is left unchanged because a clone
        /// is encrypted. Hash must be non-null, since its handle is read without a check.
        /// </summary>
        public int Encrypt(byte[] pbPlainText, out byte[] pbCipherText, CCryptHash Hash)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // make plaintext length + 256 array
            pbCipherText = (byte[])pbPlainText.Clone();
            uint dwCipherTextLen = (uint)pbCipherText.Length;
            // Adds 256 bytes of headroom for padding. For example, a 20-byte plaintext gets a
            // 276-byte buffer; an 8-byte-block cipher would return 24, and the array is trimmed to
            // 24.
            uint BufLen = (dwCipherTextLen + 256);
            System.Array.Resize(ref pbCipherText, (int)BufLen);

            if (!NativeMethods.CryptEncrypt(m_hKey, Hash.GetHandle, true, 0, pbCipherText,
                ref dwCipherTextLen, BufLen))
            {
                // On ERROR_MORE_DATA the length written back into dwCipherTextLen is used as the new
                // buffer size for one retry.
                if (WinError.ERROR_MORE_DATA == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    // The failed call wrote the required size into dwCipherTextLen, so it becomes
                    // the new capacity. The length is then reset to the plaintext length, because
                    // the native call reads it as the input size.
                    BufLen = dwCipherTextLen;
                    dwCipherTextLen = (uint)pbPlainText.Length;
                    // Growing the array keeps its leading bytes, so the plaintext copied by Clone
                    // is still in place for the retry.
                    System.Array.Resize(ref pbCipherText, (int)BufLen);
                    if (!NativeMethods.CryptEncrypt(m_hKey, Hash.GetHandle, true, 0,
                        pbCipherText, ref dwCipherTextLen, BufLen))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }
            // Trims the headroom so the caller gets exactly the ciphertext bytes.
            System.Array.Resize(ref pbCipherText, (int)dwCipherTextLen);

            return 0;

        }

        /// <summary>
        /// In-place counterpart of the streaming Encrypt: pdwDataLen carries the ciphertext length
        /// in and the plaintext length out, which shrinks when final padding is stripped.
        /// </summary>
        public int Decrypt(bool final, byte[] pbData, ref uint pdwDataLen, CCryptHash Hash)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            if (Hash == null)
                throw new ArgumentNullException("Hash");

            if (!NativeMethods.CryptDecrypt(m_hKey, Hash.GetHandle, final, 0, pbData, ref pdwDataLen))
                return AtlMethods.AtlHresultFromLastError();

            return 0;
        }

        /// <summary>
        /// Decrypts a clone so the caller's ciphertext is untouched. No extra buffer is needed,
        /// because the plaintext never outgrows the ciphertext.
        /// </summary>
        public int Decrypt(byte[] pbCipherText, out byte[] pbPlainText, CCryptHash Hash)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            pbPlainText = (byte[])pbCipherText.Clone();

            uint dwPlainTextLen = (uint)pbPlainText.Length;

            if (!NativeMethods.CryptDecrypt(m_hKey, Hash.GetHandle, true, 0, pbPlainText, ref dwPlainTextLen))
                return AtlMethods.AtlHresultFromLastError();

            // For example, 24 bytes of ciphertext carrying 4 padding bytes come back as
            // dwPlainTextLen 20, and the array is cut to 20.
            System.Array.Resize(ref pbPlainText, (int)dwPlainTextLen);
            return 0;
        }

        public int EncryptString(string szPlainText, out byte[] pbCipherText, CCryptHash Hash)
        {
            // Encoding.Unicode is UTF-16 little-endian, so "ab" becomes 4 bytes; whoever decrypts
            // must decode with the same encoding.
            byte[] pbPlainText = System.Text.Encoding.Unicode.GetBytes(szPlainText);
            return Encrypt(pbPlainText, out pbCipherText, Hash);
        }

        public int EncryptStringAsUTF8(string szPlainText, out byte[] pbCipherText, CCryptHash Hash)
        {
            // UTF-8 gives 2 bytes for "ab", so the two string methods produce different
            // ciphertexts for the same text.
            byte[] pbPlainText = System.Text.Encoding.UTF8.GetBytes(szPlainText);
            return Encrypt(pbPlainText, out pbCipherText, Hash);
        }

        /// <summary>
        /// Exports this key as a SIMPLEBLOB wrapped with ExpKey's handle, starting from a 100-byte
        /// guess.
        /// </summary>
        public int ExportSimpleBlob(CCryptKey ExpKey, uint dwFlags, out byte[] pbData)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // On ERROR_MORE_DATA the array is grown to the reported length and the export is tried once
            // more. The final resize trims a guess that was too large.
            uint dwDataLen = 100; // an initial guess
            pbData = new byte[dwDataLen];

            if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.SIMPLEBLOB, dwFlags, pbData, ref dwDataLen))
            {
                if (WinError.ERROR_MORE_DATA == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    // more data than expected!!
                    // resize the array to the required length
                    System.Array.Resize(ref pbData, (int)dwDataLen);

                    if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.SIMPLEBLOB, dwFlags, pbData, ref dwDataLen))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }
            // Also trims a first guess that was too large, e.g. a 100-byte array holding a 76-byte
            // blob becomes 76 bytes long.
            System.Array.Resize(ref pbData, (int)dwDataLen);

            return 0;
        }

        /// <summary>
        /// Same guess-retry-trim sequence as ExportSimpleBlob, with a 256-byte first guess and
        /// PUBLICKEYBLOB as the blob type.
        /// </summary>
        public int ExportPublicKeyBlob(CCryptKey ExpKey, uint dwFlags, out byte[] pbData)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            if (ExpKey == null)
                throw new ArgumentNullException("ExpKey");

            uint dwDataLen = 256; // an initial guess
            pbData = new byte[dwDataLen];

            if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.PUBLICKEYBLOB,
                dwFlags, pbData, ref dwDataLen))
            {
                if (WinError.ERROR_MORE_DATA == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    // more data than expected!!
                    // resize the array to the required length
                    System.Array.Resize(ref pbData, (int)dwDataLen);

                    if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.PUBLICKEYBLOB,
                        dwFlags, pbData, ref dwDataLen))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }

                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            System.Array.Resize(ref pbData, (int)dwDataLen);
            return 0;
        }

        public int ExportPublicKeyBlob(out byte[] pbData)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // A freshly constructed CCryptKey supplies the export-key handle, which is whatever a
            // default HCRYPTKEY holds.
            CCryptKey NULLKey = new CCryptKey();
            int hr = ExportPublicKeyBlob(NULLKey, 0, out pbData);
            // Disposed whether or not the export succeeded; hr is returned unchanged.
            NULLKey.Dispose(); NULLKey = null;
            return hr;
        }

        /// <summary>
        /// Private-key export; ExpKey's handle is passed to the native call as the key that
        /// protects the blob, and dwFlags go through unchanged.
        /// </summary>
        public int ExportPrivateKeyBlob(CCryptKey ExpKey, uint dwFlags, out byte[] pbData)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            uint dwDataLen = 256;
            pbData = new byte[dwDataLen];
            if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.PRIVATEKEYBLOB,
                dwFlags, pbData, ref dwDataLen))
            {
                if (WinError.ERROR_MORE_DATA == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    // more data than expected!!
                    // resize the array to the required length
                    System.Array.Resize(ref pbData, (int)dwDataLen);

                    if (!NativeMethods.CryptExportKey(m_hKey, ExpKey.GetHandle, WinCrypt.PRIVATEKEYBLOB,
                        dwFlags, pbData, ref dwDataLen))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            System.Array.Resize(ref pbData, (int)dwDataLen);
            return 0;
        }

        /// <summary>
        /// Two-call pattern: the first call, with a null buffer and length 0, only reports the size
        /// needed, and the second fills an array of exactly that size.
        /// </summary>
        public int GetParam(uint dwParam, out byte[] pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            uint dwDataLen = 0;
            pbData = null;
            if (!NativeMethods.CryptGetKeyParam(m_hKey, dwParam, pbData, ref dwDataLen, dwFlags))
            {
                // pbData stays null when the size query fails.
                return AtlMethods.AtlHresultFromLastError();
            }
            pbData = new byte[dwDataLen];
            if (!NativeMethods.CryptGetKeyParam(m_hKey, dwParam, pbData, ref dwDataLen, dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        public int GetParam(uint dwParam, out uint pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // A DWORD parameter is always 4 bytes, so no size query is needed.
            uint dwDataLen = 4;
            if (!NativeMethods.CryptGetKeyParam_DWORD(m_hKey, dwParam, out pbData,
                ref dwDataLen, dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        public int GetParamLPSTR(uint dwParam, out string pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // Starts with room for 256 characters. On ERROR_MORE_DATA the capacity grows to the reported
            // length and the call is retried once.
            uint dwDataLen = 256;
            System.Text.StringBuilder sb = new System.Text.StringBuilder((int)dwDataLen);
            // Leaves the caller an empty string rather than null if either call fails.
            pbData = "";

            if (!NativeMethods.CryptGetKeyParam_LPSTR(m_hKey, dwParam, sb, ref dwDataLen, dwFlags))
            {
                if (WinError.ERROR_MORE_DATA == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
                {
                    // Grows the builder to the length the failed call reported before the single
                    // retry.
                    sb.EnsureCapacity((int)dwDataLen);

                    if (!NativeMethods.CryptGetKeyParam_LPSTR(m_hKey, dwParam, sb,
                        ref dwDataLen, dwFlags))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }
            pbData = sb.ToString();
            return 0;
        }

        public int SetParam(uint dwParam, byte[] pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // pbData is passed as given, including null; SetX relies on this.
            if (!NativeMethods.CryptSetKeyParam(m_hKey, dwParam, pbData, dwFlags))
                return AtlMethods.AtlHresultFromLastError();

            return 0;
        }

        public int SetParam(uint dwParam, uint pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            // The uint goes by reference so the native side reads it as a 4-byte DWORD.
            if (!NativeMethods.CryptSetKeyParam_DWORD(m_hKey, dwParam, ref pbData, dwFlags))
                return AtlMethods.AtlHresultFromLastError();
            return 0;
        }

        public int SetParamLPSTR(uint dwParam, string pbData, uint dwFlags)
        {
            if (m_hKey == null || m_hKey.IsInvalid || m_hKey.IsClosed)
                throw new ObjectDisposedException("m_hKey");

            if (!NativeMethods.CryptSetKeyParam_LPSTR(m_hKey, dwParam, pbData, dwFlags))
                return AtlMethods.AtlHresultFromLastError();
            return 0;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// GetKeySpec depends on this to decide between signature and exchange keys.
        /// </summary>
        public int GetAlgId(out uint pAlgId)
        {
            return GetParam(WinCrypt.KP_ALGID, out pAlgId, 0);
        }

        public int SetAlgId(uint AlgId, uint dwFlags)
        {
            return SetParam(WinCrypt.KP_ALGID, AlgId, dwFlags);
        }

        /// <summary>
        /// Reports the cipher block length, which decides how much padding final encryption adds.
        /// </summary>
        public int GetBlockLength(out uint pdwBlockLen)
        {
            return GetParam(WinCrypt.KP_BLOCKLEN, out pdwBlockLen, 0);
        }

        public int GetKeyLength(out uint pdwKeyLen)
        {
            return GetParam(WinCrypt.KP_KEYLEN, out pdwKeyLen, 0);
        }

        public int GetSalt(out byte[] pbSalt)
        {
            // Returns a byte array sized by the provider through the two-call GetParam.
            return GetParam(WinCrypt.KP_SALT, out pbSalt, 0);
        }

        public int SetSalt(byte[] pbSalt)
        {
            return SetParam(WinCrypt.KP_SALT, pbSalt, 0);
        }

        public int GetPermissions(out uint pdwPerms)
        {
            return GetParam(WinCrypt.KP_PERMISSIONS, out pdwPerms, 0);
        }

        /// <summary>
        /// Replaces the key's permission bits with dwPerms as a whole.
        /// </summary>
        public int SetPermissions(uint dwPerms)
        {
            return SetParam(WinCrypt.KP_PERMISSIONS, dwPerms, 0);
        }

        public int GetP(out byte[] pbP)
        {
            return GetParam(WinCrypt.KP_P, out pbP, 0);
        }

        public int SetP(byte[] pbP)
        {
            return SetParam(WinCrypt.KP_P, pbP, 0);
        }
        public int GetQ(out byte[] pbQ)
        {
            return GetParam(WinCrypt.KP_Q, out pbQ, 0);
        }
        public int SetQ(byte[] pbQ)
        {
            return SetParam(WinCrypt.KP_Q, pbQ, 0);
        }
        public int GetG(out byte[] pbG)
        {
            return GetParam(WinCrypt.KP_G, out pbG, 0);
        }

        public int SetG(byte[] pbG)
        {
            return SetParam(WinCrypt.KP_G, pbG, 0);
        }

        /// <summary>
        /// Sends KP_X with no data. The deferred random key created with CRYPT_PREGEN calls this
        /// from Generate to finish generating the key after P, Q and G are set.
        /// </summary>
        public int SetX()
        {
            return SetParam(WinCrypt.KP_X, null, 0);
        }

        public int GetEffKeyLen(out uint pdwEffKeyLen)
        {
            return GetParam(WinCrypt.KP_EFFECTIVE_KEYLEN, out pdwEffKeyLen, 0);
        }

        public int SetEffKeyLen(uint dwEffKeyLen)
        {
            // Sets the effective key length through the DWORD path.
            return SetParam(WinCrypt.KP_EFFECTIVE_KEYLEN, dwEffKeyLen, 0);
        }

        public int GetPadding(out uint pdwPadding)
        {
            return GetParam(WinCrypt.KP_PADDING, out pdwPadding, 0);
        }

        public int SetPadding(uint dwPadding)
        {
            return SetParam(WinCrypt.KP_PADDING, dwPadding, 0);
        }

        public int GetIV(out byte[] pbIV)
        {
            return GetParam(WinCrypt.KP_IV, out pbIV, 0);
        }

        public int SetIV(byte[] pbIV)
        {
            // A new IV changes the chaining start for the next Encrypt or Decrypt on this key.
            return SetParam(WinCrypt.KP_IV, pbIV, 0);
        }

        public int GetMode(out uint pdwMode)
        {
            return GetParam(WinCrypt.KP_MODE, out pdwMode, 0);
        }

        public int SetMode(uint dwMode)
        {
            // The mode takes effect through the same uint SetParam path as the other DWORD
            // helpers.
            return SetParam(WinCrypt.KP_MODE, dwMode, 0);
        }

        public int GetModeBits(out uint pdwModeBits)
        {
            return GetParam(WinCrypt.KP_MODE_BITS, out pdwModeBits, 0);
        }

        public int SetModeBits(uint dwModeBits)
        {
            return SetParam(WinCrypt.KP_MODE_BITS, dwModeBits, 0);
        }
        #endregion

        /// <summary>
        /// Returns the owned handle itself, not a duplicate; callers must not dispose it while this
        /// object still uses it.
        /// </summary>
        public HCRYPTKEY GetHandle { get { return m_hKey; } }

        public int GetCertificate(out byte[] pbCertificate)
        {
            // Uses the byte-array GetParam, so the certificate array is sized exactly.
            return GetParam(WinCrypt.KP_CERTIFICATE, out pbCertificate, 0);
        }

        public int SetCertificate(byte[] pbCertificate)
        {
            return SetParam(WinCrypt.KP_CERTIFICATE, pbCertificate, 0);
        }

        public int GetHashOid(out string Result)
        {
            // The OID getters and setters use the LPSTR path, so the values travel as ANSI strings
            // with the retry-on-ERROR_MORE_DATA logic.
            return GetParamLPSTR(WinCryptEx.KP_HASHOID, out Result, 0);
        }

        public int SetHashOid(string Value)
        {
            return SetParamLPSTR(WinCryptEx.KP_HASHOID, Value, 0);
        }

        public int GetDhOid(out string Result)
        {
            return GetParamLPSTR(WinCryptEx.KP_DHOID, out Result, 0);
        }

        public int SetDhOid(string Value)
        {
            return SetParamLPSTR(WinCryptEx.KP_DHOID, Value, 0);
        }

        public int GetCipherOid(out string Result)
        {
            return GetParamLPSTR(WinCryptEx.KP_CIPHEROID, out Result, 0);
        }

        public int SetCipherOid(string Value)
        {
            return SetParamLPSTR(WinCryptEx.KP_CIPHEROID, Value, 0);
        }

        public int GetKeySpec(out uint pdwKeySpec)
        {
            // Set first so the out parameter is assigned even when GetAlgId fails.
            pdwKeySpec = 0;
            uint dwAlgId;
            int hr = GetAlgId(out dwAlgId);
            if (WinError.FAILED(hr))
                return hr;

            // Only the algorithm class is compared. An id whose class bits equal
            // ALG_CLASS_SIGNATURE gives AT_SIGNATURE; any other id, session ciphers included,
            // gives AT_KEYEXCHANGE.
            pdwKeySpec = (WinCrypt.GET_ALG_CLASS(dwAlgId) == WinCrypt.ALG_CLASS_SIGNATURE) ?
                WinCrypt.AT_SIGNATURE : WinCrypt.AT_KEYEXCHANGE;
            return hr;
        }
    }
}
