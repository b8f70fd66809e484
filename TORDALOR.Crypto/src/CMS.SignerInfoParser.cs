/*
 * Parses BER/DER-encoded CMS SignerInfo structures into raw byte pieces and pulls countersignature
 * SignerInfos out of an unsigned attribute. Each element keeps its original header bytes, so it
 * can be written back byte for byte. SignerInfo reads a sequence header, the version, and the
 * fixed fields through GetOther, then an optional [1] Attributes block. Attributes reads a run of
 * Attribute sequences, and each Attribute reads one OID and its value set. Every GetLength mirrors
 * its GetBytes and tells callers how many bytes a parsed element used. The file also holds a
 * lock-guarded wrapper over the Windows activation-context calls and a holder for BouncyCastle
 * time-stamp tokens with their validation result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        /// <summary>
        /// ASN.1 length octets for a given value, where -1 stands for the indefinite form. Bytes is
        /// private and only this constructor fills it, so a default-initialised instance throws
        /// from GetBytes and GetLength.
        /// </summary>
        private struct ASN1Length
        {
            public long Value;
            private byte[] Bytes;

            public ASN1Length(long Value)
            {
                // Values below -1 have no encoding. -1 maps to the single byte 0x80 that opens an
                // indefinite-length element.
                if (Value < -1)
                    throw new ArgumentException("Value < -1");
                this.Value = Value;
                if (Value == -1)
                {
                    Bytes = new byte[] { 0x80 };
                    return;
                }
                else if (Value < 0x80)
                {
                    // Values 0 to 127 fit the short form: one byte holding the value itself.
                    Bytes = new byte[] { (byte)Value };
                    return;
                }
                int begin = 0;
                Bytes = null;
                // Scans the eight bytes of the long from most significant down. The first non-zero
                // byte, at position i, fixes the size as i+1 value bytes plus one prefix byte
                // 0x80|(i+1), and every byte from there on is copied. For 300 (0x012C) the first
                // non-zero byte is at i=1, which gives 82 01 2C.
                for (int i = 7; i >= 0; i--)
                {
                    byte tmp = (byte)((Value >> (i << 3)) & 0xff);
                    if (begin == 0 && tmp != 0)
                    {
                        begin = i + 2;
                        Bytes = new byte[begin];
                        Bytes[0] = (byte)(0x80 | (i + 1));
                    }
                    // Bytes[begin-1-i] puts byte i in its big-endian place. With begin=3, i=1
                    // lands at index 1 and i=0 at index 2.
                    if (begin > 0)
                        Bytes[begin - 1 - i] = tmp;
                }
            }

            public byte[] GetBytes()
            {
                if (Bytes == null || Bytes.Length < 1)
                    throw new Exception("Bytes == null || Bytes.Length < 1");
                return Bytes;
            }

            public int GetLength()
            {
                if (Bytes == null || Bytes.Length < 1)
                    throw new Exception("Bytes == null || Bytes.Length < 1");
                return Bytes.Length;
            }
        }

        /// <summary>
        /// One attribute held as three encoded pieces: Sequence is the 0x30 tag plus its length
        /// octets, ObjectIdentifier is the OID element as read, and Set is the whole 0x31 element
        /// with header and content. Concatenating them, plus 00 00 when IndefiniteSequenceLength is
        /// set, rebuilds the attribute.
        /// </summary>
        private class Attribute
        {
            public byte[] Sequence;
            public bool IndefiniteSequenceLength;
            public byte[] ObjectIdentifier;
            public byte[] Set;

            /// <summary>
            /// Tag -1 means the sequence tag is still in the stream, so it is read and checked
            /// here. Any other value means the caller already consumed the tag byte and passes it
            /// in so Sequence can record it.
            /// </summary>
            public Attribute(Stream Stream, int Tag)
            {
                MemoryStream MemoryStream = new MemoryStream();
                ASN1Length SequenceLength;
                ASN1Length Length;
                byte[] tmp;
                if (Tag == -1)
                {
                    if (!ValidateBytes(Stream, "30", out tmp))
                        throw new Exception("Attribute: Wrong sequence tag");
                    MemoryStream.Write(tmp, 0, tmp.Length);
                }
                else
                    MemoryStream.WriteByte((byte)Tag);
                SequenceLength = GetASN1Length(Stream, out tmp);
                MemoryStream.Write(tmp, 0, tmp.Length);
                if (SequenceLength.Value == -1)
                    IndefiniteSequenceLength = true;
                Sequence = MemoryStream.ToArray();
                MemoryStream.Close();
                // The final length check adds ObjectIdentifier.Length to Set.Length as the whole
                // sequence content, so GetSimpleTag's output counts there as the complete OID
                // element.
                GetSimpleTag(Stream, out ObjectIdentifier, -1);
                MemoryStream = new MemoryStream();
                if (!ValidateBytes(Stream, "31", out tmp))
                    throw new Exception("Attribute: Wrong set tag");
                MemoryStream.Write(tmp, 0, tmp.Length);
                Length = GetASN1Length(Stream, out tmp);
                MemoryStream.Write(tmp, 0, tmp.Length);
                // Only a definite set length works here, because the content is copied by count.
                if (Length.Value == -1)
                    throw new NotSupportedException("Attribute: Attribute set has indefinite length");
                // Copies the set content in chunks of at most 4096 bytes. A zero-length set skips
                // the loop, and a stream that ends early throws rather than leaving Set short.
                long remaining = Length.Value;
                tmp = new byte[(int)Math.Min(remaining, 4096)];
                while (remaining > 0)
                {
                    int read = Stream.Read(tmp, 0, (int)Math.Min(remaining, tmp.Length));
                    if (read <= 0)
                        throw new Exception("Attribute: not enough bytes for set length");
                    MemoryStream.Write(tmp, 0, read);
                    remaining -= read;
                }
                Set = MemoryStream.ToArray();
                MemoryStream.Close();
                // An indefinite sequence must be closed by the end-of-contents bytes 00 00. A
                // definite one must hold exactly the OID plus the set; for example, length 0x20
                // with a 6-byte OID needs a 26-byte set element.
                if (SequenceLength.Value == -1)
                {
                    if (!ValidateBytes(Stream, "00 00", out tmp))
                        throw new Exception("Attribute: Wrong sequence");
                }
                else if (ObjectIdentifier.Length + Set.Length != SequenceLength.Value)
                    throw new Exception("Attribute: Wrong length");
            }

            /// <summary>
            /// Builds an attribute from scratch with definite lengths. Value goes unchanged inside
            /// a 0x31 set, so it must already be the encoded attribute value or values. Sequence
            /// gets the 0x30 tag with the combined length of OID and set.
            /// </summary>
            public Attribute(string ObjectIdentifier, byte[] Value)
            {
                if (String.IsNullOrEmpty(ObjectIdentifier) || Value == null)
                    throw new ArgumentNullException("String.IsNullOrEmpty( ObjectIdentifier ) || Value == null");
                this.ObjectIdentifier = CMS.GetBytes(ObjectIdentifier);
                MemoryStream MemoryStream = new MemoryStream();
                MemoryStream.WriteByte(0x31);
                ASN1Length Length = new ASN1Length(Value.Length);
                MemoryStream.Write(Length.GetBytes(), 0, Length.GetLength());
                MemoryStream.Write(Value, 0, Value.Length);
                Set = MemoryStream.ToArray();
                MemoryStream.Close();
                MemoryStream = new MemoryStream();
                MemoryStream.WriteByte(0x30);
                Length = new ASN1Length(this.ObjectIdentifier.Length + Set.Length);
                MemoryStream.Write(Length.GetBytes(), 0, Length.GetLength());
                Sequence = MemoryStream.ToArray();
                MemoryStream.Close();
            }

            /// <summary>
            /// Writes Sequence, OID and Set back to back. In the indefinite case the two extra
            /// bytes at the end, already zero in a new array, are set to 00 00 as the
            /// end-of-contents marker.
            /// </summary>
            public byte[] GetBytes()
            {
                if (Sequence == null || ObjectIdentifier == null || Set == null)
                    throw new Exception("Sequence == null || ObjectIdentifier == null || Set == null");
                int destination;
                byte[] bytes;
                if (IndefiniteSequenceLength)
                {
                    bytes = new byte[Sequence.Length + ObjectIdentifier.Length + Set.Length + 2];
                    bytes[bytes.Length - 1] = 0x00;
                    bytes[bytes.Length - 2] = 0x00;
                }
                else
                    bytes = new byte[Sequence.Length + ObjectIdentifier.Length + Set.Length];
                destination = 0;
                Sequence.CopyTo(bytes, destination);
                destination += Sequence.Length;
                ObjectIdentifier.CopyTo(bytes, destination);
                destination += ObjectIdentifier.Length;
                Set.CopyTo(bytes, destination);
                destination += ObjectIdentifier.Length;
                return bytes;
            }

            /// <summary>
            /// Gives the same total as GetBytes().Length without building the array. Parsers use it
            /// to count the bytes an attribute consumed.
            /// </summary>
            public int GetLength()
            {
                if (Sequence == null || ObjectIdentifier == null || Set == null)
                    throw new Exception("Sequence == null || ObjectIdentifier == null || Set == null");
                return
                    Sequence.Length +
                    ObjectIdentifier.Length +
                    Set.Length +
                    (IndefiniteSequenceLength ? 2 : 0);
            }

            /// <summary>
            /// Returns the set content without its header. The length octets start at offset 1,
            /// after the 0x31 tag, and the content starts at 1 plus their size. An indefinite set
            /// (-1), or a length larger than what follows, throws.
            /// </summary>
            public byte[] GetSetBytes()
            {
                ASN1Length Length;
                byte[] bytes;
                Length = GetASN1Length(Set, 1);
                if (Length.Value < 0 || Length.Value > Set.Length - 1 - Length.GetLength())
                    throw new Exception("Attribute.GetSetBytes: Wrong set length");
                bytes = new byte[Length.Value];
                Array.Copy(Set, 1 + Length.GetLength(), bytes, 0, bytes.Length);
                return bytes;
            }

            /// <summary>
            /// Works only on countersignature attributes and splits the set content into
            /// consecutive SignerInfos.
            /// </summary>
            public List<SignerInfo> GetCountersignatures()
            {
                if (!CompareBytes(ObjectIdentifier, OID_Countersignature_HEX))
                    throw new Exception("Attribute.GetCountersignatures: Attribute is not countersignature");
                List<SignerInfo> Result = new List<SignerInfo>();
                ASN1Length Length;
                byte[] Set;
                int Pos;
                Length = GetASN1Length(Set = this.Set, 1);
                // For an indefinite set, the content runs to the end of Set minus the two
                // end-of-contents bytes. For a definite set it is exactly Length.Value bytes,
                // which must fit in what follows the header.
                if (Length.Value == -1)
                {
                    if (Set.Length - 1 - Length.GetLength() - 2 < 0)
                        throw new Exception("Attribute.GetCountersignatures: Wrong set length");
                    Set = new byte[Set.Length - 1 - Length.GetLength() - 2];
                }
                else
                {
                    if (Length.Value > Set.Length - 1 - Length.GetLength())
                        throw new Exception("Attribute.GetCountersignatures: Wrong set length");
                    Set = new byte[Length.Value];
                }
                // Copies from the field this.Set. The local Set shadows it and now receives just
                // the content.
                Array.Copy(this.Set, 1 + Length.GetLength(), Set, 0, Set.Length);
                Pos = Set.Length;
                // Parses each SignerInfo from the start of the remaining bytes, and its GetLength
                // says how many bytes it used. Those bytes are cut off and the loop repeats. For
                // 500 content bytes holding SignerInfos of 200 and 300 bytes, Pos goes 500, 300,
                // 0. An element claiming more than remains throws.
                while (Pos > 0)
                {
                    SignerInfo SignerInfo = new SignerInfo(Set);
                    if ((Pos -= SignerInfo.GetLength()) < 0)
                        throw new Exception("Attribute.GetCountersignatures: Wrong set length");
                    Result.Add(SignerInfo);
                    byte[] tmp = new byte[Pos];
                    Array.Copy(Set, SignerInfo.GetLength(), tmp, 0, tmp.Length);
                    Set = tmp;
                }
                return Result;
            }
        }

        /// <summary>
        /// A context-specific attribute block, stored as its raw tag-and-length header plus the
        /// list of parsed attributes, so it can be written out again unchanged.
        /// </summary>
        private class Attributes
        {
            public byte[] ContextSpecific;
            public bool IndefiniteContextSpecificLength;
            public List<Attribute> AttributeList = new List<Attribute>();

            public Attributes()
            { }

            public Attributes(Stream Stream, int Tag)
            {
                int Pos;
                MemoryStream MemoryStream = new MemoryStream();
                // With Tag -1 the tag byte is read here. It must have both the 0x80
                // (context-specific class) and 0x20 (constructed) bits set; the tag number in the
                // low bits is not checked.
                if (Tag == -1)
                {
                    Pos = Stream.ReadByte();
                    if (Pos < 0)
                        throw new Exception("Attributes: End of stream reached");
                    if ((Pos & 0xa0) != 0xa0)
                        throw new Exception("Attributes: Wrong context specific tag");
                    MemoryStream.WriteByte((byte)Pos);
                }
                else
                    MemoryStream.WriteByte((byte)Tag);
                ASN1Length Length;
                byte[] tmp;
                Length = GetASN1Length(Stream, out tmp);
                MemoryStream.Write(tmp, 0, tmp.Length);
                ContextSpecific = MemoryStream.ToArray();
                MemoryStream.Close();
                // Indefinite form: each following 0x30 byte opens another attribute and is passed
                // on as already consumed. The first other byte must be 0x00 and must be followed
                // by a second 0x00, the end-of-contents marker.
                if (Length.Value == -1)
                {
                    IndefiniteContextSpecificLength = true;
                    while (true)
                    {
                        Pos = Stream.ReadByte();
                        if (Pos < 0)
                            throw new Exception("GetIssuer: End of stream reached");
                        if (Pos != 0x30)
                            break;
                        AttributeList.Add(new Attribute(Stream, 0x30));
                    }
                    if (Pos == 0x00)
                    {
                        if (!ValidateBytes(Stream, "00", out tmp))
                            throw new Exception("Attributes: Wrong context specific");
                    }
                    else
                        throw new Exception("Attributes: Wrong context specific");
                }
                else
                {
                    // Definite form: reads attributes until their summed sizes reach the declared
                    // length. A zero length gives an empty list, and a running total beyond the
                    // length throws.
                    Pos = 0;
                    while (Pos < Length.Value)
                    {
                        Attribute Attribute = new Attribute(Stream, -1);
                        if ((Pos += Attribute.GetLength()) > Length.Value)
                            throw new Exception("Attributes: Wrong context specific");
                        AttributeList.Add(Attribute);
                    }
                }
            }

            /// <summary>
            /// Writes the header, each attribute's bytes in list order, and 00 00 when the block
            /// was indefinite. GetLength returns the same count without copying.
            /// </summary>
            public byte[] GetBytes()
            {
                if (ContextSpecific == null || AttributeList == null)
                    throw new Exception("ContextSpecific == null || AttributeList == null");
                byte[] bytes;
                MemoryStream MemoryStream = new MemoryStream();
                MemoryStream.Write(ContextSpecific, 0, ContextSpecific.Length);
                foreach (Attribute Attribute in AttributeList)
                {
                    bytes = Attribute.GetBytes();
                    MemoryStream.Write(bytes, 0, bytes.Length);
                }
                if (IndefiniteContextSpecificLength)
                {
                    MemoryStream.WriteByte(0x00);
                    MemoryStream.WriteByte(0x00);
                }
                bytes = MemoryStream.ToArray();
                MemoryStream.Close();
                return bytes;
            }

            public int GetLength()
            {
                if (ContextSpecific == null || AttributeList == null)
                    throw new Exception("ContextSpecific == null || AttributeList == null");
                int Result = ContextSpecific.Length;
                foreach (Attribute Attribute in AttributeList)
                    Result += Attribute.GetLength();
                if (IndefiniteContextSpecificLength)
                    Result += 2;
                return Result;
            }
        }

        /// <summary>
        /// One SignerInfo split into four parts. Sequence is the header, CMSVersion is the version
        /// element, Other holds every field through the signature as one blob, and
        /// UnsignedAttributes is optional. Only the unsigned attributes are parsed into structure.
        /// </summary>
        private class SignerInfo
        {
            public byte[] Sequence;
            public bool IndefiniteSequenceLength;
            public byte[] CMSVersion;
            public byte[] Other;
            public Attributes UnsignedAttributes;

            /// <summary>
            /// Data is copied into a seekable MemoryStream because GetOther steps back one byte.
            /// Parsing stops at the end of this SignerInfo, so Data may carry further bytes after
            /// it; GetCountersignatures relies on this.
            /// </summary>
            public SignerInfo(byte[] Data)
            {
                MemoryStream MemoryStream = new MemoryStream();
                MemoryStream.Write(Data, 0, Data.Length);
                MemoryStream.Seek(0, SeekOrigin.Begin);
                byte[] tmp;
                MemoryStream tmpMemoryStream = new MemoryStream();
                if (!ValidateBytes(MemoryStream, "30", out tmp))
                    throw new FormatException("SignerInfo: Wrong sequence tag");
                tmpMemoryStream.Write(tmp, 0, tmp.Length);
                int Pos;
                ASN1Length Length = GetASN1Length(MemoryStream, out tmp);
                tmpMemoryStream.Write(tmp, 0, tmp.Length);
                if (Length.Value == -1)
                    IndefiniteSequenceLength = true;
                Sequence = tmpMemoryStream.ToArray();
                tmpMemoryStream.Close();
                // Only version 1 is accepted, which goes with the issuer-and-serial signer
                // identifier that GetOther reads.
                if (GetASN1Integer(MemoryStream, out tmp) != 1)
                    throw new FormatException("SignerInfo: Wrong CMSVersion");
                CMSVersion = tmp;
                Other = GetOther(MemoryStream);
                // With an indefinite sequence, the byte after the signature decides what follows.
                // 0xa1 starts unsigned attributes, which must be followed by 00 00; 0x00 must be
                // the first of the end-of-contents pair.
                if (IndefiniteSequenceLength)
                {
                    Pos = MemoryStream.ReadByte();
                    if (Pos == 0xa1)
                    {
                        UnsignedAttributes = new Attributes(MemoryStream, 0xa1);
                        if (IndefiniteSequenceLength)
                        {
                            if (!ValidateBytes(MemoryStream, "00 00", out tmp))
                                throw new FormatException("SignerInfo: Wrong SignerInfo");
                        }
                        else if (CMSVersion.Length + Other.Length + UnsignedAttributes.GetLength() != Length.Value)
                            throw new Exception("SignerInfo: Wrong length");
                    }
                    else if (Pos == 0)
                    {
                        if (!ValidateBytes(MemoryStream, "00", out tmp))
                            throw new FormatException("SignerInfo: Wrong SignerInfo");
                    }
                    else
                        throw new FormatException("SignerInfo: Wrong SignerInfo");
                }
                else if (CMSVersion.Length + Other.Length < Length.Value)
                {
                    // Definite length with bytes left after the signature: they must be exactly
                    // one [1] unsigned-attributes block. When the fields fill the length exactly,
                    // UnsignedAttributes stays null. When they exceed it, the element is rejected.
                    Pos = MemoryStream.ReadByte();
                    if (Pos != 0xa1)
                        throw new FormatException("SignerInfo: Wrong UnsignedAttributes tag");
                    UnsignedAttributes = new Attributes(MemoryStream, 0xa1);
                    if (CMSVersion.Length + Other.Length + UnsignedAttributes.GetLength() != Length.Value)
                        throw new Exception("SignerInfo: Wrong length");
                }
                else if (CMSVersion.Length + Other.Length > Length.Value)
                    throw new Exception("SignerInfo: Wrong length");
            }

            /// <summary>
            /// The fields are read in SignerInfo order: issuer and serial, digest algorithm, signed
            /// attributes [0] where the signer has them, signature algorithm, signature.
            /// </summary>
            private static byte[] GetOther(Stream Stream)
            {
                MemoryStream MemoryStream = new MemoryStream();
                byte[] tmp;
                GetIssuerAndSerialNumber(Stream, out tmp);
                MemoryStream.Write(tmp, 0, tmp.Length);
                GetAlgorithmIdentifier(Stream, out tmp, true);
                MemoryStream.Write(tmp, 0, tmp.Length);
                // Peeks one byte for the optional [0] signed attributes. If it is anything else,
                // including -1 at end of stream, the stream moves back one byte so the next read
                // sees it. Signed attributes are written out through Attributes.GetBytes, which
                // reproduces the bytes read because every header is kept.
                if (Stream.ReadByte() == 0xa0)
                {
                    tmp = new Attributes(Stream, 0xa0).GetBytes();
                    MemoryStream.Write(tmp, 0, tmp.Length);
                }
                else
                    Stream.Seek(-1, SeekOrigin.Current);
                GetAlgorithmIdentifier(Stream, out tmp, true);
                MemoryStream.Write(tmp, 0, tmp.Length);
                GetSimpleTag(Stream, out tmp, -1);
                MemoryStream.Write(tmp, 0, tmp.Length);
                tmp = MemoryStream.ToArray();
                MemoryStream.Close();
                return tmp;
            }

            /// <summary>
            /// Reassembles the SignerInfo from its stored pieces in read order, adding 00 00 for an
            /// indefinite sequence. The stored header is reused as read, so its length octets are
            /// not recomputed.
            /// </summary>
            public byte[] GetBytes()
            {
                if (Sequence == null || CMSVersion == null || Other == null)
                    throw new Exception("Sequence == null || CMSVersion == null || Other == null");
                byte[] tmp;
                MemoryStream MemoryStream = new MemoryStream();
                MemoryStream.Write(Sequence, 0, Sequence.Length);
                MemoryStream.Write(CMSVersion, 0, CMSVersion.Length);
                MemoryStream.Write(Other, 0, Other.Length);
                if (UnsignedAttributes != null)
                {
                    tmp = UnsignedAttributes.GetBytes();
                    MemoryStream.Write(tmp, 0, tmp.Length);
                }
                if (IndefiniteSequenceLength)
                {
                    MemoryStream.WriteByte(0x00);
                    MemoryStream.WriteByte(0x00);
                }
                tmp = MemoryStream.ToArray();
                MemoryStream.Close();
                return tmp;
            }

            /// <summary>
            /// Byte count of GetBytes, used by GetCountersignatures to step past each parsed
            /// SignerInfo.
            /// </summary>
            public int GetLength()
            {
                if (Sequence == null || CMSVersion == null || Other == null)
                    throw new Exception("Sequence == null || CMSVersion == null || Other == null");
                int Result = Sequence.Length;
                Result += CMSVersion.Length;
                Result += Other.Length;
                if (UnsignedAttributes != null)
                    Result += UnsignedAttributes.GetLength();
                if (IndefiniteSequenceLength)
                    Result += 2;
                return Result;
            }
        }

        /// <summary>
        /// Holds at most one Windows activation context handle in m_hActCtx, where zero means none,
        /// and makes every state change under lock(this). The call order is CreateContext, then
        /// ActivateContext, then DeactivateContext with the returned cookie, then ReleaseContext or
        /// Clear; Dispose runs Clear.
        /// </summary>
        public class ActivationContextHelper : IDisposable
        {
            private const int ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x00000004;
            private const int INVALID_HANDLE_VALUE = -1;
            public const uint ERROR_INVALID_PARAMETER = 87;
            public const uint ERROR_ALREADY_INITIALIZED = 1247;
            public const uint ERROR_INVALID_HANDLE = 6;
            /// <summary>
            /// Managed mirror of the native ACTCTX structure. cbSize is filled from its marshalled
            /// size.
            /// </summary>
            private struct ACTCTX
            {
                public int cbSize;
                public UInt32 dwFlags;
                public string lpSource;
                public UInt16 wProcessorArchitecture;
                public UInt16 wLangId;
                public string lpAssemblyDirectory;
                public string lpResourceName;
                public string lpApplicationName;
            }
            [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
            private static extern IntPtr CreateActCtx(ref ACTCTX actctx);
            [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
            private static extern bool ActivateActCtx(IntPtr hActCtx, out UInt32 cookie);
            [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
            private static extern bool DeactivateActCtx(UInt32 dwFlags, UInt32 cookie);
            [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
            private static extern void ReleaseActCtx(IntPtr hActCtx);
            [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
            public static extern UInt32 GetCurrentThreadId();
            private IntPtr m_hActCtx = IntPtr.Zero;

            public ActivationContextHelper()
            {
                m_hActCtx = IntPtr.Zero;
            }

            void IDisposable.Dispose()
            {
                Clear();
            }

            /// <summary>
            /// Releases the handle if one is held and resets it. Unlike ReleaseContext, it does not
            /// throw when there is no handle, so it can run more than once.
            /// </summary>
            public void Clear()
            {
                lock (this)
                {
                    if ((m_hActCtx).ToInt64() != 0)
                        ReleaseActCtx(m_hActCtx);
                    m_hActCtx = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Only lpSource is required. A non-empty rootFolder is passed as the assembly
            /// directory and flagged with ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID; otherwise the flags
            /// stay 0.
            /// </summary>
            public void CreateContext(string manifestPath, string rootFolder)
            {
                if (String.IsNullOrEmpty(manifestPath))
                    throw new ArgumentNullException("CreateContext(): String.IsNullOrEmpty( manifestPath )");
                ACTCTX actctx;
                actctx = new ACTCTX();
                actctx.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ACTCTX));
                actctx.dwFlags = 0;
                actctx.lpSource = manifestPath;
                if (!String.IsNullOrEmpty(rootFolder))
                {
                    actctx.lpAssemblyDirectory = rootFolder;
                    actctx.dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID;
                }
                lock (this)
                {
                    // A second create on the same instance throws instead of overwriting the
                    // existing handle.
                    if ((m_hActCtx).ToInt64() != 0)
                        throw new Exception("CreateContext(): m_hActCtx.ToInt32() != 0");
                    m_hActCtx = CreateActCtx(ref actctx);
                    // On failure the handle is reset to zero so later calls see no context. If the
                    // last error does not map to a failing HRESULT, the method returns without a
                    // context and without throwing.
                    if ((m_hActCtx).ToInt64() == INVALID_HANDLE_VALUE)
                    {
                        m_hActCtx = IntPtr.Zero;
                        int Hr = AtlMethods.AtlHresultFromLastError();
                        if (WinError.FAILED(Hr))
                            throw new System.ComponentModel.Win32Exception(Hr);
                    }
                }
            }

            /// <summary>
            /// Returns the cookie from ActivateActCtx, which DeactivateContext needs. Activation
            /// applies to the calling thread.
            /// </summary>
            public UInt32 ActivateContext()
            {
                UInt32 Result = 0;
                lock (this)
                {
                    if ((m_hActCtx).ToInt64() == 0)
                        throw new Exception("ActivateContext(): m_hActCtx.ToInt32() == 0");
                    if (!ActivateActCtx(m_hActCtx, out Result))
                    {
                        Result = 0;
                        int Hr = AtlMethods.AtlHresultFromLastError();
                        if (WinError.FAILED(Hr))
                            throw new System.ComponentModel.Win32Exception(Hr);
                    }
                }
                return Result;
            }

            public UInt32 CreateAndActivate(string manifestPath, string rootFolder)
            {
                UInt32 Result = 0;
                // lock is re-entrant on the same thread, so the nested locks in CreateContext and
                // ActivateContext do not block. An existing handle is reused, and then
                // manifestPath and rootFolder are ignored.
                lock (this)
                {
                    if ((m_hActCtx).ToInt64() == 0)
                        CreateContext(manifestPath, rootFolder);
                    Result = ActivateContext();
                }
                return Result;
            }

            public void DeactivateContext(UInt32 Cookie)
            {
                lock (this)
                {
                    // ActivateContext returns 0 when activation fails without throwing, so 0 is
                    // refused as a cookie.
                    if (0 == Cookie)
                        throw new ArgumentException("DeactivateContext(): Cookie == 0");
                    if ((m_hActCtx).ToInt64() == 0)
                        throw new Exception("DeactivateContext(): m_hActCtx.ToInt32() == 0");
                    // Flags 0 asks for normal deactivation of the given cookie.
                    if (!DeactivateActCtx(0, Cookie))
                    {
                        int Hr = AtlMethods.AtlHresultFromLastError();
                        if (WinError.FAILED(Hr))
                            throw new System.ComponentModel.Win32Exception(Hr);
                    }
                }
            }

            public void ReleaseContext()
            {
                lock (this)
                {
                    if ((m_hActCtx).ToInt64() == 0)
                        throw new Exception("ReleaseContext(): m_hActCtx.ToInt32() == 0");
                    ReleaseActCtx(m_hActCtx);
                    m_hActCtx = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Groups the time-stamp tokens found for one signer, identified by issuer and serial
        /// number.
        /// </summary>
        public class SignatureTimeStamp
        {
            public System.Security.Cryptography.Xml.X509IssuerSerial IssuerSerial { get; set; }

            public List<TimeStampInfo> TimeStamps { get; set; }

            public SignatureTimeStamp() { }

            public class TimeStampInfo
            {
                public Org.BouncyCastle.Tsp.TimeStampToken TimeStampToken { get; private set; }
                public CMS.Signature.SignatureKind Kind { get; private set; }
                public System.Security.Cryptography.X509Certificates.X509Certificate2 TSACertificate { get; private set; }
                public bool Valid { get; private set; }

                /// <summary>
                /// Decodes the token outside the try, so malformed encoded data throws from the
                /// constructor. Every later failure is caught and becomes Valid = false.
                /// </summary>
                public TimeStampInfo(byte[] encoded, CMS.Signature.SignatureKind kind, System.Collections.IEnumerable certificates = null)
                {
                    if (encoded == null)
                        throw new ArgumentNullException("encoded");

                    TimeStampToken = new Org.BouncyCastle.Tsp.TimeStampToken(new Org.BouncyCastle.Cms.CmsSignedData(encoded));
                    Kind = kind;

                    try {
                        // Looks up the TSA certificate through the token first. If none is found,
                        // it searches certificates for one whose issuer and serial match the
                        // token's signer ID and takes the first match. Each element is cast to a
                        // BouncyCastle X509Certificate, so an element of another type ends up in
                        // the catch.
                        var tsaCertificate = TORDALOR.Crypto.Tsp.Utils.GetTsaCertificate(TimeStampToken);
                        if (tsaCertificate == null && certificates != null) {
                            var selector = new Org.BouncyCastle.X509.Store.X509CertStoreSelector();
                            selector.Issuer = TimeStampToken.SignerID.Issuer;
                            selector.SerialNumber = TimeStampToken.SignerID.SerialNumber;
                            foreach (Org.BouncyCastle.X509.X509Certificate cert in certificates) {
                                if (selector.Match(cert)) {
                                    tsaCertificate = cert;
                                    break;
                                }
                            }
                        }
                        // Without a certificate the token cannot be checked, so Valid is false and
                        // TSACertificate stays null.
                        if (tsaCertificate == null) {
                            Valid = false;
                            return;
                        }
                        // TSACertificate is set before validation, so it can be present even when
                        // Valid ends up false.
                        TSACertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(tsaCertificate.GetEncoded());
                        TimeStampToken.Validate(tsaCertificate);
                        Valid = true;
                    }
                    catch (Exception)
                    {
                        Valid = false;
                    }
                }
            }
        }
    }
}
