/*
 * Declares the Windows CryptoAPI entry points and constants that the library calls through
 * platform invoke, grouped by DLL and by subject. Most calls share two rules. First, a false or
 * null result means failure, and SetLastError keeps the Win32 error so it can be read right after
 * the call. Second, a variable-size output is fetched in two calls: one with a null buffer to
 * learn the size, then one with a buffer of that size. The PIN helper is the only managed logic;
 * every other member is a declaration or a constant.
 */
using System;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// CryptoAPI declarations (crypt32.dll, advapi32.dll). A suffixed name is a typed form of the
    /// entry point named in EntryPoint; the ...Internal forms are the ones the handle classes wrap.
    /// </summary>
    internal static partial class NativeMethods
    {
        #region Constants

        /// <summary>
        /// A key spec names which of a container's two key pairs a call refers to. It is passed as
        /// dwKeySpec, and CryptAcquireCertificatePrivateKey returns one of these values.
        /// </summary>
        public const uint AT_KEYEXCHANGE = 1;
        public const uint AT_SIGNATURE = 2;

        // CryptAcquireContext flags
        public const uint CRYPT_NEWKEYSET = 0x00000008;
        /// <summary>
        /// Deletes the named container instead of opening it, so no usable provider handle comes
        /// back.
        /// </summary>
        public const uint CRYPT_DELETEKEYSET = 0x00000010;
        /// <summary>
        /// Opens containers in the machine key store instead of the current user's store.
        /// </summary>
        public const uint CRYPT_MACHINE_KEYSET = 0x00000020;
        /// <summary>
        /// The provider must not show any user interface, so a call that would need to prompt fails
        /// instead.
        /// </summary>
        public const uint CRYPT_SILENT = 0x00000040;
        /// <summary>
        /// Opens the provider without a container, which is enough for hashing, random data and
        /// public-key work but gives no access to private keys. The flags use distinct bits and
        /// combine with OR; for example, CRYPT_MACHINE_KEYSET | CRYPT_SILENT is 0x60.
        /// </summary>
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;

        // CryptGetProvParam enumeration flags
        public const uint CRYPT_FIRST = 1;
        /// <summary>
        /// Enumeration starts with CRYPT_FIRST and continues with CRYPT_NEXT, one item per call,
        /// until the call fails with ERROR_NO_MORE_ITEMS.
        /// </summary>
        public const uint CRYPT_NEXT = 2;

        // CryptFindCertificateKeyProvInfo flags
        public const uint CRYPT_FIND_USER_KEYSET_FLAG = 0x00000001;
        /// <summary>
        /// Chooses whether CryptFindCertificateKeyProvInfo searches the user's key sets or the
        /// machine's key sets.
        /// </summary>
        public const uint CRYPT_FIND_MACHINE_KEYSET_FLAG = 0x00000002;

        // Provider parameters
        public const uint PP_CLIENT_HWND = 1;
        /// <summary>
        /// With CryptGetProvParam and CRYPT_FIRST/CRYPT_NEXT in dwFlags, each call returns one
        /// container name as an ANSI string.
        /// </summary>
        public const uint PP_ENUMCONTAINERS = 2;
        public const uint PP_IMPTYPE = 3;
        /// <summary>
        /// Returns the provider name as an ANSI string, which fits the _LPSTR overloads.
        /// </summary>
        public const uint PP_NAME = 4;
        public const uint PP_VERSION = 5;
        /// <summary>
        /// The name of the container the handle has open.
        /// </summary>
        public const uint PP_CONTAINER = 6;
        /// <summary>
        /// A DWORD value, read through CryptGetProvParam_DWORD with a length of 4.
        /// </summary>
        public const uint PP_PROVTYPE = 16;
        /// <summary>
        /// Both PIN parameters are set through CryptSetProvParam_LPCSTR, which passes the PIN as an
        /// ANSI string.
        /// </summary>
        public const uint PP_KEYEXCHANGE_PIN = 32;
        public const uint PP_SIGNATURE_PIN = 33;
        /// <summary>
        /// A container name that is unique across the provider, as opposed to the display name
        /// returned by PP_CONTAINER.
        /// </summary>
        public const uint PP_UNIQUE_CONTAINER = 36;
        public const uint PP_USE_HARDWARE_RNG = 38;

        // CryptFindOIDInfo key types and OID groups
        public const uint CRYPT_OID_INFO_OID_KEY = 1;
        /// <summary>
        /// The key type decides what pvKey must point to, and each form has a matching overload
        /// below. OID_KEY takes an ANSI string, NAME_KEY and CNG_ALGID_KEY take wide strings,
        /// ALGID_KEY takes a single ALG_ID, SIGN_KEY takes a hash and public-key ALG_ID pair, and
        /// CNG_SIGN_KEY takes a pair of wide strings.
        /// </summary>
        public const uint CRYPT_OID_INFO_NAME_KEY = 2;
        public const uint CRYPT_OID_INFO_ALGID_KEY = 3;
        public const uint CRYPT_OID_INFO_SIGN_KEY = 4;
        public const uint CRYPT_OID_INFO_CNG_ALGID_KEY = 5;
        public const uint CRYPT_OID_INFO_CNG_SIGN_KEY = 6;
        /// <summary>
        /// An OID group narrows the lookup to one kind of entry, so the same key can resolve
        /// differently, for example as a hash algorithm or as a signature algorithm.
        /// </summary>
        public const uint CRYPT_HASH_ALG_OID_GROUP_ID = 1;
        public const uint CRYPT_PUBKEY_ALG_OID_GROUP_ID = 3;
        public const uint CRYPT_SIGN_ALG_OID_GROUP_ID = 4;

        /// <summary>
        /// The certificate property that holds a CRYPT_KEY_PROV_INFO, which links the certificate
        /// to its key container; it is set through the typed overload of
        /// CertSetCertificateContextProperty.
        /// </summary>
        public const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
        /// <summary>
        /// The dwIdChoice of a CERT_ID that identifies a certificate by its issuer name and serial
        /// number.
        /// </summary>
        public const uint CERT_ID_ISSUER_SERIAL_NUMBER = 1;

        // Cryptographic messages
        public const uint CMSG_SIGNED_DATA_V1 = 1;
        /// <summary>
        /// Each cast ties the constant to its enum member, so CMSG_SIGNED is 2 in either form, and
        /// changing the enum changes the constant with it.
        /// </summary>
        public const uint CMSG_SIGNED = (uint)MessageEncodingTypes.CMSG_SIGNED;
        public const uint CMSG_DETACHED_FLAG = (uint)EncodedMessageTypes.CMSG_DETACHED_FLAG;
        public const uint CMSG_CONTENT_PARAM = (uint)MessageParameterTypes.CMSG_CONTENT_PARAM;
        public const uint CMSG_SIGNER_COUNT_PARAM = (uint)MessageParameterTypes.CMSG_SIGNER_COUNT_PARAM;
        /// <summary>
        /// Unlike the group above, these have no enum counterpart and are plain literal values.
        /// </summary>
        public const uint CMSG_RECIPIENT_COUNT_PARAM = 17;
        public const uint CMSG_RECIPIENT_INFO_PARAM = 19;
        public const uint CMSG_HASH_ALGORITHM_PARAM = 20;
        /// <summary>
        /// dwIndex selects the signer, starting from 0, and the result is that signer's encoded
        /// SignerInfo.
        /// </summary>
        public const uint CMSG_ENCODED_SIGNER = (uint)MessageParameterTypes.CMSG_ENCODED_SIGNER;
        /// <summary>
        /// Re-encodes the whole message. This can be read after CryptMsgControl has added or
        /// removed signers on a decoded message.
        /// </summary>
        public const uint CMSG_ENCODED_MESSAGE = (uint)MessageParameterTypes.CMSG_ENCODED_MESSAGE;
        public const uint CMSG_CTRL_DECRYPT = 2;
        /// <summary>
        /// For this control, pvCtrlPara points to a DWORD holding the index of the signer to
        /// remove.
        /// </summary>
        public const uint CMSG_CTRL_DEL_SIGNER = (uint)MessageControlTypes.CMSG_CTRL_DEL_SIGNER;
        /// <summary>
        /// Adds a SignerInfo that has already been signed and encoded; this control does not
        /// compute a new signature.
        /// </summary>
        public const uint CMSG_CTRL_ADD_CMS_SIGNER_INFO = (uint)MessageControlTypes.CMSG_CTRL_ADD_CMS_SIGNER_INFO;
        /// <summary>
        /// Computes a new signature and adds it as another signer, using the signer encode info
        /// passed in pvCtrlPara.
        /// </summary>
        public const uint CMSG_CTRL_ADD_SIGNER = 6;
        /// <summary>
        /// pvCtrlPara points to a CRYPT_DATA_BLOB that holds one encoded certificate.
        /// </summary>
        public const uint CMSG_CTRL_ADD_CERT = 10;
        /// <summary>
        /// Returns the signer's issuer and serial number as a CERT_INFO, which is enough to find
        /// the signer's certificate.
        /// </summary>
        public const uint CMSG_SIGNER_CERT_INFO_PARAM = 7;
        /// <summary>
        /// Certificates are read by first getting the count, then calling CMSG_CERT_PARAM for each
        /// index from 0 to count minus 1.
        /// </summary>
        public const uint CMSG_CERT_COUNT_PARAM = 11;
        public const uint CMSG_CERT_PARAM = 12;

        /// <summary>dwMsgType of CryptMsgOpenToEncode / CryptMsgOpenToDecode.</summary>
        public enum MessageEncodingTypes : uint
        {
            /// <summary>
            /// Mirrored by the constant CMSG_SIGNED above.
            /// </summary>
            CMSG_SIGNED = 2
        }

        /// <summary>dwFlags of CryptMsgOpenToEncode / CryptMsgOpenToDecode.</summary>
        [Flags]
        public enum EncodedMessageTypes : uint
        {
            /// <summary>
            /// When set, the content is not embedded in the message. SignTimeStampResponse passes
            /// 0, so its content is embedded.
            /// </summary>
            CMSG_DETACHED_FLAG = 0x00000004
        }

        /// <summary>dwParamType of CryptMsgGetParam.</summary>
        public enum MessageParameterTypes : uint
        {
            /// <summary>
            /// For an encoding message, this returns the encoded message once the final update has
            /// been made.
            /// </summary>
            CMSG_CONTENT_PARAM = 2,
            /// <summary>
            /// A DWORD count, read through the ref uint overload of CryptMsgGetParam.
            /// </summary>
            CMSG_SIGNER_COUNT_PARAM = 5,
            CMSG_ENCODED_SIGNER = 28,
            CMSG_ENCODED_MESSAGE = 29
        }

        /// <summary>dwCtrlType of CryptMsgControl.</summary>
        public enum MessageControlTypes : uint
        {
            /// <summary>
            /// Mirrored by the CMSG_CTRL_ constants above, which cast these members.
            /// </summary>
            CMSG_CTRL_DEL_SIGNER = 7,
            CMSG_CTRL_ADD_CMS_SIGNER_INFO = 20
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Receives encoded or decoded output in chunks while streaming. fFinal is true on the last
        /// chunk, and returning false stops processing with a failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool PFN_CMSG_STREAM_OUTPUT(IntPtr pvArg, IntPtr pbData, uint cbData, [MarshalAs(UnmanagedType.Bool)] bool fFinal);

        /// <summary>
        /// Called once for each OID entry, and returning false ends the enumeration early. pvArg is
        /// the value passed to CryptEnumOIDInfo.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool PFN_CRYPT_ENUM_OID_INFO(IntPtr pInfo, IntPtr pvArg);

        #endregion

        #region crypt32.dll: messages

        /// <summary>
        /// Returns an empty handle on failure. pszInnerContentObjID is an ANSI OID string, or
        /// IntPtr.Zero for plain data.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern HCRYPTMSG CryptMsgOpenToEncode(uint dwMsgEncodingType, uint dwFlags, uint dwMsgType, IntPtr pvMsgEncodeInfo, IntPtr pszInnerContentObjID, IntPtr pStreamInfo);

        /// <summary>
        /// A dwMsgType of 0 lets the type be taken from the encoded data as it arrives through
        /// CryptMsgUpdate.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern HCRYPTMSG CryptMsgOpenToDecode(uint dwMsgEncodingType, uint dwFlags, uint dwMsgType, IntPtr hCryptProv, IntPtr pRecipientInfo, IntPtr pStreamInfo);

        /// <summary>
        /// Without streaming, the whole content goes in one call with fFinal set to true; the
        /// signature or hash is finished only on that final call.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgUpdate(HCRYPTMSG hCryptMsg, byte[] pbData, uint cbData, [MarshalAs(UnmanagedType.Bool)] bool fFinal);

        /// <summary>
        /// With a null pvData, pcbData receives the required size; a second call with a buffer of
        /// that size then fills it.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(HCRYPTMSG hCryptMsg, uint dwParamType, uint dwIndex, [Out] byte[] pvData, ref uint pcbData);

        /// <summary>
        /// For DWORD parameters such as CMSG_SIGNER_COUNT_PARAM, with pcbData set to 4.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(HCRYPTMSG hCryptMsg, uint dwParamType, uint dwIndex, ref uint pvData, ref uint pcbData);

        /// <summary>
        /// For a buffer the caller already holds in unmanaged memory.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(HCRYPTMSG hCryptMsg, uint dwParamType, uint dwIndex, IntPtr pvData, ref uint pcbData);

        /// <summary>
        /// The size is passed by pointer, which allows IntPtr.Zero where no size is wanted.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(HCRYPTMSG hCryptMsg, uint dwParamType, uint dwIndex, IntPtr pvData, IntPtr pcbData);

        /// <summary>
        /// dwCtrlType selects the operation, and pvCtrlPara points to the structure that operation
        /// expects, such as a signer index for CMSG_CTRL_DEL_SIGNER.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgControl(HCRYPTMSG hCryptMsg, uint dwFlags, uint dwCtrlType, IntPtr pvCtrlPara);

        /// <summary>
        /// Takes the raw IntPtr because HCRYPTMSG.ReleaseHandle calls it while the wrapper is being
        /// released.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgClose(IntPtr hCryptMsg);

        /// <summary>
        /// Checks a countersignature against the signature inside an encoded SignerInfo.
        /// pciCountersigner points to the countersigner's CERT_INFO.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgVerifyCountersignatureEncoded(IntPtr hCryptProv, uint dwEncodingType, byte[] pbSignerInfo, uint cbSignerInfo, byte[] pbSignerInfoCountersignature, uint cbSignerInfoCountersignature, IntPtr pciCountersigner);

        #endregion

        #region crypt32.dll: encoding, OID information

        /// <summary>
        /// Uses the two-call size pattern: a null pbEncoded returns the needed size in pcbEncoded.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptEncodeObject(uint dwCertEncodingType, IntPtr lpszStructType, IntPtr pvStructInfo, [Out] byte[] pbEncoded, ref uint pcbEncoded);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecodeObject(uint dwCertEncodingType, IntPtr lpszStructType, byte[] pbEncoded, uint cbEncoded, uint dwFlags, [Out] byte[] pvStructInfo, ref uint pcbStructInfo);

        /// <summary>
        /// Decodes into caller-supplied unmanaged memory; the size must first be learned with a
        /// null buffer.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecodeObject(uint dwCertEncodingType, IntPtr lpszStructType, byte[] pbEncoded, uint cbEncoded, uint dwFlags, IntPtr pvStructInfo, ref uint pcbStructInfo);

        /// <summary>
        /// With CRYPT_DECODE_ALLOC_FLAG the function allocates the output itself and hands it back
        /// through the HLOCAL, which avoids the size query.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecodeObjectEx(uint dwCertEncodingType, IntPtr lpszStructType, byte[] pbEncoded, uint cbEncoded, uint dwFlags, IntPtr pDecodePara, out HLOCAL pvStructInfo, out uint pcbStructInfo);

        /// <summary>
        /// Binds the same entry point for OID_KEY, where pvKey is an ANSI OID string. The returned
        /// pointer refers to crypt32's own table and is never freed, and IntPtr.Zero means no
        /// match.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CryptFindOIDInfo", CharSet = CharSet.Ansi)]
        public static extern IntPtr CryptFindOIDInfoA(uint dwKeyType, [MarshalAs(UnmanagedType.LPStr)] string pvKey, uint dwGroupId);

        /// <summary>
        /// The wide-string form, used for NAME_KEY and CNG_ALGID_KEY.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CryptFindOIDInfo", CharSet = CharSet.Unicode)]
        public static extern IntPtr CryptFindOIDInfoW(uint dwKeyType, [MarshalAs(UnmanagedType.LPWStr)] string pvKey, uint dwGroupId);

        /// <summary>
        /// For ALGID_KEY, where pvKey points to a single ALG_ID.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern IntPtr CryptFindOIDInfo(uint dwKeyType, ref uint pvKey, uint dwGroupId);

        /// <summary>
        /// For SIGN_KEY: two ALG_IDs, with the hash algorithm first and the public-key algorithm
        /// second.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern IntPtr CryptFindOIDInfo(uint dwKeyType, [In] uint[] pvKey, uint dwGroupId);

        /// <summary>
        /// For CNG_SIGN_KEY: two wide strings, with the hash algorithm first and the public-key
        /// algorithm second.
        /// </summary>
        [DllImport("crypt32.dll")]
        public static extern IntPtr CryptFindOIDInfo(uint dwKeyType, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pvKey, uint dwGroupId);

        [DllImport("crypt32.dll")]
        public static extern IntPtr CryptFindOIDInfo(uint dwKeyType, IntPtr pvKey, uint dwGroupId);

        /// <summary>
        /// A group ID of 0 walks every group, calling the callback once per entry until it returns
        /// false or the entries run out.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptEnumOIDInfo(uint dwGroupId, uint dwFlags, IntPtr pvArg, PFN_CRYPT_ENUM_OID_INFO pfnEnumOIDInfo);

        /// <summary>
        /// Each output pointer is an IntPtr, so the caller passes IntPtr.Zero for any output it
        /// does not need.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptQueryObject(uint dwObjectType, IntPtr pvObject, uint dwExpectedContentTypeFlags, uint dwExpectedFormatTypeFlags, uint dwFlags,
            IntPtr pdwMsgAndCertEncodingType, IntPtr pdwContentType, IntPtr pdwFormatType, IntPtr phCertStore, IntPtr phMsg, out IntPtr ppvContext);

        #endregion

        #region crypt32.dll: certificates and CRLs

        /// <summary>
        /// Returns a new context for the encoded certificate, or an empty one on failure; the
        /// caller owns one reference to it.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern PCCERT_CONTEXT CertCreateCertificateContext(uint dwCertEncodingType, byte[] pbCertEncoded, uint cbCertEncoded);

        /// <summary>
        /// Adds a reference to the same context, and each duplicate needs its own matching free
        /// call.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern PCCERT_CONTEXT CertDuplicateCertificateContext(PCCERT_CONTEXT pCertContext);

        /// <summary>
        /// Drops one reference, and the context is released when its last reference is dropped.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        /// <summary>
        /// Two-call size pattern: a null pvData sets pcbData to the property's length.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCertificateContextProperty(PCCERT_CONTEXT pCertContext, uint dwPropId, [Out] byte[] pvData, ref uint pcbData);

        /// <summary>
        /// The raw-pointer form, for a context held as an IntPtr and a caller-owned unmanaged
        /// buffer.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCertificateContextProperty_IntPtr(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);

        /// <summary>
        /// The typed overload below sets the key provider property.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertSetCertificateContextProperty(PCCERT_CONTEXT pCertContext, uint dwPropId, uint dwFlags, byte[] pvData);

        /// <summary>
        /// Used with CERT_KEY_PROV_INFO_PROP_ID to attach the key container details to the
        /// certificate.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertSetCertificateContextProperty_CRYPT_KEY_PROV_INFO(IntPtr pCertContext, uint dwPropId, uint dwFlags, ref CRYPT_KEY_PROV_INFO pvData);

        /// <summary>
        /// Returns the number of characters written, including the terminating null, and at least
        /// 1. Passing a null builder with a length of 0 returns the needed size. The ref uint form
        /// carries DWORD flags, such as the string type for CERT_NAME_RDN_TYPE.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertGetNameStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint CertGetNameString(PCCERT_CONTEXT pCertContext, uint dwType, uint dwFlags, ref uint pvTypePara, StringBuilder pszNameString, uint cchNameString);

        /// <summary>
        /// The byte[] form carries a null-terminated ANSI OID, as CERT_NAME_ATTR_TYPE needs.
        /// </summary>
        [DllImport("crypt32.dll", EntryPoint = "CertGetNameStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint CertGetNameString(PCCERT_CONTEXT pCertContext, uint dwType, uint dwFlags, byte[] pvTypePara, StringBuilder pszNameString, uint cchNameString);

        /// <summary>
        /// Both pointers refer to CERT_NAME_BLOBs, and the names are compared byte for byte in
        /// encoded form.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertCompareCertificateName(uint dwCertEncodingType, IntPtr pCertName1, IntPtr pCertName2);

        /// <summary>
        /// Compares two CRYPT_INTEGER_BLOBs while ignoring insignificant leading bytes, so the
        /// serial number 00 01 equals 01.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertCompareIntegerBlob(IntPtr pInt1, IntPtr pInt2);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCRLContextProperty(IntPtr pCrlContext, uint dwPropId, [Out] byte[] pvData, ref uint pcbData);

        /// <summary>
        /// Drops one reference to a CRL context.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertFreeCRLContext(IntPtr pCrlContext);

        /// <summary>
        /// The subject and issuer type codes decide what pvSubject and pvIssuer point to; a
        /// mismatch returns false, with the reason kept in the last error.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptVerifyCertificateSignatureEx(IntPtr hCryptProv, uint dwCertEncodingType, uint dwSubjectType, IntPtr pvSubject, uint dwIssuerType, IntPtr pvIssuer, uint dwFlags, IntPtr pvExtra);

        /// <summary>
        /// Signs DER-encoded to-be-signed bytes. Passing a null pbSignature first returns the
        /// signature length.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSignCertificate(HCRYPTPROV hCryptProvOrNCryptKey, uint dwKeySpec, uint dwCertEncodingType, byte[] pbEncodedToBeSigned, uint cbEncodedToBeSigned,
            IntPtr pSignatureAlgorithm, IntPtr pvHashAuxInfo, [Out] byte[] pbSignature, ref uint pcbSignature);

        /// <summary>
        /// Encodes the given structure and signs it in one step, and it follows the same size query
        /// pattern.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSignAndEncodeCertificate(HCRYPTPROV hCryptProvOrNCryptKey, uint dwKeySpec, uint dwCertEncodingType, IntPtr lpszStructType, IntPtr pvStructInfo,
            IntPtr pSignatureAlgorithm, IntPtr pvHashAuxInfo, [Out] byte[] pbEncoded, ref uint pcbEncoded);

        /// <summary>
        /// The CERT_PUBLIC_KEY_INFO written here holds pointers into this same buffer, and those
        /// pointers are valid only for the address the array had while it was pinned for the call.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptExportPublicKeyInfo(HCRYPTPROV hCryptProvOrNCryptKey, uint dwKeySpec, uint dwCertEncodingType, [Out] byte[] pInfo, ref uint pcbInfo);

        /// <summary>
        /// pInfo points to a CERT_PUBLIC_KEY_INFO in unmanaged memory, and the key is imported into
        /// hCryptProv.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptImportPublicKeyInfo(HCRYPTPROV hCryptProv, uint dwCertEncodingType, IntPtr pInfo, out HCRYPTKEY phKey);

        /// <summary>
        /// pdwKeySpec returns AT_KEYEXCHANGE or AT_SIGNATURE for a CryptoAPI key. When
        /// pfCallerFreeProvOrNCryptKey comes back false, the handle belongs to the certificate and
        /// must not be released by the caller.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireCertificatePrivateKey(IntPtr pCert, uint dwFlags, IntPtr pvParameters, out HCRYPTPROV phCryptProvOrNCryptKey, out uint pdwKeySpec,
            [MarshalAs(UnmanagedType.Bool)] out bool pfCallerFreeProvOrNCryptKey);

        /// <summary>
        /// Searches key containers for a private key that matches the certificate's public key, and
        /// on success sets CERT_KEY_PROV_INFO_PROP_ID on the certificate.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptFindCertificateKeyProvInfo(IntPtr pCert, uint dwFlags, IntPtr pvReserved);

        #endregion

        #region advapi32.dll: providers

        /// <summary>
        /// A null szContainer opens the default container; with CRYPT_VERIFYCONTEXT, the container
        /// name must be null.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireContext(out HCRYPTPROV phProv, string szContainer, string szProvider, uint dwProvType, uint dwFlags);

        /// <summary>
        /// Takes the raw IntPtr for release code, and dwFlags is 0.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptReleaseContextInternal(IntPtr hProv, uint dwFlags);

        /// <summary>
        /// Adds a reference to a provider handle, so each successful call needs its own matching
        /// release.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptContextAddRef", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptContextAddRefInternal(IntPtr hProv, IntPtr pdwReserved, uint dwFlags);

        /// <summary>
        /// dwIndex counts up from 0 until ERROR_NO_MORE_ITEMS. szTypeName follows the size-query
        /// pattern through pcbTypeName.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptEnumProviderTypesW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptEnumProviderTypes(uint dwIndex, IntPtr pdwReserved, uint dwFlags, ref uint pdwProvType, IntPtr szTypeName, ref uint pcbTypeName);

        /// <summary>
        /// For variable-length parameters, using the null-buffer size query first.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetProvParam(HCRYPTPROV hProv, uint dwParam, [Out] byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetProvParam(HCRYPTPROV hProv, uint dwParam, IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// For DWORD parameters such as PP_PROVTYPE, with pdwDataLen set to 4.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetProvParam_DWORD(HCRYPTPROV hProv, uint dwParam, out uint pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// For ANSI string parameters such as PP_NAME, PP_CONTAINER and PP_ENUMCONTAINERS;
        /// pdwDataLen is a byte count that includes the terminating null.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetProvParam_LPSTR(HCRYPTPROV hProv, uint dwParam, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// The byte[] form passes the buffer's address as pbData.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam(HCRYPTPROV hProv, uint dwParam, byte[] pbData, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptSetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam_IntPtr(HCRYPTPROV hProv, uint dwParam, IntPtr pbData, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptSetProvParam", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam_LPSTR(HCRYPTPROV hProv, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] string pbData, uint dwFlags);

        /// <summary>
        /// For PP_CLIENT_HWND, where pbData points to the window handle rather than holding the
        /// handle itself.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptSetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam_HWND(HCRYPTPROV hProv, uint dwParam, ref IntPtr pbData, uint dwFlags);

        /// <summary>
        /// pbData points to a CERT_EXTENSION_OUT that the caller has filled in.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptSetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam_CERT_EXTENSION(HCRYPTPROV hProv, uint dwParam, ref CERT_EXTENSION_OUT pbData, uint dwFlags);

        /// <summary>
        /// Sets a PIN: the secure string goes to the provider as an ANSI string in unmanaged memory
        /// that is zeroed and freed right after the call.
        /// </summary>
        public static bool CryptSetProvParam_LPCSTR(HCRYPTPROV hProv, uint dwParam, SecureString pbData, uint dwFlags)
        {
            // Throws ArgumentNullException when pbData is null, before any native memory is
            // allocated.
            IntPtr pin = Marshal.SecureStringToGlobalAllocAnsi(pbData);
            try
            {
                // Returns the raw result, so the caller reads the last error on failure.
                return CryptSetProvParam_IntPtr(hProv, dwParam, pin, dwFlags);
            }
            finally
            {
                // Runs even if the call throws, so the plaintext PIN does not stay in unmanaged
                // memory.
                Marshal.ZeroFreeGlobalAllocAnsi(pin);
            }
        }

        /// <summary>
        /// Fills dwLen bytes of pbBuffer, and some providers also use the buffer's existing
        /// contents as extra seed; dwLen must not exceed the buffer's length.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGenRandom(HCRYPTPROV hProv, uint dwLen, [In, Out] byte[] pbBuffer);

        #endregion

        #region advapi32.dll: keys

        /// <summary>
        /// The upper 16 bits of dwFlags give the key length in bits, so 2048 becomes 2048 &lt;&lt;
        /// 16, or 0x08000000. Passing AT_KEYEXCHANGE or AT_SIGNATURE as Algid creates that key pair
        /// in the container.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGenKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGenKeyInternal(HCRYPTPROV hProv, uint Algid, uint dwFlags, out HCRYPTKEY phKey);

        /// <summary>
        /// dwKeySpec is AT_KEYEXCHANGE or AT_SIGNATURE; the call fails when the container holds no
        /// pair of that kind.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetUserKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetUserKeyInternal(HCRYPTPROV hProv, uint dwKeySpec, out HCRYPTKEY phUserKey);

        /// <summary>
        /// hPubKey decrypts a blob that was encrypted under a key, as a SIMPLEBLOB is; for other
        /// blob types it is an empty handle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptImportKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptImportKeyInternal(HCRYPTPROV hProv, byte[] pbData, uint dwDataLen, HCRYPTKEY hPubKey, uint dwFlags, out HCRYPTKEY phKey);

        /// <summary>
        /// Builds a session key from the hash value. The key length goes in the upper 16 bits of
        /// dwFlags, as it does for CryptGenKey.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptDeriveKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDeriveKeyInternal(HCRYPTPROV hProv, uint Algid, HCRYPTHASH hBaseData, uint dwFlags, out HCRYPTKEY phKey);

        /// <summary>
        /// The copy carries its own state, so changing parameters on one handle leaves the other
        /// unchanged.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptDuplicateKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDuplicateKeyInternal(HCRYPTKEY hKey, IntPtr pdwReserved, uint dwFlags, out HCRYPTKEY phKey);

        /// <summary>
        /// Takes the raw IntPtr for release code.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDestroyKeyInternal(IntPtr hKey);

        /// <summary>
        /// For variable-length key parameters, using the null-buffer size query.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetKeyParam(HCRYPTKEY hKey, uint dwParam, [Out] byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// For DWORD key parameters, with pdwDataLen set to 4.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetKeyParam_DWORD(HCRYPTKEY hKey, uint dwParam, out uint pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetKeyParam_LPSTR(HCRYPTKEY hKey, uint dwParam, [Out, MarshalAs(UnmanagedType.LPStr)] StringBuilder pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetKeyParam(HCRYPTKEY hKey, uint dwParam, byte[] pbData, uint dwFlags);

        /// <summary>
        /// pbData points to the DWORD value, which is why the value is passed by reference.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptSetKeyParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetKeyParam_DWORD(HCRYPTKEY hKey, uint dwParam, ref uint pbData, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptSetKeyParam", CharSet = CharSet.Ansi, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetKeyParam_LPSTR(HCRYPTKEY hKey, uint dwParam, [MarshalAs(UnmanagedType.LPStr)] string pbData, uint dwFlags);

        /// <summary>
        /// hExpKey is an empty handle for a PUBLICKEYBLOB. A null pbData returns the blob size in
        /// pdwDataLen.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptExportKey(HCRYPTKEY hKey, HCRYPTKEY hExpKey, uint dwBlobType, uint dwFlags, [Out] byte[] pbData, ref uint pdwDataLen);

        /// <summary>
        /// Encrypts in place. pdwDataLen goes in as the plaintext length and comes out as the
        /// ciphertext length, and dwBufLen must leave room for padding: 16 bytes under an 8-byte
        /// block cipher with Final set grow to 24.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptEncrypt(HCRYPTKEY hKey, HCRYPTHASH hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, uint dwFlags, [In, Out] byte[] pbData, ref uint pdwDataLen, uint dwBufLen);

        /// <summary>
        /// Decrypts in place, and on the final block pdwDataLen shrinks by the padding that was
        /// removed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDecrypt(HCRYPTKEY hKey, HCRYPTHASH hHash, [MarshalAs(UnmanagedType.Bool)] bool Final, uint dwFlags, [In, Out] byte[] pbData, ref uint pdwDataLen);

        #endregion

        #region advapi32.dll: hashes

        /// <summary>
        /// hKey is set only for keyed hashes such as HMAC or MAC; otherwise it is an empty handle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptCreateHash", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptCreateHashInternal(HCRYPTPROV hProv, uint Algid, HCRYPTKEY hKey, uint dwFlags, out HCRYPTHASH phHash);

        /// <summary>
        /// Copies the current hash state, so a shared prefix can be hashed once and then finished
        /// in two different ways.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptDuplicateHash", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDuplicateHashInternal(HCRYPTHASH hHash, IntPtr pdwReserved, uint dwFlags, out HCRYPTHASH phHash);

        /// <summary>
        /// Takes the raw IntPtr for release code.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptDestroyHashInternal(IntPtr hHash);

        /// <summary>
        /// Can be called repeatedly to add data, but once the hash value has been read, no more
        /// data can be added.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptHashData(HCRYPTHASH hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

        /// <summary>
        /// dwDataLen counts bytes of UTF-16 text, so "abc" without a terminator is 6.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptHashData", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptHashData_LPCWSTR(HCRYPTHASH hHash, [MarshalAs(UnmanagedType.LPWStr)] string pbData, uint dwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetHashParam(HCRYPTHASH hHash, uint dwParam, [Out] byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// For DWORD parameters such as the hash size, with pdwDataLen set to 4.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptGetHashParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetHashParam_DWORD(HCRYPTHASH hHash, uint dwParam, out uint pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// Setting the hash value directly lets a hash computed elsewhere be signed with
        /// CryptSignHash.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetHashParam(HCRYPTHASH hHash, uint dwParam, byte[] pbData, uint dwFlags);

        /// <summary>
        /// The signature comes out in little-endian byte order, the reverse of the usual PKCS #1
        /// encoding, and a null pbSignature returns its length first.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptSignHashW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSignHash(HCRYPTHASH hHash, uint dwKeySpec, string szDescription, uint dwFlags, [Out] byte[] pbSignature, ref uint pdwSigLen);

        /// <summary>
        /// Expects the signature in the same little-endian order that CryptSignHash produces.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptVerifySignatureW", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptVerifySignature(HCRYPTHASH hHash, byte[] pbSignature, uint dwSigLen, HCRYPTKEY hPubKey, string szDescription, uint dwFlags);

        #endregion

        /// <summary>
        /// Frees memory allocated with LocalAlloc, such as the output of CryptDecodeObjectEx when
        /// its alloc flag is set; it returns IntPtr.Zero on success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalFree(IntPtr hMem);
    }
}
