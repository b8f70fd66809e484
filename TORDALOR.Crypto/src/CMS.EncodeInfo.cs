/*
 * Builds the unmanaged CryptoAPI structures that describe a signed CMS message, and checks a
 * decoded signer against its managed model. GetPtrCMSG_SIGNED_ENCODE_INFO drives the encoding
 * path. For each signature it sorts the inner time stamps into content-time-stamp and
 * time-stamp-token lists, AssembleAttributes packs each list into a CRYPT_ATTRIBUTE array, and
 * GetCMSG_SIGNER_ENCODE_INFO lays each signer structure into one contiguous signer array;
 * GetArrayOfEncodedCertificate adds the annex certificates. Every unmanaged block comes from
 * helpers handed the same PointersToRelease stack, and the structures point into one another, so
 * no block may be released while the returned pointer is in use. VerifySignature works the other
 * way: it decodes a signer's PKCS #7 signer info and matches its issuer, serial, time stamp
 * attributes and counter signatures against the Signature object, recursing into each counter
 * signature.
 */
namespace TORDALOR.Crypto {
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Reflection;
    using TORDALOR.Crypto;

    public partial class CMS
    {
        private partial class _CMS
        {
            /// <summary>
            /// Fills one CMSG_SIGNER_ENCODE_INFO for the certificate and copies it to unmanaged
            /// memory. The provider opened for the signing key goes back through the out parameter,
            /// so the caller holds it after the call. cAuthAttr and rgAuthAttr describe a packed
            /// CRYPT_ATTRIBUTE array as built by AssembleAttributes, and so do cUnauthAttr and
            /// rgUnauthAttr.
            /// </summary>
            private IntPtr GetPtrCMSG_SIGNER_ENCODE_INFO(X509Certificate2 Certificate, out CCryptProv CCryptProv, Stack<PtrToRelease> PointersToRelease, uint cAuthAttr, byte[] rgAuthAttr, uint cUnauthAttr, byte[] rgUnauthAttr)
            {
                // TraceMethod is optional. When set, it gets an entry line marked ">" here and an
                // exit line marked "<" before the return, so an exception leaves only the entry
                // line. The same pattern opens and closes every method below.
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                // A certificate is required because its handle and key are read below. The stack
                // is required because every allocation is made through it.
                if (Certificate == null || PointersToRelease == null) throw new ArgumentNullException("GetPtrCMSG_SIGNER_ENCODE_INFO(): Certificate == null || PointersToRelease == null");
                // Each count and its array must agree. A zero count must come with a null array,
                // and a positive count needs a non-empty array. For example, cAuthAttr = 2 with
                // rgAuthAttr = null is rejected, and so is cAuthAttr = 0 with a 48-byte array.
                if (cAuthAttr == 0 && rgAuthAttr != null) throw new ArgumentException("GetPtrCMSG_SIGNER_ENCODE_INFO(): cAuthAttr == 0 && rgAuthAttr != null");
                if (cAuthAttr > 0) if (rgAuthAttr == null || rgAuthAttr.Length == 0) throw new ArgumentException("GetPtrCMSG_SIGNER_ENCODE_INFO(): cAuthAttr > 0 && (rgAuthAttr == null || rgAuthAttr.Length <= 0)");
                if (cUnauthAttr == 0 && rgUnauthAttr != null) throw new ArgumentException("GetPtrCMSG_SIGNER_ENCODE_INFO(): cUnauthAttr == 0 && rgUnauthAttr != null");
                if (cUnauthAttr > 0) if (rgUnauthAttr == null || rgUnauthAttr.Length == 0) throw new ArgumentException("GetPtrCMSG_SIGNER_ENCODE_INFO(): cUnauthAttr > 0 && (rgUnauthAttr == null || rgUnauthAttr.Length <= 0)");

                CMSG_SIGNER_ENCODE_INFO CMSG_SIGNER_ENCODE_INFO = new CMSG_SIGNER_ENCODE_INFO();
                // cbSize is the marshaled size of the managed struct, which is the layout handed
                // to the native side.
                CMSG_SIGNER_ENCODE_INFO.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO));
                // Certificate.Handle is a CERT_CONTEXT pointer, and pCertInfo is its fourth field.
                // It is preceded by a DWORD, a byte pointer and a DWORD, each occupying one
                // pointer-sized slot. So the offset is 3 * IntPtr.Size: 12 on a 32-bit process and
                // 24 on a 64-bit one.
                CMSG_SIGNER_ENCODE_INFO.pCertInfo = Marshal.ReadIntPtr(Certificate.Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size);
                CCryptProv = new CCryptProv();
                // The key spec is written straight into the structure by Initialize. A failing
                // result is turned into an exception before the provider handle is copied.
                ThrowIfFailed(CCryptProv.Initialize(Certificate, 0, out CMSG_SIGNER_ENCODE_INFO.dwKeySpec));
                CMSG_SIGNER_ENCODE_INFO.hCryptProv = CCryptProv.GetHandle;
                CMSG_SIGNER_ENCODE_INFO.pvHashAuxInfo = IntPtr.Zero;
                // When a preprocess hook is set, the counter is raised by one before the hook
                // runs. The hook therefore has to return the array with exactly one attribute
                // added, or the count no longer matches the entries.
                if (SignedAttibutesPreprocess != null)
                {
                    cAuthAttr++;
                    rgAuthAttr = SignedAttibutesPreprocess(rgAuthAttr);
                }
                // AddSigningTime changes rgAuthAttr in place, and the count is raised to match.
                // The count written below is therefore always one more than the incoming
                // attributes, or two more with the hook. For example, two content time stamps give
                // cAuthAttr = 3.
                AddSigningTime(ref rgAuthAttr, PointersToRelease);
                cAuthAttr++;
                CMSG_SIGNER_ENCODE_INFO.cAuthAttr = cAuthAttr;
                if (rgAuthAttr == null) CMSG_SIGNER_ENCODE_INFO.rgAuthAttr = IntPtr.Zero;
                else
                {
                    // The packed attribute array is copied into its own unmanaged block. The
                    // CRYPT_ATTRIBUTE entries inside it still point to the value blobs allocated
                    // by AssembleAttributes, so those blocks must stay alive as well.
                    CMSG_SIGNER_ENCODE_INFO.rgAuthAttr = AllocHGlobal(rgAuthAttr.Length, PointersToRelease);
                    Marshal.Copy(rgAuthAttr, 0, CMSG_SIGNER_ENCODE_INFO.rgAuthAttr, rgAuthAttr.Length);
                }
                CMSG_SIGNER_ENCODE_INFO.cUnauthAttr = cUnauthAttr;
                // A null unsigned array, which the checks above only allow with a zero count,
                // becomes a null pointer.
                if (rgUnauthAttr == null) CMSG_SIGNER_ENCODE_INFO.rgUnauthAttr = IntPtr.Zero;
                else
                {
                    CMSG_SIGNER_ENCODE_INFO.rgUnauthAttr = AllocHGlobal(rgUnauthAttr.Length, PointersToRelease);
                    Marshal.Copy(rgUnauthAttr, 0, CMSG_SIGNER_ENCODE_INFO.rgUnauthAttr, rgUnauthAttr.Length);
                }
                // The signer-id choice is left at zero, so the only signer identity set here is
                // pCertInfo from the certificate context.
                CMSG_SIGNER_ENCODE_INFO.SignerId.dwIdChoice = 0;
                // The hash algorithm OID is looked up from the certificate in the hash-algorithm
                // group and stored as an unmanaged ANSI string.
                CMSG_SIGNER_ENCODE_INFO.HashAlgorithm.pszObjId = StringToHGlobalAnsi(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID), PointersToRelease);

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                // The whole structure is marshaled into unmanaged memory and its address returned.
                // Its pointer fields refer to the blocks allocated above.
                return StructureToPtr(CMSG_SIGNER_ENCODE_INFO, PointersToRelease);
            }
            /// <summary>
            /// Returns the same signer structure as raw bytes, so GetPtrCMSG_SIGNED_ENCODE_INFO can
            /// copy it into slot i of a contiguous signer array. Pointer fields inside the bytes
            /// still refer to unmanaged blocks held on PointersToRelease.
            /// </summary>
            private byte[] GetCMSG_SIGNER_ENCODE_INFO(X509Certificate2 Certificate, out CCryptProv CCryptProv, Stack<PtrToRelease> PointersToRelease, uint cAuthAttr, byte[] rgAuthAttr, uint cUnauthAttr, byte[] rgUnauthAttr)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                // The buffer size equals the marshaled struct size, so exactly one structure is
                // copied out of the pointer returned below.
                byte[] bytes = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO))];
                Marshal.Copy(GetPtrCMSG_SIGNER_ENCODE_INFO(Certificate, out CCryptProv, PointersToRelease, cAuthAttr, rgAuthAttr, cUnauthAttr, rgUnauthAttr), bytes, 0, bytes.Length);

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                return bytes;
            }
            /// <summary>
            /// Packs one CRYPT_ATTRIBUTE per list entry, all sharing the given OID, into a single
            /// byte array laid out as the native array. Entry i starts at offset i *
            /// sizeof(CRYPT_ATTRIBUTE). With a struct size S and three entries, the result is 3S
            /// bytes and the third entry starts at 2S.
            /// </summary>
            private byte[] AssembleAttributes(List<byte[]> Attributes, string OID, Stack<PtrToRelease> PointersToRelease)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                if (Attributes == null || PointersToRelease == null) throw new ArgumentNullException("AssembleAttributes(): Attributes == null || PointersToRelease == null");
                // An empty list yields null rather than an empty array. That matches the rule in
                // GetPtrCMSG_SIGNER_ENCODE_INFO that a zero count must come with a null array.
                if (Attributes.Count == 0) return null;

                // The attribute and blob structs are reused across iterations. Each branch below
                // sets both cValue and rgValue, and each struct is marshaled before the next pass,
                // so no value carries over from one entry to the next.
                CRYPT_ATTRIBUTE cryptAttribute = new CRYPT_ATTRIBUTE();
                cryptAttribute.pszObjId = OID;
                CRYPT_DATA_BLOB cryptDataBlob = new CRYPT_DATA_BLOB();
                byte[] bytes = new byte[Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)) * Attributes.Count];

                byte[] attribute;
                for (int i = 0; i < Attributes.Count; i++)
                {
                    attribute = Attributes[i];
                    // An empty entry becomes an attribute with no values. It keeps its place in
                    // the attribute order, which VerifySignature relies on when it reads
                    // attributes back by position.
                    if (attribute.Length == 0)
                    {
                        cryptAttribute.cValue = 0;
                        cryptAttribute.rgValue = IntPtr.Zero;
                    }
                    else
                    {
                        cryptDataBlob.cbData = (uint)attribute.Length;
                        // The entry bytes are copied into unmanaged memory, and a blob describing
                        // them is marshaled separately. rgValue then points to a one-element blob
                        // array, matching cValue = 1.
                        cryptDataBlob.pbData = AllocHGlobal(attribute.Length, PointersToRelease);
                        Marshal.Copy(attribute, 0, cryptDataBlob.pbData, attribute.Length);
                        cryptAttribute.cValue = 1;
                        cryptAttribute.rgValue = StructureToPtr(cryptDataBlob, PointersToRelease);
                    }
                    // The attribute is marshaled to unmanaged memory and its bytes copied back
                    // into slot i of the managed buffer. Its embedded pointers stay valid only
                    // while the blocks on PointersToRelease exist.
                    Marshal.Copy(StructureToPtr(cryptAttribute, PointersToRelease), bytes, Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)) * i, Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)));
                }

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                return bytes;
            }
            /// <summary>
            /// Builds a packed CRYPT_DATA_BLOB array in which each blob points to an unmanaged copy
            /// of one certificate's DER encoding, in collection order. An empty collection gives a
            /// zero-length array.
            /// </summary>
            private byte[] GetArrayOfEncodedCertificate(X509Certificate2Collection Certificates, Stack<PtrToRelease> PointersToRelease)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                if (Certificates == null || PointersToRelease == null) throw new ArgumentNullException("GetArrayOfEncodedCertificate(): Certificates == null || PointersToRelease == null");
                byte[] bytes = new byte[Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)) * Certificates.Count];
                CRYPT_DATA_BLOB cryptDataBlob;
                byte[] encodedCertificate;
                for (int i = 0; i < Certificates.Count; i++)
                {
                    cryptDataBlob = new CRYPT_DATA_BLOB();
                    // X509ContentType.Cert exports only the certificate itself, as DER, without
                    // any private key.
                    encodedCertificate = Certificates[i].Export(X509ContentType.Cert);
                    cryptDataBlob.cbData = (uint)encodedCertificate.Length;
                    cryptDataBlob.pbData = AllocHGlobal(encodedCertificate.Length, PointersToRelease);
                    Marshal.Copy(encodedCertificate, 0, cryptDataBlob.pbData, encodedCertificate.Length);
                    // The blob is marshaled and its bytes placed at offset i *
                    // sizeof(CRYPT_DATA_BLOB), so the managed array mirrors the native blob array.
                    Marshal.Copy(StructureToPtr(cryptDataBlob, PointersToRelease), bytes, Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)) * i, Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)));
                }

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                return bytes;
            }
            /// <summary>
            /// Builds the CMSG_SIGNED_ENCODE_INFO for a message with one signer per Signature plus
            /// the annex certificates. The out array holds one provider per signer, in the same
            /// order as Signatures. Both lists are required, but either may be empty.
            /// </summary>
            private IntPtr GetPtrCMSG_SIGNED_ENCODE_INFO(List<Signature> Signatures, X509Certificate2Collection AnnexCertificates, out CCryptProv[] CCryptProv, Stack<PtrToRelease> PointersToRelease)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                if (Signatures == null || AnnexCertificates == null || PointersToRelease == null) throw new ArgumentNullException("GetPtrCMSG_SIGNED_ENCODE_INFO(): Signatures == null || AnnexCertificates == null || PointersToRelease == null");

                // Entry i is filled by the signer call for Signatures[i], so provider i always
                // belongs to signer i.
                CCryptProv = new CCryptProv[Signatures.Count];

                byte[] bytes;
                IntPtr startPtr;
                CMSG_SIGNED_ENCODE_INFO CMSG_SIGNED_ENCODE_INFO = new CMSG_SIGNED_ENCODE_INFO();
                CMSG_SIGNED_ENCODE_INFO.cbSize = (uint)Marshal.SizeOf(typeof(CMSG_SIGNED_ENCODE_INFO));
                uint cSigners = (uint)Signatures.Count;
                CMSG_SIGNED_ENCODE_INFO.cSigners = cSigners;
                if (cSigners > 0)
                {
                    // One unmanaged block holds all signer structures back to back. It is filled
                    // slot by slot in the loop below.
                    CMSG_SIGNED_ENCODE_INFO.rgSigners = AllocHGlobal(
                        Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO)) *
                        Signatures.Count, PointersToRelease
                    );
                    for (int i = 0; i < Signatures.Count; i++)
                    {
                        Signature signature = Signatures[i];

                        List<byte[]> MessageTimeStamp_attributes = new List<byte[]>();
                        List<byte[]> SignatureTimeStamp_attributes = new List<byte[]>();

                        // Every inner signature must be a TimeStamp whose Parent is this
                        // signature; anything else stops the encoding.
                        foreach (Signature innerSignature in signature.InnerSignatures)
                        {
                            TimeStamp timeStamp = innerSignature as TimeStamp;
                            if (timeStamp == null || timeStamp.Parent != signature) throw new Exception("GetPtrCMSG_SIGNED_ENCODE_INFO(): timeStamp == null || timeStamp.Parent != signature");

                            // Kind is tested as flags, and both the TimeStamp bit and the specific
                            // bit must be set. The message time stamp test comes first, so a kind
                            // that carries both specific bits is treated as a message time stamp.
                            if (((Signature.SignatureKind)timeStamp.Kind & (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.MessageTimeStamp)) == (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.MessageTimeStamp))
                            {
                                // A time stamp without encoded bytes is still listed as an empty
                                // entry. AssembleAttributes then writes it as an attribute with no
                                // values, which reserves its position.
                                MessageTimeStamp_attributes.Add(timeStamp.EncodedTimeStamp == null ? new byte[0] : timeStamp.EncodedTimeStamp);
                            }
                            else if (((Signature.SignatureKind)timeStamp.Kind & (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.SignatureTimeStamp)) == (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.SignatureTimeStamp))
                            {
                                SignatureTimeStamp_attributes.Add(timeStamp.EncodedTimeStamp == null ? new byte[0] : timeStamp.EncodedTimeStamp);
                            }
                            else if (((Signature.SignatureKind)timeStamp.Kind & (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.CounterSignature)) != (Signature.SignatureKind.TimeStamp | Signature.SignatureKind.CounterSignature))
                            {
                                throw new Exception("GetPtrCMSG_SIGNED_ENCODE_INFO(): wrong timeStamp.Kind");
                            }
                        }

                        // Message time stamps become signed content-time-stamp attributes and
                        // signature time stamps become unsigned time-stamp-token attributes. A
                        // list with no entries gives count 0 and a null array, which passes the
                        // signer method's checks.
                        bytes = GetCMSG_SIGNER_ENCODE_INFO(signature.Certificate, out CCryptProv[i], PointersToRelease,
                            (uint)MessageTimeStamp_attributes.Count, AssembleAttributes(MessageTimeStamp_attributes, OID_id_aa_contentTimeStamp, PointersToRelease),
                            (uint)SignatureTimeStamp_attributes.Count, AssembleAttributes(SignatureTimeStamp_attributes, OID_id_aa_timeStampToken, PointersToRelease)
                        );
                        // The slot address is the array base plus i structure sizes. With
                        // structure size S, signer 2 starts at rgSigners + 2S.
                        startPtr = new IntPtr(
                            ((IntPtr)CMSG_SIGNED_ENCODE_INFO.rgSigners).ToInt64() +
                            Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO)) * i
                        );
                        Marshal.Copy(bytes, 0, startPtr, bytes.Length);
                    }
                }

                // The counter variable is reused here for the number of annex certificates.
                cSigners = (uint)AnnexCertificates.Count;
                CMSG_SIGNED_ENCODE_INFO.cCertEncoded = cSigners;
                if (cSigners > 0)
                {
                    // The packed blob array is copied into its own unmanaged block. Each blob in
                    // it still points to the certificate bytes allocated by
                    // GetArrayOfEncodedCertificate.
                    bytes = GetArrayOfEncodedCertificate(AnnexCertificates, PointersToRelease);
                    CMSG_SIGNED_ENCODE_INFO.rgCertEncoded = AllocHGlobal(bytes.Length, PointersToRelease);
                    Marshal.Copy(bytes, 0, CMSG_SIGNED_ENCODE_INFO.rgCertEncoded, bytes.Length);
                }

                if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                return StructureToPtr(CMSG_SIGNED_ENCODE_INFO, PointersToRelease);
            }
            /// <summary>
            /// Checks that a signature's DER signer info agrees with its managed model: issuer,
            /// serial number, content time stamps, time-stamp tokens and counter signatures, in
            /// order. Each counter signature is then checked the same way. Any mismatch throws;
            /// when it returns, the out values describe the signature's time stamps and counter
            /// signatures. SignatureKind chooses which placeholder states are accepted for
            /// attributes with no values.
            /// </summary>
            private void VerifySignature(Signature Signature, Signature.SignatureKind SignatureKind, out CMSG_SIGNER_INFO CMSG_SIGNER_INFO, out List<TimeStamp> MessageTimeStamps, out List<TimeStamp> SignatureTimeStamps, out List<Signature> CounterSignatures, out bool BlankMessageTimeStamps)
            {
                if (TraceMethod != null) TraceMethod(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                if (Signature == null) throw new ArgumentNullException("VerifySignature(): Signature == null");
                // The signature itself must not carry the TimeStamp bit; time stamps are checked
                // only as children of the signature that holds them.
                if (((Signature.SignatureKind)Signature.Kind & Signature.SignatureKind.TimeStamp) == Signature.SignatureKind.TimeStamp) throw new ArgumentException("VerifySignature(): Signature.Kind = SignatureKind.TimeStamp");

                switch (SignatureKind)
                {

                    case Signature.SignatureKind.MessageTimeStamp:
                    case Signature.SignatureKind.SignatureTimeStamp:

                        // This stack is local, so the decoded buffer allocated through it belongs
                        // to this call only.
                        Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
                        byte[] bytes;
                        uint count;
                        IntPtr ptr, startPtr;

                        IntPtr decodedPtr = IntPtr.Zero;
                        // Decoding uses two calls. The first passes a null buffer so
                        // CryptDecodeObject writes the required size into count; the buffer is
                        // then allocated and the second call fills it. A failure in either call is
                        // turned into an exception from the last Win32 error.
                        count = 0;
                        if (!NativeMethods.CryptDecodeObject(ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length, 0, decodedPtr, ref count))
                            ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                        decodedPtr = AllocHGlobal((int)count, PointersToRelease);
                        if (!NativeMethods.CryptDecodeObject(ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, Signature.CMSG_SIGNER_INFO, (uint)Signature.CMSG_SIGNER_INFO.Length, 0, decodedPtr, ref count))
                            ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                        // Only the top-level structure is copied into managed memory. Its blobs
                        // and attribute arrays still point into the decoded buffer, so every read
                        // below depends on that buffer.
                        CMSG_SIGNER_INFO = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(decodedPtr, typeof(CMSG_SIGNER_INFO));

                        bytes = new byte[CMSG_SIGNER_INFO.Issuer.cbData];
                        Marshal.Copy(CMSG_SIGNER_INFO.Issuer.pbData, bytes, 0, bytes.Length);
                        // The issuer is compared by its distinguished-name string. Any difference
                        // in how the name renders counts as a mismatch.
                        if (new X500DistinguishedName(bytes).Name != Signature.IssuerSerial.IssuerName)
                        {
                            throw new Exception("VerifySignature(): CMSG_SIGNER_INFO.Issuer != Signature.IssuerSerial.IssuerName");
                        }

                        bytes = new byte[CMSG_SIGNER_INFO.SerialNumber.cbData];
                        Marshal.Copy(CMSG_SIGNER_INFO.SerialNumber.pbData, bytes, 0, bytes.Length);
                        string serialNumber = "";
                        // The serial bytes are read last to first and each written as two
                        // uppercase hex digits. For example, bytes 0x34, 0x12 give "1234". An
                        // empty serial gives an empty string.
                        for (int i = bytes.Length - 1; i >= 0; i--) serialNumber += bytes[i].ToString("X2");
                        if (serialNumber != Signature.IssuerSerial.SerialNumber)
                        {
                            throw new Exception("VerifySignature(): CMSG_SIGNER_INFO.SerialNumber != Signature.IssuerSerial.SerialNumber");
                        }

                        // Every CAdES time stamp of the signature must already carry signer info;
                        // a blank one is rejected before any attribute is read.
                        List<TimeStamp> CadesTimeStamps = Signature.GetCadesTimeStamps();

                        MessageTimeStamps = Signature.GetMessageTimeStamps();
                        SignatureTimeStamps = Signature.GetSignatureTimeStamps();
                        CounterSignatures = Signature.GetCounterSignatures();
                        foreach (TimeStamp CadesTimeStamp in CadesTimeStamps)
                        {
                            if (CadesTimeStamp.CMSG_SIGNER_INFO == null)
                                throw new Exception("VerifySignature(): Signature has blank CadesTimeStamp");
                        }

                        uint m;
                        int index;
                        CRYPT_ATTRIBUTE attribute;
                        TimeStamp timeStamp;

                        index = 0;
                        // Signed attributes are walked in order. Each content-time-stamp attribute
                        // is matched with the next message time stamp by position, and other
                        // attributes are skipped. More such attributes than list entries makes the
                        // list indexer throw.
                        for (m = 0; m < CMSG_SIGNER_INFO.AuthAttrs.cAttr; m++)
                        {
                            ptr = new IntPtr(((IntPtr)CMSG_SIGNER_INFO.AuthAttrs.rgAttr).ToInt64() + Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)) * m);
                            attribute = (CRYPT_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(CRYPT_ATTRIBUTE));

                            if (attribute.pszObjId == OID_id_aa_contentTimeStamp)
                            {

                                timeStamp = MessageTimeStamps[index];
                                // The time stamp's own Index must equal its position, so the list
                                // and the attribute order agree.
                                if (timeStamp.Index != index) throw new Exception("VerifySignature(): timeStamp.Index != index");

                                // An attribute with no values is a placeholder. When checking
                                // message time stamps it must match a time stamp with encoded
                                // bytes but no signer info; when checking signature time stamps,
                                // the time stamp must have both.
                                if (attribute.cValue == 0)
                                {
                                    if (SignatureKind == Signature.SignatureKind.MessageTimeStamp)
                                    {
                                        if (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp == null)
                                            throw new Exception("VerifySignature(): SignatureKind == Signature.SignatureKind.MessageTimeStamp && MessageTimeStamp_attribute.cValue == 0 && (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp == null)");
                                    }
                                    else if (SignatureKind == Signature.SignatureKind.SignatureTimeStamp)
                                    {
                                        if (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)
                                            throw new Exception("VerifySignature(): SignatureKind == Signature.SignatureKind.SignatureTimeStamp && SignatureTimeStamp_attribute.cValue == 0 && (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)");
                                    }
                                }
                                else if (attribute.cValue == 1)
                                {
                                    if (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)
                                        throw new Exception("VerifySignature(): MessageTimeStamp_attribute.cValue == 1 && (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)");
                                    // With one value, the blob bytes from the decoded buffer must
                                    // equal the stored encoded time stamp exactly.
                                    CRYPT_DATA_BLOB cryptDataBlob = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(attribute.rgValue, typeof(CRYPT_DATA_BLOB));
                                    bytes = new byte[cryptDataBlob.cbData];
                                    Marshal.Copy(cryptDataBlob.pbData, bytes, 0, bytes.Length);
                                    if (!CompareBytes(bytes, timeStamp.EncodedTimeStamp))
                                        throw new Exception("VerifySignature(): MessageTimeStamp_attribute.cValue == 1 && (CompareBytes( MessageTimeStamp_attribute.rgValue, timeStamp.EncodedTimeStamp ) == false)");
                                }
                                else
                                {
                                    throw new Exception("VerifySignature(): MessageTimeStamp_attribute.cValue > 1 ");
                                }

                                index++;
                            }
                        }
                        // Fewer content-time-stamp attributes than message time stamps is also a
                        // mismatch, so the counts must be equal in both directions.
                        if (index != MessageTimeStamps.Count)
                            throw new Exception("VerifySignature(): MessageTimeStamp_attributes count != messageTimeStamps.Count");

                        index = 0;
                        // The unsigned attributes are checked the same way for time-stamp tokens
                        // against the signature time stamps, again by position.
                        for (m = 0; m < CMSG_SIGNER_INFO.UnauthAttrs.cAttr; m++)
                        {
                            ptr = new IntPtr(((IntPtr)CMSG_SIGNER_INFO.UnauthAttrs.rgAttr).ToInt64() + Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)) * m);
                            attribute = (CRYPT_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(CRYPT_ATTRIBUTE));

                            if (attribute.pszObjId == OID_id_aa_timeStampToken)
                            {

                                timeStamp = SignatureTimeStamps[index];
                                if (timeStamp.Index != index) throw new Exception("VerifySignature(): timeStamp.Index != index");

                                // The placeholder rules differ from the signed case. When checking
                                // message time stamps, the time stamp must have neither signer
                                // info nor encoded bytes; when checking signature time stamps, it
                                // must have encoded bytes but no signer info.
                                if (attribute.cValue == 0)
                                {
                                    if (SignatureKind == Signature.SignatureKind.MessageTimeStamp)
                                    {
                                        if (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp != null)
                                            throw new Exception("VerifySignature(): SignatureKind == Signature.SignatureKind.MessageTimeStamp && SignatureTimeStamp_attribute.cValue == 0 && (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp != null)");
                                    }
                                    else if (SignatureKind == Signature.SignatureKind.SignatureTimeStamp)
                                    {
                                        if (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp == null)
                                            throw new Exception("VerifySignature(): SignatureKind == Signature.SignatureKind.SignatureTimeStamp && SignatureTimeStamp_attribute.cValue == 0 && (timeStamp.CMSG_SIGNER_INFO != null || timeStamp.EncodedTimeStamp == null)");
                                    }
                                }
                                else if (attribute.cValue == 1)
                                {
                                    if (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)
                                        throw new Exception("VerifySignature(): SignatureTimeStamp_attribute.cValue == 1 && (timeStamp.CMSG_SIGNER_INFO == null || timeStamp.EncodedTimeStamp == null)");
                                    CRYPT_DATA_BLOB cryptDataBlob = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(attribute.rgValue, typeof(CRYPT_DATA_BLOB));
                                    bytes = new byte[cryptDataBlob.cbData];
                                    Marshal.Copy(cryptDataBlob.pbData, bytes, 0, bytes.Length);
                                    if (!CompareBytes(bytes, timeStamp.EncodedTimeStamp))
                                        throw new Exception("VerifySignature(): SignatureTimeStamp_attribute.cValue == 1 && (CompareBytes( MessageTimeStamp_attribute.rgValue, timeStamp.EncodedTimeStamp ) == false)");
                                }
                                else
                                {
                                    throw new Exception("VerifySignature(): SignatureTimeStamp_attribute.cValue > 1 ");
                                }

                                index++;
                            }
                        }
                        if (index != SignatureTimeStamps.Count)
                            throw new Exception("VerifySignature(): SignatureTimeStamp_attributes count != signatureTimeStamps.Count");

                        index = 0;
                        // A second pass over the unsigned attributes collects counter signatures.
                        // One attribute may hold several values, and all values across all such
                        // attributes are numbered in a single running sequence.
                        for (m = 0; m < CMSG_SIGNER_INFO.UnauthAttrs.cAttr; m++)
                        {
                            ptr = new IntPtr(((IntPtr)CMSG_SIGNER_INFO.UnauthAttrs.rgAttr).ToInt64() + Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE)) * m);
                            attribute = (CRYPT_ATTRIBUTE)Marshal.PtrToStructure(ptr, typeof(CRYPT_ATTRIBUTE));

                            if (attribute.pszObjId == OID_Countersignature)
                            {
                                for (int k = 0; k < (int)attribute.cValue; k++)
                                {
                                    Signature timeStampCounterSignature;

                                    timeStampCounterSignature = CounterSignatures[index];
                                    if (timeStampCounterSignature.Index != index) throw new Exception("VerifySignature(): signature.Index != index");

                                    // Value k is the k-th blob in the attribute's value array, at
                                    // rgValue + k * sizeof(CRYPT_DATA_BLOB).
                                    startPtr = new IntPtr(((IntPtr)attribute.rgValue).ToInt64() + Marshal.SizeOf(typeof(CRYPT_DATA_BLOB)) * k);
                                    CRYPT_DATA_BLOB cryptDataBlob = (CRYPT_DATA_BLOB)Marshal.PtrToStructure(startPtr, typeof(CRYPT_DATA_BLOB));
                                    bytes = new byte[cryptDataBlob.cbData];
                                    Marshal.Copy(cryptDataBlob.pbData, bytes, 0, bytes.Length);
                                    // The blob bytes must equal the counter signature's stored
                                    // signer info bytes.
                                    if (!CompareBytes(bytes, timeStampCounterSignature.CMSG_SIGNER_INFO))
                                        throw new Exception("VerifySignature(): CompareBytes( CounterSignature_attribute.rgValue, timeStamp.EncodedTimeStamp ) == false");

                                    index++;
                                }
                            }
                        }
                        if (index != CounterSignatures.Count)
                            throw new Exception("VerifySignature(): CounterSignatures_attributes count != counterSignatures.Count");

                        // The flag is set if any message time stamp lacks signer info.
                        BlankMessageTimeStamps = false;
                        for (int i = 0; i < MessageTimeStamps.Count; i++)
                        {
                            if (MessageTimeStamps[i].CMSG_SIGNER_INFO == null)
                            {
                                BlankMessageTimeStamps = true;
                                break;
                            }
                        }
                        // When a message time stamp is blank, no signature time stamp may carry
                        // signer info and no counter signature may exist.
                        if (BlankMessageTimeStamps)
                        {
                            for (int i = 0; i < SignatureTimeStamps.Count; i++)
                            {
                                if (SignatureTimeStamps[i].CMSG_SIGNER_INFO != null)
                                    throw new Exception("VerifySignature(): signature with blank MessageTimeStamp has not blank SignatureTimeStamp");
                            }
                            if (CounterSignatures.Count != 0)
                                throw new Exception("VerifySignature(): signature with blank MessageTimeStamp has CounterSignature");
                        }

                        // Each counter signature is verified recursively with the same
                        // SignatureKind. Its out results are discarded, so only its exceptions
                        // matter here.
                        foreach (Signature CounterSignature in CounterSignatures)
                        {
                            VerifySignature(CounterSignature, SignatureKind, out CMSG_SIGNER_INFO CMSG_SIGNER_INFO_, out List<TimeStamp> MessageTimeStamps_, out List<TimeStamp> SignatureTimeStamps_, out List<Signature> CounterSignatures_, out bool BlankMessageTimeStamps_);
                        }

                        // Keeps the local stack reachable until this point, after the last read of
                        // the decoded buffer and the nested verifications.
                        GC.KeepAlive(PointersToRelease);

                        if (TraceMethod != null) TraceMethod(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

                        break;

                    // Any other kind is rejected, so the out parameters are assigned only on the
                    // two accepted paths.
                    default:

                        throw new ArgumentException("VerifySignature(): SignatureKind is not SignatureKind.MessageTimeStamp nor SignatureKind.SignatureTimeStamp");
                }
            }
        }
    }
}
