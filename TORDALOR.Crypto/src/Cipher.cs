/*
 * Encrypts and decrypts streams with a symmetric session key, using wrapper objects over a
 * CryptoAPI provider opened for a certificate. The single-recipient Encrypt creates the session
 * key, exports it encrypted for one recipient public key, and returns that blob with the IV.
 * Decrypt imports such a blob with the recipient's key and the sender's public key, sets the IV
 * and decrypts a given number of bytes. For several recipients, StartEncryption exports one
 * session key for each of them and returns the key object, which the caller then passes to the
 * three-argument Encrypt.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using TORDALOR.Crypto;
using TORDALOR.Crypto.Properties;

namespace TORDALOR.Crypto
{
    internal static class Cipher
    {
        private const uint CALG_G28147 = 0x661E;
        private const uint CALG_SIMPLE_EXPORT = 0x6620;

        /// <summary>
        /// Turns a result code from the wrapper calls into a Win32Exception carrying that code
        /// whenever WinError.FAILED reports failure, so the first failing step stops the method.
        /// </summary>
        public static void ThrowIfFailed(int hr)
        {
            if (WinError.FAILED(hr))
                throw new Win32Exception(hr);
        }

        /// <summary>
        /// Зашифровать поток с помоью случайного симметричного ключа
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="recipientPublicKey">ОБъект RecepientPublicKey</param>
        /// <param name="key">Зашифрованный распределенный симметричный ключ, экспортированный с помощью ::CryptExportKey</param>
        /// <param name="iv">Вектор инициализации CBC-шифра</param>
        /// <param name="inData">Входной поток данных</param>
        /// <param name="outData">Выходной поток данных</param>
        public static void Encrypt(X509Certificate2 sender, byte[] recipientPublicKey, out byte[] key, out byte[] iv, Stream inData, Stream outData)
        {
            key = null;
            iv = null;
            uint keySpec;
            CCryptProv hMyProv = new CCryptProv();
            // The provider is opened for the sender certificate, with the cache flag taken from
            // Settings.Default.UseCache, and reports the keySpec that selects the sender's own key
            // in the next step.
            ThrowIfFailed(hMyProv.Initialize(sender, Settings.Default.UseCache ? 1u : 0u, out keySpec));

            CCryptUserKey myKey = new CCryptUserKey();
            ThrowIfFailed(myKey.Initialize(hMyProv, keySpec));

            CCryptImportKey cRecipientPublicKey = new CCryptImportKey();
            ThrowIfFailed(cRecipientPublicKey.Initialize(hMyProv, recipientPublicKey, myKey, 0));

            CCryptRandomKey cSessionKey = new CCryptRandomKey();
            ThrowIfFailed(cSessionKey.Initialize(hMyProv, CALG_G28147));

            // The export algorithm must be set on the imported recipient key before
            // ExportSimpleBlob writes the session key, encrypted under that key, into key.
            ThrowIfFailed(cRecipientPublicKey.SetAlgId(CALG_SIMPLE_EXPORT, 0));
            ThrowIfFailed(cSessionKey.ExportSimpleBlob(cRecipientPublicKey, 0, out key));
            ThrowIfFailed(cSessionKey.GetIV(out iv));

            const int BUFFER_SIZE = 1024 * 32;
            byte[] buffer = new byte[BUFFER_SIZE];
            for (;;)
            {
                // Data goes through in 32 KB chunks until Read returns 0; because cnt is unsigned,
                // the <= 0 test only catches that zero.
                uint cnt = (uint)inData.Read(buffer, 0, buffer.Length);
                if (cnt <= 0) break;

                ThrowIfFailed(cSessionKey.Encrypt(false, buffer, ref cnt, new CCryptHash()));
                // When one stream is both input and output, the position moves back by cnt so the
                // encrypted chunk overwrites the chunk just read; negating a uint yields a long,
                // so the offset is negative.
                if (inData == outData)
                    outData.Seek(-cnt, SeekOrigin.Current);

                outData.Write(buffer, 0, (int)cnt);
            }
        }

        /// <summary>
        /// Расшифровать поток
        /// </summary>
        /// <param name="senderPublicKey">Открытый ключ отправителя, использованный для шифрования. Экспортированный функцией CryptExportKey</param>
        /// <param name="recipient">Получатель, расшифровывающий данные</param>
        /// <param name="key">Зашифрованный сессионный ключ. Экспортированный функцией CryptExportKey</param>
        /// <param name="iv">Вектор иниализации</param>
        /// <param name="inData">Входной поток данных</param>
        /// <param name="outData">Выходной поток данных</param>
        /// <param name="lenght">Длина расшифрованных данных</param>
        public static void Decrypt(byte[] senderPublicKey, X509Certificate2 recipient, byte[] key, byte[] iv, Stream inData, Stream outData, long lenght)
        {
            uint keySpec;
            CCryptProv hMyProv = new CCryptProv();
            ThrowIfFailed(hMyProv.Initialize(recipient, Settings.Default.UseCache && Settings.Default.UseCache ? 1u : 0u, out keySpec));

            CCryptUserKey myKey = new CCryptUserKey();
            ThrowIfFailed(myKey.Initialize(hMyProv, keySpec));

            CCryptImportKey cSenderPublicKey = new CCryptImportKey();
            ThrowIfFailed(cSenderPublicKey.Initialize(hMyProv, senderPublicKey, myKey, 0));

            // The sender key gets CALG_SIMPLE_EXPORT only when the session key blob is longer than
            // 24 bytes; a blob of 24 bytes or fewer is imported with the key's algorithm left as
            // it was.
            if (key.Length > 24)
            {
                ThrowIfFailed(cSenderPublicKey.SetAlgId(CALG_SIMPLE_EXPORT, 0));
            }

            CCryptImportKey cSessionKey = new CCryptImportKey();
            ThrowIfFailed(cSessionKey.Initialize(hMyProv, key, cSenderPublicKey, 0));
            ThrowIfFailed(cSessionKey.SetIV(iv));

            const int BUFFER_SIZE = 1024 * 32;
            byte[] buffer = new byte[BUFFER_SIZE];
            long size = lenght;

            while (size > 0)
            {
                // At most lenght bytes are read. For lenght 40000 the reads ask for 32768 and then
                // 7232 bytes, and a read of 0 before size reaches 0 ends the loop early.
                uint cnt = (uint)inData.Read(buffer, 0, (int)Math.Min(buffer.Length, size));
                size -= cnt;
                if (cnt <= 0) break;
                ThrowIfFailed(cSessionKey.Decrypt(false, buffer, ref cnt, new CCryptHash()));

                if (inData == outData)
                    outData.Seek(-cnt, SeekOrigin.Current);
                
                outData.Write(buffer, 0, (int)cnt);
            }
        }

        /// <summary>
        /// Экспортировать публичный ключ сертификата в массив байт
        /// </summary>
        /// <param name="certificate">Сертификат-источник</param>
        public static byte[] ExportPublicKey(X509Certificate2 certificate)
        {
            // Both the provider and the imported certificate key are disposed on return; only the
            // exported blob leaves the method.
            using (var csp = ThreadVerifyProvider.Provider)
            {
                using (CCryptImportKey key = new CCryptImportKey())
                {
                    ThrowIfFailed(key.Initialize(csp, certificate));
                    byte[] res;
                    ThrowIfFailed(key.ExportPublicKeyBlob(out res));
                    return res;
                }
            }
        }

        /// <summary>
        /// Подготовка к шифрованию
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="recipientPublicKeys">Открытые ключи получателей</param>
        /// <param name="keys">Сессионный ключ, зашифрованный для каждого получателя</param>
        /// <param name="iv">Вектор инициализации</param>
        /// <param name="cSessionKey">Сессионный ключ шифрования</param>
        public static void StartEncryption(X509Certificate2 sender, byte[][] recipientPublicKeys, out byte[][] keys, out byte[] iv, out CCryptRandomKey cSessionKey)
        {
            // keys[i] receives the blob for recipientPublicKeys[i]; an empty array yields no
            // blobs, though the session key and IV are still created.
            keys = new byte[recipientPublicKeys.Length][];
            iv = null;
            uint keySpec;
            CCryptProv hMyProv = new CCryptProv();
            ThrowIfFailed(hMyProv.Initialize(sender, Settings.Default.UseCache ? 1u : 0u, out keySpec));

            CCryptUserKey myKey = new CCryptUserKey();
            ThrowIfFailed(myKey.Initialize(hMyProv, keySpec));

            cSessionKey = new CCryptRandomKey();
            ThrowIfFailed(cSessionKey.Initialize(hMyProv, CALG_G28147));

            for (int i = 0; i < recipientPublicKeys.Length; i++)
            {
                CCryptImportKey cRecipientPublicKey = new CCryptImportKey();
                ThrowIfFailed(cRecipientPublicKey.Initialize(hMyProv, recipientPublicKeys[i], myKey, 0));
                ThrowIfFailed(cRecipientPublicKey.SetAlgId(CALG_SIMPLE_EXPORT, 0));
                // The one session key is exported under each recipient's key, so every recipient
                // can recover the same key.
                ThrowIfFailed(cSessionKey.ExportSimpleBlob(cRecipientPublicKey, 0, out keys[i]));
            }
            ThrowIfFailed(cSessionKey.GetIV(out iv));
        }

        /// <summary>
        /// Зашифровать поток с помоью случайного симметричного ключа
        /// </summary>
        /// <param name="cSessionKey">Сессионный ключ шифрования</param>
        /// <param name="inData">Входной поток данных</param>
        /// <param name="outData">Выходной поток данных</param>
        public static void Encrypt(CCryptRandomKey cSessionKey, Stream inData, Stream outData)
        {
            // This uses the same chunk loop and in-place rule as the single-recipient Encrypt,
            // with the key from StartEncryption.
            const int BUFFER_SIZE = 1024 * 32;
            byte[] buffer = new byte[BUFFER_SIZE];
            for (; ; )
            {
                uint cnt = (uint)inData.Read(buffer, 0, buffer.Length);
                if (cnt <= 0) break;
                ThrowIfFailed(cSessionKey.Encrypt(false, buffer, ref cnt, new CCryptHash()));
                if (inData == outData)
                    outData.Seek(-cnt, SeekOrigin.Current);

                outData.Write(buffer, 0, (int)cnt);
            }
        }
    }
}
