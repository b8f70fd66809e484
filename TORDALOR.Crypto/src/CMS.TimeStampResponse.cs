/*
 * Builds a DER-encoded CMS SignedData whose encapsulated content type is id-ct-TSTInfo, signed
 * through CryptoAPI for the given certificate. The public static entry point creates a fresh _CMS
 * for each call. The instance method adds a signing-certificate attribute and packs the
 * attributes, certificates and CRLs into native CMSG structures. It then opens an encoding
 * message, passes the content in one final update and reads the encoded result back. Every
 * unmanaged block the helpers allocate goes onto one stack shared by the call, and that stack must
 * stay reachable until the encoded bytes have been copied out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Security;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        /// <summary>
        /// Signs Content, a TSTInfo wrapped in an OCTET STRING, as id-ct-TSTInfo with the TSA's
        /// certificate and returns the encoded SignedData; the signing-certificate attribute a
        /// timestamp token needs is added to the signed attributes.
        /// </summary>
        public static byte[] SignTimeStampResponse(X509Certificate2 Certificate, byte[] Content, List<byte[]> EncCerts, List<byte[]> EncCrls, AttributeTable SignedAttr, AttributeTable UnsignedAttr)
        {
            return new _CMS().SignTimeStampResponse(Certificate, Content, EncCerts, EncCrls, SignedAttr, UnsignedAttr);
        }

        private partial class _CMS
        {
            public byte[] SignTimeStampResponse(X509Certificate2 Certificate, byte[] Content, List<byte[]> EncCerts, List<byte[]> EncCrls, AttributeTable SignedAttr, AttributeTable UnsignedAttr)
            {
                // Runs before anything is allocated or pushed onto the stack.
                VerifyCertificate(Certificate);

                // Every helper below shares this stack and pushes what it allocates onto it. The
                // native structures point into one another's blocks, so all of them must live
                // together until the message is encoded.
                Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
                // AttributeTable.Add returns a new table, so the caller's table is left unchanged,
                // and a null table starts out empty. The ESSCertID holds the SHA-1 digest of the
                // whole DER certificate: 20 bytes computed over Certificate.RawData.
                SignedAttr = (SignedAttr ?? new AttributeTable(new Asn1EncodableVector())).Add(PkcsObjectIdentifiers.IdAASigningCertificate,
                    new SigningCertificate(new EssCertID(DigestUtilities.CalculateDigest("SHA-1", Certificate.RawData))));
                uint cAuthAttr, cUnauthAttr;
                // Each count is returned separately because the native encode info takes a count
                // and an array. A null or empty table gives a count of 0 and a null array.
                byte[] rgAuthAttr = GetAttributes(SignedAttr, out cAuthAttr, PointersToRelease);
                byte[] rgUnauthAttr = GetAttributes(UnsignedAttr, out cUnauthAttr, PointersToRelease);

                CCryptProv Provider;
                CMSG_SIGNED_ENCODE_INFO SignedEncodeInfo = new CMSG_SIGNED_ENCODE_INFO();
                SignedEncodeInfo.cbSize = (uint)Marshal.SizeOf(typeof(CMSG_SIGNED_ENCODE_INFO));
                SignedEncodeInfo.cSigners = 1;
                // Provider receives the signer's provider, and the using statement below disposes
                // of it once encoding is finished.
                SignedEncodeInfo.rgSigners = GetPtrCMSG_SIGNER_ENCODE_INFO(Certificate, out Provider, PointersToRelease, cAuthAttr, rgAuthAttr, cUnauthAttr, rgUnauthAttr);
                // EncCerts and EncCrls must not be null. Empty lists give a count of 0 and
                // IntPtr.Zero, so the SignedData then carries no certificates or CRLs from this
                // call.
                SignedEncodeInfo.cCertEncoded = (uint)EncCerts.Count;
                SignedEncodeInfo.rgCertEncoded = GetBlobs(EncCerts, PointersToRelease);
                SignedEncodeInfo.cCrlEncoded = (uint)EncCrls.Count;
                SignedEncodeInfo.rgCrlEncoded = GetBlobs(EncCrls, PointersToRelease);

                // A flags value of 0 leaves out CMSG_DETACHED_FLAG, so the content is embedded.
                // The inner content OID is passed as an ANSI string whose memory is tracked on the
                // stack.
                using (Provider)
                using (HCRYPTMSG msg = NativeMethods.CryptMsgOpenToEncode(ENCODING_TYPE_DER, 0, NativeMethods.CMSG_SIGNED, StructureToPtr(SignedEncodeInfo, PointersToRelease),
                    StringToHGlobalAnsi(PkcsObjectIdentifiers.IdCTTstInfo.Id, PointersToRelease), IntPtr.Zero))
                {
                    // An empty handle means the open failed, and the last Win32 error becomes an
                    // exception before any update is attempted.
                    if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // Content of a type other than data is given DER-encoded; the octets inside its
                    // OCTET STRING, the TSTInfo, are what gets hashed.
                    if (!NativeMethods.CryptMsgUpdate(msg, Content, (uint)Content.Length, true)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // This is read only after the final update, when the signature exists. For an
                    // encoding message, CMSG_CONTENT_PARAM yields the whole encoded message.
                    byte[] SignedCms = GetMsgParam(msg, NativeMethods.CMSG_CONTENT_PARAM, 0);

                    // Keeps the stack reachable until the result has been read, and through it
                    // every block the encode info points to.
                    GC.KeepAlive(PointersToRelease);
                    return SignedCms;
                }
            }

            /// <summary>Packs the table as a CRYPT_ATTRIBUTE array, null when it holds none.</summary>
            private static byte[] GetAttributes(AttributeTable Attributes, out uint Count, Stack<PtrToRelease> PointersToRelease)
            {
                Asn1EncodableVector vector = Attributes == null ? new Asn1EncodableVector() : Attributes.ToAsn1EncodableVector();
                // Count is set before the early return, so an empty table always reports 0
                // together with a null array.
                Count = (uint)vector.Count;
                if (vector.Count == 0) return null;

                int size = Marshal.SizeOf(typeof(CRYPT_ATTRIBUTE));
                byte[] bytes = new byte[size * vector.Count];
                for (int i = 0; i < vector.Count; i++)
                    Marshal.Copy(StructureToPtr(ConvertAttribute(Org.BouncyCastle.Asn1.Cms.Attribute.GetInstance(vector[i]), PointersToRelease), PointersToRelease), bytes, size * i, size);
                return bytes;
            }

            /// <summary>Lays the items out as a CRYPT_DATA_BLOB array, IntPtr.Zero when there are none.</summary>
            private static IntPtr GetBlobs(List<byte[]> Items, Stack<PtrToRelease> PointersToRelease)
            {
                if (Items.Count == 0) return IntPtr.Zero;

                int size = Marshal.SizeOf(typeof(CRYPT_DATA_BLOB));
                // One tracked block holds Items.Count blob structures back to back; for example,
                // three certificates take three consecutive CRYPT_DATA_BLOBs.
                IntPtr ptr = AllocHGlobal(size * Items.Count, PointersToRelease);
                for (int i = 0; i < Items.Count; i++)
                    Marshal.StructureToPtr(GetBlob(Items[i], PointersToRelease), new IntPtr(ptr.ToInt64() + size * i), false);
                return ptr;
            }
        }
    }
}
