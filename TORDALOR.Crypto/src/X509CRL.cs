/*
 * Wraps a native CRL context (CRL_CONTEXT) and reads its encoding, dates, extensions and signature
 * through P/Invoke. The context comes either from a raw handle or from DER bytes decoded with
 * CryptQueryObject. It is held in a SafeCRLHandle, and every property reads it through Handle. The
 * fields of CRL_CONTEXT are found by pointer-size offsets, and extensions are found by scanning
 * CRL_INFO's extension array. BouncyCastle is used to parse the same bytes when looking for an
 * embedded OCSP response. GetCrlIssuerCertificate and GetChainCrls build wrappers from other
 * sources.
 */
namespace TORDALOR.Crypto
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Ocsp;
    using Org.BouncyCastle.Ocsp;
    using Org.BouncyCastle.X509;

    using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;

    public class X509CRL : IDisposable
    {
        /// <summary>
        /// Decides whether Dispose frees the context; it is passed to SafeCRLHandle as well, so the
        /// native release is gated on it twice.
        /// </summary>
        private readonly bool _ownHandle;
        [SecurityCritical]
        private readonly SafeCRLHandle _safeCRLContext;

        /// <summary>
        /// With the default ownHandle of false, the caller keeps responsibility for the context,
        /// and Dispose leaves it alone.
        /// </summary>
        public X509CRL(IntPtr handle, bool ownHandle = false)
        {
            _ownHandle = ownHandle;
            _safeCRLContext = new SafeCRLHandle(handle, _ownHandle);
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory, asks CryptQueryObject to decode them as a CRL,
        /// and keeps the resulting context as owned. Null data throws on data.Length before any
        /// memory is allocated.
        /// </summary>
        public X509CRL(byte[] data)
        {
            _ownHandle = true;
            var dataBlob = new CRYPT_DATA_BLOB
                               {
                                    cbData = (uint)data.Length,
                                    pbData = Marshal.AllocHGlobal(data.Length),
                               };

            // CryptQueryObject takes a pointer to a CRYPT_DATA_BLOB, so the blob struct itself is
            // also marshalled into unmanaged memory.
            IntPtr memory = Marshal.AllocHGlobal(Marshal.SizeOf(dataBlob));
            Marshal.Copy(data, 0, dataBlob.pbData, data.Length);
            Marshal.StructureToPtr(dataBlob, memory, false);
            IntPtr context;
            var res = NativeMethods.CryptQueryObject(
                WinCrypt.CERT_QUERY_OBJECT_BLOB,
                memory,
                8,  // CERT_QUERY_CONTENT_FLAG_CRL
                7,
                0,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                out context);
            // Both buffers are freed before the result is checked, so they are released on failure
            // too.
            Marshal.FreeHGlobal(memory);
            Marshal.FreeHGlobal(dataBlob.pbData);
            if (!res)
            {
                // On failure the last Win32 error is converted to an HRESULT for the exception,
                // and no handle is created.
                throw new Win32Exception(Marshal.GetHRForLastWin32Error());
            }

            _safeCRLContext = new SafeCRLHandle(context, _ownHandle);
        }

        public byte[] RawData
        {
            get
            {
                // CRL_CONTEXT holds the encoding type, then the pointer to the encoded bytes, then
                // their length. Each field is read at a multiple of IntPtr.Size, which matches the
                // padded layout on both 32-bit and 64-bit processes.
                var size = Marshal.ReadInt32(Handle, IntPtr.Size + IntPtr.Size);
                var data = new byte[size];
                Marshal.Copy(Marshal.ReadIntPtr(Handle, IntPtr.Size), data, 0, size);
                return data;
            }
        }

        public string Thumbprint
        {
            get
            {
                // The SHA-1 hash property is 20 bytes long, so a fixed buffer is used and the
                // property is read in one call.
                var thumbprint = new byte[20];
                uint thumbSize = 20;
                
                if (!NativeMethods.CertGetCRLContextProperty(
                    Handle,
                    WinCrypt.CERT_SHA1_HASH_PROP_ID,
                   thumbprint,
                   ref thumbSize))
                {
                    throw new Win32Exception(Marshal.GetHRForLastWin32Error());
                }

                // BitConverter gives uppercase hex with dashes, which are removed; bytes 0xAB and
                // 0x01 become "AB01".
                return BitConverter.ToString(thumbprint).Replace(@"-", string.Empty);
            }
        }

        public DateTime ThisUpdate
        {
            get 
            {
                // pCrlInfo is the fourth pointer-sized field of CRL_CONTEXT; the FILETIME in
                // CRL_INFO is converted from UTC ticks.
                var info = (CRL_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CRL_INFO));
                return DateTime.FromFileTimeUtc(info.ThisUpdate.ToTicks());
            }
        }

        public DateTime NextUpdate
        {
            get 
            {
                var info = (CRL_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CRL_INFO));
                return DateTime.FromFileTimeUtc(info.NextUpdate.ToTicks());
            }
        }

        /// <summary>
        /// Scans the extensions for this OID and decodes its value as a UTC time; throws
        /// KeyNotFoundException when the extension is absent, and HasNextPublish checks that case
        /// first.
        /// </summary>
        public DateTime NextPublish
        {
            get
            {
                var info = (CRL_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CRL_INFO));
                for (var ext = 0; ext < info.cExtension; ext++)
                {
                    // Entry ext lies at rgExtension plus ext times the size of CERT_EXTENSION; for
                    // example the third entry (ext 2) begins two struct sizes past the array
                    // start.
                    var extension = (CERT_EXTENSION)Marshal.PtrToStructure(new IntPtr(((IntPtr)info.rgExtension).ToInt64() + Marshal.SizeOf(typeof(CERT_EXTENSION)) * ext), typeof(CERT_EXTENSION));
                    var oid = Marshal.PtrToStringAnsi(extension.pszObjId);
                    if (oid == "1.3.6.1.4.1.311.21.4")
                    {
                        var byteValue = new byte[extension.Value.cbData];
                        Marshal.Copy(extension.Value.pbData, byteValue, 0, (int)extension.Value.cbData);

                        CCryptDecodeObject decoding = new CCryptDecodeObject();
                        byte[] decodedValue;
                        // The decoded UTC time is a FILETIME, whose first eight bytes are read
                        // below as a 64-bit tick count.
                        var hr = decoding.Decode(CMS.ENCODING_TYPE_DER, WinCrypt.PKCS_UTC_TIME, byteValue, 0, out decodedValue);

                        if (WinError.FAILED(hr))
                        {
                            throw new Win32Exception(hr);
                        }

                        return DateTime.FromFileTimeUtc(BitConverter.ToInt64(decodedValue, 0));
                    }
                }

                // Reached only if no extension has the OID.
                throw new System.Collections.Generic.KeyNotFoundException();
            }
        }

        /// <summary>
        /// Runs the same scan as NextPublish without decoding, so callers can test before reading.
        /// </summary>
        public bool HasNextPublish
        {
            get
            {
                var info = (CRL_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CRL_INFO));
                for (var ext = 0; ext < info.cExtension; ext++)
                {
                    var extension = (CERT_EXTENSION)Marshal.PtrToStructure(new IntPtr(((IntPtr)info.rgExtension).ToInt64() + Marshal.SizeOf(typeof(CERT_EXTENSION)) * ext), typeof(CERT_EXTENSION));
                    var oid = Marshal.PtrToStringAnsi(extension.pszObjId);
                    if (oid == "1.3.6.1.4.1.311.21.4")
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public string KeyID
        {
            get
            {
                // Returns the key identifier from the extension decoded as X509_AUTHORITY_KEY_ID2,
                // as uppercase hex without dashes, or null when no such extension carries a
                // non-empty key identifier.
                var info = (CRL_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CRL_INFO));
                for (var ext = 0; ext < info.cExtension; ext++)
                {
                    var extension = (CERT_EXTENSION)Marshal.PtrToStructure(new IntPtr(((IntPtr)info.rgExtension).ToInt64() + Marshal.SizeOf(typeof(CERT_EXTENSION)) * ext), typeof(CERT_EXTENSION));
                    var oid = Marshal.PtrToStringAnsi(extension.pszObjId);

                    if (oid == "2.5.29.35")
                    {
                        var byteValue = new byte[extension.Value.cbData];
                        Marshal.Copy(extension.Value.pbData, byteValue, 0, (int)extension.Value.cbData);

                        // The first call passes no buffer and only sets decodedValueLenght to the
                        // size required; the second call fills a buffer of that size.
                        var pDecodedValue = IntPtr.Zero;
                        uint decodedValueLenght = 0;
                        if (
                            !NativeMethods.CryptDecodeObject(
                                CMS.ENCODING_TYPE_DER, WinCrypt.X509_AUTHORITY_KEY_ID2, byteValue, extension.Value.cbData, 0, pDecodedValue, ref decodedValueLenght))
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }

                        pDecodedValue = Marshal.AllocHGlobal((int)decodedValueLenght);

                        try
                        {
                            if (
                                !NativeMethods.CryptDecodeObject(
                                    CMS.ENCODING_TYPE_DER,
                                    WinCrypt.X509_AUTHORITY_KEY_ID2,
                                    byteValue,
                                    extension.Value.cbData,
                                    0,
                                    pDecodedValue,
                                    ref decodedValueLenght))
                            {
                                throw new Win32Exception(Marshal.GetLastWin32Error());
                            }

                            var authKeyId =
                                (CERT_AUTHORITY_KEY_ID2_INFO)
                                Marshal.PtrToStructure(pDecodedValue, typeof(CERT_AUTHORITY_KEY_ID2_INFO));

                            // continue still runs the finally block, so the buffer is freed before
                            // the scan moves to the next extension.
                            if (authKeyId.KeyId.cbData == 0)
                            {
                                continue;
                            }

                            var value = new byte[authKeyId.KeyId.cbData];
                            Marshal.Copy(authKeyId.KeyId.pbData, value, 0, (int)authKeyId.KeyId.cbData);
                            return BitConverter.ToString(value).Replace(@"-", string.Empty);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(pDecodedValue);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the CRL context handle to the CRL "wrapped" within the <see cref="X509CRL" /> object.
        /// </summary>
        /// <returns>The CRL context handle to the CRL "wrapped" within the <see cref="X509CRL" /> object.</returns>
        [ComVisible(false)]
        public IntPtr Handle
        {
            // The getter returns the raw pointer without adding a reference, so it is usable only
            // while this object's SafeCRLHandle has not been released.
            [SecurityCritical]
            [SecurityPermission(SecurityAction.InheritanceDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get { return _safeCRLContext.CRLContext; }
        }

        /// <summary>
        /// Parses the CRL with BouncyCastle on every read, so it can be costly and can throw
        /// whatever GetOcspResponseEncoded throws.
        /// </summary>
        public bool IsOcsp { get { return GetOcspResponseEncoded() != null; } }

        /// <summary>
        /// Collects the base CRL that the chain engine recorded for each chain element; elements
        /// with no revocation info, CRL info or base CRL are skipped.
        /// </summary>
        public static List<X509CRL> GetChainCrls(X509Chain chain)
        {
            var crls = new List<X509CRL>();

            // Reads CERT_CHAIN_CONTEXT from the handle of the built chain, then walks its array of
            // simple-chain pointers and each simple chain's array of element pointers.
            var chainContext = (CERT_CHAIN_CONTEXT)Marshal.PtrToStructure(
                chain.ChainContext, typeof(CERT_CHAIN_CONTEXT));

            for (var chainIndex = 0; chainIndex < chainContext.cChain; chainIndex++)
            {
                var simpleChain = (CERT_SIMPLE_CHAIN)Marshal.PtrToStructure(
                 Marshal.ReadIntPtr(chainContext.rgpChain, chainIndex * IntPtr.Size), typeof(CERT_SIMPLE_CHAIN));

                for (var chainElementIndex = 0; chainElementIndex < simpleChain.cElement; chainElementIndex++)
                {
                    var chainElement = (CERT_CHAIN_ELEMENT)Marshal.PtrToStructure(
                      Marshal.ReadIntPtr(simpleChain.rgpElement, chainElementIndex * IntPtr.Size), typeof(CERT_CHAIN_ELEMENT));
                    if (IntPtr.Zero == chainElement.pRevocationInfo)
                    {
                        continue;
                    }

                    var revocationInfo = (CERT_REVOCATION_INFO)Marshal.PtrToStructure
                        (chainElement.pRevocationInfo, typeof(CERT_REVOCATION_INFO));
                    if (IntPtr.Zero == revocationInfo.pCrlInfo)
                    {
                        continue;
                    }

                    var crlInfo = (CERT_REVOCATION_CRL_INFO)Marshal.PtrToStructure
                        (revocationInfo.pCrlInfo, typeof(CERT_REVOCATION_CRL_INFO));

                    if (IntPtr.Zero == crlInfo.pBaseCrlContext)
                    {
                        continue;
                    }

                    // Created without ownership, since the context belongs to the chain's
                    // revocation data; disposing these wrappers frees nothing.
                    var crl = new X509CRL(crlInfo.pBaseCrlContext);
                    crls.Add(crl);
                }
            }

            return crls;
        }

        /// <summary>
        /// <para>Verifies the signature of a certificate revocation list (CRL).</para>
        /// </summary>
        /// <param name="certificate">
        /// The certificate whose public key is expected to be the key of the signer of the CRL.
        /// </param>
        public bool VerifySignature(X509Certificate certificate)
        {
            // The subject is this CRL context and the issuer is the certificate's context handle;
            // the result is true only when the certificate's public key verifies the CRL
            // signature.
            return NativeMethods.CryptVerifyCertificateSignatureEx(
                   IntPtr.Zero,                // hCryptProv,
                   WinCrypt.X509_ASN_ENCODING, // dwCertEncodingType,
                   3,                          // dwSubjectType,
                   Handle,                     // pvSubject,
                   2,                          // dwIssuerType,
                   certificate.Handle,          // pvIssuer,
                   0,                          // dwFlags,
                   IntPtr.Zero                 // pvReserved
                );
        }

        /// <summary>
        /// <para>Verifies the signature of a certificate revocation list (CRL).</para>
        /// </summary>
        /// <param name="certificate">
        /// The certificate whose public key is expected to be the key of the signer of the CRL.
        /// </param>
        public void VerifySignatureAndThrowOnError(X509Certificate certificate)
        {
            var result =
                NativeMethods.CryptVerifyCertificateSignatureEx(
                   IntPtr.Zero,                // hCryptProv,
                   WinCrypt.X509_ASN_ENCODING, // dwCertEncodingType,
                   3,                          // dwSubjectType,
                   Handle,                     // pvSubject,
                   2,                          // dwIssuerType,
                   certificate.Handle,          // pvIssuer,
                   0,                          // dwFlags,
                   IntPtr.Zero                 // pvReserved
                );

            if (!result)
            {
                // Read right after the failed call, before anything else can overwrite the last
                // error.
                int hr = Marshal.GetLastWin32Error();
                throw new ApplicationException(
                    string.Format("Подпись под CRL недействительна. Код ошибки: {0}. Сообщение: {1}", hr, new Win32Exception(hr).Message));
            }
        }

        /// <summary>
        /// A non-owning wrapper leaves its context untouched here.
        /// </summary>
        public void Dispose()
        {
            if (_ownHandle)
            {
                if (_safeCRLContext != null)
                {
                    _safeCRLContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the DER encoding of an OCSP response stored in a CRL extension, or null when
        /// there is none.
        /// </summary>
        public byte[] GetOcspResponseEncoded()
        {
            var bcx509Parser = new Org.BouncyCastle.X509.X509CrlParser();
            var bcCrl = bcx509Parser.ReadCrl(RawData);

            var ocspResponse = default(OcspResponse);

            // Only a version 2 CRL with no revoked entries is searched; any other CRL returns
            // null.
            if (bcCrl.GetRevokedCertificates() == null && bcCrl.Version == 2)
            {
                // Critical extensions are searched before non-critical ones, and the shared
                // response reference lets the second pass detect a duplicate.
                GetOcspResponseFromCrlExtensions(bcCrl, bcCrl.GetCriticalExtensionOids(), ref ocspResponse);
                GetOcspResponseFromCrlExtensions(bcCrl, bcCrl.GetNonCriticalExtensionOids(), ref ocspResponse);
            }

            return ocspResponse != null ? ocspResponse.GetDerEncoded() : null;
        }

        private static void GetOcspResponseFromCrlExtensions(IX509Extension crl, System.Collections.IEnumerable extensions, ref OcspResponse response)
        {
            if (crl == null)
            {
                throw new ArgumentNullException("crl");
            }

            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            // Only extensions whose OID equals the basic OCSP response OID are decoded; a second
            // match, in either pass, throws OcspException.
            foreach (string oidValue in extensions)
            {
                if (oidValue == OcspObjectIdentifiers.PkixOcspBasic.Id)
                {
                    var value = crl.GetExtensionValue(new DerObjectIdentifier(oidValue));
                    if (response != null)
                    {
                        throw new OcspException("Получено более одного OCSP ответа.");
                    }

                    // The extension value is an octet string whose contents are a complete OCSP
                    // response.
                    response = OcspResponse.GetInstance(Asn1Object.FromByteArray(value.GetOctets()));
                    if (response.ResponseBytes.ResponseType.Id == OcspObjectIdentifiers.PkixOcspBasic.Id)
                    {
                        var basicResponse = BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(response.ResponseBytes.Response.GetOctets()));
                    }
                }
            }
        }

        /// <summary>
        /// Finds a certificate whose subject matches the CRL issuer's name and whose key verifies
        /// the CRL signature, or returns null when no store contains one.
        /// </summary>
        public static X509Certificate2 GetCrlIssuerCertificate(X509Crl crl, StoreLocation storeLocation)
        {
            if (crl == null)
            {
                throw new ArgumentNullException("crl");
            }

            // The BouncyCastle CRL is re-encoded into a native wrapper, because VerifySignature
            // needs a native CRL context.
            var x509Crl = new X509CRL(crl.GetEncoded());
            var x500DistinguishedName = new X500DistinguishedName(crl.IssuerDN.GetEncoded());
            // The stores are searched in this order, and the first certificate that verifies is
            // returned, so a match in My wins over one in Root.
            var storeNames = new[] { "My", "AddressBook", "Root", "CA" };
            foreach (var storeName in storeNames)
            {
                foreach (var certificate in CertificateHelper.FindInStore(x500DistinguishedName, storeLocation, storeName))
                {
                    if (x509Crl.VerifySignature(certificate))
                    {
                        return certificate;
                    }
                }
            }

            return null;
        }
    }
}
