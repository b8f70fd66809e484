/*
 * Computes GOST 34.11 digests through a native provider. The constructor opens a verify-only
 * provider context, and the hash object is created from it. HashCore feeds each chunk to the
 * native hash, and HashFinal reads the value back. Initialize swaps in a new hash object on the
 * same provider context. Every native result code goes through ThrowIfFailed.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel;

namespace TORDALOR.Crypto.NET
{
   public class GostHash : HashAlgorithm
   {
      private static readonly uint ProvType = ThreadVerifyProvider.DefaultProviderType;

      private readonly CCryptProv _cProv = new CCryptProv();
      private CCryptGOST3411Hash _cHash = new CCryptGOST3411Hash();


      public GostHash()
      {
         ThrowIfFailed(_cProv.InitVerifyContext(ProvType, null, 0));
         ThrowIfFailed(_cHash.Initialize(_cProv));
      }

      /// <summary>
      /// The argument order is count, then offset. When count equals the whole array length, the
      /// array is passed as it is. Otherwise the count bytes starting at offset are copied into a
      /// new array. For example, a 10-byte array with offset 2 and count 5 yields a 5-byte copy of
      /// bytes 2 to 6.
      /// </summary>
      public static byte[] GetBuffer(byte[] buffer, int count, int offset)
      {
         if(buffer.Length == count)
         {
            return buffer;
         }
         var input = new byte[count];
         Buffer.BlockCopy(buffer, offset, input, 0, count);
         return input;
      }

      protected override void HashCore(byte[] array, int ibStart, int cbSize)
      {
         ThrowIfFailed(_cHash.AddData(GetBuffer(array, cbSize, ibStart), (uint) cbSize, 0));
      }

      protected override byte[] HashFinal()
      {
         byte[] result;
         ThrowIfFailed(_cHash.GetValue(out result));
         return result;
      }

      /// <summary>
      /// Discards the native hash object and builds a fresh one, so the next data starts a new
      /// digest rather than continuing the old one.
      /// </summary>
      public override void Initialize()
      {
         _cHash.Dispose();
         _cHash = new CCryptGOST3411Hash();
         ThrowIfFailed(_cHash.Initialize(_cProv));
      }

      /// <summary>
      /// Any code that WinError.FAILED reports as a failure becomes a Win32Exception carrying that
      /// code.
      /// </summary>
      private static void ThrowIfFailed(int hr)
      {
         if(WinError.FAILED(hr))
         {
            throw new Win32Exception(hr);
         }
      }
   }
}
