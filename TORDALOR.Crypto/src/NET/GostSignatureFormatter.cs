/*
 * Registers the GOST types with a SignatureDescription and adapts signing to the .NET formatter
 * interface. The description names the key, digest, formatter and deformatter classes by
 * assembly-qualified name, so its factory methods can resolve them by name. The formatter reverses
 * the provider's signature bytes, and the deformatter reverses them back.
 */
using System;
using System.Security.Cryptography;

namespace TORDALOR.Crypto.NET
{
   public class GostSignatureDescription : SignatureDescription
   {
      public GostSignatureDescription()
      {
         KeyAlgorithm = typeof(GostSignature).AssemblyQualifiedName;
         DigestAlgorithm = typeof(GostHash).AssemblyQualifiedName;
         FormatterAlgorithm = typeof(GostSignatureFormatter).AssemblyQualifiedName;
         DeformatterAlgorithm = typeof(GostSignatureDeformatter).AssemblyQualifiedName;
      }
   }

   public class GostSignatureFormatter : AsymmetricSignatureFormatter
   {
      private GostSignature _key;

      public override byte[] CreateSignature(byte[] rgbHash)
      {
         var signature = _key.CreateSignature(rgbHash);
         // Reversed in place on the array returned by the key. This is the counterpart of the
         // deformatter's reversal.
         Array.Reverse(signature, 0, signature.Length);
         return signature;
      }

      public override void SetHashAlgorithm(string strName)
      {
      }

      public override void SetKey(AsymmetricAlgorithm key)
      {
         if(key == null)
         {
            throw new ArgumentNullException("key");
         }
         // A key of any other type throws InvalidCastException.
         _key = (GostSignature) key;
      }
   }
}
