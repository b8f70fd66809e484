/*
 * Reads single BER/DER elements from a stream byte by byte, rebuilding each one's exact tag,
 * length and content bytes so callers can hand them to BouncyCastle or keep them as they are.
 * GetASN1Length decodes short, long and indefinite lengths. GetSimpleTag uses it to copy a whole
 * element, recursing through indefinite-length contents until their end-of-contents marker. The
 * typed readers (integer, IssuerAndSerialNumber, AlgorithmIdentifier) sit on top of GetSimpleTag
 * and only check the tag and shape. The partial class also holds the OID constants and small
 * helpers used by the signer code, and Sign hands off to a fresh _CMS instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        /// <summary>
        /// Its DER form, OID_Countersignature_HEX, is compared byte for byte with the identifiers
        /// of unsigned attributes in GetSignature.
        /// </summary>
        private const string OID_Countersignature = "1.2.840.113549.1.9.6";
        /// <summary>
        /// GetSignature turns a signed attribute with this OID into a MessageTimeStamp inner
        /// signature.
        /// </summary>
        private const string OID_id_aa_contentTimeStamp = "1.2.840.113549.1.9.16.2.20";
        /// <summary>
        /// GetSignature turns an unsigned attribute with this OID into a SignatureTimeStamp inner
        /// signature.
        /// </summary>
        private const string OID_id_aa_timeStampToken = "1.2.840.113549.1.9.16.2.14";
        /// <summary>
        /// Encoded once, so the countersignature test in GetSignature does not re-encode the OID
        /// for every attribute.
        /// </summary>
        private static readonly byte[] OID_Countersignature_HEX = GetBytes(OID_Countersignature);

        /// <summary>Manifest for the activation context of the cades.dll calls; empty runs them without one.</summary>
        public static string CadesManifest { get; set; }

        public static void Sign(X509Certificate2Collection certificates, Stream data, Stream message, bool detached, X509IncludeOption includeOption, ProgressNotifier progressNotifier)
        {
            // Each call gets its own _CMS, so instance state such as the output stream is not
            // shared between calls.
            new _CMS().Sign(certificates, data, message, detached, includeOption, progressNotifier);
        }

        public static bool CompareBytes(byte[] Bytes1, byte[] Bytes2)
        {
            // Two nulls count as equal, and one null against an array counts as different.
            if (Bytes1 == null || Bytes2 == null)
                return Bytes1 == Bytes2;
            // Arrays of different length never match, so the loop below can index both with the
            // same i.
            if (Bytes1.Length != Bytes2.Length)
                return false;
            // The first differing byte ends the comparison: {1,2,3} against {1,9,3} returns false
            // at i = 1.
            for (int i = 0; i < Bytes1.Length; i++)
                if (Bytes1[i] != Bytes2[i])
                    return false;
            return true;
        }

        /// <summary>DER of a dotted OID with its tag and length.</summary>
        private static byte[] GetBytes(string ObjectIdentifier)
        {
            return new DerObjectIdentifier(ObjectIdentifier).GetDerEncoded();
        }

        /// <summary>Upper-case hex, two digits per byte, in array order.</summary>
        private static string ByteArrayToString(byte[] Bytes)
        {
            return BitConverter.ToString(Bytes).Replace("-", string.Empty);
        }

        /// <summary>Status is a CADES_VERIFICATION_INFO_Status; 0 leaves the system text of hr.</summary>
        private static void ThrowCadesError(int hr, int Status)
        {
            // A nonzero Status that is not a defined value gives Enum.GetName a null, so the
            // exception then has no message text.
            throw new CadesDllException(hr, Status == 0 ? new Win32Exception(hr).Message : Enum.GetName(typeof(CADES_VERIFICATION_INFO_Status), (uint)Status));
        }

        /// <summary>Reads as many bytes as Hex names ("00 00") and tells whether they are those.</summary>
        private static bool ValidateBytes(Stream Stream, string Hex, out byte[] Bytes)
        {
            // Tokens are separated by single spaces, and each one is parsed as a two-digit hex
            // byte: "00 00" expects two zero bytes.
            string[] hex = Hex.Split(' ');
            Bytes = new byte[hex.Length];
            bool Result = true;
            for (int i = 0; i < hex.Length; i++)
            {
                int b = Stream.ReadByte();
                // When the stream ends early the method returns false, and the remaining entries
                // of Bytes stay zero.
                if (b < 0)
                    return false;
                Bytes[i] = (byte)b;
                // A mismatch does not stop the loop, so on a full stream exactly as many bytes as
                // tokens are consumed.
                Result &= Bytes[i] == Convert.ToByte(hex[i], 16);
            }
            return Result;
        }

        private static ASN1Length GetASN1Length(Stream Stream, out byte[] Bytes)
        {
            int b = Stream.ReadByte();
            if (b < 0)
                throw new Exception("GetASN1Length: End of stream reached");
            // In short form (high bit clear) the first byte is the length itself. In long form its
            // low seven bits count the length bytes that follow: 0x82 0x01 0x00 gives a three-byte
            // array.
            Bytes = new byte[(b & 0x80) == 0 ? 1 : 1 + (b & 0x7f)];
            Bytes[0] = (byte)b;
            // 0x80 alone marks an indefinite length. It is returned as -1, and the caller must
            // then read contents up to 00 00.
            if (b == 0x80)
                return new ASN1Length(-1);
            // At most seven length bytes are accepted, so the value fits in 56 bits and cannot
            // overflow the long.
            if (Bytes.Length > 8)
                throw new NotSupportedException("GetASN1Length: Length too long");
            long Value = Bytes.Length == 1 ? b : 0;
            for (int i = 1; i < Bytes.Length; i++)
            {
                if ((b = Stream.ReadByte()) < 0)
                    throw new Exception("GetASN1Length: End of stream reached");
                Bytes[i] = (byte)b;
                // Big-endian accumulation: for 0x82 0x01 0x00, Value goes 0, then 0x01, then
                // 0x0100 = 256.
                Value = (Value << 8) | (uint)b;
            }
            return new ASN1Length(Value);
        }

        private static ASN1Length GetASN1Length(byte[] Data, int Offset)
        {
            byte[] tmp;
            // The stream covers Data from Offset to the end, and the raw length bytes are thrown
            // away.
            return GetASN1Length(new MemoryStream(Data, Offset, Data.Length - Offset), out tmp);
        }

        /// <summary>
        /// Reads one whole element (tag, length, content) into Bytes and returns its tag. Tag is the
        /// tag the caller has already read, or -1 to read it here. An indefinite length is followed
        /// element by element up to its 00 00.
        /// </summary>
        private static int GetSimpleTag(Stream Stream, out byte[] Bytes, int Tag)
        {
            if (Tag == -1 && (Tag = Stream.ReadByte()) < 0)
                throw new Exception("GetSimpleTag: End of stream reached");
            MemoryStream MemoryStream = new MemoryStream();
            // The tag is written back as a single byte, so the output begins with the same byte
            // the input did.
            MemoryStream.WriteByte((byte)Tag);
            byte[] tmp;
            ASN1Length Length = GetASN1Length(Stream, out tmp);
            // The length bytes are copied as read, not re-encoded, so the output reproduces the
            // input's length form exactly.
            MemoryStream.Write(tmp, 0, tmp.Length);
            if (Length.Value == -1)
            {
                int Next;
                // Inside an indefinite length, a nonzero byte is the tag of a nested element. A
                // zero byte is the first half of the end-of-contents marker.
                while ((Next = Stream.ReadByte()) > 0)
                {
                    // Recursion handles nested elements, including nested indefinite lengths.
                    GetSimpleTag(Stream, out tmp, Next);
                    MemoryStream.Write(tmp, 0, tmp.Length);
                }
                // After the loop, a negative Next means the stream ended. Otherwise the second
                // end-of-contents byte must also be 00.
                if (Next < 0 || !ValidateBytes(Stream, "00", out tmp))
                    throw new FormatException("GetSimpleTag: Wrong indefinite length content");
                // The end-of-contents marker is stored as well, so Bytes stays a complete,
                // re-parsable element.
                MemoryStream.Write(new byte[2], 0, 2);
            }
            else
            {
                tmp = new byte[Length.Value];
                int read = 0, n;
                // Stream.Read may return fewer bytes than asked for, so it is called until the
                // content is full or the stream ends.
                while (read < tmp.Length && (n = Stream.Read(tmp, read, tmp.Length - read)) > 0)
                    read += n;
                if (read < tmp.Length)
                    throw new Exception("GetSimpleTag: not enough bytes for length");
                MemoryStream.Write(tmp, 0, tmp.Length);
            }
            Bytes = MemoryStream.ToArray();
            MemoryStream.Close();
            return Tag;
        }

        private static long GetASN1Integer(Stream Stream, out byte[] Bytes)
        {
            if (GetSimpleTag(Stream, out Bytes, -1) != 0x02)
                throw new FormatException("GetASN1Integer: Wrong integer tag");
            // BouncyCastle re-parses the full element bytes to get the integer value.
            return DerInteger.GetInstance(Asn1Object.FromByteArray(Bytes)).Value.LongValue;
        }

        private static void GetIssuerAndSerialNumber(Stream Stream, out byte[] Bytes)
        {
            // Only the SEQUENCE tag is checked. Bytes holds the whole element, unparsed, for the
            // caller.
            if (GetSimpleTag(Stream, out Bytes, -1) != 0x30)
                throw new FormatException("GetIssuerAndSerialNumber: Wrong sequence tag");
        }

        /// <summary>Parameters false requires an AlgorithmIdentifier holding the OID alone.</summary>
        private static void GetAlgorithmIdentifier(Stream Stream, out byte[] Bytes, bool Parameters)
        {
            if (GetSimpleTag(Stream, out Bytes, -1) != 0x30)
                throw new FormatException("GetAlgorithmIdentifier: Wrong sequence tag");
            // The element is re-parsed by BouncyCastle so its first member and member count can be
            // checked.
            Asn1Sequence Sequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Bytes));
            // The first member must be an OID. With Parameters false, any second member (even
            // NULL) is rejected.
            if (!(Sequence[0] is DerObjectIdentifier) || (!Parameters && Sequence.Count > 1))
                throw new FormatException("GetAlgorithmIdentifier: Wrong algorithm identifier");
        }
    }
}
