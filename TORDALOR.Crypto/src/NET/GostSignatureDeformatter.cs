/*
 * Adapts GostSignature to the .NET deformatter interface. Signature bytes are reversed before
 * verification, undoing the reversal GostSignatureFormatter applies.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace TORDALOR.Crypto.NET
{
   public class GostSignatureDeformatter : AsymmetricSignatureDeformatter
   {
      private GostSignature _key;

      /// <summary>
      /// Ignored, because the caller supplies an already computed hash value.
      /// </summary>
      public override void SetHashAlgorithm(string strName)
      {
      }

      public override void SetKey(AsymmetricAlgorithm key)
      {
         if(key == null)
         {
            throw new ArgumentNullException("key");
         }
         
         // Any AsymmetricAlgorithm other than GostSignature throws InvalidCastException here.
         _key = (GostSignature) key;
      }

      public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
      {
         // Reversing a clone leaves the caller's signature array unchanged.
         var signature = (byte[]) rgbSignature.Clone();
         Array.Reverse(signature, 0, signature.Length);
         return _key.VerifySignature(rgbHash, signature);
      }
   }
}
