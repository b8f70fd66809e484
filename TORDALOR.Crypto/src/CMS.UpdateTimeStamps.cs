/*
 * Rewrites the timestamp attributes of every signer in an encoded CMS signed message, and also
 * produces new signed messages from certificates and a data stream. UpdateTimeStamps checks that
 * the caller's Signature list matches the message signer for signer. It then removes all signers
 * and adds back signer infos that UpdateMessageTimeStamps or UpdateSignatureTimeStamps have
 * re-encoded. Those two helpers fill empty timestamp attributes and recurse into
 * countersignatures, and they overwrite each Signature's stored encoded signer info. Every
 * unmanaged allocation is pushed onto a per-call PtrToRelease stack, which is held reachable until
 * the native calls that use it have finished. Sign verifies the signing certificates, collects
 * chain certificates according to the include option and streams the encoded output through a
 * native callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using CERTENROLLLib;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

using IO = System.IO;

namespace TORDALOR.Crypto {
 public partial class CMS {

  private partial class _CMS {

   public byte[] UpdateTimeStamps( byte[] EncodedMessage, List<Signature> Signatures, Signature.SignatureKind SignatureKind ) {
    // Entry and exit are traced only when a TraceMethod delegate is set; each message carries the
    // declaring type and the method signature.
    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    if( EncodedMessage == null || Signatures == null )
     throw new ArgumentNullException( "UpdateTimeStamps(): EncodedMessage == null || Signatures == null" );

    switch( SignatureKind ) {
     case Signature.SignatureKind.MessageTimeStamp:
     case Signature.SignatureKind.SignatureTimeStamp:
      // Each AllocHGlobal call below records its block in this stack, so the stack must stay
      // reachable until the final CryptMsgGetParam has read the message.
      Stack<PtrToRelease> pointersToRelease = new Stack<PtrToRelease>();

      byte[] encBytes;
      uint encSize;
      IntPtr pData;

      // With the detached flag the parsed message is not expected to carry its content; signers
      // can be listed, removed and added without it.
      using( HCRYPTMSG hMsg = NativeMethods.CryptMsgOpenToDecode( ENCODING_TYPE_DER, (uint) NativeMethods.EncodedMessageTypes.CMSG_DETACHED_FLAG, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero ) ) {
       if( hMsg.IsInvalid )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

       // The final flag is true because the whole encoding is passed in a single update.
       if( !NativeMethods.CryptMsgUpdate( hMsg, EncodedMessage, (uint) EncodedMessage.Length, true ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

       uint rSigners = 0;
       // The signer count is a DWORD, so the size in and out is sizeof(uint).
       encSize = sizeof( uint );
       if( !NativeMethods.CryptMsgGetParam( hMsg, (uint) NativeMethods.MessageParameterTypes.CMSG_SIGNER_COUNT_PARAM, 0, ref rSigners, ref encSize ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );
       // Signatures[i] must describe message signer i, so the two counts have to match exactly.
       if( rSigners != Signatures.Count )
        throw new Exception( "UpdateTimeStamps(): CryptMsgGetParam( CMSG_SIGNER_COUNT_PARAM ) != Signatures.Count" );

       for( uint i = 0; i < rSigners; i++ ) {
        Signature signature = Signatures[(int)i];

        encBytes = null;
        encSize = 0;
        // This is a two-call pattern: a null buffer returns the needed size in encSize, and the
        // second call fills a buffer of that size.
        if( !NativeMethods.CryptMsgGetParam( hMsg, (uint) NativeMethods.MessageParameterTypes.CMSG_ENCODED_SIGNER, i, encBytes, ref encSize ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

        encBytes = new byte[encSize];
        if( !NativeMethods.CryptMsgGetParam( hMsg, (uint) NativeMethods.MessageParameterTypes.CMSG_ENCODED_SIGNER, i, encBytes, ref encSize ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

        // The encoded signer in the message must equal the bytes stored on the Signature, so each
        // Signature really belongs to the signer at that index.
        if( !CompareBytes( encBytes, signature.CMSG_SIGNER_INFO ) )
         throw new Exception( "UpdateTimeStamps(): signature.CMSG_ENCODED_SIGNER != Signature.CMSG_SIGNER_INFO" );
        if( signature.Certificate == null )
         throw new Exception( "UpdateTimeStamps(): signature.Certificate == null" );
        if( signature.MessageDigest == null )
         throw new Exception( "UpdateTimeStamps(): signature.MessageDigest == null" );
       }

       // The control parameter points to a signer index of 0.
       pData = AllocHGlobal( sizeof( uint ), pointersToRelease );
       Marshal.WriteInt32( pData, 0 );
       // Deleting index 0 shifts the remaining signers down; for example, with 3 signers, three
       // deletions at index 0 empty the list.
       for( int i = 0; i < rSigners; i++ ) {
        if( !NativeMethods.CryptMsgControl( hMsg, 0, (uint) NativeMethods.MessageControlTypes.CMSG_CTRL_DEL_SIGNER, pData ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );
       }

       // Signers are added back in list order, so the new message keeps the original signer order.
       foreach( Signature signature in Signatures ) {
        encBytes = SignatureKind == Signature.SignatureKind.MessageTimeStamp ? UpdateMessageTimeStamps( signature ) : UpdateSignatureTimeStamps( signature );

        pData = IntPtr.Zero;
        encSize = 0;
        // CMSG_CTRL_ADD_CMS_SIGNER_INFO takes a decoded structure, so the re-encoded bytes are
        // decoded into unmanaged memory, sized by a first call made with a null buffer.
        if( !NativeMethods.CryptDecodeObject( ENCODING_TYPE_DER, WinCrypt.CMS_SIGNER_INFO, encBytes, (uint) encBytes.Length, 0, pData, ref encSize ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

        pData = AllocHGlobal( (int) encSize, pointersToRelease );
        if( !NativeMethods.CryptDecodeObject( ENCODING_TYPE_DER, WinCrypt.CMS_SIGNER_INFO, encBytes, (uint) encBytes.Length, 0, pData, ref encSize ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

        if( !NativeMethods.CryptMsgControl( hMsg, 0, (uint) NativeMethods.MessageControlTypes.CMSG_CTRL_ADD_CMS_SIGNER_INFO, pData ) )
         ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );
       }

       encBytes = null;
       encSize = 0;
       // The message is re-encoded after the signers have been replaced; the returned bytes are
       // the whole updated message.
       if( !NativeMethods.CryptMsgGetParam( hMsg, (uint) NativeMethods.MessageParameterTypes.CMSG_ENCODED_MESSAGE, 0, encBytes, ref encSize ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

       encBytes = new byte[encSize];
       if( !NativeMethods.CryptMsgGetParam( hMsg, (uint) NativeMethods.MessageParameterTypes.CMSG_ENCODED_MESSAGE, 0, encBytes, ref encSize ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );
      }

      GC.KeepAlive( pointersToRelease );

      if( TraceMethod != null )
       TraceMethod( string.Format( "[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

      return encBytes;
    }
    // Reached only for a kind other than the two timestamp kinds, because the matching case always
    // returns.
    throw new ArgumentException( "UpdateTimeStamps(): SignatureKind != Signature.SignatureKind.MessageTimeStamp && SignatureKind != Signature.SignatureKind.SignatureTimeStamp" );
   }

   private byte[] UpdateMessageTimeStamps( Signature Signature ) {
    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    Stack<PtrToRelease> pointersToRelease = new Stack<PtrToRelease>();

    byte[] encBytes = null;
    uint encSize = 0;
    IntPtr pData;

    CMSG_SIGNER_INFO signerInfo;
    List<TimeStamp> blankMessageTimeStamps;
    List<TimeStamp> blankSignatureTimeStamps;
    List<Signature> countersignatures;
    bool blankMessageTimeStampsFound;

    // VerifySignature provides the decoded signer info, the blank timestamps in attribute order,
    // the countersignatures in order, and whether any content timestamp is still empty.
    VerifySignature( Signature, Signature.SignatureKind.MessageTimeStamp, out signerInfo, out blankMessageTimeStamps, out blankSignatureTimeStamps, out countersignatures, out blankMessageTimeStampsFound );

    if( blankMessageTimeStampsFound ) {
     // sets signerInfo.EncryptedHash to calculated value
     // stores appropriate encoded TimeStamp in signerInfo message timestamp
     // returns updated message timestamp

     int j, k;
     IntPtr pAttribute;
     CRYPT_ATTRIBUTE attribute;

     // The authenticated attributes are walked by pointer arithmetic; for example, if
     // Marshal.SizeOf gives 24, attribute 2 is read at rgAttr + 48.
     for( j = 0, k = 0; j < signerInfo.AuthAttrs.cAttr; j++ ) {
      pAttribute = new IntPtr( signerInfo.AuthAttrs.rgAttr.ToInt64() + Marshal.SizeOf( typeof( CRYPT_ATTRIBUTE ) ) * j );
      attribute = (CRYPT_ATTRIBUTE) Marshal.PtrToStructure( pAttribute, typeof( CRYPT_ATTRIBUTE ) );

      // k counts every content-timestamp attribute, filled or empty, so blankMessageTimeStamps is
      // indexed by position among those attributes.
      if( attribute.pszObjId == OID_id_aa_contentTimeStamp ) {
       // Only an attribute with no values is filled; it gets exactly one value holding the encoded
       // timestamp, written back in place over the original structure.
       if( attribute.cValue ==0 ) {
        TimeStamp blankMessageTimeStamp = blankMessageTimeStamps[k];

        CRYPT_DATA_BLOB blob;
        blob.cbData = (uint) blankMessageTimeStamp.EncodedTimeStamp.Length;
        blob.pbData = AllocHGlobal( blankMessageTimeStamp.EncodedTimeStamp.Length, pointersToRelease );
        Marshal.Copy( blankMessageTimeStamp.EncodedTimeStamp, 0, blob.pbData, blankMessageTimeStamp.EncodedTimeStamp.Length );

        attribute.cValue = 1;
        attribute.rgValue = StructureToPtr( blob, pointersToRelease );
        Marshal.StructureToPtr( attribute, pAttribute, false );
       }
       k++;
      }
     }

     // The authenticated attributes have changed, so the old signature no longer covers them;
     // their DER SET encoding is rebuilt here to be hashed and signed again.
     pData = StructureToPtr( signerInfo.AuthAttrs, pointersToRelease );

     encBytes = null;
     encSize = 0;
     if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS_ATTRIBUTES, pData, encBytes, ref encSize ) )
      ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

     encBytes = new byte[encSize];
     if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS_ATTRIBUTES, pData, encBytes, ref encSize ) )
      ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

     using( CCryptProv hProv = new CCryptProv() ) {
      uint dwKeySpec;
      // The provider is opened from the signing certificate's key, and dwKeySpec tells
      // CryptSignHash which key pair to use.
      ThrowIfFailed( hProv.Initialize( Signature.Certificate, 0, out dwKeySpec ) );

      using( CCryptUniHash hHash = new CCryptUniHash() ) {
       // The hash uses the algorithm recorded on the Signature, matching the digest algorithm of
       // the signer info.
       ThrowIfFailed( hHash.Initialize( hProv, Signature.HashAlgorithmAlgID ) );
       ThrowIfFailed( hHash.AddData( encBytes, (uint) encBytes.Length, 0 ) );

       encBytes = null;
       encSize = 0;
       // Another two-call pattern: the size query is followed by the real signature with no
       // description and no flags.
       if( !NativeMethods.CryptSignHash( hHash.GetHandle, dwKeySpec, null, 0, encBytes, ref encSize ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

       encBytes = new byte[encSize];
       if( !NativeMethods.CryptSignHash( hHash.GetHandle, dwKeySpec, null, 0, encBytes, ref encSize ) )
        ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );
      }
     }

     // CryptSignHash returns the signature in little-endian byte order, while CMS stores it
     // big-endian, so the bytes are reversed before they become EncryptedHash.
     Array.Reverse( encBytes );
     signerInfo.EncryptedHash.cbData = (uint) encBytes.Length;
     signerInfo.EncryptedHash.pbData = AllocHGlobal( encBytes.Length, pointersToRelease );
     Marshal.Copy( encBytes, 0, signerInfo.EncryptedHash.pbData, encBytes.Length );
    }
    else {
     // updates existing message timestamp
     // iterates through mixed array of messagetimestamps and countersignatures
     // to update message timestamp

     int j, k = 0, h = 0;
     IntPtr pAttribute;
     CRYPT_ATTRIBUTE attribute;

     // With no empty content timestamps on this signer, its own signature stays as it is; only
     // countersignatures in the unauthenticated attributes are updated.
     for( j = 0; j < signerInfo.UnauthAttrs.cAttr; j++ ) {
      pAttribute = new IntPtr( signerInfo.UnauthAttrs.rgAttr.ToInt64() + Marshal.SizeOf( typeof( CRYPT_ATTRIBUTE ) ) * j );
      attribute = (CRYPT_ATTRIBUTE) Marshal.PtrToStructure( pAttribute, typeof( CRYPT_ATTRIBUTE ) );
      // h runs over all countersignature values across all such attributes, so countersignatures
      // must list them in that same order.
      if( attribute.pszObjId == OID_Countersignature ) {
       CRYPT_DATA_BLOB blob;

       for( k = 0; k < attribute.cValue; k++ ) {
        IntPtr pValue = new IntPtr( attribute.rgValue.ToInt64() + Marshal.SizeOf( typeof( CRYPT_DATA_BLOB ) ) * k );
        blob = (CRYPT_DATA_BLOB) Marshal.PtrToStructure( pValue, typeof( CRYPT_DATA_BLOB ) );

        // The recursion updates the countersignature's own content timestamps, and its re-encoded
        // signer info replaces the blob in place.
        encBytes = UpdateMessageTimeStamps( countersignatures[h++] );
        blob.cbData = (uint) encBytes.Length;
        blob.pbData = AllocHGlobal( encBytes.Length, pointersToRelease );
        Marshal.Copy( encBytes, 0, blob.pbData, encBytes.Length );
        Marshal.StructureToPtr( blob, pValue, false );
       }
      }
     }
    }

    // The whole signer info, including any replaced attributes and signature, is encoded as
    // PKCS7_SIGNER_INFO.
    pData = StructureToPtr( signerInfo, pointersToRelease );

    // Null is passed to query the size; the encoded result then overwrites the Signature's stored
    // bytes, and that same array is returned.
    Signature.CMSG_SIGNER_INFO = null;
    encSize = 0;
    if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pData, Signature.CMSG_SIGNER_INFO, ref encSize ) )
     ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

    Signature.CMSG_SIGNER_INFO = new byte[encSize];
    if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pData, Signature.CMSG_SIGNER_INFO, ref encSize ) )
     ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

    GC.KeepAlive( pointersToRelease );

    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    return Signature.CMSG_SIGNER_INFO;
   }

   private byte[] UpdateSignatureTimeStamps( Signature Signature ) {
    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    Stack<PtrToRelease> pointersToRelease = new Stack<PtrToRelease>();

    byte[] encBytes = null;
    uint encSize;
    IntPtr pData;

    CMSG_SIGNER_INFO signerInfo;
    List<TimeStamp> blankMessageTimeStamps;
    List<TimeStamp> blankSignatureTimeStamps;
    List<Signature> countersignatures;
    bool blankMessageTimeStampsFound;

    VerifySignature( Signature, Signature.SignatureKind.SignatureTimeStamp, out signerInfo, out blankMessageTimeStamps, out blankSignatureTimeStamps, out countersignatures, out blankMessageTimeStampsFound );

    // A signature timestamp covers the signature value, which filling a content timestamp
    // replaces, so content timestamps must already be filled before this runs.
    if( blankMessageTimeStampsFound )
     throw new Exception( "UpdateSignatureTimeStamps(): blankMessageTimeStamps == true" );
    // adds appropriate encoded TimeStamp in signature timestamp

    int j, k = 0, h = 0;
    IntPtr pAttribute;
    CRYPT_ATTRIBUTE attribute;

    // Unauthenticated attributes are not covered by the signature, so they can be filled here
    // without signing again.
    for( j = 0; j < signerInfo.UnauthAttrs.cAttr; j++ ) {
     pAttribute = new IntPtr( signerInfo.UnauthAttrs.rgAttr.ToInt64() + Marshal.SizeOf( typeof( CRYPT_ATTRIBUTE ) ) * j );
     attribute = (CRYPT_ATTRIBUTE) Marshal.PtrToStructure( pAttribute, typeof( CRYPT_ATTRIBUTE ) );
     // As with content timestamps, k counts every timestamp-token attribute, and only those with
     // no values get one encoded token.
     if( attribute.pszObjId == OID_id_aa_timeStampToken ) {
      if( attribute.cValue == 0 ) {
       TimeStamp blankSignatureTimeStamp = blankSignatureTimeStamps[k];

       CRYPT_DATA_BLOB blob;
       blob.cbData = (uint) blankSignatureTimeStamp.EncodedTimeStamp.Length;
       blob.pbData = AllocHGlobal( blankSignatureTimeStamp.EncodedTimeStamp.Length, pointersToRelease );
       Marshal.Copy( blankSignatureTimeStamp.EncodedTimeStamp, 0, blob.pbData, blankSignatureTimeStamp.EncodedTimeStamp.Length );

       attribute.cValue = 1;
       attribute.rgValue = StructureToPtr( blob, pointersToRelease );
       Marshal.StructureToPtr( attribute, pAttribute, false );
      }
      k++;
     }
     else if( attribute.pszObjId == OID_Countersignature ) {
      CRYPT_DATA_BLOB blob;

      for( int n = 0; n < attribute.cValue; n++ ) {
       IntPtr pValue = new IntPtr( attribute.rgValue.ToInt64() + Marshal.SizeOf( typeof( CRYPT_DATA_BLOB ) ) * n );
       blob = (CRYPT_DATA_BLOB) Marshal.PtrToStructure( pValue, typeof( CRYPT_DATA_BLOB ) );

       encBytes = UpdateSignatureTimeStamps( countersignatures[h++] );
       blob.cbData = (uint) encBytes.Length;
       blob.pbData = AllocHGlobal( encBytes.Length, pointersToRelease );
       Marshal.Copy( encBytes, 0, blob.pbData, encBytes.Length );
       Marshal.StructureToPtr( blob, pValue, false );
      }
     }
    }

    pData = StructureToPtr( signerInfo, pointersToRelease );

    Signature.CMSG_SIGNER_INFO = null;
    encSize = 0;
    // Re-encodes the signer info with the two-call pattern, storing the result on the Signature
    // and returning it.
    if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pData, Signature.CMSG_SIGNER_INFO, ref encSize ) )
     ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

    Signature.CMSG_SIGNER_INFO = new byte[encSize];
    if( !NativeMethods.CryptEncodeObject( ENCODING_TYPE_DER, WinCrypt.PKCS7_SIGNER_INFO, pData, Signature.CMSG_SIGNER_INFO, ref encSize ) )
     ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

    GC.KeepAlive( pointersToRelease );

    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    return Signature.CMSG_SIGNER_INFO;
   }

   // gets chain from given certificate
   private X509Certificate2Collection GetCertificateChain( X509Certificate2Collection certificates, X509IncludeOption includeOption ) {
    if( certificates == null )
     throw new ArgumentNullException( "certificates" );

    X509Certificate2Collection rCertCollection = new X509Certificate2Collection();

    X509Certificate2Enumerator _certCollectionEnum = certificates.GetEnumerator();
    while( _certCollectionEnum.MoveNext() ) {
     X509Certificate2 cert = _certCollectionEnum.Current;
     X509Chain chain = new X509Chain();

     // AllFlags lets Build accept chains with the validation errors those flags cover, and NoCheck
     // skips revocation lookups.
     chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
     chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

     // An include option with no case here, such as None, adds nothing for the certificate.
     switch( includeOption ) {
      case X509IncludeOption.WholeChain:
       if( !chain.Build( cert ) )
        ThrowIfFailed( unchecked( (int) 0x800B010A ) ); // CERT_E_CHAINING

       X509ChainElementEnumerator _certElementEnum = chain.ChainElements.GetEnumerator();
       while( _certElementEnum.MoveNext() ) {
        X509ChainElement element = _certElementEnum.Current;

        // Contains keeps certificates that several chains share from being added twice.
        if( !rCertCollection.Contains( element.Certificate ) )
         rCertCollection.Add( element.Certificate );
       }

       break;

      case X509IncludeOption.ExcludeRoot:
       if( !chain.Build( cert ) )
        ThrowIfFailed( unchecked( (int) 0x800B010A ) ); // CERT_E_CHAINING

       // Chain elements run from the end certificate to the root, so the last element is skipped;
       // a three-element chain adds elements 0 and 1.
       for( int i = 0; i < chain.ChainElements.Count - 1; i++ ) {
        if( !rCertCollection.Contains( chain.ChainElements[i].Certificate ) )
         rCertCollection.Add( chain.ChainElements[i].Certificate );
       }

       break;

      case X509IncludeOption.EndCertOnly:
       if( !rCertCollection.Contains( cert ) )
        rCertCollection.Add( cert );

       break;
     }
    }
    return rCertCollection;
   }

   /// <summary>
   /// Converts a BouncyCastle attribute into a native CRYPT_ATTRIBUTE whose OID string and value
   /// blobs live in memory tracked by pointersToRelease, so the caller must keep that stack alive
   /// while the result is in use.
   /// </summary>
   public static CRYPT_ATTRIBUTE ConvertAttribute( Org.BouncyCastle.Asn1.Cms.Attribute attribute, Stack<PtrToRelease> pointersToRelease ) {
    if( attribute == null )
     throw new ArgumentNullException( "attribute" );
    if( pointersToRelease == null )
     throw new ArgumentNullException( "pointersToRelease" );

    int totalValueLength = 0;
    List<byte[]> encBytes = new List<byte[]>( attribute.AttrValues.Count );
    foreach( Asn1Encodable encodedAttribute in attribute.AttrValues ) {
     byte[] encAttribute = encodedAttribute.GetEncoded();
     // Values whose DER encoding is empty are dropped, so cValue counts only the values kept.
     if( encAttribute.Length > 0 ) {
      encBytes.Add( encAttribute );
      totalValueLength += encAttribute.Length;
     }
    }

    CRYPT_ATTRIBUTE rAttribute;
    rAttribute.pszObjId = attribute.AttrType.Id;
    rAttribute.cValue = (uint) encBytes.Count;
    // With no value bytes at all, rgValue is IntPtr.Zero and cValue is 0.
    rAttribute.rgValue = totalValueLength > 0 ? AllocHGlobal( totalValueLength * Marshal.SizeOf( typeof( CRYPT_DATA_BLOB ) ), pointersToRelease ) : IntPtr.Zero;
    for( int j = 0; j < encBytes.Count; j++ ) {
     byte[] encAttribute = encBytes[j];
     CRYPT_DATA_BLOB blob;
     blob.cbData = (uint) encAttribute.Length;
     blob.pbData = AllocHGlobal( encAttribute.Length, pointersToRelease );
     Marshal.Copy( encAttribute, 0, blob.pbData, encAttribute.Length );
     // Blob j is written at rgValue plus j times the size of CRYPT_DATA_BLOB.
     IntPtr pValue = new IntPtr( rAttribute.rgValue.ToInt64() + j * Marshal.SizeOf( typeof( CRYPT_DATA_BLOB ) ) );
     Marshal.StructureToPtr( blob, pValue, false );
    }

    return rAttribute;
   }

   /// <summary>
   /// Copies the bytes into unmanaged memory owned by pointersToRelease and returns a blob that
   /// points at it.
   /// </summary>
   public static CRYPT_DATA_BLOB GetBlob( byte[] data, Stack<PtrToRelease> pointersToRelease ) {
    if( data == null )
     throw new ArgumentNullException( "data" );
    if( pointersToRelease == null )
     throw new ArgumentNullException( "pointersToRelease" );

    CRYPT_DATA_BLOB blob;
    blob.cbData = (uint) data.Length;
    blob.pbData = AllocHGlobal( data.Length, pointersToRelease );
    Marshal.Copy( data, 0, blob.pbData, data.Length );

    return blob;
   }

   /// <summary>
   /// Throws a CryptographicException unless the certificate is inside its validity period, can be
   /// chained and, if it has a key usage extension, permits digital signatures.
   /// </summary>
   private static void VerifyCertificate( X509Certificate2 certificate ) {
    if( certificate == null )
     throw new ArgumentNullException( "certificate" );

    // not valid before
    // not valid after
    if( certificate.NotBefore > DateTime.Now ||
        certificate.NotAfter < DateTime.Now )
     throw new CryptographicException( unchecked( (int) 0x800B0101 ) ); // CERT_E_EXPIRED

    // valid for decoding
    X509Chain chain = new X509Chain();
    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
    if( !chain.Build( certificate ) )
     throw new CryptographicException( unchecked( (int) 0x800B010A ) ); // CERT_E_CHAINING

    // valid KeyUsage
    //oid="2.5.29.15"
    X509KeyUsageExtension keyUsage = certificate.Extensions["2.5.29.15"] as X509KeyUsageExtension;
    // A certificate without the key usage extension passes this check.
    if( keyUsage != null ) {
     if( ( keyUsage.KeyUsages & System.Security.Cryptography.X509Certificates.X509KeyUsageFlags.DigitalSignature ) == 0 )
      throw new CryptographicException( unchecked( (int) 0x800B0110 ) ); // CERT_E_WRONG_USAGE
    }
   }

   public void Sign( X509Certificate2Collection certificates, IO.Stream data, IO.Stream message, bool detached, X509IncludeOption includeOption, ProgressNotifier progressNotifier ) {
    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] > [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );

    // Every certificate is checked before anything is allocated, so an invalid one aborts signing
    // early.
    foreach( X509Certificate2 certificate in certificates )
     VerifyCertificate( certificate );

    Stack<PtrToRelease> pointersToRelease = new Stack<PtrToRelease>();

    // The output stream is kept in shared state, since encoded output arrives during
    // WriteToMessage rather than as a return value.
    m_outStream = message;

    X509Certificate2Collection chainCertCollection = new X509Certificate2Collection();

    CMSG_STREAM_INFO streamInfo = new CMSG_STREAM_INFO();
    // uint.MaxValue is the CryptoAPI indefinite-length value, which makes the streamed encoding
    // use indefinite-length content.
    streamInfo.cbContent = uint.MaxValue;
    streamInfo.pfnStreamOutput = new NativeMethods.PFN_CMSG_STREAM_OUTPUT( CmsgStreamOutputCallback );
    IntPtr pStreamInfo = StructureToPtr( streamInfo, pointersToRelease );

    CMSG_SIGNED_ENCODE_INFO encodedSignedInfo = new CMSG_SIGNED_ENCODE_INFO();
    encodedSignedInfo.cbSize = (uint) Marshal.SizeOf( encodedSignedInfo );
    encodedSignedInfo.cSigners = (uint) certificates.Count;

    // Managed staging buffer for the signer array: signer i occupies bytes i*S to (i+1)*S-1, where
    // S is the struct size.
    byte[] rgSigners = new byte[Marshal.SizeOf( typeof( CMSG_SIGNER_ENCODE_INFO ) ) * certificates.Count];
    // Providers stay open until the finally block, because each signer entry holds its provider
    // handle until the message has been encoded.
    CCryptProv[] arrayProv = new CCryptProv[certificates.Count];
    try {
     for( int iCount = 0; iCount < certificates.Count; iCount++ ) {

      // rather than going through certificates.FindByTimeValid
      // we know we've called VerifyCertificate() and are assured of validity

      X509Chain x509Chain = new X509Chain();
      x509Chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
      x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

      // Chain certificates are gathered exactly as in GetCertificateChain, merged across all
      // signers without duplicates.
      switch( includeOption ) {
       case X509IncludeOption.WholeChain:
        if( !x509Chain.Build( certificates[iCount] ) )
         ThrowIfFailed( unchecked( (int) 0x800B010A ) ); // CERT_E_CHAINING

        for( int iChainCount = 0; iChainCount < x509Chain.ChainElements.Count; iChainCount++ ) {
         if( !chainCertCollection.Contains( x509Chain.ChainElements[iChainCount].Certificate ) )
          chainCertCollection.Add( x509Chain.ChainElements[iChainCount].Certificate );
        }

        break;

       case X509IncludeOption.ExcludeRoot:
        if( !x509Chain.Build( certificates[iCount] ) )
         ThrowIfFailed( unchecked( (int) 0x800B010A ) ); // CERT_E_CHAINING

        for( int iChainCount = 0; iChainCount < x509Chain.ChainElements.Count - 1; iChainCount++ ) {
         if( !chainCertCollection.Contains( x509Chain.ChainElements[iChainCount].Certificate ) )
          chainCertCollection.Add( x509Chain.ChainElements[iChainCount].Certificate );
        }

        break;

       case X509IncludeOption.EndCertOnly:
        if( !chainCertCollection.Contains( certificates[iCount] ) )
         chainCertCollection.Add( certificates[iCount] );

        break;
      }

      CMSG_SIGNER_ENCODE_INFO encodedSignerInfo = new CMSG_SIGNER_ENCODE_INFO();
      encodedSignerInfo.cbSize = (uint) Marshal.SizeOf( encodedSignerInfo );
      // The certificate handle points to a CERT_CONTEXT, whose pCertInfo field comes after three
      // pointer-sized slots on both 32-bit and 64-bit.
      encodedSignerInfo.pCertInfo = Marshal.ReadIntPtr( certificates[iCount].Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size ); // CERT_INFO Marshalling failed ... using 3 * IntPtr.Size
      arrayProv[iCount] = new CCryptProv();
      ThrowIfFailed( arrayProv[iCount].Initialize( certificates[iCount], 0, out encodedSignerInfo.dwKeySpec ) );
      encodedSignerInfo.hCryptProv = arrayProv[iCount].GetHandle;
      // The hash algorithm OID is taken from the certificate's algorithm and stored as an ANSI
      // string.
      encodedSignerInfo.HashAlgorithm.pszObjId = StringToHGlobalAnsi( GetCryptAlgOID( certificates[iCount], NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID ), pointersToRelease );

      // Each signer struct is marshaled to unmanaged memory and its bytes are copied into its slot
      // in the staging buffer.
      Marshal.Copy( StructureToPtr( encodedSignerInfo, pointersToRelease ), rgSigners, Marshal.SizeOf( typeof( CMSG_SIGNER_ENCODE_INFO ) ) * iCount, Marshal.SizeOf( typeof( CMSG_SIGNER_ENCODE_INFO ) ) );
     }

     // With no certificates, cSigners is 0 and rgSigners is left unset.
     if( certificates.Count > 0 ) {
      encodedSignedInfo.rgSigners = AllocHGlobal( Marshal.SizeOf( typeof( CMSG_SIGNER_ENCODE_INFO ) ) * certificates.Count, pointersToRelease );
      Marshal.Copy( rgSigners, 0, encodedSignedInfo.rgSigners, rgSigners.Length );
     }

     uint count = (uint) chainCertCollection.Count;
     encodedSignedInfo.cCertEncoded = count;
     if( count > 0 ) {
      // The rgSigners variable is reused here to hold the encoded certificate array for
      // cCertEncoded entries.
      rgSigners = GetArrayOfEncodedCertificate( chainCertCollection, pointersToRelease );
      encodedSignedInfo.rgCertEncoded = AllocHGlobal( rgSigners.Length, pointersToRelease );
      Marshal.Copy( rgSigners, 0, encodedSignedInfo.rgCertEncoded, rgSigners.Length );
     }

     IntPtr pEncodedSignedInfo = StructureToPtr( encodedSignedInfo, pointersToRelease );

     // The detached flag leaves the content out of the message, and passing stream info makes the
     // encoder send its output to the callback.
     using( HCRYPTMSG hMsg = NativeMethods.CryptMsgOpenToEncode( ENCODING_TYPE_DER, (uint) ( detached ? NativeMethods.EncodedMessageTypes.CMSG_DETACHED_FLAG : 0 ), (uint) NativeMethods.MessageEncodingTypes.CMSG_SIGNED, pEncodedSignedInfo, IntPtr.Zero, pStreamInfo ) ) {
      if( hMsg.IsInvalid )
       ThrowIfFailed( AtlMethods.AtlHresultFromLastError() );

      WriteToMessage( data, hMsg, null, null, progressNotifier );
     }
    }
    finally {
     // Providers are released even if encoding throws; entries never created stay null and are
     // skipped.
     if( arrayProv != null ) {
      foreach( CCryptProv prov in arrayProv ) {
       if( prov != null )
        prov.Dispose();
      }
     }
    }

    // Native code holds only a function pointer to the callback, so the delegate must be kept
    // alive until streaming ends.
    GC.KeepAlive( streamInfo.pfnStreamOutput );
    GC.KeepAlive( pointersToRelease );

    if( TraceMethod != null )
     TraceMethod( string.Format( "[{0}] < [{1}] - ", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().ToString() ) );
   }
  }
 }
}
