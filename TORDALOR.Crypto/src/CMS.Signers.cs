/*
 * Builds, decodes, verifies and inspects CMS signed messages through CryptoAPI message handles
 * (HCRYPTMSG) and, for CAdES signatures, the cades.dll entry points. Messages are decoded by
 * streaming the encoding, and then any detached content, into a handle opened by OpenToDecode.
 * Verify, the certificate helpers and the signer-adding methods all work on that handle, and
 * GetEncodedMessage reads the result back out. Native structures are built in unmanaged memory
 * through the AllocHGlobal, StructureToPtr and StringToHGlobal helpers, which push every block
 * onto a Stack<PtrToRelease>. Each method keeps that stack alive until its last native call.
 * GetSignature rebuilds a tree of signatures, time stamps and counter-signatures from encoded
 * SignerInfos with BouncyCastle. The ComputeHash overloads hash in chunks through CryptoAPI
 * providers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Org.BouncyCastle.Asn1;
using Bc = Org.BouncyCastle.Asn1.Cms;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        private partial class _CMS
        {
            /// <summary>Where CmsgStreamOutputCallback writes what the open message puts out.</summary>
            private Stream m_outStream;

            /// <summary>
            /// SetLastError on these imports lets AtlHresultFromLastError read the failure code
            /// after a false return.
            /// </summary>
            [DllImport("cades.dll", SetLastError = true)]
            private static extern bool CadesMsgVerifySignature(HCRYPTMSG hCryptMsg, uint dwSignatureIndex, IntPtr pVerificationPara, IntPtr ppVerificationInfo);

            [DllImport("cades.dll", SetLastError = true)]
            private static extern bool CadesFreeVerificationInfo(IntPtr pVerificationInfo);

            [DllImport("cades.dll", SetLastError = true)]
            private static extern bool CadesMsgVerifyCountersignatureEncoded(IntPtr hCryptProv, uint dwEncodingType, byte[] pbSignerInfo, uint cbSignerInfo, byte[] pbSignerInfoCountersignature, uint cbSignerInfoCountersignature, IntPtr pSignerCert, IntPtr pVerificationPara, IntPtr ppVerificationInfo);

            /// <summary>
            /// Adds a signer to an open message together with its CAdES parameters. Used by
            /// AddSigners for CAdES signatures.
            /// </summary>
            [DllImport("cades.dll", SetLastError = true)]
            private static extern bool CadesMsgAddEnhancedSignature(HCRYPTMSG hCryptMsg, IntPtr pCadesCosignPara);

            private static void ThrowIfFailed(int hr)
            {
                if (WinError.FAILED(hr))
                    throw new Win32Exception(hr);
            }

            /// <summary>The block is freed when PointersToRelease lets go of it.</summary>
            private static IntPtr AllocHGlobal(int cb, Stack<PtrToRelease> PointersToRelease)
            {
                IntPtr ptr = Marshal.AllocHGlobal(cb);
                PointersToRelease.Push(new PtrToRelease(ptr));
                return ptr;
            }

            /// <summary>Marshals Structure to a new block; its marshalled fields go with the block.</summary>
            private static IntPtr StructureToPtr(object Structure, Stack<PtrToRelease> PointersToRelease)
            {
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(Structure));
                // The type is recorded only when Marshal.StructureToPtr wrote the block. A block
                // written field by field gets null, since nothing in it was allocated by the
                // marshaller.
                PointersToRelease.Push(new PtrToRelease(ptr, WriteStructure(Structure, ptr) ? null : Structure.GetType()));
                return ptr;
            }

            /// <summary>
            /// Marshal.StructureToPtr refuses SafeHandle fields, so a structure holding one is
            /// written field by field with the raw handle. Returns whether it held one.
            /// </summary>
            private static bool WriteStructure(object Structure, IntPtr ptr)
            {
                Type type = Structure.GetType();
                // Private fields are included because the native layout covers every instance
                // field, whatever its access.
                System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                Predicate<Type> isHandle = t => typeof(SafeHandle).IsAssignableFrom(t);
                // Without any SafeHandle field the ordinary marshaller can write the whole
                // structure at once.
                if (!Array.Exists(fields, f => isHandle(f.FieldType)))
                {
                    Marshal.StructureToPtr(Structure, ptr, false);
                    return false;
                }
                foreach (System.Reflection.FieldInfo field in fields)
                {
                    // Each field is written at its marshalled offset from the start of the block.
                    IntPtr p = new IntPtr(ptr.ToInt64() + Marshal.OffsetOf(type, field.Name).ToInt64());
                    object value = field.GetValue(Structure);
                    if (value is SafeHandle)
                        Marshal.WriteIntPtr(p, ((SafeHandle)value).DangerousGetHandle());
                    else if (isHandle(field.FieldType) || value is IntPtr)
                        Marshal.WriteIntPtr(p, value == null ? IntPtr.Zero : (IntPtr)value);
                    else if (value is uint)
                        Marshal.WriteInt32(p, unchecked((int)(uint)value));
                    else
                        Marshal.StructureToPtr(value, p, false);
                }
                return true;
            }

            private static IntPtr StringToHGlobalAnsi(string s, Stack<PtrToRelease> PointersToRelease)
            {
                // A null string yields IntPtr.Zero, so optional native string fields stay empty.
                IntPtr ptr = Marshal.StringToHGlobalAnsi(s);
                PointersToRelease.Push(new PtrToRelease(ptr));
                return ptr;
            }

            private static IntPtr StringToHGlobalUni(string s, Stack<PtrToRelease> PointersToRelease)
            {
                // A null string yields IntPtr.Zero, so optional fields such as credentials become
                // null pointers.
                IntPtr ptr = Marshal.StringToHGlobalUni(s);
                PointersToRelease.Push(new PtrToRelease(ptr));
                return ptr;
            }

            private bool CmsgStreamOutputCallback(IntPtr pvArg, IntPtr pbData, uint cbData, bool fFinal)
            {
                // Output is copied from the native buffer into a managed array before it is
                // written. Empty chunks, or having no target stream, write nothing.
                if (m_outStream != null && cbData > 0)
                {
                    byte[] bytes = new byte[cbData];
                    Marshal.Copy(pbData, bytes, 0, bytes.Length);
                    m_outStream.Write(bytes, 0, bytes.Length);
                }
                // Returning true always lets the message continue producing output.
                return true;
            }

            /// <summary>Opens Message for decoding and puts it in, then Data when detached.</summary>
            private HCRYPTMSG OpenToDecode(Stream Message, Stream Data, bool Detached, ProgressNotifier ProgressNotifier)
            {
                // The detached flag tells CryptoAPI that the content will follow the encoded
                // message instead of being inside it.
                HCRYPTMSG msg = NativeMethods.CryptMsgOpenToDecode(ENCODING_TYPE_DER, Detached ? NativeMethods.CMSG_DETACHED_FLAG : 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (msg.IsInvalid)
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                // One counter spans both writes, so progress reports count the message bytes plus
                // the data bytes.
                long processedBytes = 0;
                // The encoded message must go in before the detached content.
                WriteToMessage(Message, msg, null, null, ProgressNotifier, ref processedBytes);
                if (Detached && Data != null)
                    WriteToMessage(Data, msg, null, null, ProgressNotifier, ref processedBytes);
                return msg;
            }

            /// <summary>
            /// Decodes the message and verifies its signers: the one that matches certificate, or, when
            /// certificate is null, each one with its certificate from the message, the first of which
            /// is handed back. hmsg stays open for the caller, who disposes it. A message without signers
            /// fails, except for GetSignedMsgInfo, the one caller that hands in its own signerIDs.
            /// </summary>
            public void Verify(ref X509Certificate2 certificate, Stream message, Stream data, bool detached, ref HCRYPTMSG hmsg, ref List<X509IssuerSerial> signerIDs, ref X509Certificate2Collection certificates, ProgressNotifier progressNotifier)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

                // hmsg is assigned first, so if a later step throws, the caller still holds the
                // handle and can dispose it.
                hmsg = OpenToDecode(message, data, detached, progressNotifier);
                // When the caller supplies signerIDs, a message with no signers is allowed, and
                // the list collects the IDs of every signer read.
                bool infoOnly = signerIDs != null;
                if (signerIDs == null) signerIDs = new List<X509IssuerSerial>();
                if (certificates == null) certificates = new X509Certificate2Collection();
                // The message's certificates are appended to any the caller passed, and all of
                // them serve as candidates when certificate is null.
                certificates.AddRange(GetMsgCertificates(hmsg));

                uint count = 0, size = sizeof(uint);
                if (!NativeMethods.CryptMsgGetParam(hmsg, NativeMethods.CMSG_SIGNER_COUNT_PARAM, 0, ref count, ref size))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
                X509Certificate2 signer = null;
                for (uint i = 0; i < count; i++)
                {
                    IntPtr pCertInfo = IntPtr.Zero;
                    size = 0;
                    // The first call, with a null buffer, only reports the size of the signer's
                    // CERT_INFO.
                    if (!NativeMethods.CryptMsgGetParam(hmsg, NativeMethods.CMSG_SIGNER_CERT_INFO_PARAM, i, pCertInfo, ref size))
                        ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    pCertInfo = AllocHGlobal((int)size, PointersToRelease);
                    if (!NativeMethods.CryptMsgGetParam(hmsg, NativeMethods.CMSG_SIGNER_CERT_INFO_PARAM, i, pCertInfo, ref size))
                        ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    // Issuer and SerialNumber in the CERT_INFO point into the same block, so the
                    // block must stay alive until both are copied.
                    CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(pCertInfo, typeof(CERT_INFO));
                    byte[] issuer = new byte[certInfo.Issuer.cbData];
                    Marshal.Copy(certInfo.Issuer.pbData, issuer, 0, issuer.Length);
                    byte[] serialNumber = new byte[certInfo.SerialNumber.cbData];
                    Marshal.Copy(certInfo.SerialNumber.pbData, serialNumber, 0, serialNumber.Length);
                    // CryptoAPI keeps the serial number least significant byte first.
                    Array.Reverse(serialNumber);
                    X509IssuerSerial signerID = new X509IssuerSerial();
                    signerID.IssuerName = new X500DistinguishedName(issuer).Name;
                    // Upper-case hex, big-endian after the reversal: stored bytes 34 12 become
                    // "1234", the form X509Certificate2.SerialNumber uses for comparison in
                    // FindCertificate.
                    signerID.SerialNumber = ByteArrayToString(serialNumber);
                    signerIDs.Add(signerID);

                    // With a given certificate, only that one is tried against each signer.
                    // Otherwise every collected certificate is a candidate.
                    X509Certificate2 signerCertificate = FindCertificate(certificate == null ? certificates : new X509Certificate2Collection(certificate), signerID);
                    if (signerCertificate == null)
                    {
                        if (certificate == null)
                            throw new CryptographicException(unchecked((int)0x8009100E)); // CRYPT_E_SIGNER_NOT_FOUND
                        // With a given certificate, signers it does not match are skipped. Failure
                        // comes only below, if no signer matched at all.
                        continue;
                    }
                    Verify(hmsg, i, signerCertificate);
                    // The first signer that verifies is the one handed back through certificate.
                    if (signer == null) signer = signerCertificate;
                }
                // Keeps the CERT_INFO buffers referenced until the loop's native reads are done.
                GC.KeepAlive(PointersToRelease);

                // For example, with signerIDs supplied and zero signers this passes. With two
                // signers and no match it throws.
                if ((count > 0 || !infoOnly) && signer == null)
                    throw new CryptographicException(unchecked((int)0x8009100E)); // CRYPT_E_SIGNER_NOT_FOUND
                if (signer != null) certificate = signer;

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));
            }

            private static X509Certificate2 FindCertificate(X509Certificate2Collection Certificates, X509IssuerSerial IssuerSerial)
            {
                foreach (X509Certificate2 certificate in Certificates)
                    if (certificate.Issuer == IssuerSerial.IssuerName && certificate.SerialNumber == IssuerSerial.SerialNumber)
                        return certificate;
                return null;
            }

            private static X509Certificate2Collection GetMsgCertificates(HCRYPTMSG msg)
            {
                X509Certificate2Collection Result = new X509Certificate2Collection();
                uint count = 0, size = sizeof(uint);
                // The count is read first, and then each certificate is fetched by index as DER
                // and parsed.
                if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_CERT_COUNT_PARAM, 0, ref count, ref size))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                for (uint i = 0; i < count; i++)
                    Result.Add(new X509Certificate2(GetMsgParam(msg, NativeMethods.CMSG_CERT_PARAM, i)));
                return Result;
            }

            /// <summary>A parameter of the message as bytes, sized by a first call.</summary>
            private static byte[] GetMsgParam(HCRYPTMSG msg, uint ParamType, uint Index)
            {
                uint size = 0;
                if (!NativeMethods.CryptMsgGetParam(msg, ParamType, Index, null, ref size))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                byte[] Result = new byte[size];
                // The second call fills a buffer of the size the first call reported.
                if (!NativeMethods.CryptMsgGetParam(msg, ParamType, Index, Result, ref size))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                return Result;
            }

            private static void AddCertificate(HCRYPTMSG msg, X509Certificate2 Certificate)
            {
                Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
                // The certificate's DER is wrapped in a blob structure, and both native blocks
                // live on the local stack until the call returns.
                if (!NativeMethods.CryptMsgControl(msg, 0, NativeMethods.CMSG_CTRL_ADD_CERT, StructureToPtr(GetBlob(Certificate.RawData, PointersToRelease), PointersToRelease)))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                // The blob memory has to stay referenced until CryptMsgControl has copied it.
                GC.KeepAlive(PointersToRelease);
            }

            /// <summary>Appends a signing-time CRYPT_ATTRIBUTE, set to now, to the packed array.</summary>
            private static void AddSigningTime(ref byte[] rgAuthAttr, Stack<PtrToRelease> PointersToRelease)
            {
                CRYPT_ATTRIBUTE attribute = ConvertAttribute(new Bc.Attribute(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtSigningTime, new DerSet(new Bc.Time(DateTime.UtcNow))), PointersToRelease);
                // A null array counts as empty. With two attributes already present, offset is 2 ×
                // size and the array grows to 3 × size.
                int size = Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)), offset = rgAuthAttr == null ? 0 : rgAuthAttr.Length;
                Array.Resize(ref rgAuthAttr, offset + size);
                // Only the structure's bytes are copied. Its pointers still refer to blocks in
                // PointersToRelease, which must outlive every use of rgAuthAttr.
                Marshal.Copy(StructureToPtr(attribute, PointersToRelease), rgAuthAttr, offset, size);
            }

            public byte[] AddSign(HCRYPTMSG HCRYPTMSG, X509Certificate2Collection Certificates, X509Certificate2Collection AnnexCertificates)
            {
                List<Signature> Signatures = new List<Signature>();
                // Each certificate becomes a signature with default settings, added on the plain
                // CryptoAPI path.
                foreach (X509Certificate2 certificate in Certificates)
                    Signatures.Add(new Signature() { Certificate = certificate });
                return AddSigners(HCRYPTMSG, Signatures, AnnexCertificates, false);
            }

            public byte[] CoSign(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, X509Certificate2Collection AnnexCertificates)
            {
                // The caller's signatures are added on the plain CryptoAPI path, with no CAdES
                // parameters.
                return AddSigners(HCRYPTMSG, Signatures, AnnexCertificates, false);
            }

            /// <summary>
            /// Each signature is added through cades.dll with the CAdES type of the low byte of its
            /// Kind; a CAdES_Settings in its Tag names the time-stamp service and the proxy.
            /// </summary>
            public byte[] AddSignCAdES(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, X509Certificate2Collection AnnexCertificates)
            {
                return AddSigners(HCRYPTMSG, Signatures, AnnexCertificates, true);
            }

            /// <summary>
            /// Adds one signer per signature, with its time stamps as attributes, to the open message,
            /// then the annex certificates, and returns the new encoding.
            /// </summary>
            private byte[] AddSigners(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, X509Certificate2Collection AnnexCertificates, bool CAdES)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

                if (HCRYPTMSG == null) throw new ArgumentNullException("HCRYPTMSG");

                Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
                CCryptProv[] Provs = null;
                ActivationContextHelper ach = null;
                uint cookie = 0;
                // An activation context is created only for CAdES signing with a manifest set.
                // Otherwise cades.dll is called without one.
                if (CAdES && !string.IsNullOrEmpty(CadesManifest))
                {
                    ach = new ActivationContextHelper();
                    cookie = ach.CreateAndActivate(CadesManifest, "");
                }
                try
                {
                    // The encode info is built with an empty certificate collection, so
                    // certificates enter the message only through the annex loop below. Provs
                    // receives the providers that the finally block disposes.
                    CMSG_SIGNED_ENCODE_INFO SignedEncodeInfo = (CMSG_SIGNED_ENCODE_INFO)Marshal.PtrToStructure(GetPtrCMSG_SIGNED_ENCODE_INFO(Signatures, new X509Certificate2Collection(), out Provs, PointersToRelease), typeof(CMSG_SIGNED_ENCODE_INFO));
                    // The i-th signer is paired with Signatures[i], so the encode info must list
                    // its signers in the order of Signatures.
                    for (int i = 0; i < SignedEncodeInfo.cSigners; i++)
                    {
                        // Each signer is found by its offset within the native rgSigners array:
                        // base + i × sizeof(CMSG_SIGNER_ENCODE_INFO).
                        IntPtr pSigner = new IntPtr(SignedEncodeInfo.rgSigners.ToInt64() + Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO)) * i);
                        if (!CAdES)
                        {
                            if (!NativeMethods.CryptMsgControl(HCRYPTMSG, 0, NativeMethods.CMSG_CTRL_ADD_SIGNER, pSigner))
                                ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                            continue;
                        }
                        // A fresh certificate context is made for each signer and disposed once
                        // its signature has been added.
                        using (CCertContext certContext = new CCertContext())
                        {
                            ThrowIfFailed(certContext.Initialize(Signatures[i].Certificate.GetRawCertData()));
                            CAdES_Settings settings = Signatures[i].Tag as CAdES_Settings;
                            CADES_SIGN_PARA SignPara = new CADES_SIGN_PARA();
                            SignPara.dwSize = (uint)Marshal.SizeOf(typeof(CADES_SIGN_PARA));
                            // Only the low byte of Kind is passed: a Kind of 0x1234 gives CAdES
                            // type 0x34.
                            SignPara.dwCadesType = Signatures[i].Kind & 0xFF;
                            SignPara.pSignerCert = certContext.GetHandle;
                            if (settings != null)
                            {
                                // The time-stamp connection parameters are built only when
                                // settings are given. Without them the CAdES call gets no service
                                // to contact.
                                CADES_SERVICE_CONNECTION_PARA Tsp = new CADES_SERVICE_CONNECTION_PARA();
                                Tsp.dwSize = (uint)Marshal.SizeOf(typeof(CADES_SERVICE_CONNECTION_PARA));
                                Tsp.wszUri = StringToHGlobalUni(settings.wszUri, PointersToRelease);
                                Tsp.pAuthPara = GetAuthPara(settings.dwAuthType, settings.wszUsername, settings.wszPassword, settings.pClientCertificate, PointersToRelease);
                                SignPara.pTspConnectionPara = StructureToPtr(Tsp, PointersToRelease);
                                if (!string.IsNullOrEmpty(settings.wszProxyUri))
                                {
                                    CADES_PROXY_PARA Proxy = new CADES_PROXY_PARA();
                                    Proxy.dwSize = (uint)Marshal.SizeOf(typeof(CADES_PROXY_PARA));
                                    Proxy.wszProxyUri = StringToHGlobalUni(settings.wszProxyUri, PointersToRelease);
                                    // The proxy gets no client certificate. Only the time-stamp
                                    // connection can authenticate with one.
                                    Proxy.pProxyAuthPara = GetAuthPara(settings.dwProxyAuthType, settings.wszProxyUsername, settings.wszProxyPassword, null, PointersToRelease);
                                    SignPara.pProxyPara = StructureToPtr(Proxy, PointersToRelease);
                                }
                            }
                            CADES_COSIGN_PARA CosignPara = new CADES_COSIGN_PARA();
                            CosignPara.dwSize = (uint)Marshal.SizeOf(typeof(CADES_COSIGN_PARA));
                            CosignPara.pSigner = pSigner;
                            CosignPara.pCadesSignPara = StructureToPtr(SignPara, PointersToRelease);
                            // CAdES failures are reported with the system message text for the
                            // HRESULT.
                            if (!CadesMsgAddEnhancedSignature(HCRYPTMSG, StructureToPtr(CosignPara, PointersToRelease)))
                                ThrowCadesError(AtlMethods.AtlHresultFromLastError(), 0);
                        }
                    }
                    // Annex certificates are added after all signers, so they appear in the
                    // encoding read at the end.
                    foreach (X509Certificate2 certificate in AnnexCertificates)
                        AddCertificate(HCRYPTMSG, certificate);
                }
                finally
                {
                    // Providers are released even if a signer fails, since the native signers held
                    // them only for the calls above.
                    if (Provs != null) foreach (CCryptProv prov in Provs) if (prov != null) prov.Dispose();
                    if (ach != null)
                    {
                        // The context is deactivated with its cookie before it is released, the
                        // reverse order of its creation.
                        ach.DeactivateContext(cookie);
                        ach.ReleaseContext();
                    }
                }
                // Keeps all marshalled blocks referenced until every native call that reads them
                // has returned.
                GC.KeepAlive(PointersToRelease);

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

                // The encoding is read only after all signers and certificates have been added.
                return GetEncodedMessage(HCRYPTMSG);
            }

            private static IntPtr GetAuthPara(int dwAuthType, string wszUsername, string wszPassword, X509Certificate2 pClientCertificate, Stack<PtrToRelease> PointersToRelease)
            {
                CADES_AUTH_PARA AuthPara = new CADES_AUTH_PARA();
                AuthPara.dwSize = (uint)Marshal.SizeOf(typeof(CADES_AUTH_PARA));
                AuthPara.dwAuthType = (uint)dwAuthType;
                AuthPara.wszUsername = StringToHGlobalUni(wszUsername, PointersToRelease);
                AuthPara.wszPassword = StringToHGlobalUni(wszPassword, PointersToRelease);
                // The client certificate is passed as its native certificate context handle, or as
                // null when none is given.
                AuthPara.pClientCertificate = pClientCertificate == null ? IntPtr.Zero : pClientCertificate.Handle;
                return StructureToPtr(AuthPara, PointersToRelease);
            }

            public List<Signature> GetSignatures(HCRYPTMSG HCRYPTMSG)
            {
                X509Certificate2Collection certificates = GetMsgCertificates(HCRYPTMSG);
                List<Signature> Result = new List<Signature>();
                uint count = 0, size = sizeof(uint);
                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_SIGNER_COUNT_PARAM, 0, ref count, ref size))
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                for (uint i = 0; i < count; i++)
                    Result.Add(GetSignature(GetMsgParam(HCRYPTMSG, NativeMethods.CMSG_ENCODED_SIGNER, i), (uint)Signature.SignatureKind.Signature, null, (int)i, certificates));
                return Result;
            }

            public List<Signature> GetSignatures(byte[] EncodedMessage)
            {
                // BouncyCastle parses the ContentInfo and its SignedData, so no native handle is
                // needed here.
                Bc.SignedData signedData = Bc.SignedData.GetInstance(Bc.ContentInfo.GetInstance(Asn1Object.FromByteArray(EncodedMessage)).Content);
                X509Certificate2Collection certificates = new X509Certificate2Collection();
                if (signedData.Certificates != null)
                    foreach (Asn1Encodable certificate in signedData.Certificates)
                        certificates.Add(new X509Certificate2(certificate.GetDerEncoded()));
                List<Signature> Result = new List<Signature>();
                foreach (Asn1Encodable signerInfo in signedData.SignerInfos)
                    Result.Add(GetSignature(signerInfo.GetDerEncoded(), (uint)Signature.SignatureKind.Signature, null, Result.Count, certificates));
                return Result;
            }

            /// <summary>
            /// Builds the signature of one encoded SignerInfo with its time stamps and, recursively,
            /// its counter-signatures as inner signatures, each numbered within its kind.
            /// </summary>
            private static Signature GetSignature(byte[] Encoded, uint Kind, Signature Parent, int Index, X509Certificate2Collection Certificates)
            {
                Bc.SignerInfo info = Bc.SignerInfo.GetInstance(Asn1Object.FromByteArray(Encoded));
                Bc.IssuerAndSerialNumber id = Bc.IssuerAndSerialNumber.GetInstance(info.SignerID.ID);
                Signature signature = new Signature(Kind, Parent, Index, Encoded);
                signature.IssuerSerial.IssuerName = new X500DistinguishedName(id.Name.GetDerEncoded()).Name;
                // The serial is written as hex so that FindCertificate can compare it with
                // X509Certificate2.SerialNumber.
                signature.IssuerSerial.SerialNumber = ByteArrayToString(id.SerialNumber.Value.ToByteArray());
                signature.Certificate = FindCertificate(Certificates, signature.IssuerSerial);
                signature.HashAlgorithmOID = info.DigestAlgorithm.Algorithm.Id;
                signature.EncryptedHash = info.EncryptedDigest.GetOctets();

                // Each kind has its own counter, so, for example, the first counter-signature and
                // the first signature time stamp are both index 0.
                int messageTimeStamps = 0, signatureTimeStamps = 0, cadesTimeStamps = 0, counterSignatures = 0;
                if (info.AuthenticatedAttributes != null)
                    foreach (Asn1Encodable encodable in info.AuthenticatedAttributes)
                    {
                        Bc.Attribute attribute = Bc.Attribute.GetInstance(encodable);
                        if (attribute.AttrType.Id == Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtMessageDigest.Id)
                            signature.MessageDigest = Asn1OctetString.GetInstance(attribute.AttrValues[0]).GetOctets();
                        else if (attribute.AttrType.Id == OID_id_aa_contentTimeStamp)
                            signature.InnerSignatures.Add(new TimeStamp((uint)Signature.SignatureKind.MessageTimeStamp, signature, messageTimeStamps++, attribute.AttrValues.Count == 0 ? null : attribute.AttrValues[0].GetDerEncoded()));
                    }

                // The unsigned attributes are read from the same encoding with SignerInfo, and
                // their identifiers are compared as DER bytes.
                SignerInfo signerInfo = new SignerInfo(Encoded);
                if (signerInfo.UnsignedAttributes != null)
                    foreach (Attribute attribute in signerInfo.UnsignedAttributes.AttributeList)
                    {
                        if (CompareBytes(attribute.ObjectIdentifier, OID_Countersignature_HEX))
                        {
                            foreach (SignerInfo counterSignature in attribute.GetCountersignatures())
                                signature.InnerSignatures.Add(GetSignature(counterSignature.GetBytes(), (uint)Signature.SignatureKind.CounterSignature, signature, counterSignatures++, Certificates));
                            continue;
                        }
                        byte[] value = attribute.GetSetBytes();
                        // An empty value set is stored as null, as for signed time stamps.
                        if (value.Length == 0) value = null;
                        if (CompareBytes(attribute.ObjectIdentifier, GetBytes(OID_id_aa_timeStampToken)))
                            signature.InnerSignatures.Add(new TimeStamp((uint)Signature.SignatureKind.SignatureTimeStamp, signature, signatureTimeStamps++, value));
                        else if (CompareBytes(attribute.ObjectIdentifier, GetBytes(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.IdAAEtsEscTimeStamp.Id)))
                            signature.InnerSignatures.Add(new TimeStamp((uint)Signature.SignatureKind.CadesTimeStamp, signature, cadesTimeStamps++, value));
                    }
                // A CAdES-C time stamp marks an extended (X Long) signature.
                if (cadesTimeStamps > 0)
                    signature.Kind |= (uint)CadesType.CADES_X_LONG_TYPE_1;
                return signature;
            }

            /// <summary>True when the signed data carries no content of its own.</summary>
            public bool IsDetached(Stream message)
            {
                // BouncyCastle's parser gives null signed content when the SignedData has no
                // encapsulated content.
                return new Org.BouncyCastle.Cms.CmsSignedDataParser(message).GetSignedContent() == null;
            }

            public byte[] AddCertificateToSignedMsg(Stream Message, Stream Data, X509Certificate2 Certificate, ProgressNotifier ProgressNotifier)
            {
                // Data being present is what marks the message as detached. The handle is disposed
                // once the new encoding has been read.
                using (HCRYPTMSG msg = OpenToDecode(Message, Data, Data != null, ProgressNotifier))
                {
                    AddCertificate(msg, Certificate);
                    return GetEncodedMessage(msg);
                }
            }

            public X509Certificate2Collection GetSignedMsgCertificates(Stream Message)
            {
                // Only the message is fed in, with no detached data and no progress reports.
                using (HCRYPTMSG msg = OpenToDecode(Message, null, false, null))
                {
                    return GetMsgCertificates(msg);
                }
            }

            /// <summary>Hash with the certificate's own key provider and its hash algorithm.</summary>
            public static byte[] ComputeHash(X509Certificate2 Certificate, byte[] Data)
            {
                using (CCryptProv prov = new CCryptProv())
                {
                    uint dwKeySpec;
                    ThrowIfFailed(prov.Initialize(Certificate, 0, out dwKeySpec));
                    // The hash algorithm comes from the certificate's own hash OID group, and the
                    // data is read in bufferSize chunks.
                    return ComputeHash(prov, GetCryptAlgOID(Certificate, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID), new MemoryStream(Data), null, bufferSize);
                }
            }

            public static byte[] ComputeHash(byte[] Data, Oid digestOid)
            {
                return ComputeHash(new MemoryStream(Data), digestOid, null, bufferSize);
            }

            public static byte[] ComputeHashAutoAlgFromCert(X509Certificate2 Certificate, byte[] Data)
            {
                // Uses the same algorithm as the certificate, but on a provider chosen by that
                // algorithm instead of the certificate's own provider.
                return ComputeHash(Data, new Oid(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID)));
            }

            /// <summary>Hash on the first provider that offers the algorithm.</summary>
            public static byte[] ComputeHash(Stream data, Oid digestAlgorithmOid, ProgressNotifier progressNotifier, int bufferLength)
            {
                // The provider is disposed once the hash value has been read.
                using (CCryptProv prov = GetCryptProvByAlgorithmOID(digestAlgorithmOid.Value, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID))
                {
                    return ComputeHash(prov, digestAlgorithmOid.Value, data, progressNotifier, bufferLength);
                }
            }

            private static byte[] ComputeHash(CCryptProv Prov, string DigestAlgorithmOid, Stream Data, ProgressNotifier ProgressNotifier, int BufferLength)
            {
                using (CCryptUniHash hash = new CCryptUniHash())
                {
                    ThrowIfFailed(hash.Initialize(Prov, DigestAlgorithmOid));
                    byte[] buffer = new byte[BufferLength];
                    long processedBytes = 0;
                    int read;
                    // The stream is read to its end. An empty stream gives the hash of no data.
                    while ((read = Data.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ThrowIfFailed(hash.AddData(buffer, (uint)read, 0));
                        processedBytes += read;
                        // Progress is cumulative. A notifier that returns false stops hashing with
                        // OperationCanceledException.
                        if (ProgressNotifier != null && !ProgressNotifier(processedBytes)) throw new OperationCanceledException();
                    }
                    byte[] value;
                    ThrowIfFailed(hash.GetValue(out value));
                    return value;
                }
            }
        }
    }
}
