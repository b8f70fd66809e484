/*
 * Wraps certificate lookup, session-key encryption, decryption and signing around the Cipher,
 * Signature and SignatureUni calls, and adds parsing helpers for distinguished names, base64 text
 * and serial numbers. A single private Helper instance holds two caches, one for the personal
 * ("My") store and one for the address book. Each cache is a thumbprint-keyed dictionary of
 * CertificateItem guarded by its own lock. The public static methods resolve thumbprints through
 * FindMyCertificate, FindAddressBookCertificate or FindAllCertificate, which check the cache
 * before CertificateStore and throw CertificateNotFoundException on a miss. Encryption is
 * two-step: GetEncryptor creates the session key inside an Encryptor, then Encrypt streams data
 * with it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;

namespace TORDALOR.Crypto
{
  public class Helper
  {
    /// <summary>
    /// The constructor is private, so the static Instance below is the one object that owns the
    /// store caches.
    /// </summary>
    private Helper() { }

    /// <summary>
    /// Signature of the callback that FindMyCertificate uses to name an endpoint in its not-found
    /// message.
    /// </summary>
    public delegate string GetEndpointByThumbprint(string thunmbprint);

    /// <summary>
    /// Must be assigned before any My-store lookup can fail, because FindMyCertificate invokes it
    /// without a check while it builds the exception message.
    /// </summary>
    public static GetEndpointByThumbprint GetEndpointByThumbprintEntry;

    public delegate void CertificateValidatorDelegate(X509Certificate2 cert);

    /// <summary>
    /// HaveRightsToRegAbonent compares each enhanced key usage value to this string by exact match.
    /// </summary>
    const string AbonentRegOID = "1.2.643.3.126.12.3";

    public static int VerifyHash(X509Certificate2 certificate, byte[] hashValue, byte[] pSignature)
    {
      // The certificate is wrapped only to export its public key; it does not go into the store
      // cache.
      CertificateItem certificateItem = new CertificateItem(certificate);
      // The integer result code from Signature.VerifyHash is returned unchanged.
      return Signature.VerifyHash(certificateItem.PublicKey, hashValue, pSignature);
    }

    #region class Encryptor

    /// <summary>
    /// Holds the per-message encryption state: IV, one encrypted session key per recipient and the
    /// session key itself, which stays private so that Encrypt can reuse it.
    /// </summary>
    public class Encryptor
    {
      /// <summary>
      /// The fields below are public and writable; GetEncryptor fills SenderCN and RecipientCNs
      /// after construction.
      /// </summary>
      public byte[] IV;
      public string SenderCN;
      public string[] RecipientCNs;
      public byte[][] EncryptedKeys;
      /// <summary>
      /// Session key produced by StartEncryption and reused by every Encrypt call on this instance.
      /// </summary>
      CCryptRandomKey cSessionKey;

      public string RecipientCN
      {
        // Returns the first recipient name; GetEncryptor fills RecipientCNs in the same order as
        // its input.
        get { return RecipientCNs[0]; }
      }

      public byte[] EncryptedKey
      {
        // Returns the first entry of the key array that StartEncryption wrote for the recipients.
        get { return EncryptedKeys[0]; }
      }

      internal Encryptor(X509Certificate2 sender, byte[][] recipientPublicKeys)
      {
        // All shared state (encrypted keys, IV, session key) is created here, so an Encryptor can
        // be used as soon as it is constructed.
        Cipher.StartEncryption(sender, recipientPublicKeys, out EncryptedKeys, out IV, out cSessionKey);
      }

      /// <summary>
      ///  Операция шифрует данные с исползованием ключа, полученного из функции StartEncryption
      /// </summary>
      /// <param name="inData"></param>
      /// <param name="outData"></param>
      public void Encrypt(Stream inData, Stream outData)
      {
        // Both streams belong to the caller; this call only passes them on with the stored session
        // key.
        Cipher.Encrypt(cSessionKey, inData, outData);
      }

    }

    #endregion

    #region class CertificateItem

    /// <summary>
    /// Computes the CN and the exported public key once, so a cached item can be reused without
    /// reading the certificate again.
    /// </summary>
    class CertificateItem
    {
      public X509Certificate2 Certificate;
      public byte[] PublicKey;
      public string CN;

      public CertificateItem(X509Certificate2 certificate)
      {
        // If the subject has no CN, GetNameComponent gives string.Empty rather than null.
        CN = GetNameComponent(certificate.SubjectName, "CN");
        PublicKey = Cipher.ExportPublicKey(certificate);
        Certificate = certificate;
      }
    }

    #endregion

    #region class StoreItem

    class StoreItem
    {
      /// <summary>
      /// Locks only this store's dictionary; each store has its own lock.
      /// </summary>
      public object oLock = new object();
      /// <summary>
      /// Keyed by the thumbprint string exactly as the caller passed it; the default comparer is
      /// case-sensitive, so "ab12" and "AB12" make two entries.
      /// </summary>
      public Dictionary<string, CertificateItem> CertificateItems = new Dictionary<string, CertificateItem>();

      public StoreItem(string name)
      {
      }
    }

    #endregion

    /// <summary>
    /// Created once at type initialization; every static method goes through it to reach the two
    /// caches.
    /// </summary>
    static  Helper Instance = new Helper();

    StoreItem MyStore = new StoreItem("My");
    StoreItem AddressBookStore = new StoreItem("AddressBook");


    #region static: GetEncryptor

    /// <summary>
    /// Выполняет операции начала шифрования данных (--- получения сессионного ключа)
    /// На получателя - билатериально зашифрованный ключ.
    /// Если получателей несколько, то надо воспользоваться соответствующей перегрузческой функцией.
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток сертификата отправителя в своем контейнере сертификатов</param>
    /// <param name="recipientCertificate">Сертификат получателя, расшифровывающего сообщение</param>
    /// <returns>Шифратор, содержащий зашифрованный ключ, IV и готовый к выполению функции шифрования данных</returns>
    public static Encryptor GetEncryptor(string senderThumbprint, X509Certificate2 recipientCertificate)
    {
      // Wraps the one certificate in an array and uses the multi-recipient path.
      return GetEncryptor(senderThumbprint, new X509Certificate2[] { recipientCertificate });
    }

    /// <summary>
    ///  Выполняет операции начала шифрования данных (--- получения сессионного ключа)
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток сертификата отправителя в своем контейнере сертификатов</param>
    /// <param name="recipientThumbprint">Отпечаток сертификата получателя, расшифровывающего сообщение, в своем контейнере адресной книги</param>
    /// <returns>Шифратор, содержащий зашифрованный ключ, IV и готовый к выполению функции шифрования данных</returns>
    public static Encryptor GetEncryptor(string senderThumbprint, string recipientThumbprint)
    {
      // Wraps the one thumbprint in an array and uses the multi-recipient path.
      return GetEncryptor(senderThumbprint, new string[] { recipientThumbprint });
    }


    public static Encryptor GetEncryptor(string senderThumbprint, string[] recipientThumbprints)
    {
      // The sender must be in the My store, because its private key is needed.
      var senderItem = Instance.FindMyCertificate(senderThumbprint);

      byte[][] keys = new byte[recipientThumbprints.Length][];
      string[] recipientCNs = new string[recipientThumbprints.Length];

      // Recipients are looked up only in the address book. Any missing thumbprint throws here,
      // before an Encryptor and its session key are created.
      for (int i = 0; i < recipientThumbprints.Length; ++i)
      {
        var recipientItem = Instance.FindAddressBookCertificate(recipientThumbprints[i]);
        keys[i] = recipientItem.PublicKey;
        recipientCNs[i] = recipientItem.CN;
      }

      // The order of keys matches the order of recipientThumbprints, and recipientCNs uses the
      // same index.
      var result = new Encryptor(senderItem.Certificate, keys);
      result.SenderCN = senderItem.CN;
      result.RecipientCNs = recipientCNs;
      return result;
    }


    /// <summary>
    /// Выполняет операции начала шифрования данных (--- получения сессионного ключа)
    /// На каждого получателя - билатериально зашифрованный ключ.
    /// Если нужен один получатель, то надо воспользоваться соответствующей перегрузческой функцией.
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток сертификата отправителя в своем контейнере сертификатов</param>
    /// <param name="recipientCertificate">Сертификаты получателей, расшифровывающих сообщение</param>
    /// <returns>Шифратор, содержащий зашифрованный ключ, IV и готовый к выполению функции шифрования данных</returns>
    public static Encryptor GetEncryptor(string senderThumbprint, X509Certificate2[] recipientCertificates)
    {
      // Same flow as the thumbprint overload, except that recipient certificates are used as given
      // and never cached.
      var senderItem = Instance.FindMyCertificate(senderThumbprint);

      byte[][] keys = new byte[recipientCertificates.Length][];
      string[] recipientCNs = new string[recipientCertificates.Length];

      for (int i = 0; i < recipientCertificates.Length; ++i)
      {
        var recipientItem = new CertificateItem(recipientCertificates[i]);
        keys[i] = recipientItem.PublicKey;
        recipientCNs[i] = recipientItem.CN;
      }

      var result = new Encryptor(senderItem.Certificate, keys);
      result.SenderCN = senderItem.CN;
      result.RecipientCNs = recipientCNs;
      return result;
    }

    #endregion


    #region 1

    /// <summary>
    /// Выполняет операцию расшифрования:
    /// 1. Расшифрование сессионного ключа при помощи ассимитричного алгоритма - сертификат отпечатка извлекается из хранилища сертификатов Personal
    /// 2. Расшифрование данных при помощи сессионного ключа
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток отправителя</param>
    /// <param name="recipientThumbprint">Отпечаток получателя (в контейнере Personal)</param>
    /// <param name="pEncryptedKey">Зашифрованный сессионный ключ</param>
    /// <param name="pIV">IV</param>
    /// <param name="inData">Поток данных для расшифрования</param>
    /// <param name="outData">Выходной поток данных</param>
    /// <param name="length">Длина расшифровываемого сообщения</param>
    public static void Decrypt(string senderThumbprint, string recipientThumbprint, byte[] pEncryptedKey, byte[] pIV, System.IO.Stream inData, System.IO.Stream outData, long length)
    {
      // The sender's public key comes from the address book, and the recipient certificate (holder
      // of the private key) comes from the My store.
      CertificateItem senderItem = Instance.FindAddressBookCertificate(senderThumbprint);

      CertificateItem recipientItem = Instance.FindMyCertificate(recipientThumbprint);

      // Both lookups have already succeeded or thrown before this call, so Cipher.Decrypt always
      // receives non-null inputs.
      Cipher.Decrypt(senderItem.PublicKey, recipientItem.Certificate, pEncryptedKey, pIV, inData, outData, length);
    }


    /// <summary>
    /// Выполняет операцию расшифрования:
    /// 1. Расшифрование сессионного ключа при помощи ассимитричного алгоритма - сертификат отпечатка извлекается из хранилища сертификатов Personal
    /// 2. Расшифрование данных при помощи сессионного ключа
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток отправителя</param>
    /// <param name="recipientThumbprint">Отпечаток получателя (в контейнере Personal)</param>
    /// <param name="pEncryptedKey">Зашифрованный сессионный ключ</param>
    /// <param name="pIV">IV</param>
    /// <param name="inData">Поток данных для расшифрования</param>
    /// <param name="outData">Выходной поток данных</param>
    /// <param name="length">Длина расшифровываемого сообщения</param>
    public static void Decrypt(X509Certificate2 senderCertificate, string recipientThumbprint, byte[] pEncryptedKey, byte[] pIV, Stream inData, Stream outData, long length)
    {
      // The sender certificate is used directly instead of being looked up by thumbprint.
      CertificateItem senderItem = new CertificateItem(senderCertificate);

      CertificateItem recipientItem = Instance.FindMyCertificate(recipientThumbprint);

      Cipher.Decrypt(senderItem.PublicKey, recipientItem.Certificate, pEncryptedKey, pIV, inData, outData, length);
    }


    /// <summary>
    /// Выполняет операцию расшифрования:
    /// 1. Расшифрование сессионного ключа при помощи ассимитричного алгоритма - сертификат отпечатка извлекается из хранилища сертификатов Personal
    /// 2. Расшифрование данных при помощи сессионного ключа
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток отправителя</param>
    /// <param name="recipientThumbprint">Отпечаток получателя (в контейнере Personal)</param>
    /// <param name="pEncryptedKey">Зашифрованный сессионный ключ</param>
    /// <param name="pIV">IV</param>
    /// <param name="data">Поток расшифровываемых и </param>
    public static void Decrypt(string senderThumbprint, string recipientThumbprint, byte[] pEncryptedKey, byte[] pIV, Stream data)
    {
      // The same stream is both input and output, and the length is the remaining bytes. For
      // example, Length 100 at Position 10 gives 90.
      Decrypt(senderThumbprint, recipientThumbprint, pEncryptedKey, pIV, data, data, data.Length - data.Position);
    }

    /// <summary>
    /// Выполняет операцию расшифрования:
    /// 1. Расшифрование сессионного ключа при помощи ассимитричного алгоритма - сертификат отпечатка извлекается из хранилища сертификатов Personal
    /// 2. Расшифрование данных при помощи сессионного ключа
    /// </summary>
    /// <param name="senderThumbprint">Отпечаток отправителя</param>
    /// <param name="recipientThumbprint">Отпечаток получателя (в контейнере Personal)</param>
    /// <param name="pEncryptedKey">Зашифрованный сессионный ключ</param>
    /// <param name="pIV">IV</param>
    /// <param name="data">Поток расшифровываемых и </param>
    public static void Decrypt(X509Certificate2 senderCertificate, string recipientThumbprint, byte[] pEncryptedKey, byte[] pIV, Stream data)
    {
      // Same single-stream convention as the thumbprint overload: the remaining bytes from the
      // current Position are decrypted in place.
      Decrypt(senderCertificate, recipientThumbprint, pEncryptedKey, pIV, data, data, data.Length - data.Position);
    }

    #endregion

    #region 2

    public static byte[] Sign(string thumbprint, Stream data, out byte[] pPublicKey)
    {
      Instance.FindMyCertificate(thumbprint);
      string CN;
      // The CN from the full overload is received into a local variable and then discarded.
      return Sign(thumbprint, data, out pPublicKey, out CN);
    }

    public static byte[] Sign(string thumbprint, Stream data, out byte[] pPublicKey, out string CN)
    {
      // The signer must be in the My store; on a miss FindMyCertificate throws with the endpoint
      // text.
      var senderItem = Instance.FindMyCertificate(thumbprint);
      CN = senderItem.CN;
      pPublicKey = senderItem.PublicKey;
      // pPublicKey and CN are assigned from the cached item before the signature is made.
      return Signature.Sign(senderItem.Certificate, data);
    }


    public static byte[] Sign(string thumbprint, Stream data)
    {
      // Same lookup as above, but only the signature bytes are returned.
      return Signature.Sign(Instance.FindMyCertificate(thumbprint).Certificate, data);
    }

    public static byte[] SignHash(string thumbprint, byte[] hashValue, out byte[] pPublicKey, out string CN)
    {
      var senderItem = Instance.FindMyCertificate(thumbprint);
      CN = senderItem.CN;
      pPublicKey = senderItem.PublicKey;
      // Signs a precomputed hash instead of streaming the data.
      return Signature.SignHash(senderItem.Certificate, hashValue);
    }

    /// <summary>
    /// Resolves the signer and then verifies. A caller-supplied finder is tried first; if the
    /// finder is null or returns null, the cached stores are searched.
    /// </summary>
    public static int Verify(string thumbprint, Stream data, byte[] pSignature, out X509Certificate2 certificate, CertificateValidatorDelegate certificateValidator, CertificateFindDelegate certificateFinder)
    {
      CertificateItem senderItem = null;

      if (certificateFinder != null)
      {
        var senderCert = certificateFinder(thumbprint);
        if (senderCert != null)
        {
          // The validator runs on a certificate from the finder, and also in FindAllCertificate on
          // the fallback path, so it must not be null.
          certificateValidator(senderCert);
          // A certificate from the finder is wrapped fresh and not added to any cache.
          senderItem = new CertificateItem(senderCert);
        }
      }
      if (senderItem == null)
      {
        // On this path a not-found thumbprint throws CertificateNotFoundException, which names
        // both stores.
        senderItem = Instance.FindAllCertificate(thumbprint, certificateValidator);
      }
      // The out certificate is set before verification, so a caller sees which certificate was
      // used even when the result code reports a mismatch.
      certificate = senderItem.Certificate;
      return Signature.Verify(senderItem.PublicKey, data, pSignature);
    }

    public static int Verify(X509Certificate2 certificate, Stream data, byte[] pSignature)
    {
      CertificateItem certificateItem = new CertificateItem(certificate);
      // No store or validator is involved; the given certificate's public key is used directly.
      return Signature.Verify(certificateItem.PublicKey, data, pSignature);
    }

    /// <summary>
    /// Resolves the signer in the same order as Verify, then checks a precomputed hash.
    /// </summary>
    public static int VerifyHash(string thumbprint, byte[] hashValue, byte[] pSignature, out X509Certificate2 certificate, CertificateValidatorDelegate certificateValidator, CertificateFindDelegate certificateFinder)
    {
      CertificateItem senderItem = null;

      if (certificateFinder != null)
      {
        var senderCert = certificateFinder(thumbprint);
        if (senderCert != null)
        {
          certificateValidator(senderCert);
          senderItem = new CertificateItem(senderCert);
        }
      }
      if (senderItem == null)
      {
        senderItem = Instance.FindAllCertificate(thumbprint, certificateValidator);
      }
      certificate = senderItem.Certificate;
      return Signature.VerifyHash(senderItem.PublicKey, hashValue, pSignature);
    }

    #endregion

    #region 3


    /// <summary>
    /// Same as Sign, but the signature comes from SignatureUni.
    /// </summary>
    public static byte[] SignUni(string thumbprint, Stream data, out byte[] pPublicKey)
    {
      Instance.FindMyCertificate(thumbprint);
      string CN;
      return SignUni(thumbprint, data, out pPublicKey, out CN);
    }

    public static byte[] SignUni(string thumbprint, Stream data, out byte[] pPublicKey, out string CN)
    {
      var senderItem = Instance.FindMyCertificate(thumbprint);
      CN = senderItem.CN;
      pPublicKey = senderItem.PublicKey;
      // pPublicKey and CN come from the cached item before SignatureUni produces the signature.
      return SignatureUni.Sign(senderItem.Certificate, data);
    }

    public static byte[] SignUni(string thumbprint, Stream data)
    {
      return SignatureUni.Sign(Instance.FindMyCertificate(thumbprint).Certificate, data);
    }

    public static byte[] SignHashUni(string thumbprint, byte[] hashValue, out byte[] pPublicKey, out string CN)
    {
      var senderItem = Instance.FindMyCertificate(thumbprint);
      CN = senderItem.CN;
      pPublicKey = senderItem.PublicKey;
      return SignatureUni.SignHash(senderItem.Certificate, hashValue);
    }

    /// <summary>
    /// Resolves the signer in the same order as Verify.
    /// </summary>
    public static int VerifyUni(string thumbprint, Stream data, byte[] pSignature, out X509Certificate2 certificate, CertificateValidatorDelegate certificateValidator, CertificateFindDelegate certificateFinder)
    {
      CertificateItem senderItem = null;

      if (certificateFinder != null)
      {
        var senderCert = certificateFinder(thumbprint);
        if (senderCert != null)
        {
          certificateValidator(senderCert);
          senderItem = new CertificateItem(senderCert);
        }
      }
      if (senderItem == null)
      {
        senderItem = Instance.FindAllCertificate(thumbprint, certificateValidator);
      }
      certificate = senderItem.Certificate;
      // Unlike Verify, this passes the certificate's public-key algorithm OID on to SignatureUni.
      return SignatureUni.Verify(senderItem.PublicKey, data, pSignature, certificate.PublicKey.Oid.Value);
    }

    public static int VerifyUni(X509Certificate2 certificate, Stream data, byte[] pSignature)
    {
      CertificateItem certificateItem = new CertificateItem(certificate);
      // Passes the given certificate's public-key algorithm OID to SignatureUni.
      return SignatureUni.Verify(certificateItem.PublicKey, data, pSignature, certificate.PublicKey.Oid.Value);
    }

    public static int VerifyHashUni(string thumbprint, byte[] hashValue, byte[] pSignature, out X509Certificate2 certificate, CertificateValidatorDelegate certificateValidator, CertificateFindDelegate certificateFinder)
    {
      CertificateItem senderItem = null;

      if (certificateFinder != null)
      {
        var senderCert = certificateFinder(thumbprint);
        if (senderCert != null)
        {
          certificateValidator(senderCert);
          senderItem = new CertificateItem(senderCert);
        }
      }
      if (senderItem == null)
      {
        senderItem = Instance.FindAllCertificate(thumbprint, certificateValidator);
      }
      certificate = senderItem.Certificate;
      // Hash counterpart of VerifyUni; it also passes the key algorithm OID.
      return SignatureUni.VerifyHash(senderItem.PublicKey, hashValue, pSignature, certificate.PublicKey.Oid.Value);
    }

    #endregion

    #region Misc

    /// <summary>
    /// Searches the address book before My, so a thumbprint present in both resolves to the
    /// address-book item.
    /// </summary>
    private CertificateItem FindAllCertificate(string thumbprint, CertificateValidatorDelegate certificateValidator)
    {
      var item = FindCertificate(thumbprint, new StoreItem[] { AddressBookStore, MyStore });
      if (item == null) throw new CertificateNotFoundException(thumbprint, CertificateStorageEnum.My | CertificateStorageEnum.AddressBook);
      // The validator also runs on cache hits, so every lookup passes the certificate through it
      // again.
      certificateValidator(item.Certificate);
      return item;
    }
    private CertificateItem FindMyCertificate(string thumbprint)
    {
      var item = FindCertificate(thumbprint, new StoreItem[] { MyStore });
      // Calls GetEndpointByThumbprintEntry only on a miss, to add its text to the exception
      // message.
      if (item == null) throw new CertificateNotFoundException(thumbprint, CertificateStorageEnum.My, string.Format("Failing endpoint is '{0}'", Helper.GetEndpointByThumbprintEntry(thumbprint)));
      return item;
    }
    private CertificateItem FindAddressBookCertificate(string thumbprint)
    {
      var item = FindCertificate(thumbprint, new StoreItem[] { AddressBookStore });
      if (item == null) throw new CertificateNotFoundException(thumbprint, CertificateStorageEnum.AddressBook);
      return item;
    }
    /// <summary>
    /// Checks each store in order: first its cache under its lock, then CertificateStore. Returns
    /// the first hit, or null when no store has the thumbprint.
    /// </summary>
    private CertificateItem FindCertificate(string thumbprint, IEnumerable<StoreItem> stores)
    {
      CertificateItem item = null;
      foreach (var store in stores)
      {
        // The lock covers only dictionary access; the store read below runs outside it.
        lock (store.oLock)
        {
          if (store.CertificateItems.ContainsKey(thumbprint))
            return store.CertificateItems[thumbprint];
        }
        // The second argument is true only for MyStore. Two threads missing at once may both load,
        // and the later write replaces the earlier entry.
        var cert = CertificateStore.GetCertificate(thumbprint, store == MyStore, true);
        if (cert != null)
        {
          item = new CertificateItem(cert);
          lock (store.oLock)
          {
            store.CertificateItems[thumbprint] = item;
            // break leaves the foreach even though it sits inside the lock block; the lock is
            // released on exit.
            break;
          }
        }
      }
      return item;
    }


    X509EnhancedKeyUsageExtension GetEnhancedKeyUsageExtension(X509Certificate2 cert)
    {
      // Returns the first enhanced key usage extension found, or null if the certificate has none.
      var extensionEnumerator = cert.Extensions.GetEnumerator();
      while (extensionEnumerator.MoveNext())
      {
        if (extensionEnumerator.Current is X509EnhancedKeyUsageExtension)
        {
          return (X509EnhancedKeyUsageExtension)extensionEnumerator.Current;
        }
      }
      return null;
    }



    #endregion

    #region GetNameComponents
    public static string GetSubjectComponentBouncyCastle(X509Certificate2 cert, string oid)
    {
      // Each call parses the certificate's raw DER again with BouncyCastle.
      return GetNameComponentBouncyCastle(new X509CertificateParser().ReadCertificate(cert.RawData).SubjectDN, oid);
    }
    public static string GetIssuerComponentBouncyCastle(X509Certificate2 cert, string oid)
    {
      return GetNameComponentBouncyCastle(new X509CertificateParser().ReadCertificate(cert.RawData).IssuerDN, oid);
    }

    /// <summary>
    /// Returns only the first value of the attribute, or null when it is absent; GetNameComponent
    /// returns string.Empty instead.
    /// </summary>
    public static string GetNameComponentBouncyCastle(X509Name name, string oid)
    {
      var vals = name.GetValueList(new Org.BouncyCastle.Asn1.DerObjectIdentifier(oid));
      if (vals != null && vals.Count > 0)
        return vals[0].ToString();
      return null;
    }

    public static string GetNameComponent(X500DistinguishedName name, string component)
    {
      return GetNameComponent(name.Name, component);
    }

    /// <summary>
    /// Extracts one attribute value from a distinguished-name string by text search. It returns
    /// string.Empty when the name or component is empty or when the key is not found.
    /// </summary>
    public static string GetNameComponent(string name, string component)
    {
      if (string.IsNullOrEmpty(component) || string.IsNullOrEmpty(name))
        return string.Empty;
      Oid oid = new Oid(component);
      // If the Oid has a friendly name, that name is the search key; otherwise the component is
      // prefixed with "OID." unless it already contains it.
      if (string.IsNullOrEmpty(oid.FriendlyName))
      {
        component = !component.Contains("OID.") ? "OID." + component : component;
      }
      else
      {
        component = oid.FriendlyName;
      }
      component += "=";
      // When the key first appears after position 0, a leading space is added so that it matches
      // only at an attribute boundary after ", ". For example, "SN=" in "CN=A, SN=B" becomes "
      // SN=".
      if (name.IndexOf(component) > 0)
      {
        component = " " + component;
      }
      int componentIndex = name.IndexOf(component);
      // If no key form matches, the search retries with the dotted Oid value followed by "=".
      if (componentIndex < 0)
      {
        component = oid.Value + "=";
        if (name.IndexOf(component) < 0)
          return string.Empty;
      }
      else if (name.Substring(componentIndex + 1).IndexOf(component) >= 0)
      {
        // When the key appears again after its first position, a leading space is added so that
        // the later, space-preceded occurrence is chosen.
        component = " " + component;
      }

      // Takes the text after the key up to the next comma. For example, "CN=Ivanov, O=X" with "CN"
      // gives "Ivanov"; a value that contains a comma is cut at the comma.
      return name.Substring(name.IndexOf(component) + component.Length).Split(',')[0];
    }

    public static string GetSubjectName(X509Certificate2 cert)
    {
      #region получить Subject name
      // Uses the CN, or the numeric-OID attribute below when CN is empty.
      string subjectName = GetNameComponent(cert.SubjectName.Name, "CN");
      if (string.IsNullOrEmpty(subjectName))
        subjectName = GetNameComponent(cert.SubjectName.Name, "2.5.4.65");
      return subjectName;
      #endregion
    }

    /// <summary>
    /// Returns surname plus a space plus given name. For example, "SN=Petrov, G=Ivan" gives "Petrov
    /// Ivan". With no surname it returns the CN-based name; with no given name the result ends in a
    /// space.
    /// </summary>
    public static string GetFioFromNameComponent(string name)
    {
      string surname = GetNameComponent(name, "SN");
      if (string.IsNullOrEmpty(surname))
        surname = GetNameComponent(name, "2.5.4.4");
      if (string.IsNullOrEmpty(surname))
      {
        string cn = GetNameComponent(name, "CN");
        if (string.IsNullOrEmpty(cn))
          cn = GetNameComponent(name, "2.5.4.65");
        return cn;
      }
      string subjectgivename = GetNameComponent(name, "G");
      if (string.IsNullOrEmpty(subjectgivename))
        subjectgivename = GetNameComponent(name, "2.5.4.42");
      return surname + " " + subjectgivename;
    }

    public static string GetInnFromNameComponent(string name)
    {
      // Passes the component as a literal text key, so it goes through the same Oid lookup and
      // prefix rules as any other name.
      return GetNameComponent(name, "ИНН");
    }

    public static string GetInnFromCertificate(X509Certificate2 cert)
    {
      // The second OID is tried only when the first returns null, that is, only when the attribute
      // is absent.
      string tempInn = Helper.GetSubjectComponentBouncyCastle(cert, TORDALOR.Crypto.FZ63.Oids.INNLE.Id)
                       ?? Helper.GetSubjectComponentBouncyCastle(cert, TORDALOR.Crypto.FZ63.Oids.INN.Id);
      if (tempInn != string.Empty && tempInn != null)
      {
        // Removes only a single leading "00". For example, "00123" becomes "123".
        return Regex.Replace(tempInn, "^00", string.Empty);
      }
      return string.Empty;
    }

    public static string ComputeSHA1(byte[] data)
    {
      if (data == null) throw new ArgumentNullException("data");
      using (var digestor = new System.Security.Cryptography.SHA1CryptoServiceProvider())
      {
        // Returns the digest as 40 uppercase hex characters; BitConverter writes uppercase pairs
        // separated by "-", and the dashes are removed here.
        var digest = digestor.ComputeHash(data);
        string hashStr = BitConverter.ToString(digest);
        return hashStr.Replace("-", string.Empty);
      }
    }

    /// <summary>
    /// Returns true with decoded bytes only if the data, read as text, decodes as base64. Empty or
    /// null input, an unmatched "-----" marker and any decode error all return false, leaving
    /// decodedData null.
    /// </summary>
    public static bool IsExtendedBase64(byte[] data, out byte[] decodedData)
    {
      decodedData = null;
      if (data == null || data.Length == 0)
        return false;

      try
      {
        // Заголовки и концовки base64 строки используются только "в обратную сторону", т.е. декодируется только base64 и только если она задана в кодировке ANSI
        var str = System.Text.Encoding.Default.GetString(data);
        // Line breaks are removed first, so multi-line base64 and PEM headers are handled as one
        // string.
        str = str.Replace("\r", "").Replace("\n", "");
        {
          // A certificate-request block, when present, is taken on its own, and text outside it is
          // ignored.
          var str2 = TryExtractSpecial(str);
          if (str2 != null)
          {
            str = str2;
          }
          else
          {
            int startIdx;
            // Each "-----...-----" pair is cut out together with the text between the dashes. For
            // example, "-----BEGIN X-----AAAA-----END X-----" leaves "AAAA".
            while ((startIdx = str.IndexOf("-----")) >= 0)
            {
              int endIdx;
              if ((endIdx = str.IndexOf("-----", startIdx + 5)) >= 0)
                str = str.Substring(0, startIdx) + (str).Substring(endIdx + 5);
              else
                return false;
            }
          }
        }
        decodedData = Convert.FromBase64String(str);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Returns the text between the request markers, or everything after the begin marker if there
    /// is no end marker, or null if there is no begin marker.
    /// </summary>
    static string TryExtractSpecial(string base64Str)
    {
      const string beginStr = "-----BEGIN NEW CERTIFICATE REQUEST-----";
      const string endStr = "-----END NEW CERTIFICATE REQUEST-----";
      int idx1 = base64Str.IndexOf(beginStr);
      if (idx1 == -1) return null;
      int idx2 = base64Str.IndexOf(endStr, idx1);
      string strInner;
      if (idx2 == -1)
        strInner = base64Str.Substring(idx1 + beginStr.Length);
      else
        strInner = base64Str.Substring(idx1 + beginStr.Length, idx2 - idx1 - beginStr.Length);
      strInner = strInner.Replace("\r", "").Replace("\n", "");
      return strInner;
    }

    public static bool X500DistinguishedNameIsEquivalent(X500DistinguishedName Name1, X500DistinguishedName Name2)
    {
      var x509Name1 = X509Name.GetInstance(Name1.RawData);
      var x509Name2 = X509Name.GetInstance(Name2.RawData);
      // Compares the names structurally through BouncyCastle instead of as strings.
      return x509Name1.Equivalent(x509Name2);
    }

    public static bool SerialNumberIsEquivalent(byte[] SerialNumber1, byte[] SerialNumber2)
    {
      return CMS.CompareBytes(SerialNumber1, SerialNumber2);
    }

    public static string SerialNumberToHEX(byte[] SerialNumber)
    {
      // The bytes are read as a big-endian unsigned number, so a first byte of 0x80 or above
      // gives no "-" sign.
      string hex = new BigInteger(1, SerialNumber).ToString(16);
      // ToString(16) drops leading zeros, so the result is padded to whole bytes. For example,
      // {0x00, 0x0A, 0xBC} gives "abc" and then "0abc".
      if (hex.Length % 2 != 0)
        hex = "0" + hex;
      return hex;
    }

    #endregion

    /// <summary>
    /// Получаем чистое зашифрованное сообщение, в том числе из Base64
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public static byte[] ReadCryptoMessage(byte[] message)
    {
      if (message == null) throw new ArgumentNullException("message");
      byte[] decodedData;
      // Input that is not base64 is returned as the same array instance, unchanged.
      if (Helper.IsExtendedBase64(message, out decodedData))
      {
        message = decodedData;
      }
      return message;
    }

    public static bool HaveRightsToRegAbonent(string certThumbprint)
    {
      if (certThumbprint == null) return false;
      // The second argument selects the My store when true (as in FindCertificate); the address
      // book is tried next. Neither read goes through the cache.
      X509Certificate2 cert = CertificateStore.GetCertificate(certThumbprint, true, true);
      if (cert == null)
      {
        cert = CertificateStore.GetCertificate(certThumbprint, false, true);
      }
      if (cert == null) return false;
      return HaveRightsToRegAbonent(cert);
    }
    public static bool HaveRightsToRegAbonent(X509Certificate2 cert)
    {
      // Returns false when there is no enhanced key usage extension; otherwise it returns true as
      // soon as a usage equals AbonentRegOID.
      var ext = Instance.GetEnhancedKeyUsageExtension(cert);
      if (ext == null) return false;
      var usages = ext.EnhancedKeyUsages.GetEnumerator();
      while (usages.MoveNext())
      {
        if (usages.Current.Value == AbonentRegOID) return true;
      }
      return false;
    }
  }
}
