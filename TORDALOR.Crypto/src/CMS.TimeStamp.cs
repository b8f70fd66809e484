/*
 * Represents a time stamp on a signature as a Signature subtype, adding request flags, a TSA name
 * and certificates. Its constructors link it to a parent signature by index and, given encoded
 * bytes, derive its signer info through _CMS.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace TORDALOR.Crypto
{
    public partial class CMS 
    {
        public partial class TimeStamp : Signature
        {
            public bool Ordering { get; set; }

            public bool HasNonce { get; set; }

            public string TSAName { get; set; }

            public X509Certificate2 TSACertificate { get; set; }

            public X509Certificate2Collection Certificates { get; set; }

            /// <summary>
            /// Defaults Kind to 0x1000 and creates an empty Certificates collection. The other
            /// constructors chain here first, so they never leave Certificates null, and then
            /// overwrite Kind.
            /// </summary>
            public TimeStamp()
            {
                Kind = 0x1000;
                Certificates = new X509Certificate2Collection();
            }

            public TimeStamp(UInt32 Kind, Signature Parent, int Index)
                : this()
            {
                this.Kind = Kind;
                this.Parent = Parent;
                this.Index = Index;
            }

            public TimeStamp(UInt32 Kind, Signature Parent, int Index, byte[] EncodedTimeStamp)
                : this()
            {
                this.Kind = Kind;
                this.Parent = Parent;
                this.Index = Index;
                this.EncodedTimeStamp = EncodedTimeStamp;
                // A null encoding leaves CMSG_SIGNER_INFO null instead of calling the decoder.
                this.CMSG_SIGNER_INFO = EncodedTimeStamp == null ? null : _CMS.GetTimeStampCMSG_SIGNER_INFO(EncodedTimeStamp);
            }
        }
    }
}
