/*
 * Wraps a CryptoAPI provider context handle in a disposable object. Initialize, InitVerifyContext
 * and InitCreateKeySet each acquire a context into m_hProv, and they throw
 * InvalidOperationException if a live context is already held. Parameter getters and setters,
 * random generation, public-key export and certificate signing all need a live context, and they
 * throw ObjectDisposedException otherwise. Native failures are not thrown but returned as HRESULTs
 * through AtlHresultFromLastError, with 0 meaning success. Outputs of unknown size are read by
 * trying a starting buffer, growing it to the size reported with ERROR_MORE_DATA, calling again
 * and trimming to the final reported length. The handle is released by Uninitialize, by Dispose,
 * or by the finalizer.
 */
using System;
using System.Text;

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
    public class CCryptProv : IDisposable
    {

        /// <summary>
        /// The provider context this instance uses. It is null until acquired and after Detach or
        /// Uninitialize.
        /// </summary>
        internal HCRYPTPROV m_hProv;

        #region ctor, dtor, idisposable

        /// <summary>
        /// Leaves m_hProv null, so one of the Initialize methods or Attach must run before anything
        /// that needs a context.
        /// </summary>
        public CCryptProv()
        { }

        /// <summary>
        /// Stores the given handle as it is, with no check, so a null or closed handle is accepted
        /// here and only fails on later use.
        /// </summary>
        public CCryptProv(HCRYPTPROV hProv)
        {
            m_hProv = hProv;
        }

        ~CCryptProv()
        {
            Dispose(false);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public void Attach(HCRYPTPROV hProv)
        {
            // Refuses to overwrite a live context. A null, invalid or closed handle may be
            // replaced, and the new handle is not checked.
            if (m_hProv != null && !m_hProv.IsInvalid && !m_hProv.IsClosed)
            {
                throw new InvalidOperationException();
            }

            m_hProv = hProv;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public CCryptProv(CCryptProv prov)
        {
            if (prov == null)
            {
                throw new ArgumentNullException("prov");
            }

            // Shares the same handle object instead of duplicating it or adding a reference.
            // Disposing either instance therefore disposes the handle the other still holds.
            m_hProv = prov.m_hProv;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public HCRYPTPROV Detach()
        {
            // Gives the handle to the caller. This instance's Dispose then has nothing to release.
            HCRYPTPROV hTemp = m_hProv;
            m_hProv = null;
            return hTemp;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Shared by Dispose and the finalizer. The handle is disposed only when held and
            // valid, and the field is kept as it is.
            if (m_hProv != null && !m_hProv.IsInvalid)
                m_hProv.Dispose();
        }
        #endregion ctor, dtor, idisposable
        #endregion

        #region Initialization
        #region PInvoke

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        // default FALSE
        public Int32 Initialize(X509Certificate2 cert, uint dwFlags, out UInt32 dwKeySpec)
        {
            // Acquires the context that holds the private key of cert, and reports in dwKeySpec
            // which key of that context it is. cert must not be null because its Handle is read.
            // The flag below is overwritten by the native call.
            bool fCallerFreeProvOrNCryptKey = false;

            if (m_hProv != null && !m_hProv.IsInvalid && !m_hProv.IsClosed)
            {
                throw new InvalidOperationException();
            }

            if (!NativeMethods.CryptAcquireCertificatePrivateKey(
                cert.Handle,
                dwFlags,
                IntPtr.Zero,
                out m_hProv,
                out dwKeySpec,
                out fCallerFreeProvOrNCryptKey))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            // The flag is false when CryptoAPI keeps the duty to release the returned handle. An
            // extra reference is taken only in that case, so that this wrapper has a reference of
            // its own to give up later.
            if (fCallerFreeProvOrNCryptKey == false)
            {      //Ownership was not transferred, need to call AddRef
                IntPtr h;
                m_hProv.AddRef(out h);
            }

            return 0;
        }

        /// <summary>
        /// Acquires a context for the named container and provider of type dwProviderType, with
        /// dwFlags passed through. By CryptoAPI's rules, a null container means the default
        /// container and a null provider means the type's default provider.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 Initialize(UInt32 dwProviderType, string szContainer, string szProvider, UInt32 dwFlags)
        {
            if (m_hProv != null && !m_hProv.IsInvalid && !m_hProv.IsClosed)
            {
                throw new InvalidOperationException();
            }

            if (!NativeMethods.CryptAcquireContext(out m_hProv,
                szContainer,
                szProvider,
                dwProviderType,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 InitVerifyContext(UInt32 dwProviderType, string szProvider, UInt32 dwFlags)
        {
            if (m_hProv != null && !m_hProv.IsInvalid && !m_hProv.IsClosed)
            {
                throw new InvalidOperationException();
            }

            // Always adds CRYPT_VERIFYCONTEXT and passes no container. The resulting context has
            // no persisted private keys and serves hashing, verification and public-key work.
            if (!NativeMethods.CryptAcquireContext(out m_hProv,
                null,
                szProvider,
                dwProviderType,
                NativeMethods.CRYPT_VERIFYCONTEXT | dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 InitCreateKeySet(UInt32 dwProviderType, string szContainer, string szProvider, UInt32 dwFlags)
        {
            if (m_hProv != null && !m_hProv.IsInvalid && !m_hProv.IsClosed)
            {
                throw new InvalidOperationException();
            }

            // Always adds CRYPT_NEWKEYSET, so CryptoAPI creates the container and fails if it
            // already exists.
            if (!NativeMethods.CryptAcquireContext(out m_hProv,
                szContainer,
                szProvider,
                dwProviderType,
                NativeMethods.CRYPT_NEWKEYSET | dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public static Int32 DeleteKeySet(UInt32 dwProviderType, string szContainer, string szProvider, UInt32 dwFlags)
        {
            HCRYPTPROV hTemp;

            // With CRYPT_DELETEKEYSET, CryptoAPI deletes the container and gives back no usable
            // context. hTemp is therefore dropped, and the method is static because no instance
            // state is involved.
            if (!NativeMethods.CryptAcquireContext(out hTemp,
                szContainer,
                szProvider,
                dwProviderType,
                NativeMethods.CRYPT_DELETEKEYSET | dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        #endregion

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 Uninitialize()
        {
            // Releases the context immediately and clears the field. Calling it again throws
            // ObjectDisposedException.
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            m_hProv.Close();
            m_hProv = null;
            return 0;
        }
        #endregion

        #region Params
        #region PInvoke

        // results are placed in pbData excluding null terminator
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetParam(UInt32 dwParam, out Byte[] pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // Example: a 40-byte value fits the first try and is trimmed to 40 below. If 600 bytes
            // are needed, the first call fails with ERROR_MORE_DATA and sets dwSize to 600, so the
            // array grows to 600 and the call is repeated. Any other error is returned right away.
            uint dwSize = 256;       // Start at 256 bytes, allocate more if neccessary
            pbData = new Byte[dwSize];

            if (!NativeMethods.CryptGetProvParam(m_hProv,
                dwParam,
                pbData,
                ref dwSize,
                dwFlags))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize(ref pbData, (int)dwSize);
                    if (!NativeMethods.CryptGetProvParam(m_hProv,
                        dwParam,
                        pbData,
                        ref dwSize,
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

            // The length kept is exactly the byte count that the last successful call reported in
            // dwSize.
            Array.Resize(ref pbData, (int)dwSize);  // Exclude null terminator
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetParam(UInt32 dwParam, out UInt32 pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // A four-byte parameter is read straight into pbData, so no retry is needed.
            uint dwSize = sizeof(UInt32);

            if (!NativeMethods.CryptGetProvParam_DWORD(m_hProv,
                dwParam,
                out pbData,
                ref dwSize,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetParamLPSTR(UInt32 dwParam, out String pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            uint dwSize = 256;       // Start at 256 bytes, allocate more if neccessary
            // dwSize is the byte count given to the native call, and the StringBuilder capacity is
            // matched to it. On ERROR_MORE_DATA, the capacity is raised to the reported size
            // before the second try.
            StringBuilder pStr = new StringBuilder(unchecked((int)dwSize));
            // Preset so that pbData is an empty string, not unassigned text, whenever a failure
            // HRESULT is returned.
            pbData = "";

            if (!NativeMethods.CryptGetProvParam_LPSTR(m_hProv,
                dwParam,
                pStr,
                ref dwSize,
                dwFlags))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    pStr.EnsureCapacity((int)dwSize);
                    if (!NativeMethods.CryptGetProvParam_LPSTR(m_hProv,
                        dwParam,
                        pStr,
                        ref dwSize,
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

            // Converts only after a successful call, so pbData holds the text the provider wrote.
            pbData = pStr.ToString();

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetParam(UInt32 dwParam, Byte[] pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // pbData may be null for parameters that take no data, as SetUseHardwareRng does.
            // Otherwise the buffer's layout must be what the provider expects for dwParam.
            if (!NativeMethods.CryptSetProvParam(m_hProv,
                dwParam,
                pbData,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetParamLPSTR(UInt32 dwParam, String pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // Same as SetParam, but the value is passed as a string through the LPSTR form of the
            // native call.
            if (!NativeMethods.CryptSetProvParam_LPSTR(m_hProv,
                dwParam,
                pbData,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        /// <summary>
        /// The structure is passed by reference, and its pbData points at memory that the caller
        /// must keep pinned for the length of the call. SetContainerExtension does this.
        /// </summary>
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        internal Int32 SetParam(UInt32 dwParam, /*[In] const*/ CERT_EXTENSION_OUT /*CERT_EXTENSION*/ pbData, uint dwFlags)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            if (!NativeMethods.CryptSetProvParam_CERT_EXTENSION(m_hProv,
                dwParam,
                ref pbData,
                dwFlags))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }
        #endregion

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetName(out String szBuf)
        {
            // Reads PP_NAME, the provider's name, through GetParamLPSTR, so szBuf is empty on
            // failure.
            return GetParamLPSTR(NativeMethods.PP_NAME, out szBuf, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetContainer(out String szBuf)
        {
            // Reads PP_CONTAINER, the name of the key container this context opened.
            return GetParamLPSTR(NativeMethods.PP_CONTAINER, out szBuf, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetImpType(out UInt32 pdwImpType)
        {
            // The next three getters read four-byte values through the DWORD GetParam overload:
            // the implementation type, the provider version and the provider type.
            return GetParam(NativeMethods.PP_IMPTYPE, out pdwImpType, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetVersion(out UInt32 pdwVersion)
        {
            return GetParam(NativeMethods.PP_VERSION, out pdwVersion, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetProvType(out UInt32 pdwType)
        {
            return GetParam(NativeMethods.PP_PROVTYPE, out pdwType, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GenRandom(UInt32 nLength, out Byte[] pbBuffer)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // The array is sized to exactly nLength, and the provider fills all of it on success.
            // A length of 0 returns an empty array.
            pbBuffer = new Byte[nLength];		// uninitialized

            if (!NativeMethods.CryptGenRandom(m_hProv,
                nLength,
                pbBuffer))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        public HCRYPTPROV GetHandle
        {
            get { return m_hProv; }
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public static Int32 SetClientHwnd(IntPtr /*HWND*/ hWnd)
        {
            // Static and never touches m_hProv: it passes a newly constructed handle object, not a
            // context. The window handle is passed by reference because CryptoAPI reads it through
            // a pointer.
            if (!NativeMethods.CryptSetProvParam_HWND(new HCRYPTPROV(),
                NativeMethods.PP_CLIENT_HWND,
                ref hWnd,
                0))
            {
                return AtlMethods.AtlHresultFromLastError();
            }
            return 0;
        }

        
        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetKeyExchangePin(/*[In] const*/ SecureString szPin)
        {
            // Passes the PIN through the PP_KEYEXCHANGE_PIN parameter, which applies it to the
            // key-exchange key pair. A rejected PIN comes back as a failure HRESULT.
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            if (!NativeMethods.CryptSetProvParam_LPCSTR(m_hProv,
                NativeMethods.PP_KEYEXCHANGE_PIN,
                szPin,
                0))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetSignaturePin(/*[In] const*/ SecureString szPin)
        {
            // Same as SetKeyExchangePin, except that it uses PP_SIGNATURE_PIN, which applies the
            // PIN to the signature key pair.
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            if (!NativeMethods.CryptSetProvParam_LPCSTR(m_hProv,
                NativeMethods.PP_SIGNATURE_PIN,
                szPin,
                0))
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetUseHardwareRng()
        {
            // Sets PP_USE_HARDWARE_RNG with no data buffer and flags 0.
            return SetParam(NativeMethods.PP_USE_HARDWARE_RNG, null, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 ExportPublicKeyInfo(out byte[] pInfo, UInt32 dwKeySpec, UInt32 dwCertEncodingType)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // Exports the public key of the dwKeySpec key pair as the CERT_PUBLIC_KEY_INFO bytes
            // CryptoAPI writes in dwCertEncodingType. It starts at 512 bytes, grows to the
            // reported size on ERROR_MORE_DATA, and trims to the final size.
            UInt32 cbInfo = 512;
            pInfo = new byte[cbInfo];
            if (!NativeMethods.CryptExportPublicKeyInfo(
                m_hProv,
                dwKeySpec,
                dwCertEncodingType,
                pInfo,
                ref cbInfo))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize<byte>(ref pInfo, (int)cbInfo);
                    if (!NativeMethods.CryptExportPublicKeyInfo(
                        m_hProv,
                        dwKeySpec,
                        dwCertEncodingType,
                        pInfo,
                        ref cbInfo))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            Array.Resize<byte>(ref pInfo, (int)cbInfo);	// Size excluding NULL terminator
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetUniqueContainer(out String szBuf)
        {
            // Like GetContainer, but reads PP_UNIQUE_CONTAINER, which the provider may return in a
            // different form from the plain container name.
            return GetParamLPSTR(NativeMethods.PP_UNIQUE_CONTAINER, out szBuf, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetSelectContainer(out String szBuf, bool bFullyQualified)
        {
            // Passes CRYPT_FQCN as the flag when bFullyQualified is true, and 0 otherwise.
            return GetParamLPSTR(WinCryptEx.PP_SELECT_CONTAINER, out szBuf, bFullyQualified ? WinCryptEx.CRYPT_FQCN : 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetHashOid(out String szBuf)
        {
            // The OID getters and setters from here on differ only in their parameter constant.
            // Getters leave an empty string on failure, and setters pass the string through
            // SetParamLPSTR with flags 0.
            return GetParamLPSTR(dwParam: WinCryptEx.PP_HASHOID, pbData: out szBuf, dwFlags: 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetHashOid(String Value)
        {
            return SetParamLPSTR(WinCryptEx.PP_HASHOID, Value, dwFlags: 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetCipherOid(out String szBuf)
        {
            return GetParamLPSTR(dwParam: WinCryptEx.PP_CIPHEROID, pbData: out szBuf, dwFlags: 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetCipherOid(String Value)
        {
            return SetParamLPSTR(WinCryptEx.PP_CIPHEROID, Value, dwFlags: 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetSignatureOid(out String szBuf)
        {
            return GetParamLPSTR(WinCryptEx.PP_SIGNATUREOID, out szBuf, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetSignatureOid(String Value)
        {
            return SetParamLPSTR(WinCryptEx.PP_SIGNATUREOID, Value, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 GetDhOid(out String szBuf)
        {
            return GetParamLPSTR(WinCryptEx.PP_DHOID, out szBuf, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        public Int32 SetDhOid(String Value)
        {
            return SetParamLPSTR(WinCryptEx.PP_DHOID, Value, 0);
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        //HRESULT SetContainerExtension(CERT_EXTENSION * pExtension)
        public unsafe Int32 SetContainerExtension(X509Extension ext)
        {
            // A null extension throws before any native call.
            if (ext == null)
                throw new ArgumentNullException("ext");

            // The fields mirror the extension: the critical flag, the raw encoded value with its
            // length, pinned while the call runs, and the OID string. ext.Oid must not be null.
            CERT_EXTENSION_OUT pExtension;
            pExtension.fCritical = ext.Critical;
            pExtension.cbData = (uint)(ext.RawData.Length);
            pExtension.pszObjId = ext.Oid.Value;

            // The return sits inside the fixed block, so RawData stays pinned while the native
            // call reads through pbData. The pointer is not valid once the block exits.
            fixed (byte* pbData = ext.RawData)
            {
                pExtension.pbData = (IntPtr)pbData;
                return SetParam(WinCryptEx.PP_CONTAINER_EXTENSION, pExtension, 0);
            }
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        // HRESULT SignCertificate( [In] DWORD dwKeySpec, [In] DWORD dwCertEncodingType, [In, Size( cbEncodedToBeSigned)] const BYTE *pbEncodedToBeSigned, [In] DWORD cbEncodedToBeSigned, [In, Unique] CERT_SIGNATURE_ALGORITHM_IDENTIFIER *pSignatureAlgorithm, [Reserved, In, Unique] void *pvHashAuxInfo, [In, Out, Size_(*pcbSignature)] BYTE *pbSignature, [In, Out] DWORD *pcbSignature)
        // default(CERT_SIGNATURE_ALGORITHM_IDENTIFIER)
        public int SignCertificate(UInt32 dwKeySpec, UInt32 dwCertEncodingType, Byte[] pbEncodedToBeSigned, UInt32 cbEncodedToBeSigned, IntPtr pSignatureAlgorithm, IntPtr pvHashAuxInfo, out byte[] pbSignature)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // Signs the first cbEncodedToBeSigned bytes of pbEncodedToBeSigned with the dwKeySpec
            // key. cbEncodedToBeSigned must not exceed the array's length. The first buffer of
            // 8192 bytes grows on ERROR_MORE_DATA and is trimmed to the reported signature length.
            UInt32 cbSignature = 8192;
            pbSignature = new byte[cbSignature];
            if (!NativeMethods.CryptSignCertificate(m_hProv,
                dwKeySpec,
                dwCertEncodingType,
                pbEncodedToBeSigned,
                cbEncodedToBeSigned,
                pSignatureAlgorithm,
                pvHashAuxInfo,
                pbSignature,
                ref cbSignature))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize<byte>(ref pbSignature, (int)cbSignature);
                    if (!NativeMethods.CryptSignCertificate(m_hProv,
                        dwKeySpec,
                        dwCertEncodingType,
                        pbEncodedToBeSigned,
                        cbEncodedToBeSigned,
                        pSignatureAlgorithm,
                        pvHashAuxInfo,
                        pbSignature,
                        ref cbSignature))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            Array.Resize<byte>(ref pbSignature, (int)cbSignature);	// Size excluding NULL terminator
            return 0;
        }

        [DebuggerActive]
        [DebuggerModuleName("atlcrypt.h")]
        // HRESULT SignAndEncodeCertificate( [In] DWORD dwKeySpec, [In] DWORD dwCertEncodingType, [In, Size(0x10)] LPCSTR lpszStructType, [In] LPVOID pvStructInfo, [In] CERT_SIGNATURE_ALGORITHM_IDENTIFIER *pSignatureAlgorithm, [Reserved, In, Unique] void *pvHashAuxInfo, [In, Out, Size_(*pcbEncoded)] BYTE *pbEncoded, [In, Out] DWORD *pcbEncoded)
        // default : LPCSTR lpszStructType, pvStructInfo, CERT_SIGNATURE_ALGORITHM_IDENTIFIER *pSignatureAlgorithm, void *pvHashAuxInfo
        public int SignAndEncodeCertificate(UInt32 dwKeySpec, UInt32 dwCertEncodingType, IntPtr lpszStructType, IntPtr pvStructInfo, IntPtr pSignatureAlgorithm, IntPtr pvHashAuxInfo, out byte[] pbEncoded)
        {
            if (m_hProv == null || m_hProv.IsInvalid || m_hProv.IsClosed)
            {
                throw new ObjectDisposedException("m_hProv");
            }

            // lpszStructType is an IntPtr so that it can carry either a pointer to a
            // structure-type string or one of CryptoAPI's small predefined type numbers.
            // pvStructInfo must point to the matching native structure. The output follows the
            // same 8192-byte, grow, retry and trim sequence as SignCertificate.
            UInt32 cbEncoded = 8192;						// start off big
            pbEncoded = new byte[cbEncoded];
            if (!NativeMethods.CryptSignAndEncodeCertificate(m_hProv,
                dwKeySpec,
                dwCertEncodingType,
                lpszStructType,
                pvStructInfo,
                pSignatureAlgorithm,
                pvHashAuxInfo,
                pbEncoded,
                ref cbEncoded))
            {
                if (Win32Error.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize<byte>(ref pbEncoded, (int)cbEncoded);
                    if (!NativeMethods.CryptSignAndEncodeCertificate(m_hProv,
                        dwKeySpec,
                        dwCertEncodingType,
                        lpszStructType,
                        pvStructInfo,
                        pSignatureAlgorithm,
                        pvHashAuxInfo,
                        pbEncoded,
                        ref cbEncoded))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            // Trims to the encoded length reported by the last successful call, so the array holds
            // exactly the signed, encoded structure.
            Array.Resize<byte>(ref pbEncoded, (int)cbEncoded);          // Size excluding NULL terminator
            return 0;
        }
        #endregion
    }
}
