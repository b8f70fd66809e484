/*
 * Declares the shared types for this crypto library: flag enums for cryptographic providers and
 * certificate stores, an enum for key container location, a delegate that looks up a certificate
 * by thumbprint, and sequential interop structs named after Windows CryptoAPI structures. Nested
 * structs are embedded by value; the nint fields hold native pointers to further structures or
 * byte arrays, so a reader follows them with Marshal calls. Each struct's field order and field
 * sizes must match the native definition.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace TORDALOR.Crypto;

/// <summary>
/// Провайдеры шифрования
/// </summary>
[Flags]
public enum CryptoProvider
{
    /// <summary>
    /// Неизвестный
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// CryptoPro первой 2001 версии
    /// </summary>
    CryptoPro1 = 1,
    /// <summary>
    /// CryptoPro второй версии
    /// </summary>
    CryptoPro2 = 2,
    /// <summary>
    /// Lissi
    /// </summary>
    Lissi = 4,
    /// <summary>
    /// Infotecs
    /// </summary>
    Infotecs = 8,
    /// <summary>
    /// Международный
    /// </summary>
    RCSP = 16,
    /// <summary>
    /// CryptoPro первой 2012 версии
    /// </summary>
    CryptoPro1_2012_256 = 65536,
    /// <summary>
    /// CryptoPro второй 2012 версии
    /// </summary>
    CryptoPro2_2012_256 = 131072,
    /// <summary>
    /// Infotecs 2012 версии
    /// </summary>
    Infotecs_2012_256 = 524288,
    /// <summary>
    /// Международный 2012 версии
    /// </summary>
    RCSP_2012_256 = 1048576
}
/// <summary>
/// None means no location is chosen; unlike the two enums around it, this one has no Flags
/// attribute, so its values are not meant to be combined.
/// </summary>
public enum ContainerLocation { None, CurrentUser, LocalMachine }

/// <summary>
/// Flag values are powers of two, so My | AddressBook (3) selects both stores at once.
/// </summary>
[Flags]
public enum CertificateStorageEnum { My = 1, AddressBook = 2 }

/// <summary>
/// Методы поиска сертификата
/// </summary>
/// <param name="thumbprint">Отпечаток сертификата</param>
/// <returns>Искомый сертификат, если был найден или null</returns>
public delegate X509Certificate2 CertificateFindDelegate(string thumbprint);

/// <summary>
/// Field order must match the native layout. The LPStr string is marshaled by the runtime; pbData
/// points at the extension's bytes, which the caller keeps pinned for the length of the call.
/// </summary>
internal struct CERT_EXTENSION_OUT
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string pszObjId;

    [MarshalAs(UnmanagedType.Bool)]
    public bool fCritical;

    public uint cbData;

    public IntPtr pbData;
}

/// <summary>
/// Revocation result for one chain element; pCrlInfo, when non-zero, points to a
/// CERT_REVOCATION_CRL_INFO.
/// </summary>
internal struct CERT_REVOCATION_INFO
{
    public uint cbSize;

    public uint dwRevocationResult;

    [MarshalAs(UnmanagedType.LPStr)]
    public string pszRevocationOid;

    public nint pvOidSpecificInfo;

    /// <summary>
    /// A bool field with no MarshalAs attribute is marshaled by default as a 4-byte Win32 BOOL,
    /// which keeps the following fields at their native offsets.
    /// </summary>
    public bool fHasFreshnessTime;

    public uint dwFreshnessTime;

    public nint pCrlInfo;
}

internal struct CERT_REVOCATION_CRL_INFO
{
    public uint cbSize;

    public nint pBaseCrlContext;

    public nint pDeltaCrlContext;

    public nint pCrlEntry;

    public bool fDeltaCrlEntry;
}

/// <summary>
/// One chain from the end certificate up to its root; rgpElement points to an array of cElement
/// pointers, each to a CERT_CHAIN_ELEMENT.
/// </summary>
internal struct CERT_SIMPLE_CHAIN
{
    public uint cbSize;

    public CERT_TRUST_STATUS TrustStatus;

    public uint cElement;

    public nint rgpElement;

    public nint pTrustListInfo;

    public bool fHasRevocationFreshnessTime;

    public uint dwRevocationFreshnessTime;
}

/// <summary>
/// Top-level result of chain building; rgpChain points to cChain pointers to CERT_SIMPLE_CHAIN, and
/// cbSize leads so the native side can tell the structure version.
/// </summary>
internal struct CERT_CHAIN_CONTEXT
{
    public uint cbSize;

    public CERT_TRUST_STATUS TrustStatus;

    public uint cChain;

    public nint rgpChain;

    public uint cLowerQualityChainContext;

    public nint rgpLowerQualityChainContext;

    public bool fHasRevocationFreshnessTime;

    public uint dwRevocationFreshnessTime;

    public uint dwCreateFlags;

    public GUID ChainId;
}

internal struct CERT_TRUST_STATUS
{
    public uint dwErrorStatus;

    public uint dwInfoStatus;
}

/// <summary>
/// Four 32-bit fields give the 16 bytes of a native GUID; the layout only reserves space and does
/// not split it into the usual Data1–Data4 parts.
/// </summary>
internal struct GUID
{
    public uint Dword1;

    public uint Dword2;

    public uint Dword3;

    public uint Dword4;
}

internal struct CERT_AUTHORITY_KEY_ID2_INFO
{
    public CRYPT_DATA_BLOB KeyId;
}

internal struct CERT_CHAIN_ELEMENT
{
    public uint cbSize;

    public nint pCertContext;

    public CERT_TRUST_STATUS TrustStatus;

    public nint pRevocationInfo;

    public nint pIssuanceUsage;

    public nint pApplicationUsage;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwszExtendedErrorInfo;
}

/// <summary>
/// pbCertEncoded and cbCertEncoded give the encoded certificate bytes, and pCertInfo points to the
/// decoded CERT_INFO.
/// </summary>
internal struct CERT_CONTEXT
{
    public uint dwCertEncodingType;

    public nint pbCertEncoded;

    public uint cbCertEncoded;

    public nint pCertInfo;

    public nint hCertStore;
}

internal struct CERT_INFO
{
    public uint dwVersion;

    public CRYPT_INTEGER_BLOB SerialNumber;

    public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;

    public CERT_NAME_BLOB Issuer;

    public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;

    public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;

    public CERT_NAME_BLOB Subject;

    public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;

    public CRYPT_BIT_BLOB IssuerUniqueId;

    public CRYPT_BIT_BLOB SubjectUniqueId;

    public uint cExtension;

    /// <summary>
    /// Points to an array of cExtension CERT_EXTENSION entries laid out one after another.
    /// </summary>
    public nint rgExtension;
}

internal struct CRL_INFO
{
    public uint dwVersion;

    public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;

    public CERT_NAME_BLOB Issuer;

    public FILE_TIME ThisUpdate;

    public FILE_TIME NextUpdate;

    public uint cCRLEntry;

    public nint rgCRLEntry;

    public uint cExtension;

    public nint rgExtension;
}

internal struct CERT_PUBLIC_KEY_INFO
{
    public CRYPT_ALGORITHM_IDENTIFIER Algorithm;

    public CRYPT_BIT_BLOB PublicKey;
}

/// <summary>
/// Unlike CERT_EXTENSION_OUT, the OID stays a raw pointer here, so reading it needs
/// Marshal.PtrToStringAnsi; this lets the struct be read straight from native memory without the
/// runtime allocating a string.
/// </summary>
internal struct CERT_EXTENSION
{
    public nint pszObjId;

    [MarshalAs(UnmanagedType.Bool)]
    public bool fCritical;

    public CRYPT_OBJID_BLOB Value;
}

internal struct CRYPT_ALGORITHM_IDENTIFIER
{
    public nint pszObjId;

    public CRYPT_OBJID_BLOB Parameters;
}

/// <summary>
/// cUnusedBits counts the unused bits in the last byte of pbData, so the bit length is cbData * 8 -
/// cUnusedBits.
/// </summary>
internal struct CRYPT_BIT_BLOB
{
    public uint cbData;

    public nint pbData;

    public uint cUnusedBits;
}

internal struct CRYPT_INTEGER_BLOB
{
    public uint cbData;

    public nint pbData;
}

/// <summary>
/// Value is the union below; which of its members is meaningful depends on dwGroupId.
/// </summary>
internal struct CRYPT_OID_INFO_COidInfo
{
    public uint cbSize;

    public nint pszOID;

    public nint pwszName;

    public uint dwGroupId;

    public CRYPT_OID_INFO_Union Value;

    public CRYPT_DATA_BLOB ExtraInfo;
}

/// <summary>
/// Public because callers fill it in; both strings are marshaled as UTF-16 (LPWStr), and dwKeySpec
/// selects which key pair in the container is used.
/// </summary>
public struct CRYPT_KEY_PROV_INFO
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwszContainerName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwszProvName;

    public uint dwProvType;

    public uint dwFlags;

    public uint cProvParam;

    public nint rgProvParam;

    public uint dwKeySpec;
}

internal struct CRYPT_OBJID_BLOB
{
    public uint cbData;

    public nint pbData;
}

internal struct CERT_NAME_BLOB
{
    public uint cbData;

    public nint pbData;
}

internal struct CRYPT_DATA_BLOB
{
    public uint cbData;

    public nint pbData;
}

internal struct CONTAINER_EXTENSION
{
    [MarshalAs(UnmanagedType.Bool)]
    public bool bCritical;

    public uint cbExtension;
}

/// <summary>
/// All three members sit at offset 0, so they share the same four bytes; writing one changes what
/// the others read.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal struct CRYPT_OID_INFO_Union
{
    [FieldOffset(0)]
    public uint dwValue;

    [FieldOffset(0)]
    public uint Algid;

    [FieldOffset(0)]
    public uint dwLength;
}
