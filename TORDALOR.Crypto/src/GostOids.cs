/*
 * Defines DER object identifiers for the GOST algorithm families as static readonly fields, so
 * each is built once and can be compared or embedded in ASN.1 structures. They cover
 * signature-with-digest, digest-only and key-algorithm identifiers for 1994, 2001 and 2012 (256-
 * and 512-bit).
 */
using Org.BouncyCastle.Asn1;

namespace TORDALOR.Crypto
{
    public static class GostOids
    {
        /// <summary>
        /// 1994 family: combined signature with digest, digest alone, then the signature key
        /// algorithm.
        /// </summary>
        public static readonly DerObjectIdentifier GOST_94_3410_3411 = new DerObjectIdentifier("1.2.643.2.2.4");
        public static readonly DerObjectIdentifier GOST_94_3411 = new DerObjectIdentifier("1.2.643.2.2.9");
        public static readonly DerObjectIdentifier GOST_94_3410 = new DerObjectIdentifier("1.2.643.2.2.20");

        /// <summary>
        /// The 2001 family has only the combined signature identifier and the key-algorithm
        /// identifier.
        /// </summary>
        public static readonly DerObjectIdentifier GOST_2001_3410_3411 = new DerObjectIdentifier("1.2.643.2.2.3");
        public static readonly DerObjectIdentifier GOST_2001_3410 = new DerObjectIdentifier("1.2.643.2.2.19");

        public static readonly DerObjectIdentifier GOST_2012_256_3410 = new DerObjectIdentifier("1.2.643.7.1.1.1.1");
        public static readonly DerObjectIdentifier GOST_2012_512_3410 = new DerObjectIdentifier("1.2.643.7.1.1.1.2");

        /// <summary>
        /// 2012 digest identifiers, one each for the 256-bit and 512-bit digest lengths.
        /// </summary>
        public static readonly DerObjectIdentifier GOST_2012_256_3411 = new DerObjectIdentifier("1.2.643.7.1.1.2.2");
        public static readonly DerObjectIdentifier GOST_2012_512_3411 = new DerObjectIdentifier("1.2.643.7.1.1.2.3");

        /// <summary>
        /// 2012 combined signature-with-digest identifiers, one for each key length.
        /// </summary>
        public static readonly DerObjectIdentifier GOST_2012_256_3410_3411 = new DerObjectIdentifier("1.2.643.7.1.1.3.2");
        public static readonly DerObjectIdentifier GOST_2012_512_3410_3411 = new DerObjectIdentifier("1.2.643.7.1.1.3.3");
    }
}
