/*
 * Builds PKCS#10 certificate requests for a GOST 2001 key and installs the certificate that comes
 * back. Both CreateRequest and InstallCertificate split on the OS version. Before Windows 8 they
 * use the XEnroll CEnroll object; otherwise they use the CertEnroll request and enrollment
 * objects. The key container name is passed back by ref, so the caller can pass the same name in
 * again to reuse that key. Pass the same MachineKeyset value to InstallCertificate as to
 * CreateRequest, so the response goes to the matching user or machine context.
 */
using System;
using CERTENROLLLib;
using XENROLLLib;

namespace TORDALOR.Crypto
{
    public static class Enroller
    {
        /// <summary>
        /// Starts with an empty container name, so a new key is generated, and the generated
        /// container name is discarded.
        /// </summary>
        public static String CreateRequest(String CN, String EKU)
        {
            String containerName = "";
            return CreateRequest(CN, EKU, ref containerName);
        }

        /// <summary>
        /// Requests a key that can't be exported, in the user keyset.
        /// </summary>
        public static String CreateRequest(String Subject, String EKU, ref String ContainerName)
        {
            return CreateRequest(Subject, EKU, ref ContainerName, false, false);           
        }
                
        /// <summary>
        /// ContainerName works both ways. Non-empty input reuses that container; on return it holds
        /// the container that was used or created.
        /// </summary>
        public static String CreateRequest(String Subject, String EKU, 
            ref String ContainerName, bool PrivateKeyExportable, bool MachineKeyset = false)
        {
            // One provider type is set on both paths, so the same key kind is requested on every
            // OS.
            const Int32 USED_PROVIDER = (Int32)WinCryptEx.PROV_GOST_2001_DH;

            String Data = "";

            if(OSInfo.Version() < OSInfo.OSVersions.Win8)
            {
                XENROLLLib.CEnroll enroll = new XENROLLLib.CEnroll();
                enroll.Reset();

                enroll.ProviderType = USED_PROVIDER;
                // The key is an exchange key. On the XEnroll path, LimitExchangeKeyToEncipherment
                // 0 leaves it usable for signing too.
                enroll.KeySpec = (Int32)X509KeySpec.XCN_AT_KEYEXCHANGE;
                enroll.LimitExchangeKeyToEncipherment = 0;

                if (!String.IsNullOrEmpty(ContainerName))
                {
                    enroll.UseExistingKeySet = 1;
                    enroll.ContainerName = ContainerName;
                }

                if (PrivateKeyExportable)
                {
                    enroll.GenKeyFlags = (Int32)WinCrypt.CRYPT_EXPORTABLE;
                }

                if (MachineKeyset)
                {
                    enroll.ProviderFlags = (Int32)NativeMethods.CRYPT_MACHINE_KEYSET;
                }

                // XEnroll takes the usage OID string as it is, with no splitting.
                Data = enroll.createPKCS10(Subject, EKU);

                // The container name is read back after createPKCS10, so a container generated by
                // the call is reported to the caller.
                ContainerName = enroll.ContainerName;
            }
            else
            {
                CX509PrivateKey csp = new CX509PrivateKey();

                csp.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
                // The signing flag lets the exchange key also sign on the CertEnroll path.
                csp.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_SIGNING_FLAG;
                csp.ProviderType = (X509ProviderType)USED_PROVIDER;
                csp.MachineContext = MachineKeyset;

                if (!String.IsNullOrEmpty(ContainerName))
                {
                    csp.Existing = true;
                    csp.ContainerName = ContainerName;
                }

                if (PrivateKeyExportable)
                {
                    csp.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_EXPORT_FLAG;
                }

                CX509CertificateRequestPkcs10 request = new CX509CertificateRequestPkcs10();

                // The empty string is the template name, and the context follows MachineKeyset.
                request.InitializeFromPrivateKey(MachineKeyset ?
                    X509CertificateEnrollmentContext.ContextMachine : X509CertificateEnrollmentContext.ContextUser,
                    csp, "");

                CX509ExtensionKeyUsage cEku = new CX509ExtensionKeyUsage();

                // Four key-usage bits are added on every request on this path.
                cEku.InitializeEncode(X509KeyUsageFlags.XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE |
                    X509KeyUsageFlags.XCN_CERT_NON_REPUDIATION_KEY_USAGE |
                    X509KeyUsageFlags.XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE |
                    X509KeyUsageFlags.XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE);

                request.X509Extensions.Add((CX509Extension)cEku);

                CObjectIds ekuOids = new CObjectIds();
                
                // EKU must not be null here because Split is called on it. Empty items are
                // skipped, so "a,,b," yields two OIDs.
                foreach (string s in EKU.Split(','))
                {
                    if (!String.IsNullOrEmpty(s))
                    {
                        CObjectId ekuOid = new CObjectId();
                        ekuOid.InitializeFromValue(s);
                        ekuOids.Add(ekuOid);
                    }                        
                }

                // The enhanced key usage extension is added only when at least one OID was parsed.
                if (ekuOids.Count > 0)
                {
                    CX509ExtensionEnhancedKeyUsage cEkuEnh = new CX509ExtensionEnhancedKeyUsage();
                    cEkuEnh.InitializeEncode(ekuOids);
                    request.X509Extensions.Add((CX509Extension)cEkuEnh);
                }

                CX500DistinguishedName subjectName;

                subjectName = new CX500DistinguishedName();
                // Subject is encoded as a plain X.500 name string with no special flags.
                subjectName.Encode(Subject, X500NameFlags.XCN_CERT_NAME_STR_NONE);

                request.Subject = subjectName;

                IX509Enrollment Enrollment = new CX509Enrollment();
                Enrollment.InitializeFromRequest(request);

                // The request is returned Base64-encoded on this path.
                Data = Enrollment.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
                
                ContainerName = csp.ContainerName;
            }

            return Data;
        }
        
        public static void InstallCertificate(String PKCS7Base64, bool MachineKeyset = false)
        {
            if(OSInfo.Version() < OSInfo.OSVersions.Win8)
            {
                CEnroll enroll = new XENROLLLib.CEnroll();
                // On the older path the PKCS#7 response is handed to CEnroll with no context or
                // trust options.
                enroll.acceptResponse(PKCS7Base64);                
            }
            else
            {
                CX509Enrollment Enrollment = new CX509Enrollment();

                // Installs into the context the request was made in, as CreateRequest chose it from
                // MachineKeyset.
                Enrollment.Initialize(MachineKeyset ?
                    X509CertificateEnrollmentContext.ContextMachine : X509CertificateEnrollmentContext.ContextUser);
                // AllowUntrustedRoot lets the response install even when its root certificate
                // isn't trusted on this machine.
                Enrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedRoot, PKCS7Base64, EncodingType.XCN_CRYPT_STRING_BASE64, null);               
            }
        }
    }
}
