/*
 * Signs and verifies precomputed GOST hash values using a certificate's keys through a native
 * provider. The constructor opens the provider, imports the certificate's public key and creates
 * one hash object, all bound to that provider. CreateSignature and VerifySignature both load the
 * supplied hash value into that shared hash object before signing or verifying, overwriting
 * whatever value it held. The XML, CSP-blob and algorithm-name members throw
 * NotSupportedException.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace TORDALOR.Crypto.NET
{
   public class GostSignature : AsymmetricAlgorithm, ICspAsymmetricAlgorithm
   {
      public static void ThrowIfFailed(int hr)
      {
         if(WinError.FAILED(hr))
         {
            throw new Win32Exception(hr);
         }
      }
      /// <summary>
      /// Assigned only when the certificate has a private key. Otherwise it stays 0, and this value
      /// is passed to Sign.
      /// </summary>
      private readonly uint _dwKeySpec;

      private static readonly uint ProvType = ThreadVerifyProvider.DefaultProviderType;

      private readonly CCryptProv _cProv = new CCryptProv();
      private readonly CCryptGOST3411Hash _cHash = new CCryptGOST3411Hash();
      private readonly CCryptImportKey _cPubKey = new CCryptImportKey();

      /// <summary>
      /// With a private key the provider opens the certificate's key container and records its key
      /// spec. Without one, a verify-only context is opened, so CreateSignature can work only in
      /// the first case. The public key is imported in both, for VerifySignature.
      /// </summary>
      public GostSignature(X509Certificate2 certificate)
      {
         if(certificate.HasPrivateKey)
         {
            ThrowIfFailed(_cProv.Initialize(certificate, 1, out _dwKeySpec));
         }
         else
         {
            ThrowIfFailed(_cProv.InitVerifyContext(ProvType, null, 0));
         }
         var key = Cipher.ExportPublicKey(certificate);
         ThrowIfFailed(_cPubKey.Initialize(_cProv, key, new CCryptKey(), 0));
         ThrowIfFailed(_cHash.Initialize(_cProv));
      }

      /// <summary>
      /// Releases the hash object and the imported key before the provider context they were
      /// created from.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         _cHash.Dispose();
         _cPubKey.Dispose();
         _cProv.Dispose();
      }

      public override void FromXmlString(string xmlString)
      {
         throw new NotSupportedException();
      }

      public override string KeyExchangeAlgorithm
      {
         get { throw new NotSupportedException(); }
      }

      public override string SignatureAlgorithm
      {
         get { throw new NotSupportedException(); }
      }

      public override string ToXmlString(bool includePrivateParameters)
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// rgbHash must already be a finished digest. SetValue replaces the hash object's value, and
      /// Sign then uses the key spec recorded by the constructor. The signature comes back in the
      /// provider's byte order.
      /// </summary>
      public byte[] CreateSignature(byte[] rgbHash)
      {
         ThrowIfFailed(_cHash.SetValue(rgbHash));
         byte[] signature;
         ThrowIfFailed(_cHash.Sign(out signature, 0, _dwKeySpec));
         return signature;
      }

      public bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
      {
         ThrowIfFailed(_cHash.SetValue(rgbHash));
         // Only a 0 result counts as valid. Any other code yields false instead of throwing,
         // whereas a failing SetValue does throw.
         return 0 == _cHash.VerifySignature(rgbSignature, _cPubKey, 0);
      }

      public CspKeyContainerInfo CspKeyContainerInfo
      {
         get { throw new NotSupportedException(); }
      }

      public byte[] ExportCspBlob(bool includePrivateParameters)
      {
         throw new NotSupportedException();
      }

      public void ImportCspBlob(byte[] rawData)
      {
         throw new NotSupportedException();
      }
   }
}
