/*
 * Wraps one native certificate context handle in a disposable object. The handle either comes from
 * the caller, who chooses whether to hand it over or have it duplicated with
 * CertDuplicateCertificateContext, or is created from encoded bytes by Initialize. Property and
 * name lookups call the native API with a 256-unit buffer first and, on ERROR_MORE_DATA, retry
 * once with the size the API reports. The field readers cast the handle to CERT_CONTEXT and
 * CERT_INFO pointers and copy values into managed arrays or strings. Methods returning int give 0
 * on success or an HRESULT built from the last Win32 error.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices.ComTypes;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// A wrapper class for CERT_CONTEXT.
    /// </summary>
    public class CCertContext : IDisposable
    {
        /// <summary>
        /// The single piece of state. The class counts the handle as open only when it is non-null,
        /// not IsInvalid and not IsClosed. Mutators throw on an open handle, operations throw
        /// ObjectDisposedException when it is not open, and field readers return null, zero or an
        /// empty FILETIME instead.
        /// </summary>
        internal PCCERT_CONTEXT m_pUserCert = null;

        /// <summary>
        /// Leaves the handle null, so Initialize or Attach must run before anything that needs an
        /// open handle.
        /// </summary>
        public CCertContext()
        {
        }

        /// <summary>
        /// Gets its own duplicated reference, so either object can be disposed without affecting
        /// the other. A null ctx throws ArgumentNullException, and a ctx with no open handle throws
        /// ObjectDisposedException from Duplicate.
        /// </summary>
        public CCertContext(CCertContext ctx)
        {
            if (ctx == null)
            {
                throw new System.ArgumentNullException("ctx");
            }

            m_pUserCert = ctx.Duplicate();
        }

        /// <summary>
        /// With bTakeOwnership true the handle is stored as given, and this object releases it on
        /// dispose. With false it duplicates the handle, so the caller keeps and must still release
        /// its own reference.
        /// </summary>
        public CCertContext(PCCERT_CONTEXT pUserCert, bool bTakeOwnership)
        {
            if (bTakeOwnership)
            {
                m_pUserCert = pUserCert;
                return;
            }

            m_pUserCert = NativeMethods.CertDuplicateCertificateContext(pUserCert);
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~CCertContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// Refuses with InvalidOperationException while a handle is open, so an owned handle is
        /// never silently replaced. Ownership works as in the two-argument constructor.
        /// </summary>
        public void Attach(PCCERT_CONTEXT pUserCert, bool bTakeOwnership)
        {
            if (m_pUserCert != null && !m_pUserCert.IsInvalid && !m_pUserCert.IsClosed)
            {
                throw (new System.InvalidOperationException());
            }

            if (bTakeOwnership)
            {
                m_pUserCert = pUserCert;
                return;
            }
            else
            {
                m_pUserCert = NativeMethods.CertDuplicateCertificateContext(pUserCert);
            }
        }

        /// <summary>
        /// Gives the handle to the caller without closing it and leaves this object empty. Release
        /// then becomes the caller's job, and a later Dispose here has nothing to release.
        /// </summary>
        public PCCERT_CONTEXT Detach()
        {
            PCCERT_CONTEXT pUserCert = m_pUserCert;
            m_pUserCert = null;
            return pUserCert;
        }

        /// <summary>
        /// Returns a new reference that the caller must release. The handle held here stays open
        /// and owned by this object.
        /// </summary>
        public PCCERT_CONTEXT Duplicate()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                throw new System.ObjectDisposedException("m_pUserCert");
            }

            return NativeMethods.CertDuplicateCertificateContext(m_pUserCert);
        }

        /// <summary>
        /// Closes and clears the handle so that Initialize or Attach can be used again. It returns
        /// 0 whenever it gets past the open check, and throws ObjectDisposedException when there is
        /// nothing to close.
        /// </summary>
        public int Uninitialize()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                throw new System.ObjectDisposedException("m_pUserCert");
            }

            m_pUserCert.Close();
            m_pUserCert = null;

            return 0;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The same path serves explicit Dispose and the finalizer, and the disposing flag does not
        /// change what it does. A null or invalid handle is skipped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_pUserCert != null && !m_pUserCert.IsInvalid)
            {
                m_pUserCert.Dispose();
            }
        }
        /// <summary>
        /// Decodes an encoded certificate into a new native context. It throws
        /// InvalidOperationException if a handle is already open, and a null array throws
        /// NullReferenceException at the length read. On failure the field may hold the invalid
        /// handle returned, and the result is the HRESULT of the last error.
        /// </summary>
        public int Initialize(byte[] pbCertEncoded, uint dwCertEncodingType)
        {
            if (m_pUserCert != null && !m_pUserCert.IsInvalid && !m_pUserCert.IsClosed)
            {
                throw (new System.InvalidOperationException());
            }
            uint cbCertEncoded = (uint)pbCertEncoded.Length;

            m_pUserCert = NativeMethods.CertCreateCertificateContext(dwCertEncodingType, pbCertEncoded, cbCertEncoded);
            if (m_pUserCert == null || m_pUserCert.IsInvalid)
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }
        /// <summary>
        /// Uses X509_ASN_ENCODING as the encoding type.
        /// </summary>
        public int Initialize(byte[] pbCertEncoded)
        {
            return Initialize(pbCertEncoded, WinCrypt.X509_ASN_ENCODING);
        }

        /// <summary>
        /// Tries a 256-byte buffer first. For example, a 20-byte property succeeds at once with
        /// cbData set to 20, and the array is trimmed to 20 bytes. A 600-byte property fails with
        /// ERROR_MORE_DATA and cbData set to 600, so the array grows to 600 and the call is
        /// repeated. On failure pbData keeps whatever buffer was allocated, so callers must check
        /// the return value, not the array.
        /// </summary>
        public int GetProperty(uint dwPropId, out byte[] pbData)
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                throw new System.ObjectDisposedException("m_pUserCert");
            }

            uint cbData = 256;

            pbData = new byte[cbData];

            if (!NativeMethods.CertGetCertificateContextProperty(m_pUserCert, dwPropId, pbData, ref cbData))
            {
                // Only ERROR_MORE_DATA leads to a retry. Any other error is returned as an HRESULT
                // at once.
                if ((long)WinError.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    Array.Resize(ref pbData, (int)cbData);
                    if (!NativeMethods.CertGetCertificateContextProperty(m_pUserCert, dwPropId, pbData, ref cbData))
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }
            }

            // Trims the buffer to the byte count the successful call reported, because the first
            // attempt may have filled less than 256 bytes.
            Array.Resize(ref pbData, (int)cbData);

            return 0;
        }

        /// <summary>
        /// Passes pvData straight to CertSetCertificateContextProperty, and returns 0 or the
        /// last-error HRESULT.
        /// </summary>
        public int SetProperty(uint dwPropId, uint dwFlags, byte[] pvData)
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                throw new System.ObjectDisposedException("m_pUserCert");
            }

            if (NativeMethods.CertSetCertificateContextProperty(m_pUserCert, dwPropId, dwFlags, pvData) == false)
            {
                return AtlMethods.AtlHresultFromLastError();
            }

            return 0;
        }

        public int GetKeyIdentifier(out byte[] pbData)
        {
            return GetProperty(WinCrypt.CERT_KEY_IDENTIFIER_PROP_ID, out pbData);
        }

        /// <summary>
        /// Sets the key identifier property with flags 0.
        /// </summary>
        public int SetKeyIdentifier(byte[] keyId)
        {
            return SetProperty(WinCrypt.CERT_KEY_IDENTIFIER_PROP_ID, 0, keyId);
        }

        public int GetKeyProvInfo(out byte[] pbData)
        {
            return GetProperty(NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, out pbData);
        }

        /// <summary>
        /// The pvTypePara value is passed by reference, so the native call receives a pointer to
        /// this uint, which the RDN name type reads. It starts with a 256-character StringBuilder.
        /// pszNameString stays "" on every failure path.
        /// </summary>
        public int GetNameString(uint dwType, uint dwFlags, uint pvTypePara, out string pszNameString)
        {
            uint cchNameString = 256;
            StringBuilder sb = new StringBuilder((int)cchNameString);
            pszNameString = "";

            // A nonzero return counts as success, and the text is read from sb afterwards.
            uint dw = NativeMethods.CertGetNameString(m_pUserCert, //_In_  PCCERT_CONTEXT pCertContext,
                                                dwType,      //_In_  DWORD dwType,
                                                dwFlags,     //_In_  DWORD dwFlags,
                                                ref pvTypePara,  //_In_  void *pvTypePara,
                                                sb,          //_Out_  LPTSTR pszNameString,
                                                cchNameString//_In_  DWORD cchNameString
                                                );
            if (dw == 0)
            {
                if ((long)WinError.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    // Calling with a null buffer and zero size asks only for the needed character
                    // count. The builder is grown to that count before the real call.
                    cchNameString = NativeMethods.CertGetNameString(m_pUserCert, dwType, dwFlags, ref pvTypePara, null, 0);
                    sb.EnsureCapacity((int)cchNameString);
                    dw = NativeMethods.CertGetNameString(m_pUserCert, //_In_  PCCERT_CONTEXT pCertContext,
                                                    dwType,      //_In_  DWORD dwType,
                                                    dwFlags,     //_In_  DWORD dwFlags,
                                                    ref pvTypePara,  //_In_  void *pvTypePara,
                                                    sb,          //_Out_  LPTSTR pszNameString,
                                                    cchNameString//_In_  DWORD cchNameString
                                                    );
                    if (dw == 0)
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }

            }
            pszNameString = sb.ToString();
            return 0;
        }

        /// <summary>
        /// Does the same as the uint overload, but pvTypePara is a string, for name types that take
        /// an attribute OID.
        /// </summary>
        public int GetNameString(uint dwType, uint dwFlags, string pvTypePara, out string pszNameString)
        {
            uint cchNameString = 256;
            StringBuilder sb = new StringBuilder((int)cchNameString);
            // Sends the string as null-terminated ASCII bytes, for example "abc" becomes 4 bytes
            // ending in zero. A null string becomes a null pointer, which the name types with no
            // parameter use.
            byte[] typPara = pvTypePara == null ? null : ASCIIEncoding.ASCII.GetBytes(pvTypePara + "\0");
            pszNameString = "";

            uint dw = NativeMethods.CertGetNameString(m_pUserCert, //_In_  PCCERT_CONTEXT pCertContext,
                                                dwType,      //_In_  DWORD dwType,
                                                dwFlags,     //_In_  DWORD dwFlags,
                                                typPara,     //_In_  void *pvTypePara,
                                                sb,          //_Out_  LPTSTR pszNameString,
                                                cchNameString//_In_  DWORD cchNameString
                                                );
            if (dw == 0)
            {
                if ((long)WinError.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
                {
                    cchNameString = NativeMethods.CertGetNameString(m_pUserCert, dwType, dwFlags, typPara, null, 0);
                    sb.EnsureCapacity((int)cchNameString);
                    dw = NativeMethods.CertGetNameString(m_pUserCert, //_In_  PCCERT_CONTEXT pCertContext,
                                                    dwType,      //_In_  DWORD dwType,
                                                    dwFlags,     //_In_  DWORD dwFlags,
                                                    typPara,     //_In_  void *pvTypePara,
                                                    sb,          //_Out_  LPTSTR pszNameString,
                                                    cchNameString//_In_  DWORD cchNameString
                                                    );
                    if (dw == 0)
                    {
                        return AtlMethods.AtlHresultFromLastError();
                    }
                }
                else
                {
                    return AtlMethods.AtlHresultFromLastError();
                }

            }
            pszNameString = sb.ToString();
            return 0;
        }

        /// <summary>
        /// Subject names use flags 0. The issuer variants below differ only by passing
        /// CERT_NAME_ISSUER_FLAG.
        /// </summary>
        public int GetSubjectNameString(uint dwType, uint pvTypePara, out string pszNameString)
        {
            return GetNameString(dwType, 0, pvTypePara, out pszNameString);
        }

        public int GetSubjectNameString(uint dwType, string pvTypePara, out string pszNameString)
        {
            return GetNameString(dwType, 0, pvTypePara, out pszNameString);
        }

        public int GetIssuerNameString(uint dwType, uint pvTypePara, out string pszNameString)
        {
            return GetNameString(dwType, WinCrypt.CERT_NAME_ISSUER_FLAG, pvTypePara, out pszNameString);
        }

        public int GetIssuerNameString(uint dwType, string pvTypePara, out string pszNameString)
        {
            return GetNameString(dwType, WinCrypt.CERT_NAME_ISSUER_FLAG, pvTypePara, out pszNameString);
        }

        /// <summary>
        /// A null literal cannot bind to uint, so these null-passing shortcuts all go to the string
        /// overload and send a null type parameter.
        /// </summary>
        public int GetSubjectNameStringEmail(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_EMAIL_TYPE, null, out pszNameString);
        }

        /// <summary>
        /// The string-type value reaches the native call through the uint overload as a pointer.
        /// </summary>
        public int GetSubjectNameStringToStr(uint dwStrType, out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_RDN_TYPE, dwStrType, out pszNameString);
        }

        /// <summary>
        /// Passes the attribute OID as the ASCII type parameter.
        /// </summary>
        public int GetSubjectNameStringAttr(string szAttrOid, out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_ATTR_TYPE, szAttrOid, out pszNameString);
        }

        public int GetSubjectNameStringSimple(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_SIMPLE_DISPLAY_TYPE, null, out pszNameString);
        }

        public int GetSubjectNameStringFriendlyDisplay(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_FRIENDLY_DISPLAY_TYPE, null, out pszNameString);
        }

        public int GetSubjectNameStringDns(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_DNS_TYPE, null, out pszNameString);
        }

        public int GetSubjectNameStringUrl(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_URL_TYPE, null, out pszNameString);
        }

        public int GetSubjectNameStringUpn(out string pszNameString)
        {
            return GetSubjectNameString(WinCrypt.CERT_NAME_UPN_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringEmail(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_EMAIL_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringToStr(uint dwStrType, out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_RDN_TYPE, dwStrType, out pszNameString);
        }

        public int GetIssuerNameStringAttr(string szAttrOid, out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_ATTR_TYPE, szAttrOid, out pszNameString);
        }

        public int GetIssuerNameStringSimple(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_SIMPLE_DISPLAY_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringFriendlyDisplay(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_FRIENDLY_DISPLAY_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringDns(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_DNS_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringUrl(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_URL_TYPE, null, out pszNameString);
        }

        public int GetIssuerNameStringUpn(out string pszNameString)
        {
            return GetIssuerNameString(WinCrypt.CERT_NAME_UPN_TYPE, null, out pszNameString);
        }

        /// <summary>
        /// Returns the owned handle itself, not a duplicate, so closing or disposing it through
        /// this reference also empties this object.
        /// </summary>
        public PCCERT_CONTEXT GetHandle { get { return m_pUserCert; } }
        /// <summary>
        /// Reads the encoding type straight from the native CERT_CONTEXT, and returns 0 when no
        /// handle is open.
        /// </summary>
        public unsafe uint dwCertEncodingType
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return 0;
                }

                return m_pUserCert.ToCertContextPtr()->dwCertEncodingType;
            }
        }
        /// <summary>
        /// Copies the encoded certificate into a new managed array, so the result stays valid after
        /// the handle is released. It returns null when no handle is open or the length is 0.
        /// </summary>
        public byte[] pbCertEncoded()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->cbCertEncoded == 0) return null;
                byte[] buf = new byte[pUserCert->cbCertEncoded];
                Marshal.Copy(pUserCert->pbCertEncoded, buf, 0, (int)pUserCert->cbCertEncoded);
                return buf;
            }
        }

        /// <summary>
        /// Returns the raw store pointer from the context without taking a reference on the store.
        /// It returns IntPtr.Zero when no handle is open.
        /// </summary>
        public unsafe IntPtr hCertStore
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return IntPtr.Zero;
                }

                return m_pUserCert.ToCertContextPtr()->hCertStore;
            }
        }
        /// <summary>
        /// Returns 0 both when no handle or CERT_INFO is present and when the stored version field
        /// is 0, so callers cannot tell these apart.
        /// </summary>
        public uint dwVersion
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return 0;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return 0;

                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;
                    return pCertInfo->dwVersion;
                }
            }
        }
        /// <summary>
        /// Copies the serial number bytes exactly as CERT_INFO stores them, and returns null if
        /// there is no handle, no CERT_INFO or no bytes. The byte readers below follow the same
        /// null rules.
        /// </summary>
        public byte[] SerialNumber()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;

                if (pCertInfo->SerialNumber.cbData == 0) return null;

                buf = new byte[pCertInfo->SerialNumber.cbData];
                Marshal.Copy(pCertInfo->SerialNumber.pbData, buf, 0, (int)pCertInfo->SerialNumber.cbData);
                return buf;
            }
        }
        /// <summary>
        /// Reads the signature algorithm OID as an ANSI string, and returns null when the OID
        /// pointer is zero.
        /// </summary>
        public string SignatureAlgorithm
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return null;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;
                    if (pCertInfo->SignatureAlgorithm.pszObjId == IntPtr.Zero) return null;
                    return Marshal.PtrToStringAnsi(pCertInfo->SignatureAlgorithm.pszObjId);
                }
            }
        }
        /// <summary>
        /// Returns a copy of the encoded signature algorithm parameters, or null when they are
        /// empty.
        /// </summary>
        public byte[] SignatureAlgorithmParameters()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;
                if (pCertInfo->SignatureAlgorithm.Parameters.cbData == 0) return null;

                buf = new byte[pCertInfo->SignatureAlgorithm.Parameters.cbData];
                Marshal.Copy(pCertInfo->SignatureAlgorithm.Parameters.pbData, buf, 0, (int)pCertInfo->SignatureAlgorithm.Parameters.cbData);
                return buf;
            }
        }
        /// <summary>
        /// Returns the encoded issuer name as raw bytes. The GetIssuerNameString methods are the
        /// way to get readable text.
        /// </summary>
        public byte[] Issuer()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;

                if (pCertInfo->Issuer.cbData == 0) return null;

                buf = new byte[pCertInfo->Issuer.cbData];
                Marshal.Copy(pCertInfo->Issuer.pbData, buf, 0, (int)pCertInfo->Issuer.cbData);
                return buf;
            }
        }

        /// <summary>
        /// Returns AtlMethods.FILETIME_Zero when there is no handle or no CERT_INFO. Otherwise it
        /// copies the NotAfter value as stored. NotBefore below works the same way.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return AtlMethods.FILETIME_Zero;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return AtlMethods.FILETIME_Zero;
                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;
                    return pCertInfo->NotAfter;
                }

            }
        }

        public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return AtlMethods.FILETIME_Zero;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return AtlMethods.FILETIME_Zero;
                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;
                    return pCertInfo->NotBefore;
                }
            }
        }
        /// <summary>
        /// Returns the encoded subject name as raw bytes, or null when it is empty.
        /// </summary>
        public byte[] Subject()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;

                if (pCertInfo->Subject.cbData == 0) return null;

                buf = new byte[pCertInfo->Subject.cbData];
                Marshal.Copy(pCertInfo->Subject.pbData, buf, 0, (int)pCertInfo->Subject.cbData);
                return buf;
            }
        }

        /// <summary>
        /// Reads the public key algorithm OID as an ANSI string, or returns null if its pointer is
        /// zero.
        /// </summary>
        public string SubjectPublicKeyAlgorithm
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return null;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                    if (pCertInfo->SubjectPublicKeyInfo.Algorithm.pszObjId == IntPtr.Zero) return null;
                    return Marshal.PtrToStringAnsi(pCertInfo->SubjectPublicKeyInfo.Algorithm.pszObjId);
                }
            }
        }
        /// <summary>
        /// Returns a copy of the encoded public key algorithm parameters, or null when they are
        /// empty.
        /// </summary>
        public byte[] SubjectPublicKeyAlgorithmParameters()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;
                if (pCertInfo->SubjectPublicKeyInfo.Algorithm.Parameters.cbData == 0) return null;

                buf = new byte[pCertInfo->SubjectPublicKeyInfo.Algorithm.Parameters.cbData];
                Marshal.Copy(pCertInfo->SubjectPublicKeyInfo.Algorithm.Parameters.pbData, buf, 0, (int)pCertInfo->SubjectPublicKeyInfo.Algorithm.Parameters.cbData);
                return buf;
            }
        }
        /// <summary>
        /// Copies only the key bytes stored in PublicKey. The algorithm comes from the two members
        /// above.
        /// </summary>
        public byte[] SubjectPublicKey()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;
                if (pCertInfo->SubjectPublicKeyInfo.PublicKey.cbData == 0) return null;

                buf = new byte[pCertInfo->SubjectPublicKeyInfo.PublicKey.cbData];
                Marshal.Copy(pCertInfo->SubjectPublicKeyInfo.PublicKey.pbData, buf, 0, (int)pCertInfo->SubjectPublicKeyInfo.PublicKey.cbData);
                return buf;
            }
        }

        /// <summary>
        /// Returns null when the certificate has no issuer unique ID, the usual case, or when no
        /// handle is open.
        /// </summary>
        public byte[] IssuerUniqueId()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;

                if (pCertInfo->IssuerUniqueId.cbData == 0) return null;

                buf = new byte[pCertInfo->IssuerUniqueId.cbData];
                Marshal.Copy(pCertInfo->IssuerUniqueId.pbData, buf, 0, (int)pCertInfo->IssuerUniqueId.cbData);
                return buf;
            }
        }

        /// <summary>
        /// Works like IssuerUniqueId, for the subject unique ID.
        /// </summary>
        public byte[] SubjectUniqueId()
        {
            if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
            {
                return null;
            }
            unsafe
            {
                CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                byte[] buf;

                if (pCertInfo->SubjectUniqueId.cbData == 0) return null;

                buf = new byte[pCertInfo->SubjectUniqueId.cbData];
                Marshal.Copy(pCertInfo->SubjectUniqueId.pbData, buf, 0, (int)pCertInfo->SubjectUniqueId.cbData);
                return buf;
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, when there are no extensions. Otherwise each
        /// entry's OID, value bytes and critical flag are copied into a new X509Extension, so the
        /// collection does not depend on the native memory.
        /// </summary>
        public X509ExtensionCollection Extensions
        {
            get
            {
                if (m_pUserCert == null || m_pUserCert.IsInvalid || m_pUserCert.IsClosed)
                {
                    return null;
                }
                unsafe
                {
                    CERT_CONTEXT* pUserCert = m_pUserCert.ToCertContextPtr();
                    if (pUserCert->pCertInfo == IntPtr.Zero) return null;
                    CERT_INFO* pCertInfo = (CERT_INFO*)(IntPtr)pUserCert->pCertInfo;

                    if (pCertInfo->cExtension == 0) return null;

                    X509ExtensionCollection extensions = new X509ExtensionCollection();

                    for (int i = 0; i < pCertInfo->cExtension; ++i)
                    {
                        // rgExtension is treated as a native array of cExtension CERT_EXTENSION
                        // structs and indexed by i.
                        CERT_EXTENSION* extss = (CERT_EXTENSION*)(IntPtr)pCertInfo->rgExtension;

                        string extOid = Marshal.PtrToStringAnsi(extss[i].pszObjId);
                        byte[] extData = new byte[extss[i].Value.cbData];
                        Marshal.Copy(extss[i].Value.pbData, extData, 0, (int)extss[i].Value.cbData);
                        bool bCrit = extss[i].fCritical;
                        X509Extension ext = new X509Extension(extOid, extData, bCrit);
                        extensions.Add(ext);
                    }
                    return extensions;
                }
            }
        }
    }
}
