/*
 * Verifies CMS signatures and countersignatures, rebuilds a signed message without chosen
 * signatures, looks up CryptoAPI algorithm OIDs and providers, and writes enveloped messages.
 * VerifySignature chooses between CAdES calls and plain CryptoAPI, and hands top-level plain
 * checks to Verify. DeleteSign removes every signer from an open message handle, re-encodes the
 * caller's signatures through EncodeSignerInfoWithoutDeleted, which recurses into
 * countersignatures, and then patches the ASN.1 lengths by hand. Encrypt gets its content
 * algorithm from GetCryptAlgOID, which caches results in the shared CMS.m_CryptAlgOIDs map under
 * CMS.m_CryptAlgOIDsLock. Each method pushes its unmanaged allocations onto a local ptrsToRelease
 * stack and keeps that stack alive until its native calls are done.
 */
using Microsoft.Win32.SafeHandles;
using TORDALOR.Crypto.FZ63;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Win32Error = TORDALOR.Crypto.WinError;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        private partial class _CMS
        {
            /// <summary>
            /// Verifies one signature, or one countersignature when Signature.Parent is set,
            /// against the given certificate. Signatures whose Kind has all bits of CADES_X_LONG_TYPE_1 set go
            /// through CAdES verification. Others use plain CryptoAPI checks. The certificate must
            /// match the signature's issuer and serial number.
            /// </summary>
            public void VerifySignature(HCRYPTMSG HCRYPTMSG, CMS.Signature Signature, X509Certificate2 Certificate)
            {
                // Entry and exit are traced only while a TraceMethod delegate is set. ">" marks
                // entry and "<" marks exit, and the exit line is not written when the method
                // throws.
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                // A countersignature is checked from the parent's encoded SignerInfo, so it needs
                // no message handle, while a top-level signature must have one. Issuer and serial
                // number are compared as plain strings, so the certificate must give exactly the
                // same text as the signature's IssuerSerial.
                if ((HCRYPTMSG == null && Signature.Parent == null) || (Signature == null || Certificate == null || Signature.IssuerSerial.IssuerName != Certificate.Issuer || Signature.IssuerSerial.SerialNumber != Certificate.SerialNumber))
                    throw new ArgumentException("VerifySignature(): (HCRYPTMSG == null && Signature.Parent == null) || Signature == null || Certificate == null || Signature.IssuerSerial.IssuerName != Certificate.Issuer || Signature.IssuerSerial.SerialNumber != Certificate.SerialNumber");

                // A top-level signature may only use the low eight bits of Kind. A
                // countersignature must carry the CounterSignature flag, otherwise the
                // parent-based path below would be applied to the wrong kind of signature.
                if ((Signature.Parent == null && (Signature.Kind & ~((UInt32)0xFF)) != 0) ||
                    (Signature.Parent != null && (Signature.Kind & (UInt32)Signature.SignatureKind.CounterSignature) != (UInt32)Signature.SignatureKind.CounterSignature))
                    throw new ArgumentException("VerifySignature(): (Signature.Parent == null && (Signature.Kind & ~((uint)0xFF)) != 0) || (Signature.Parent != null && (Signature.Kind & (uint)Signature.SignatureKind.CounterSignature) != (uint)Signature.SignatureKind.CounterSignature)");

                // Every unmanaged block made by StructureToPtr or AllocHGlobal in this method is
                // pushed here, so the blocks share the stack's lifetime, which GC.KeepAlive
                // stretches to the end of the method.
                Stack<_CMS.PtrToRelease> ptrsToRelease = new Stack<_CMS.PtrToRelease>();

                if (null == Signature.Parent)
                {
                    if ((Signature.Kind & (UInt32)CadesType.CADES_X_LONG_TYPE_1) == (UInt32)CadesType.CADES_X_LONG_TYPE_1)
                    {
                        // The parameter block asks for an X Long Type 1 check of the signer at
                        // Signature.Index, with no external content hash, proxy or extra
                        // certificate store.
                        IntPtr pCADES_VERIFICATION_PARA = StructureToPtr(new CMS._CMS.CADES_VERIFICATION_PARA()
                        {
                            dwSize = (uint)Marshal.SizeOf(typeof(CMS._CMS.CADES_VERIFICATION_PARA)),
                            pMessageContentHash = IntPtr.Zero,
                            pProxyPara = IntPtr.Zero,
                            hStore = IntPtr.Zero,
                            bReserved2 = false,
                            pReserved3 = IntPtr.Zero,
                            dwCadesType = (uint)CadesType.CADES_X_LONG_TYPE_1
                        }, ptrsToRelease);

                        ActivationContextHelper ach = null;
                        UInt32 cookie = 0;
                        // When a CAdES manifest is configured, its activation context is created
                        // and activated around the CAdES call and is deactivated and released only
                        // after that call returns normally.
                        if (!String.IsNullOrEmpty(CMS.CadesManifest))
                        {
                            ach = new ActivationContextHelper();
                            cookie = ach.CreateAndActivate(CMS.CadesManifest, "");
                        }

                        IntPtr pVerificationInfo = System.IntPtr.Zero;
                        // One pointer-sized cell receives the address of the
                        // CADES_VERIFICATION_INFO that the library allocates.
                        var pPtrToPtr = AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)), ptrsToRelease);
                        try
                        {
                            // Only the failing path reads the verification info. The exception
                            // text is the name of its dwStatus in CADES_VERIFICATION_INFO_Status,
                            // and the last error is attached as an inner Win32Exception only when
                            // it is a failure HRESULT.
                            if (!CadesMsgVerifySignature(HCRYPTMSG, (uint)Signature.Index, pCADES_VERIFICATION_PARA, pPtrToPtr))
                            {
                                pVerificationInfo = Marshal.ReadIntPtr(pPtrToPtr);
                                CMS._CMS.CADES_VERIFICATION_INFO VerificationInfo = (CMS._CMS.CADES_VERIFICATION_INFO)Marshal.PtrToStructure(pVerificationInfo, typeof(CMS._CMS.CADES_VERIFICATION_INFO));

                                // Enum.GetName gives null for a status with no named member, and
                                // the exception then falls back to its default message.
                                string exText = Enum.GetName(typeof(CMS.CADES_VERIFICATION_INFO_Status), VerificationInfo.dwStatus);
                                int lastHr = AtlMethods.AtlHresultFromLastError();
                                throw new CryptographicException(exText, WinError.FAILED(lastHr) ? new Win32Exception(lastHr) : null);
                            }
                        }
                        finally
                        {
                            // The info is freed with CadesFreeVerificationInfo, not Marshal. If
                            // freeing fails, the CAdES error thrown here replaces any verification
                            // exception already in flight.
                            if (pVerificationInfo != System.IntPtr.Zero)
                            {
                                bool bOK = CadesFreeVerificationInfo(pVerificationInfo);
                                pVerificationInfo = System.IntPtr.Zero;
                                if (!bOK)
                                {
                                    CMS.ThrowCadesError(AtlMethods.AtlHresultFromLastError(), 0);
                                }
                            }
                        }

                        if (null != ach)
                        {
                            ach.DeactivateContext(cookie);
                            ach.ReleaseContext();
                        }
                    }
                    else
                    {
                        // A top-level signature without the CAdES type bits is checked by
                        // CryptoAPI against the given certificate through Verify.
                        Verify(HCRYPTMSG, (uint)Signature.Index, Certificate);
                    }
                }
                else
                {
                    if ((Signature.Kind & (UInt32)CadesType.CADES_X_LONG_TYPE_1) == (UInt32)CadesType.CADES_X_LONG_TYPE_1)
                    {
                        IntPtr pCADES_VERIFICATION_PARA = System.IntPtr.Zero;
                        pCADES_VERIFICATION_PARA = StructureToPtr(new CMS._CMS.CADES_VERIFICATION_PARA()
                        {
                            dwSize = (uint)Marshal.SizeOf(typeof(CMS._CMS.CADES_VERIFICATION_PARA)),
                            pMessageContentHash = IntPtr.Zero,
                            pProxyPara = IntPtr.Zero,
                            hStore = IntPtr.Zero,
                            bReserved2 = false,
                            pReserved3 = IntPtr.Zero,
                            dwCadesType = (uint)CadesType.CADES_X_LONG_TYPE_1
                        }, ptrsToRelease);
                        pCADES_VERIFICATION_PARA = System.IntPtr.Zero;

                        ActivationContextHelper ach = null;
                        UInt32 cookie = 0;
                        if (!String.IsNullOrEmpty(CMS.CadesManifest))
                        {
                            ach = new ActivationContextHelper();
                            cookie = ach.CreateAndActivate(CMS.CadesManifest, "");
                        }

                        IntPtr pVerificationInfo = System.IntPtr.Zero;
                        var pPtrToPtr = AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)), ptrsToRelease);
                        try
                        {
                            // Both SignerInfos are passed DER-encoded: the parent's first, then
                            // the countersignature's. The provider and signer arguments are null,
                            // so the certificate given to this method is not handed to the CAdES
                            // call.
                            if (!CadesMsgVerifyCountersignatureEncoded(System.IntPtr.Zero, CMS.ENCODING_TYPE_DER, Signature.Parent.CMSG_SIGNER_INFO, (uint)Signature.Parent.CMSG_SIGNER_INFO.Length, Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length, System.IntPtr.Zero, pCADES_VERIFICATION_PARA, pPtrToPtr))
                            {
                                pVerificationInfo = Marshal.ReadIntPtr(pPtrToPtr);
                                // When no info comes back there is no status to report, so the
                                // error is taken from the last error if it is a failure code.
                                // Otherwise a generic message is thrown.
                                if (System.IntPtr.Zero == pVerificationInfo)
                                {
                                    int errorHr;
                                    if (WinError.FAILED(errorHr = AtlMethods.AtlHresultFromLastError()))
                                    {
                                        CMS.ThrowCadesError(errorHr, 0);
                                    }
                                    else
                                        throw new CryptographicException("VerifySignature(): CadesMsgVerifyCountersignatureEncoded()->pVerificationInfo == null");
                                }

                                CMS._CMS.CADES_VERIFICATION_INFO VerificationInfo = (CMS._CMS.CADES_VERIFICATION_INFO)Marshal.PtrToStructure(pVerificationInfo, typeof(CMS._CMS.CADES_VERIFICATION_INFO));

                                string exText = Enum.GetName(typeof(CMS.CADES_VERIFICATION_INFO_Status), VerificationInfo.dwStatus);
                                int lastHr = AtlMethods.AtlHresultFromLastError();
                                throw new CryptographicException(exText, WinError.FAILED(lastHr) ? new Win32Exception(lastHr) : null);
                            }
                        }
                        finally
                        {
                            if (pVerificationInfo != System.IntPtr.Zero)
                            {
                                bool bOK = CadesFreeVerificationInfo(pVerificationInfo);
                                pVerificationInfo = System.IntPtr.Zero;
                                if (!bOK)
                                {
                                    CMS.ThrowCadesError(AtlMethods.AtlHresultFromLastError(), 0);
                                }
                            }
                        }

                        if (null != ach)
                        {
                            ach.DeactivateContext(cookie);
                            ach.ReleaseContext();
                        }
                    }
                    else
                    {
                        // CryptMsgVerifyCountersignatureEncoded takes the signer as a CERT_INFO,
                        // so the CERT_CONTEXT behind the certificate handle is read to reach its
                        // pCertInfo.
                        CERT_CONTEXT Certificate_CERT_CONTEXT = (CERT_CONTEXT)Marshal.PtrToStructure(Certificate.Handle, typeof(CERT_CONTEXT));
                        if (!NativeMethods.CryptMsgVerifyCountersignatureEncoded(System.IntPtr.Zero, CMS.ENCODING_TYPE_DER, Signature.Parent.CMSG_SIGNER_INFO, (uint)Signature.Parent.CMSG_SIGNER_INFO.Length, Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length, Certificate_CERT_CONTEXT.pCertInfo))
                        {
                            // A plain CryptoAPI countersignature failure is reported with this
                            // fixed HRESULT rather than with the last error.
                            throw new Win32Exception(unchecked((int)0x80091007));
                        }
                    }
                }

                // This keeps the stack and its unmanaged blocks reachable until every native call
                // above has finished.
                GC.KeepAlive(ptrsToRelease);

                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));
            }
            /// <summary>
            /// Returns a new encoded message that holds the signatures in Signatures, with every
            /// signature or countersignature listed in DeleteSignatures removed. The handle's own
            /// signer list is cleared and its encoding is used as a template. Each SignerInfo is
            /// re-encoded by EncodeSignerInfoWithoutDeleted, and the signer set and the three
            /// enclosing headers are rebuilt around the result. The message behind the handle is
            /// left with no signers.
            /// </summary>
            public byte[] DeleteSign(HCRYPTMSG HCRYPTMSG, List<CMS.Signature> Signatures, List<CMS.Signature> DeleteSignatures)
            {
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                Stack<_CMS.PtrToRelease> ptrsToRelease = new Stack<_CMS.PtrToRelease>();

                IntPtr pSignerIndex;
                UInt32 signerCount = 0;
                // The signer count is a 32-bit value, so four bytes are offered for it.
                UInt32 cbData = 4;

                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_SIGNER_COUNT_PARAM, 0, ref signerCount, ref cbData))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                // The index cell is written with a pointer-sized zero, which also zeroes the
                // 32-bit index that CMSG_CTRL_DEL_SIGNER reads.
                pSignerIndex = AllocHGlobal(IntPtr.Size, ptrsToRelease);
                Marshal.WriteIntPtr(pSignerIndex, IntPtr.Zero);
                // Signer index 0 is deleted on every pass, because each deletion shifts the
                // remaining signers down by one. After signerCount passes the message holds no
                // signers.
                for (uint i = 0; i < signerCount; i++)
                {
                    if (!NativeMethods.CryptMsgControl(HCRYPTMSG, 0, NativeMethods.CMSG_CTRL_DEL_SIGNER, pSignerIndex))
                    {
                        ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    }
                }


                Byte[] CONTENT_INFO = null;
                cbData = 4;
                // This is the CryptoAPI two-call pattern: a null buffer makes the first call
                // report the needed size in cbData, and the second call fills the array.
                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_ENCODED_MESSAGE, 0, CONTENT_INFO, ref cbData))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }
                CONTENT_INFO = new Byte[cbData];
                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_ENCODED_MESSAGE, 0, CONTENT_INFO, ref cbData))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                // With every signer deleted, the encoding must end in an empty SET, tag 0x31 with
                // length 0. That SET is where the rebuilt signers go, so any other ending means
                // the layout assumption below does not hold.
                if (CONTENT_INFO[CONTENT_INFO.Length - 2] != 0x31 || CONTENT_INFO[CONTENT_INFO.Length - 1] != 0x00)
                {
                    throw new FormatException("CoSign: Wrong signatures set");
                }

                MemoryStream newCONTENT_INFO = new MemoryStream();

                // Encoded SignerInfos are concatenated in the order of Signatures. A signature
                // listed for deletion adds zero bytes, so it simply disappears from the set.
                foreach (CMS.Signature sig in Signatures)
                {
                    Byte[] data = this.EncodeSignerInfoWithoutDeleted(sig, DeleteSignatures);

                    newCONTENT_INFO.Write(data, 0, data.Length);
                }

                Byte[] SignedData = newCONTENT_INFO.ToArray();
                newCONTENT_INFO.Close();

                // The signer set is the last element of the SignedData SEQUENCE, of the [0] around
                // it and of the ContentInfo SEQUENCE, so each of those lengths grows by the bytes
                // added. Their headers are found here and written again from the inside out.
                MemoryStream Reader = new MemoryStream(CONTENT_INFO);
                // Index 0 is the ContentInfo SEQUENCE, 1 its [0] wrapper and 2 the SignedData
                // SEQUENCE. Starts holds the offset of each tag byte and Ends the offset just
                // after its length bytes.
                int[] Starts = new int[3], Ends = new int[3];
                byte[] tmp;
                for (int i = 0; i < 3; i++)
                {
                    // The ContentInfo's contentType OID stands between its header and the [0].
                    if (i == 1)
                        CMS.GetSimpleTag(Reader, out tmp, -1);
                    Starts[i] = (int)Reader.Position;
                    // Each tag is taken to be a single byte, so one ReadByte skips it before the
                    // length is parsed.
                    Reader.ReadByte();
                    CMS.GetASN1Length(Reader, out tmp);
                    Ends[i] = (int)Reader.Position;
                }

                newCONTENT_INFO = new MemoryStream();
                // The final zero length byte is dropped and replaced by a real ASN.1 length for
                // the rebuilt signer set.
                newCONTENT_INFO.Write(CONTENT_INFO, Ends[2], CONTENT_INFO.Length - 1 - Ends[2]);
                // The new SET length covers only the concatenated SignerInfos. In DER, for
                // example, a length of 300 is written as 0x82 0x01 0x2C.
                CMS.ASN1Length LEN = new CMS.ASN1Length(SignedData.Length);
                newCONTENT_INFO.Write(LEN.GetBytes(), 0, LEN.GetLength());
                newCONTENT_INFO.Write(SignedData, 0, SignedData.Length);
                byte[] Inner = newCONTENT_INFO.ToArray();
                newCONTENT_INFO.Close();
                // The headers are rewrapped from the inside out. For i = 2, Between is 0 and Inner
                // becomes the new SignedData body. For i = 1 the [0] header is directly followed
                // by the SignedData tag, so Between is again Starts[2] - Ends[1]. For i = 0,
                // Between is the size of the contentType OID. For example, with an 11-byte OID the
                // new ContentInfo length is 11 + Inner.Length.
                for (int i = 2; i >= 0; i--)
                {
                    int Between = (i < 2 ? Starts[i + 1] : Ends[i]) - Ends[i];
                    LEN = new CMS.ASN1Length(Between + Inner.Length);
                    newCONTENT_INFO = new MemoryStream();
                    // The original tag byte is reused, and only the length bytes are replaced.
                    newCONTENT_INFO.WriteByte(CONTENT_INFO[Starts[i]]);
                    newCONTENT_INFO.Write(LEN.GetBytes(), 0, LEN.GetLength());
                    newCONTENT_INFO.Write(CONTENT_INFO, Ends[i], Between);
                    newCONTENT_INFO.Write(Inner, 0, Inner.Length);
                    Inner = newCONTENT_INFO.ToArray();
                    newCONTENT_INFO.Close();
                }
                CONTENT_INFO = Inner;

                // Only the signer index cell was allocated on this stack, and it must outlive the
                // CMSG_CTRL_DEL_SIGNER calls.
                GC.KeepAlive(ptrsToRelease);

                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                return CONTENT_INFO;
            }
            /// <summary>
            /// Returns an empty array when the signature itself is listed for deletion. Otherwise
            /// returns its DER SignerInfo with every listed countersignature removed, at any depth.
            /// Signed attributes and the signature value are re-encoded unchanged, and only the
            /// unauthenticated countersignature attributes are rebuilt.
            /// </summary>
            private Byte[] EncodeSignerInfoWithoutDeleted(CMS.Signature Signature, List<CMS.Signature> DeleteSignatures)
            {
                 if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                if (Signature == null || DeleteSignatures == null)
                    throw new System.ArgumentNullException("Signature == null || DeleteSignatures == null");

                foreach (CMS.Signature DeleteSignature in DeleteSignatures)
                {
                    // A match is made by ID alone, and one match is enough to drop the whole
                    // signature together with all of its countersignatures.
                    if (Signature.ID == DeleteSignature.ID)
                    {
                        return new Byte[0];
                    }
                }

                Stack<_CMS.PtrToRelease> ptrsToRelease = new Stack<_CMS.PtrToRelease>();

                IntPtr pObject = System.IntPtr.Zero;
                UInt32 cbEncoded = 0;

                // A null output buffer makes this first decode report the needed size in
                // cbEncoded.
                if (!NativeMethods.CryptDecodeObject(CMS.ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO,
                    Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length,
                    0, pObject, ref cbEncoded))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                pObject = AllocHGlobal((int)cbEncoded, ptrsToRelease);
                if (!NativeMethods.CryptDecodeObject(CMS.ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO,
                    Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length,
                    0, pObject, ref cbEncoded))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                // The pointer fields of the decoded structure point into the buffer at pObject, so
                // that buffer must stay allocated until the re-encode below.
                CMS._CMS.CMSG_SIGNER_INFO SignerInfo = (CMS._CMS.CMSG_SIGNER_INFO)Marshal.PtrToStructure(pObject, typeof(CMS._CMS.CMSG_SIGNER_INFO));

                // The counter runs across all values of all countersignature attributes. The n-th
                // value overall is therefore paired with the n-th countersignature in
                // InnerSignatures; for example, with two attributes of one value each, the second
                // attribute's value pairs with the second countersignature.
                int CounterSignatureIdx = 0;
                List<CMS._CMS.CRYPT_ATTRIBUTE> newSignerInfoAttributes = new List<_CMS.CRYPT_ATTRIBUTE>();
                for (int i = 0; i < SignerInfo.UnauthAttrs.cAttr; i++)
                {
                    // rgAttr is an array of CRYPT_ATTRIBUTE, so the i-th element lies i structure
                    // sizes past its start.
                    IntPtr ptrCRYPT_ATTRIBUTE = new IntPtr(((System.IntPtr)SignerInfo.UnauthAttrs.rgAttr).ToInt64() + Marshal.SizeOf(typeof(CMS._CMS.CRYPT_ATTRIBUTE)) * i);
                    CMS._CMS.CRYPT_ATTRIBUTE attribute = (CMS._CMS.CRYPT_ATTRIBUTE)Marshal.PtrToStructure(ptrCRYPT_ATTRIBUTE, typeof(CMS._CMS.CRYPT_ATTRIBUTE));

                    if (attribute.pszObjId == OID_Countersignature)
                    {
                        List<CRYPT_DATA_BLOB> Attr_newValues = new List<CRYPT_DATA_BLOB>();

                        for (int j = 0; j < attribute.cValue; j++)
                        {
                            IntPtr ptrCRYPT_ATTR_BLOB = new IntPtr(((System.IntPtr)attribute.rgValue).ToInt64() + Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)) * j);
                            // The blob is a managed copy, so changing its fields below does not
                            // touch the decoded buffer.
                            CRYPT_DATA_BLOB Attr_newValue = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(ptrCRYPT_ATTR_BLOB, typeof(CRYPT_DATA_BLOB));

                            CMS.Signature CounterSignature = null;
                            int CounterSignatureKindIdx = 0;
                            foreach (CMS.Signature sig in Signature.InnerSignatures)
                            {
                                // Only inner signatures that carry the CounterSignature flag are
                                // counted, so other entries in InnerSignatures do not shift the
                                // pairing.
                                if ((sig.Kind & (UInt32)Signature.SignatureKind.CounterSignature) == (UInt32)Signature.SignatureKind.CounterSignature)
                                {
                                    if (CounterSignatureKindIdx++ == CounterSignatureIdx)
                                    {
                                        CounterSignature = sig;
                                        break;
                                    }
                                }
                            }
                            if (CounterSignature == null)
                            {
                                // InnerSignatures must hold at least as many countersignatures as
                                // the encoded attributes have values, in the same order.
                                throw new Exception("EncodeSignerInfoWithoutDeleted(): Can not find Countersignature by index");
                            }

                            // The recursion prunes nested countersignatures, and returns an empty
                            // array when this countersignature is itself listed for deletion.
                            Byte[] SignerInfo2 = this.EncodeSignerInfoWithoutDeleted(CounterSignature, DeleteSignatures);
                            if (SignerInfo2.Length != 0)
                            {
                                // The kept value gets its own unmanaged copy of the re-encoded
                                // bytes, which lives on ptrsToRelease.
                                Attr_newValue.cbData = (uint)SignerInfo2.Length;
                                Attr_newValue.pbData = AllocHGlobal(SignerInfo2.Length, ptrsToRelease);
                                Marshal.Copy(SignerInfo2, 0, Attr_newValue.pbData, SignerInfo2.Length);
                                Attr_newValues.Add(Attr_newValue);
                            }

                            CounterSignatureIdx++;
                        }

                        // An attribute whose values were all deleted is left out entirely.
                        // Otherwise its value array is replaced by a new one that holds only the
                        // surviving blobs.
                        if (Attr_newValues.Count != 0)
                        {
                            attribute.cValue = (uint)Attr_newValues.Count;
                            attribute.rgValue = AllocHGlobal(Attr_newValues.Count * Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)), ptrsToRelease);
                            for (int j = 0; j < Attr_newValues.Count; j++)
                            {
                                IntPtr ptrCRYPT_ATTR_BLOB = new IntPtr(((System.IntPtr)attribute.rgValue).ToInt64() + Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)) * j);
                                Marshal.StructureToPtr((object)Attr_newValues[j], ptrCRYPT_ATTR_BLOB, false);
                            }

                            newSignerInfoAttributes.Add(attribute);
                        }
                    }
                    else
                    {
                        // Every other unsigned attribute is kept as decoded, still pointing into
                        // the pObject buffer.
                        newSignerInfoAttributes.Add(attribute);
                    }
                }

                // With no attributes left, the count is zero and the array pointer is null, so the
                // encoder writes no unsigned attribute set.
                if (newSignerInfoAttributes.Count == 0)
                {
                    SignerInfo.UnauthAttrs.cAttr = 0;
                    SignerInfo.UnauthAttrs.rgAttr = IntPtr.Zero;
                }
                else
                {
                    SignerInfo.UnauthAttrs.cAttr = (uint)newSignerInfoAttributes.Count;
                    SignerInfo.UnauthAttrs.rgAttr = AllocHGlobal(newSignerInfoAttributes.Count * Marshal.SizeOf(typeof(CMS._CMS.CRYPT_ATTRIBUTE)), ptrsToRelease);
                    for (int i = 0; i < newSignerInfoAttributes.Count; i++)
                    {
                        IntPtr ptrCRYPT_ATTRIBUTE = new IntPtr(((System.IntPtr)SignerInfo.UnauthAttrs.rgAttr).ToInt64() + Marshal.SizeOf(typeof(CMS._CMS.CRYPT_ATTRIBUTE)) * i);
                        Marshal.StructureToPtr(newSignerInfoAttributes[i], ptrCRYPT_ATTRIBUTE, false);
                    }
                }

                // The edited structure is marshalled back to unmanaged memory, because
                // CryptEncodeObject reads it through a pointer.
                IntPtr pNewSignerInfo = AllocHGlobal(Marshal.SizeOf(typeof(CMS._CMS.CMSG_SIGNER_INFO)), ptrsToRelease);
                Marshal.StructureToPtr((object)SignerInfo, pNewSignerInfo, false);

                Byte[] newSignerInfo_Encoded = null;
                cbEncoded = 0;
                // This is the same two-call pattern: the size query first, then the encode into a
                // buffer of that size.
                if (!NativeMethods.CryptEncodeObject(CMS.ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pNewSignerInfo, newSignerInfo_Encoded, ref cbEncoded))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }
                newSignerInfo_Encoded = new Byte[(int)cbEncoded];
                if (!NativeMethods.CryptEncodeObject(CMS.ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pNewSignerInfo, newSignerInfo_Encoded, ref cbEncoded))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                GC.KeepAlive(ptrsToRelease);

                // The second encode may report fewer bytes than the size query did, so the result
                // is cut to the final cbEncoded.
                Byte[] newSignerInfo_Encoded2 = new Byte[(int)cbEncoded];
                Array.Copy(newSignerInfo_Encoded, newSignerInfo_Encoded2, newSignerInfo_Encoded2.Length);

                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                return newSignerInfo_Encoded2;
            }


            /// <summary>
            /// Maps a certificate's public key algorithm to the OID of an algorithm in group
            /// AlgGroupId. It first finds every provider type whose algorithm list includes the
            /// key's public key algorithm. It then returns the OID of the first algorithm in those
            /// providers that has an OID in the requested group, and caches it per key OID and
            /// group.
            /// </summary>
            public static string GetCryptAlgOID(X509Certificate2 Certificate, UInt32 AlgGroupId)
            {
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                if (Certificate == null)
                {
                    throw new System.ArgumentNullException("Certificate == null");
                }

                // For example, a key OID of 1.2.3 with group 2 gives the cache key "1.2.3#2".
                string key = String.Format("{0}#{1}", Certificate.PublicKey.Oid.Value, AlgGroupId);

                // The cache is read under the lock, but the lock is released during the provider
                // search. A result is added only if no other thread has added one for the key in
                // the meantime.
                lock (CMS.m_CryptAlgOIDsLock)
                {
                    string value = null;
                    if (CMS.m_CryptAlgOIDs.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }

                Stack<PtrToRelease> ptrsToRelease = new Stack<PtrToRelease>();

                List<HCRYPTPROV> providers = new List<HCRYPTPROV>();
                try
                {
                    for (int dwIndex = 0; ;)
                    {
                        UInt32 dwProvType = 0;
                        UInt32 dwProvTypeLen = 0;

                        // Only the type number is wanted, so the name buffer is null.
                        // ERROR_NO_MORE_ITEMS ends the enumeration, and any other failure throws.
                        if (!NativeMethods.CryptEnumProviderTypes((UInt32)dwIndex, System.IntPtr.Zero, 0, ref dwProvType, System.IntPtr.Zero, ref dwProvTypeLen))
                        {
                            int hr;
                            if ((hr = AtlMethods.AtlHresultFromLastError()) == WinError.HRESULT_FROM_WIN32(Win32Error.ERROR_NO_MORE_ITEMS))
                            {
                                break;
                            }
                            else
                                ThrowIfFailed(hr);
                        }

                        HCRYPTPROV hProv;
                        // A provider type that cannot be opened as a verify-only context is
                        // skipped.
                        if (NativeMethods.CryptAcquireContext(out hProv, null, null, dwProvType, NativeMethods.CRYPT_VERIFYCONTEXT))
                        {
                            IntPtr pList = System.IntPtr.Zero;
                            UInt32 cbList = 0;
                            // PP_ENUMALGS is queried once for the buffer size, then read with
                            // CRYPT_FIRST and stepped with CRYPT_NEXT, reusing the same buffer
                            // each time.
                            if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                            {
                                pList = AllocHGlobal((int)cbList, ptrsToRelease);
                                if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                                {
                                    do
                                    {
                                        CCryptOidInfo oidInfo = new CCryptOidInfo();
                                        int retval;
                                        // The first field of each PROV_ENUMALGS entry is the
                                        // ALG_ID, which is looked up in the public key group and
                                        // compared with the certificate's key OID.
                                        retval = oidInfo.InitializeByAlgId((uint)Marshal.ReadInt32(pList), NativeMethods.CRYPT_PUBKEY_ALG_OID_GROUP_ID);
                                        if (oidInfo.GetHandle != System.IntPtr.Zero && oidInfo.pszOID == Certificate.PublicKey.Oid.Value)
                                        {
                                            providers.Add(hProv);
                                        }

                                    } while (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, 0 /*CRYPT_NEXT*/));
                                }
                            }
                        }

                        dwIndex++;
                    }


                    // The second pass searches only the matching providers, and the first
                    // algorithm with an OID in the requested group wins.
                    foreach (HCRYPTPROV hProv in providers)
                    {
                        IntPtr pList = System.IntPtr.Zero;
                        UInt32 cbList = 0;
                        if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                        {
                            pList = AllocHGlobal((int)cbList, ptrsToRelease);
                            if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                            {
                                do
                                {
                                    CCryptOidInfo oidInfo = new CCryptOidInfo();
                                    int retval;
                                    retval = oidInfo.InitializeByAlgId((uint)Marshal.ReadInt32(pList), AlgGroupId);
                                    if (oidInfo.GetHandle != System.IntPtr.Zero)
                                    {
                                        if (CMS.TraceMethod != null)
                                            CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                                        lock (CMS.m_CryptAlgOIDsLock)
                                        {
                                            string value = null;
                                            if (!(CMS.m_CryptAlgOIDs.TryGetValue(key, out value)))
                                            {
                                                CMS.m_CryptAlgOIDs.Add(key, oidInfo.pszOID);
                                            }
                                        }
                                        return oidInfo.pszOID;
                                    }
                                } while (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, 0 /*CRYPT_NEXT*/));
                            }
                        }
                    }
                }
                finally
                {
                    // The collected provider contexts are disposed whether an OID was found or an
                    // exception was thrown.
                    if (null != providers) foreach (HCRYPTPROV hProv in providers) if (null != hProv) hProv.Dispose();
                }

                GC.KeepAlive(ptrsToRelease);
                // Reached when no provider offers an OID in the requested group for this key type.
                throw new Win32Exception(WinError.NTE_BAD_ALGID);
            }
            /// <summary>
            /// Returns a wrapper around the first provider, in provider type order, that lists an
            /// algorithm whose OID in group AlgGroupId equals AlgorithmOID. It throws NTE_BAD_ALGID
            /// when no provider does.
            /// </summary>
            public static CCryptProv GetCryptProvByAlgorithmOID(String AlgorithmOID, UInt32 AlgGroupId)
            {
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                if (String.IsNullOrEmpty(AlgorithmOID))
                {
                    throw new System.ArgumentNullException("GetCryptProvByAlgorithmOID(): String.IsNullOrEmpty( AlgorithmOID )");
                }

                Stack<PtrToRelease> ptrsToRelease = new Stack<PtrToRelease>();

                for (int dwIndex = 0; ;)
                {
                    UInt32 dwProvType = 0;
                    UInt32 dwProvTypeLen = 0;

                    // The enumeration works as in GetCryptAlgOID: it stops on ERROR_NO_MORE_ITEMS
                    // and skips provider types that cannot be acquired.
                    if (!NativeMethods.CryptEnumProviderTypes((UInt32)dwIndex, System.IntPtr.Zero, 0, ref dwProvType, System.IntPtr.Zero, ref dwProvTypeLen))
                    {
                        int hr;
                        if ((hr = AtlMethods.AtlHresultFromLastError()) == WinError.HRESULT_FROM_WIN32(Win32Error.ERROR_NO_MORE_ITEMS))
                        {
                            break;
                        }
                        else
                            ThrowIfFailed(hr);
                    }

                    HCRYPTPROV hProv;
                    if (NativeMethods.CryptAcquireContext(out hProv, null, null, dwProvType, NativeMethods.CRYPT_VERIFYCONTEXT))
                    {
                        IntPtr pList = System.IntPtr.Zero;
                        UInt32 cbList = 0;
                        if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                        {
                            pList = AllocHGlobal((int)cbList, ptrsToRelease);
                            if (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, NativeMethods.CRYPT_FIRST))
                            {
                                do
                                {
                                    CCryptOidInfo oidInfo = new CCryptOidInfo();
                                    int retval;
                                    retval = oidInfo.InitializeByAlgId((uint)Marshal.ReadInt32(pList), AlgGroupId);
                                    if (oidInfo.GetHandle != System.IntPtr.Zero && oidInfo.pszOID == AlgorithmOID)
                                    {
                                        if (CMS.TraceMethod != null)
                                            CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                                        // The matching context is handed to CCryptProv, so the
                                        // search stops here.
                                        return new CCryptProv(hProv);
                                    }
                                } while (NativeMethods.CryptGetProvParam(hProv, WinCrypt.PP_ENUMALGS, pList, ref cbList, 0 /*CRYPT_NEXT*/));
                            }
                        }
                    }

                    dwIndex++;
                }

                GC.KeepAlive(ptrsToRelease);
                throw new Win32Exception(WinError.NTE_BAD_ALGID);
            }


            /// <summary>
            /// Streams data into a CMS enveloped message for all the given certificates and writes
            /// the encoding to message. The content encryption algorithm comes from the first
            /// certificate, so the collection must not be empty.
            /// </summary>
            public void Encrypt(X509Certificate2Collection certificates, Stream data, Stream message, CMS.ProgressNotifier progressNotifier)
            {
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                Stack<PtrToRelease> ptrsToRelease = new Stack<PtrToRelease>();

                // The output stream is assigned before the message is opened, since encoded output
                // is passed to CmsgStreamOutputCallback while data is written.
                m_outStream = message;
                var cmsgStreamInfo = new _CMS.CMSG_STREAM_INFO()
                {
                    cbContent = UInt32.MaxValue,
                    pfnStreamOutput = CmsgStreamOutputCallback
                };
                IntPtr pStreamInfo = StructureToPtr(cmsgStreamInfo, ptrsToRelease);


                var encodeInfo = new _CMS.CMSG_ENVELOPED_ENCODE_INFO
                {
                    cbSize = (UInt32)Marshal.SizeOf(typeof(_CMS.CMSG_ENVELOPED_ENCODE_INFO)),
                    ContentEncryptionAlgorithm =
					{
						pszObjId = StringToHGlobalAnsi(_CMS.GetCryptAlgOID(certificates[0], 2 /*CRYPT_ENCRYPT_ALG_OID_GROUP_ID*/), ptrsToRelease)
					},
                    cRecipients = (UInt32)certificates.Count,
                    rgpRecipients = AllocHGlobal(IntPtr.Size * certificates.Count, ptrsToRelease)
                };



                int k = 0;
                // Recipients with a GOST R 34.10-2001 key are placed first and all others follow.
                // k ends equal to certificates.Count, filling every slot of rgpRecipients.
                for (int i = 0; i < certificates.Count; i++)
                {
                    if (certificates[i].PublicKey.Oid.Value == Oids.GOST_R_34_10_2001.Id)
                    {
                        // pCertInfo lies three pointer sizes into CERT_CONTEXT. The two DWORD
                        // fields are padded to pointer size on 64-bit, which gives 24 bytes there
                        // and 12 bytes on 32-bit.
                        IntPtr certContextRecipient = Marshal.ReadIntPtr(certificates[i].Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size); //.pCertInfo
                        Marshal.WriteIntPtr(encodeInfo.rgpRecipients, IntPtr.Size * k, certContextRecipient);
                        k++;
                    }
                }
                for (int i = 0; i < certificates.Count; i++)
                {
                    if (certificates[i].PublicKey.Oid.Value != Oids.GOST_R_34_10_2001.Id)
                    {
                        IntPtr certContextRecipient = Marshal.ReadIntPtr(certificates[i].Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size); //.pCertInfo
                        Marshal.WriteIntPtr(encodeInfo.rgpRecipients, IntPtr.Size * k, certContextRecipient);
                        k++;
                    }
                }
                IntPtr pEncodeInfo = StructureToPtr(encodeInfo, ptrsToRelease);


                // The recipient pointers refer to the certificates' own CERT_INFO, so the
                // certificates must stay alive while the message is encoded.
                using (HCRYPTMSG msg = NativeMethods.CryptMsgOpenToEncode(CMS.ENCODING_TYPE_DER, 0, WinCrypt.CMSG_ENVELOPED, pEncodeInfo, IntPtr.Zero, pStreamInfo))
                {
                    if (msg.IsInvalid)
                    {
                        ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    }
                    WriteToMessage(data, msg, null, null, progressNotifier);
                }

                // The callback delegate was marshalled to native code and must not be collected
                // before the last callback has run.
                GC.KeepAlive(cmsgStreamInfo.pfnStreamOutput);

                GC.KeepAlive(ptrsToRelease);

                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));
            }
            /// <summary>
            /// Verifies the signer at signerIndex with CMSG_CTRL_VERIFY_SIGNATURE_EX, passing the
            /// certificate's CERT_CONTEXT handle as the signer. On failure it throws the HRESULT of
            /// the last error.
            /// </summary>
            public void Verify(HCRYPTMSG msg, UInt32 signerIndex, X509Certificate2 certificate)
            {
                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                Stack<PtrToRelease> ptrsToRelease = new Stack<PtrToRelease>();

                CMS._CMS.CMSG_CTRL_VERIFY_SIGNATURE_EX_PARA para = new CMS._CMS.CMSG_CTRL_VERIFY_SIGNATURE_EX_PARA()
                {
                    cbSize = (UInt32)Marshal.SizeOf(typeof(CMS._CMS.CMSG_CTRL_VERIFY_SIGNATURE_EX_PARA)),
                    dwSignerIndex = signerIndex,
                    dwSignerType = WinCrypt.CMSG_VERIFY_SIGNER_CERT,
                    pvSigner = certificate.Handle
                };
                // The control call reads the parameter block through a pointer, so the block is
                // copied to unmanaged memory held on ptrsToRelease.
                IntPtr pbData = StructureToPtr(para, ptrsToRelease);

                if (!NativeMethods.CryptMsgControl(msg, 0, WinCrypt.CMSG_CTRL_VERIFY_SIGNATURE_EX, pbData))
                {
                    ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                if (CMS.TraceMethod != null)
                    CMS.TraceMethod(String.Format("[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString()));

                GC.KeepAlive(ptrsToRelease);
            }
        }
    }
}
