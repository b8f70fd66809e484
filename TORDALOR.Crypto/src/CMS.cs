/*
 * Exposes static CMS signing, verification, encryption, hashing and message-assembly entry points,
 * nearly all of which forward to a fresh _CMS instance or its static members, so no per-call state
 * survives between calls. Signature and TimeStamp model a tree of signer entries linked through
 * Parent and InnerSignatures and classified by the SignatureKind bit flags, which the tree
 * accessors check on every call. BuildAnnexCertificates gathers the certificates to embed
 * alongside a signer, and AddSign chains GetSignedMsgInfo, BuildAnnexCertificates and the
 * delegated signer in that order. GetSignatureTimeStamps reads timestamp tokens directly with
 * BouncyCastle, and the static TraceMethod hook is shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Security.Cryptography.Xml;

using System.Linq;
using System.Collections;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

using CERTENROLLLib;
using XENROLLLib;
using System.Runtime.InteropServices.ComTypes;



namespace TORDALOR.Crypto
{
  public partial class CMS
  {
    public static uint ENCODING_TYPE_DER = 0x00010001;


    // Map, f.e.
    // "1.2.643.7.1.1.1.1#1" -> "1.2.643.7.1.1.2.2"
    // "1.2.643.7.1.1.1.2#1" -> "1.2.643.7.1.1.2.3"

    static Dictionary<string, string> m_CryptAlgOIDs = new Dictionary<string, string>()
      {
      {"1.2.643.7.1.1.1.1#1", "1.2.643.7.1.1.2.2"},
      {"1.2.643.7.1.1.1.2#1", "1.2.643.7.1.1.2.3"}
      };

    static object m_CryptAlgOIDsLock = new object();

    static bool m_UseCades = true;

    /// <summary>
    /// Optional trace sink shared by every caller. When it is non-null, BuildAnnexCertificates
    /// writes one entry line naming the declaring type and method and one exit line with the number
    /// of certificates returned. Leaving it null turns tracing off at no cost beyond the null
    /// checks.
    /// </summary>
    public static Action<string> TraceMethod = null;

    /// <summary>
    /// Static hook that starts out null; being static, one assignment affects every user of the
    /// class in the application domain.
    /// </summary>
    public static AttibutesProcessDelegate SignedAttibutesPreprocess = null;

    /// <summary>
    /// Bundle of connection settings (endpoint, authentication, client certificate and proxy) that
    /// can be compared as a unit; CompareTo only distinguishes "same" from "different".
    /// </summary>
    public class CAdES_Settings : IComparable
    {
      public string wszUri;
      public int dwAuthType;
      public string wszUsername;
      public string wszPassword;
      public X509Certificate2 pClientCertificate;
      public string wszProxyUri;
      public int dwProxyAuthType;
      public string wszProxyUsername;
      public string wszProxyPassword;

      public CAdES_Settings() { }

      /// <summary>
      /// Copies each argument into its field without validation, so nulls and any integer auth type
      /// are accepted as given.
      /// </summary>
      public CAdES_Settings(string wszUri, int dwAuthType, string wszUsername, string wszPassword, X509Certificate2 pClientCertificate, string wszProxyUri, int dwProxyAuthType, string wszProxyUsername, string wszProxyPassword)
      {
        this.wszUri = wszUri;
        this.dwAuthType = dwAuthType;
        this.wszUsername = wszUsername;
        this.wszPassword = wszPassword;
        this.pClientCertificate = pClientCertificate;
        this.wszProxyUri = wszProxyUri;
        this.dwProxyAuthType = dwProxyAuthType;
        this.wszProxyUsername = wszProxyUsername;
        this.wszProxyPassword = wszProxyPassword;
      }

      #region IComparable Members

      /// <summary>
      /// Returns 0 only when every field matches and 1 otherwise; it never returns a negative
      /// value, so it serves as an equality test rather than as an ordering. Strings are compared
      /// with the C# string operator, which is ordinal value equality with null equal only to null.
      /// A null argument fails the type test and throws like any other foreign type.
      /// </summary>
      public virtual int CompareTo(object Object)
      {
        if (Object is CAdES_Settings)
        {
          CAdES_Settings CAdESSettings = (CAdES_Settings)Object;
          // The certificate clause treats two nulls as equal, one null as different and otherwise
          // defers to Equals. Example: this.pClientCertificate null and the other set gives true
          // || ... then (null == null) is true, so the result is 1; both null makes the first
          // group false and the clause passes.
          if (this.wszUri != CAdESSettings.wszUri ||
            this.dwAuthType != CAdESSettings.dwAuthType ||
            this.wszUsername != CAdESSettings.wszUsername ||
            this.wszPassword != CAdESSettings.wszPassword ||
            ((this.pClientCertificate != null || CAdESSettings.pClientCertificate != null) && (this.pClientCertificate == null || !this.pClientCertificate.Equals(CAdESSettings.pClientCertificate))) ||
            this.wszProxyUri != CAdESSettings.wszProxyUri ||
            this.dwProxyAuthType != CAdESSettings.dwProxyAuthType ||
            this.wszProxyUsername != CAdESSettings.wszProxyUsername ||
            this.wszProxyPassword != CAdESSettings.wszProxyPassword)
          {
            return 1;
          }
          return 0;
        }
        else
        {
          throw new ArgumentException("Object is not a CAdES_Settings");
        }
      }

      #endregion
    }

    /// <summary>
    /// A node in a signature tree: Kind says whether it is a plain signer, one of the timestamp
    /// kinds or a counter-signature, Parent points up, and InnerSignatures holds children.
    /// Timestamp kinds must be TimeStamp instances, and the accessors below enforce that pairing.
    /// </summary>
    public class Signature : IComparable
    {
      /// <summary>
      /// <para>Идентификатор подписи. Используется для различия однаковых подписей созданных в разное время.
      /// Имеет смысл для подписей "помеченных на удаление".</para>
      /// </summary>
      public Guid ID { get; private set; }


      /// <summary>
      /// <para>Тип подписи</para>
      /// <para><see cref="CMS.Signature.SignatureKind"/></para>
      /// </summary>
      public uint Kind;


      /// <summary>Ссылка на подпись-родителя</summary>
      public Signature Parent;


      /// <summary>Порядковый номер подписи</summary>
      public int Index;


      /// <summary>
      /// <para>Сериализованный экземпляр структуры <see cref="CMSG_SIGNER_INFO"/>.</para>
      /// </summary>
      public byte[] CMSG_SIGNER_INFO;


      /// <summary>
      /// <para>Сертификат подписчика.</para>
      /// </summary>
      public X509Certificate2 Certificate;


      /// <summary>Свойство для формирования / указывающее на пару Issuer / SerialNumber</summary>
      public X509IssuerSerial IssuerSerial;


      /// <summary>OID алгоритма хэширования. Если значение не задано,
      /// алгоритм будет определен по сертификату.</summary>
      public string HashAlgorithmOID;


      /// <summary>UINT алгоритма хэширования. Если значение не задано,
      /// алгоритм будет определен по сертификату.</summary>
      public uint HashAlgorithmAlgID;


      /// <summary>
      /// Хэш сообщения.
      /// </summary>
      public byte[] MessageDigest;


      /// <summary>
      /// Хэш сообщения, подписанный закрытым ключом подписчика.
      /// </summary>
      public byte[] EncryptedHash;


      /// <summary>
      /// <para>Список вложенных подписей (Counter Signatures).</para>
      /// </summary>
      public List<Signature> InnerSignatures;


      /// <summary>
      /// <para>Свойство, которое используется клиентом для хранения собственной информации</para>
      /// </summary>
      public object Tag;


      #region details

      /// <summary>
      /// Every instance gets a new Guid, so two objects describing the same signer still differ
      /// under CompareTo. Index -1 marks "no position assigned", Kind starts as a plain signature
      /// (0), IssuerSerial starts as a default value with no issuer name or serial, and the child
      /// list is created so callers can add to it without null checks.
      /// </summary>
      public Signature()
      {
        this.ID = Guid.NewGuid();
        this.Index = -1;
        this.Parent = null;
        this.Kind = (uint)SignatureKind.Signature;
        this.IssuerSerial = new X509IssuerSerial();
        InnerSignatures = new List<CMS.Signature>();
      }

      /// <summary>
      /// Chains to the parameterless constructor first, so the ID and the empty child list exist
      /// before Kind, Parent and Index are overwritten. It does not add the new object to
      /// Parent.InnerSignatures; the caller must do that, and the accessors below reject a child
      /// whose Parent does not point back.
      /// </summary>
      public Signature(uint Kind, CMS.Signature Parent, int Index) : this()
      {
        this.Kind = Kind;
        this.Parent = Parent;
        this.Index = Index;
      }

      /// <summary>
      /// Stores the byte array reference as given, so later changes the caller makes to that array
      /// are seen through this object.
      /// </summary>
      public Signature(uint Kind, CMS.Signature Parent, int Index, byte[] CMSG_SIGNER_INFO) : this()
      {
        this.Kind = Kind;
        this.Parent = Parent;
        this.Index = Index;
        this.CMSG_SIGNER_INFO = CMSG_SIGNER_INFO;
      }

      /// <summary>
      /// Same as the previous overload, also keeping the signer certificate reference; nothing here
      /// checks that the certificate matches the signer info bytes.
      /// </summary>
      public Signature(uint Kind, CMS.Signature Parent, int Index, byte[] CMSG_SIGNER_INFO, X509Certificate2 Certificate) : this()
      {
        this.Kind = Kind;
        this.Parent = Parent;
        this.Index = Index;
        this.CMSG_SIGNER_INFO = CMSG_SIGNER_INFO;
        this.Certificate = Certificate;
      }

      #region TimeStamps

      /// <summary>
      /// <para>Извлечение отметок времени. </para>
      /// </summary>
      /// <param name="SignatureKind">Тип отметки времени</param>
      /// <returns>Список найденных отметок времени</returns>
      private List<TimeStamp> GetTimeStamps(Signature.SignatureKind SignatureKind)
      {
        // The requested kind must include the TimeStamp bit. Example: CounterSignature is 0x1000
        // and 0x1000 & 0x0100 = 0, so it throws here; plain TimeStamp (0x0100) passes this check
        // but is rejected by the final switch.
        if ((SignatureKind & Signature.SignatureKind.TimeStamp) != Signature.SignatureKind.TimeStamp)
        {
          throw new ArgumentException("GetTimeStamps(): (SignatureKind & SignatureKind.TimeStamp) != SignatureKind.TimeStamp");
        }

        // Enforces that the runtime type and Kind agree: a TimeStamp object must carry the 0x0100
        // bit and a plain Signature must not. Example: a Signature instance with Kind 0x0300
        // throws, because it claims to be a message timestamp without being a TimeStamp.
        if ((this is TimeStamp && ((this.Kind & (uint)SignatureKind.TimeStamp) != (uint)SignatureKind.TimeStamp)) || (!(this is TimeStamp) && ((this.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp)))
        {
          throw new Exception("GetTimeStamps(): signature type not suits signature.Kind");
        }

        // Timestamps are leaves; a timestamp node that has children is rejected before any child
        // is examined.
        if ((this.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp && this.InnerSignatures.Count != 0)
        {
          throw new Exception("GetTimeStamps(): Signature.Kind == SignatureKind.TimeStamp && InnerSignatures.Count != 0");
        }

        List<TimeStamp> lstCadesTimeStamps = new List<TimeStamp>();         //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.CadesTimeStamp)
        List<TimeStamp> lstMessageTimeStamps = new List<TimeStamp>();       //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.MessageTimeStamp)
        List<TimeStamp> lstSignatureTimeStamps = new List<TimeStamp>();     //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.SignatureTimeStamp)
        List<Signature> lstCounterSignatures = new List<Signature>();       //  Kind == SignatureKind.CounterSignature

        // Validation covers the whole child list on every call, whatever kind is requested, so one
        // inconsistent child makes all three timestamp getters and GetCounterSignatures throw.
        foreach (Signature signature in this.InnerSignatures)
        {
          if ((signature is TimeStamp && ((signature.Kind & (uint)SignatureKind.TimeStamp) != (uint)SignatureKind.TimeStamp)) ||
              (!(signature is TimeStamp) && ((signature.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp)))
          {
            throw new Exception("GetTimeStamps(): signature type not suits signature.Kind");
          }

          // Reference comparison, since Signature does not overload ==; a child copied from
          // another tree or built with a different Parent fails here.
          if (signature.Parent != this)
          {
            throw new Exception("GetTimeStamps(): signature.Parent != this");
          }

          // Masking with 0xFFFFFF00 drops the low byte, so values with extra low bits still sort
          // correctly. Example: 0x0301 & 0xFFFFFF00 = 0x0300, a message timestamp. A child whose
          // masked Kind is 0 (plain signature), 0x0100 (bare TimeStamp) or a mix such as 0x0700
          // falls to the default branch and throws.
          switch (signature.Kind & 0xFFFFFF00)
          {
            case (uint)SignatureKind.CadesTimeStamp:
              // The cast cannot fail: the type check above already tied the TimeStamp bit in Kind
              // to the TimeStamp type.
              lstCadesTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.MessageTimeStamp:
              lstMessageTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.SignatureTimeStamp:
              lstSignatureTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.CounterSignature:
              lstCounterSignatures.Add(signature);
              break;
            default:
              throw new NotSupportedException("GetTimeStamps(): not supported signature.Kind");
          }
        }

        // A message timestamp with no signer info is treated as an empty placeholder. While one
        // exists, the parent may have no CAdES timestamps, no signature timestamp that has signer
        // info, and no counter-signatures. Blank signature timestamps are still allowed alongside
        // it.
        foreach (TimeStamp MessageTimeStamp in lstMessageTimeStamps)
        {
          if (MessageTimeStamp.CMSG_SIGNER_INFO == null)
          {
            if (lstCadesTimeStamps.Count != 0)
            {
              throw new NotSupportedException("GetTimeStamps(): signature with blank MessageTimeStamp has CadesTimeStamp");
            }
            foreach (TimeStamp SignatureTimeStamp in lstSignatureTimeStamps)
            {
              if (SignatureTimeStamp.CMSG_SIGNER_INFO != null)
              {
                throw new Exception("GetTimeStamps(): signature with blank MessageTimeStamp has not blank SignatureTimeStamp");
              }
            }

            if (lstCounterSignatures.Count != 0)
            {
              throw new Exception("GetTimeStamps(): signature with blank MessageTimeStamp has CounterSignature");
            }
          }
        }

        // Only the list matching the request is returned; the others were built purely for the
        // consistency checks above.
        switch (SignatureKind)
        {
          case SignatureKind.MessageTimeStamp: return lstMessageTimeStamps;
          case SignatureKind.SignatureTimeStamp: return lstSignatureTimeStamps;
          case SignatureKind.CadesTimeStamp: return lstCadesTimeStamps;
        }

        // Reached when the request has the TimeStamp bit but is not exactly one of the three named
        // timestamp kinds, for example 0x0100 alone or 0x0700.
        throw new NotSupportedException("GetTimeStamps(): not supported signature.Kind");
      }

      /// <summary>
      /// The three public getters differ only in the kind they request; each repeats the full
      /// validation of the children.
      /// </summary>
      public List<TimeStamp> GetCadesTimeStamps() { return GetTimeStamps(SignatureKind.CadesTimeStamp); }
      public List<TimeStamp> GetMessageTimeStamps() { return GetTimeStamps(SignatureKind.MessageTimeStamp); }
      public List<TimeStamp> GetSignatureTimeStamps() { return GetTimeStamps(SignatureKind.SignatureTimeStamp); }

      /// <summary>
      /// Runs the same type, parent and placeholder checks as GetTimeStamps, minus the
      /// requested-kind check, so any change to those rules must be made in both methods to keep
      /// them consistent.
      /// </summary>
      public List<Signature> GetCounterSignatures()
      {
        if ((this is TimeStamp && ((this.Kind & (uint)SignatureKind.TimeStamp) != (uint)SignatureKind.TimeStamp)) || (!(this is TimeStamp) && ((this.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp)))
        {
          throw new Exception("GetCounterSignatures(): signature type not suits signature.Kind");
        }

        if ((this.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp && this.InnerSignatures.Count != 0)
        {
          throw new Exception("GetCounterSignatures(): Signature.Kind == SignatureKind.TimeStamp && InnerSignatures.Count != 0");
        }

        List<TimeStamp> lstCadesTimeStamps = new List<TimeStamp>();         //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.CadesTimeStamp)
        List<TimeStamp> lstMessageTimeStamps = new List<TimeStamp>();       //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.MessageTimeStamp)
        List<TimeStamp> lstSignatureTimeStamps = new List<TimeStamp>();     //  TimeStamps (Kind == SignatureKind.TimeStamp | SignatureKind.SignatureTimeStamp)
        List<Signature> lstCounterSignatures = new List<Signature>();       //  Kind == SignatureKind.CounterSignature

        foreach (Signature signature in this.InnerSignatures)
        {
          if ((signature is TimeStamp && ((signature.Kind & (uint)SignatureKind.TimeStamp) != (uint)SignatureKind.TimeStamp)) ||
              (!(signature is TimeStamp) && ((signature.Kind & (uint)SignatureKind.TimeStamp) == (uint)SignatureKind.TimeStamp)))
          {
            throw new Exception("GetCounterSignatures(): signature type not suits signature.Kind");
          }

          if (signature.Parent != this)
          {
            throw new Exception("GetCounterSignatures(): signature.Parent != this");
          }

          switch (signature.Kind & 0xFFFFFF00)
          {
            case (uint)SignatureKind.CadesTimeStamp:
              lstCadesTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.MessageTimeStamp:
              lstMessageTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.SignatureTimeStamp:
              lstSignatureTimeStamps.Add((TimeStamp)signature);
              break;
            case (uint)SignatureKind.CounterSignature:
              lstCounterSignatures.Add(signature);
              break;
            default:
              throw new NotSupportedException("GetCounterSignatures(): not supported signature.Kind");
          }
        }

        foreach (TimeStamp MessageTimeStamp in lstMessageTimeStamps)
        {
          if (MessageTimeStamp.CMSG_SIGNER_INFO == null)
          {
            if (lstCadesTimeStamps.Count != 0)
            {
              throw new NotSupportedException("GetCounterSignatures(): signature with blank MessageTimeStamp has CadesTimeStamp");
            }
            foreach (TimeStamp SignatureTimeStamp in lstSignatureTimeStamps)
            {
              if (SignatureTimeStamp.CMSG_SIGNER_INFO != null)
              {
                throw new Exception("GetCounterSignatures(): signature with blank MessageTimeStamp has not blank SignatureTimeStamp");
              }
            }

            if (lstCounterSignatures.Count != 0)
            {
              throw new Exception("GetCounterSignatures(): signature with blank MessageTimeStamp has CounterSignature");
            }
          }
        }

        // Returns a new list; adding to or removing from it does not change InnerSignatures.
        return lstCounterSignatures;
      }

      #endregion

      #endregion

      #region IComparable Members

      /// <summary>
      /// Orders by the Guid ID. Because ID has a private setter assigned only in the parameterless
      /// constructor, two distinct objects never compare equal, and the resulting order is
      /// arbitrary but stable for the lifetime of the objects.
      /// </summary>
      public virtual int CompareTo(object Object)
      {
        if (Object is Signature)
        {
          Signature s = (Signature)Object;
          return this.ID.CompareTo(s.ID);
        }
        else
        {
          throw new ArgumentException("Object is not a Signature");
        }
      }

      #endregion


      /// <summary>
      /// Every timestamp kind shares the 0x0100 bit, so the test (Kind &amp; TimeStamp) ==
      /// TimeStamp recognises any timestamp, while the extra bit tells them apart. CounterSignature
      /// uses a separate bit with no TimeStamp bit, and Signature is zero, which has no bit to test
      /// for.
      /// </summary>
      [Flags]
      public enum SignatureKind : uint
      {
        Signature = 0x00,
        TimeStamp = 0x0100,
        MessageTimeStamp = 0x0300,    // 0x0300 = 0x0100 | 0x0200
        SignatureTimeStamp = 0x0500,  // 0x0500 = 0x0100 | 0x0400
        CadesTimeStamp = 0x0900,      // 0x0900 = 0x0100 | 0x0800
        CounterSignature = 0x1000
      }
    }

    public partial class TimeStamp : Signature
    {
      public byte[] EncodedTimeStamp;

      /// <summary>
      /// <para>Идентификатор центра выдачи отметок времени</para>
      /// </summary>
      public string PolicyID { get; set; }


      /// <summary>
      /// <para>Алгоритм хэширования отметки</para>
      /// </summary>
      public string HashAlgorithm { get; set; }


      /// <summary>
      /// <para>Хэш отметки</para>
      /// </summary>
      public byte[] HashValue { get; set; }


      /// <summary>
      /// <para>Серийный номер отметки</para>
      /// </summary>
      public string SerialNumber { get; set; }


      /// <summary>
      /// <para>Время выдачи отметки</para>
      /// </summary>
      public DateTime Time { get; set; }


      /// <summary>
      /// <para>Точность времени выдачи отметки (сек)</para>
      /// </summary>
      public int Accuracy { get; set; }
    }


    /// <summary>
    /// Collects the certificates to embed for the given signers, according to IncludeOption, and
    /// then removes any that the caller says are already available. The result holds no duplicates
    /// because each add is guarded by Contains.
    /// </summary>
    public static X509Certificate2Collection BuildAnnexCertificates(X509Certificate2Collection Certificates, X509IncludeOption IncludeOption, X509Certificate2Collection AvailableCertificates)
    {
      if (TraceMethod != null)
      {
        TraceMethod(String.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
      }

      // Запросы невалидны
      if (Certificates == null)
      {
        throw new ArgumentNullException("BuildAnnexCertificates(): Certificates == null");
      }

      // Chains of several signers often share intermediates and roots; the Contains checks below
      // keep each certificate only once.
      X509Certificate2Collection AnnexCertificates = new X509Certificate2Collection();

      // Добавить цепочку необходимых сертификатов для подтверждения подлинности
      // данных подписчика по запросу
      foreach (X509Certificate2 certificate in Certificates)
      {
        switch (IncludeOption)
        {
          case X509IncludeOption.WholeChain:
            // AllFlags lets chain building tolerate every verification error it is allowed to
            // ignore, and NoCheck skips revocation lookups, so the chain is used to gather
            // certificates rather than to judge them; a false result still aborts the whole call.
            X509Chain WholeChain = new X509Chain();
            WholeChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            WholeChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            if (!WholeChain.Build(certificate))
            {
              throw new Exception(String.Format("Не удалось построить цепочку сертификатов для \"{0}\"", Helper.GetFioFromNameComponent(certificate.Subject)));
            }
            // ChainElements run from the end-entity certificate up to the last certificate found,
            // and that order is kept in the output.
            foreach (X509ChainElement WholeChainElement in WholeChain.ChainElements)
            {
              if (!AnnexCertificates.Contains(WholeChainElement.Certificate))
              {
                AnnexCertificates.Add(WholeChainElement.Certificate);
              }
            }
            break;

          case X509IncludeOption.ExcludeRoot:
            X509Chain ExcludeRootChain = new X509Chain();
            ExcludeRootChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            ExcludeRootChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            if (!ExcludeRootChain.Build(certificate))
            {
              throw new Exception(String.Format("Не удалось построить цепочку сертификатов для \"{0}\"", Helper.GetFioFromNameComponent(certificate.Subject)));
            }
            // Stopping at Count - 1 drops the last element, whether or not it is really a root.
            // Example: a leaf, intermediate and root chain adds indices 0 and 1; a self-signed
            // certificate gives a chain of one and adds nothing, not even itself.
            for (int i = 0; i < ExcludeRootChain.ChainElements.Count - 1; i++)
            {
              if (!AnnexCertificates.Contains(ExcludeRootChain.ChainElements[i].Certificate))
              {
                AnnexCertificates.Add(ExcludeRootChain.ChainElements[i].Certificate);
              }
            }
            break;
          // Only the signer certificate itself is added. IncludeOption values with no case here,
          // such as None, add nothing, so the result is empty.
          case X509IncludeOption.EndCertOnly:
            if (!AnnexCertificates.Contains(certificate))
            {
              AnnexCertificates.Add(certificate);
            }
            break;
        }
      }

      // Убрать информацию о сертификатах, предоставляемую клиентом
      if (AvailableCertificates != null)
      {
        // Removes certificates the recipient already has, for example those embedded in an
        // existing message, matched by the collection's certificate equality; entries not in the
        // result are ignored.
        foreach (X509Certificate2 AvailableCertificate in AvailableCertificates)
        {
          if (AnnexCertificates.Contains(AvailableCertificate))
          {
            AnnexCertificates.Remove(AvailableCertificate);
          }
        }
      }

      // Exit trace reports how many certificates survived the removal step.
      if (TraceMethod != null)
      {
        TraceMethod(String.Format("[{0}] < [{1}] - [X509Certificate2Collection].Count = {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), AnnexCertificates.Count.ToString()));
      }

      return AnnexCertificates;
    }

    /// <summary>
    /// Adds one more signer to an existing signed message. Order matters: the message is decoded
    /// first to obtain its handle and the certificates it already carries, those certificates are
    /// excluded from the annex, and only then is the delegated signer called.
    /// </summary>
    public static byte[] AddSign(Stream Message, Stream Data, X509Certificate2 Certificate, X509IncludeOption IncludeOption, ProgressNotifier ProgressNotifier)
    {
      if (Message == null || Data == null || Certificate == null)
      {
        // Rejecting nulls before the try block means no handle exists yet, so there is nothing for
        // the finally to dispose.
        throw new ArgumentNullException();
      }

      HCRYPTMSG hmsg = null;

      try
      {
        List<X509IssuerSerial> SignerIDs;
        X509Certificate2Collection InnerCertificates;
        // hmsg is an out argument, so the handle GetSignedMsgInfo creates is visible here as soon
        // as it is assigned; if decoding throws afterwards, the finally below still disposes it.
        GetSignedMsgInfo(Message, Data, true, out hmsg, out SignerIDs, out InnerCertificates, ProgressNotifier);

        // The single signer certificate serves both as the signer list and as the input for chain
        // collection.
        X509Certificate2Collection ActualCertificates = new X509Certificate2Collection(Certificate);
        X509Certificate2Collection AnnexCertificates = BuildAnnexCertificates(ActualCertificates, IncludeOption, InnerCertificates);

        return new _CMS().AddSign(hmsg, ActualCertificates, AnnexCertificates);
      }
      finally
      {
        // The handle is disposed whether signing succeeds or throws; the returned byte array does
        // not depend on it staying open.
        if (hmsg != null)
        {
          hmsg.Dispose();
        }
      }
    }


    /// <summary>
    /// Like the wrappers that follow, this creates a new _CMS for each call and does not dispose
    /// the handle passed in, which stays with the caller.
    /// </summary>
    public static byte[] AddSignCAdES(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, X509Certificate2Collection AnnexCertificates)
    {
      return new _CMS().AddSignCAdES(HCRYPTMSG, Signatures, AnnexCertificates);
    }


    public static byte[] CoSign(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, X509Certificate2Collection AnnexCertificates)
    {
      return new _CMS().CoSign(HCRYPTMSG, Signatures, AnnexCertificates);
    }


    public static byte[] DeleteSign(HCRYPTMSG HCRYPTMSG, List<Signature> Signatures, List<Signature> DeleteSignatures)
    {
      return new _CMS().DeleteSign(HCRYPTMSG, Signatures, DeleteSignatures);
    }


    /// <summary>
    /// Two overloads read signer entries either from an already open handle or from encoded bytes;
    /// only the handle overload leaves an object for the caller to release.
    /// </summary>
    public static List<Signature> GetSignatures(HCRYPTMSG HCRYPTMSG)
    {
      return new _CMS().GetSignatures(HCRYPTMSG);
    }


    public static List<Signature> GetSignatures(byte[] EncodedMessage)
    {
      return new _CMS().GetSignatures(EncodedMessage);
    }


    /// <summary>
    /// Forwards the chosen signer entry and the certificate to check it against; any failure
    /// surfaces as an exception, since nothing is returned.
    /// </summary>
    public static void VerifySignature(HCRYPTMSG HCRYPTMSG, Signature Signature, X509Certificate2 Certificate)
    {
      new _CMS().VerifySignature(HCRYPTMSG, Signature, Certificate);
    }


    ///
    /// <summary>
    /// <para>Шифрование сообщения в формате CMS.</para>
    /// </summary>
    /// <param name="certificates"></param>
    /// <param name="data"></param>
    /// <param name="message"></param>
    /// <param name="progressNotifier"></param>
    /// 
    public static void Encrypt(X509Certificate2Collection certificates, Stream data, Stream message, ProgressNotifier progressNotifier)
    {
      // Reads plaintext from data and writes the encrypted message to message; the streams are not
      // closed here.
      new _CMS().Encrypt(certificates, data, message, progressNotifier);
    }


    ///
    /// <summary>
    /// <para>Определяет, присоединено ли содержимое к сообщению.</para>
    /// </summary>
    /// <param name="message"></param>
    /// <returns>
    /// <para>Если true, то содержимое не присоединено, false - присоединено.</para>
    /// </returns>
    ///
    public static bool IsDetached(Stream message)
    {
      return new _CMS().IsDetached(message);
    }


    /// <summary>
    /// Static forwards such as this one call _CMS members directly without creating an instance.
    /// </summary>
    public static string GetCryptAlgOID(X509Certificate2 Certificate, uint AlgGroupId)
    {
      return _CMS.GetCryptAlgOID(Certificate, AlgGroupId);
    }


    public static CCryptProv GetCryptProvByAlgorithmOID(string AlgorithmOID, uint AlgGroupId)
    {
      return _CMS.GetCryptProvByAlgorithmOID(AlgorithmOID, AlgGroupId);
    }


    ///
    /// <summary>
    /// <para>Вычисление хэша выбранного сертификата для переданного потока данных.</para>
    /// </summary>
    /// <param name="Certificate">Сертификат для вычисления хэша</param>
    /// <param name="Data">Данные для хэширования</param>
    /// <returns>
    /// <para>Byte array, хэш переданных данных согласно OID алгоритма хэширования данных в сертификате.</para>
    /// </returns>
    ///
    public static byte[] ComputeHash(X509Certificate2 Certificate, byte[] Data)
    {
      // Several ComputeHash overloads differ in whether the algorithm comes from a certificate or
      // an explicit OID, and whether input is a byte array or a stream.
      return _CMS.ComputeHash(Certificate, Data);
    }

    ///
    /// <summary>
    /// <para>Вычисление хэша для переданного потока данных и алгоритма хэширования.</para>
    /// </summary>
    /// <param name="Data">Данные для хэширования</param>
    /// <param name="digestOid">OID алгоритма</param>
    /// <returns>
    /// <para>Byte array, хэш переданных данных согласно OID алгоритма хэширования.</para>
    /// </returns>
    ///
    public static byte[] ComputeHash(byte[] Data, Oid digestOid)
    {
      return _CMS.ComputeHash(Data, digestOid);
    }

    ///
    /// <summary>
    /// <para>Вычисление хэша для переданного потока данных с учетом алгоритма хэширования в сертификате.</para>
    /// </summary>
    /// <param name="Data">Данные для хэширования</param>
    /// <param name="Certificate">Сертификат</param>
    /// <returns>
    /// <para>Byte array, хэш переданных данных согласно OID алгоритма хэширования данных в сертификате.</para>
    /// </returns>
    ///
    public static byte[] ComputeHashAutoAlgFromCert(X509Certificate2 Certificate, byte[] Data)
    {
      return _CMS.ComputeHashAutoAlgFromCert(Certificate, Data);
    }



    ///
    /// <summary>
    /// <para>Перегрузка для вычисления хэша переданного потока данных по заданному алгоритму.</para>
    /// </summary>
    /// <param name="data">Поток данных для хэширования</param>
    /// <param name="digestAlgorithmOid">OID алгоритма хэширования</param>
    /// <returns>
    /// <para>Byte array, хэш переданных данных.</para>
    /// </returns>
    ///
    public static byte[] ComputeHash(Stream data, Oid digestAlgorithmOid, ProgressNotifier progressNotifier = null, int bufferLength = (64 * 1024))
    {
      // The stream overload reads in blocks whose size defaults to 65536 bytes (64 * 1024) and can
      // report progress when a notifier is given.
      return _CMS.ComputeHash(data, digestAlgorithmOid, progressNotifier, bufferLength);
    }


    public static String MessageHashAlgorithm(HCRYPTMSG HCRYPTMSG)
    {
      return new _CMS().MessageHashAlgorithm(HCRYPTMSG);
    }


    ///
    /// <summary>
    /// <para>Проверка подписанного сообщения в формате CMS</para>
    /// </summary>
    /// <param name="message">Поток с CMS подписанным сообщением</param>
    /// <param name="data">Поток с данными (не заменяет содержимое m_message при его наличии), может быть null для проверки с присоединенным содержимым</param>
    ///
    public static void Verify(ref X509Certificate2 certificate, Stream message, Stream data, bool detached, ProgressNotifier progressNotifier)
    {
      // Both locals start as null and are passed by ref, so whatever handle the delegated call
      // opens comes back here and is disposed below; the caller sees only the certificate and
      // whether an exception was thrown.
      List<X509IssuerSerial> signerIDs = null;
      HCRYPTMSG hmsg = null;
      X509Certificate2Collection innerCertificates = new X509Certificate2Collection();

      try
      {
        // The certificate is passed by ref, so any certificate the delegated call assigns reaches
        // the caller's variable.
        new _CMS().Verify(ref certificate, message, data, detached, ref hmsg, ref signerIDs, ref innerCertificates, progressNotifier);
      }
      finally
      {
        if (hmsg != null)
        {
          hmsg.Dispose();
        }
      }

    }

    ///
    /// <summary>
    /// <para>Перегрузка проверки, возвращающая сертификаты, присоединенные к сообщению.</para>
    /// </summary>
    /// <param name="message">Поток с CMS подписанным сообщением</param>
    /// <param name="data">Поток с данными (не заменяет содержимое m_message при его наличии), может быть null для проверки с присоединенным содержимым</param>
    ///
    public static void Verify(ref X509Certificate2 certificate, Stream message, Stream data, bool detached, ProgressNotifier progressNotifier, out X509Certificate2Collection innerCertificates)
    {
      List<X509IssuerSerial> signerIDs = null;
      HCRYPTMSG hmsg = null;

      // The collection is created before the call and passed by ref, so the caller receives
      // whatever the call fills in or assigns; the message handle is still disposed, leaving the
      // certificates as the only extra output.
      innerCertificates = new X509Certificate2Collection();

      try
      {
        new _CMS().Verify(ref certificate, message, data, detached, ref hmsg, ref signerIDs, ref innerCertificates, progressNotifier);
      }
      finally
      {
        if (hmsg != null)
        {
          hmsg.Dispose();
        }
      }

    }


    ///
    /// <summary>
    /// <para>Проверка подписанного сообщения в формате CMS</para>
    /// </summary>
    /// <param name="hmsg">Хэндл внутреннего CMSG_CONTENT_INFO дескриптора</param>
    /// <param name="signerIndex">Индекс сертификата в этом сообщении.
    /// Когда дескриптор cryptmsg возвращается из функций CryptMsgOpenToEncode или CryptMsgOpenToDecode,
    /// подразумевается, что индекс signerIndex равен нулю.</param> 
    /// <param name="certificate">Сертификат, верификация с помощью которого проводится</param>
    ///
    public static void Verify(HCRYPTMSG hmsg, uint signerIndex, X509Certificate2 certificate)
    {
      // Works on a handle the caller already holds and does not dispose it.
      new _CMS().Verify(hmsg, signerIndex, certificate);
    }


    ///
    /// <summary>
    /// <para>Получение информации о подписанном сообщении</para>
    /// </summary>
    /// <param name="message">Поток с CMS подписанным сообщением</param>
    /// <param name="data">Поток с данными (не заменяет содержимое m_message при его наличии), может быть null для проверки с присоединенным содержимым</param>
    ///
    public static void GetSignedMsgInfo(Stream message, Stream data, bool detached, out HCRYPTMSG hmsg, out List<X509IssuerSerial> signerIDs, out X509Certificate2Collection certificates, ProgressNotifier progressNotifier)
    {
      // Unlike the Verify overloads, this method keeps the handle open and returns it through the
      // out parameter, so the caller must dispose it, as AddSign does. A null certificate is
      // passed to the delegated call.
      hmsg = new HCRYPTMSG();
      signerIDs = new List<X509IssuerSerial>();
      certificates = new X509Certificate2Collection();
      X509Certificate2 certificate = null;

      new _CMS().Verify(ref certificate, message, data, detached, ref hmsg, ref signerIDs, ref certificates, progressNotifier);
    }


    /// <summary>
    /// Reads the encrypted message and writes the decrypted content to data, using the given
    /// certificate.
    /// </summary>
    public static void Decrypt(X509Certificate2 certificate, Stream message, Stream data, ProgressNotifier progressNotifier)
    {
      new _CMS().Decrypt(certificate, message, data, progressNotifier);
    }


    /// <summary>
    /// Same as the previous overload, but it also passes the caller's key container to the
    /// delegated call.
    /// </summary>
    public static void Decrypt(CCryptProv keyContainer, X509Certificate2 certificate, Stream message, Stream data, ProgressNotifier progressNotifier)
    {
      new _CMS().Decrypt(keyContainer, certificate, message, data, progressNotifier);
    }


    /// <summary>
    /// Returns the issuer and serial pairs of the recipients found in the message.
    /// </summary>
    public static List<X509IssuerSerial> GetRecipients(Stream message)
    {
      return new _CMS().GetRecipients(message);
    }


    public static byte[] AddCertificateToSignedMsg(Stream Message, Stream Data, X509Certificate2 Certificate, ProgressNotifier ProgressNotifier)
    {
      return new _CMS().AddCertificateToSignedMsg(Message, Data, Certificate, ProgressNotifier);
    }


    ///
    /// <summary>
    /// <para>Извлечение сертификатов из сообщения в формате PKCS#7/CMS/CAdES</para>
    /// </summary>
    /// <param name="Message">Поток с сообщением</param>
    ///
    public static X509Certificate2Collection GetSignedMsgCertificates(Stream Message)
    {
      // Certificates are read from the message stream as given; the stream is not closed here.
      return new _CMS().GetSignedMsgCertificates(Message);
    }


    ///
    /// <summary>
    /// <para>Подписывание отделенного хэша, алгоритмы задаются</para>
    /// </summary>
    /// <param name="Hash">Хэш</param>
    /// <param name="Certificate">Сертификат</param>
    /// <param name="DigestAlgorithmOid">OID алгоритма хэширования</param>
    /// <param name="SignatureAlgorithmOid">OID алгоритма подписывания</param>
    /// <returns>Подпись</returns>
    ///
    public static byte[] SignHash(byte[] Hash, X509Certificate2 Certificate, string DigestAlgorithmOid, string SignatureAlgorithmOid)
    {
      // Two overloads sign a precomputed hash; the second also takes an include option.
      return new _CMS().SignHash(Hash, Certificate, DigestAlgorithmOid, SignatureAlgorithmOid);
    }


    ///
    /// <summary>
    /// <para>Подписывание отделенного хэша, алгоритмы задаются</para>
    /// </summary>
    /// <param name="Hash">Хэш</param>
    /// <param name="Certificate">Сертификат</param>
    /// <param name="DigestAlgorithmOid">OID алгоритма хэширования</param>
    /// <param name="SignatureAlgorithmOid">OID алгоритма подписывания</param>
    /// <returns>Подпись</returns>
    ///
    public static byte[] SignHash(byte[] Hash, X509Certificate2 Certificate, X509IncludeOption includeOption, string DigestAlgorithmOid, string SignatureAlgorithmOid)
    {
      return new _CMS().SignHash(Hash, Certificate, includeOption, DigestAlgorithmOid, SignatureAlgorithmOid);
    }


    ///
    /// <summary>
    /// <para>Создание пустого CMS сообщения, которое будет затем заполняться данными</para>
    /// </summary>
    /// <returns>Подпись</returns>
    ///
    public static byte[] MakeEmptyMessage()
    {
      // Returns an encoded message with no content yet; the AddMessge methods below each take
      // encoded bytes and return new bytes, so their results are chained by feeding each output to
      // the next call.
      return _CMS.MakeEmptyMessage();
    }


    ///
    /// <summary>
    /// <para>Добавление DigestAlgorithms в CMS сообщение</para>
    /// </summary>
    /// <param name="Message">Предоставляемый CMS message</param>
    /// <param name="DigestAlgorithmOids">Перечень OIDов для DigestAlgorithm</param>
    /// <returns></returns>
    ///
    public static byte[] AddMessgeDigestAlgorithms(byte[] Message, ICollection<string> DigestAlgorithmOids)
    {
      return _CMS.AddMessgeDigestAlgorithms(Message, DigestAlgorithmOids);
    }


    ///
    /// <summary>
    /// <para>Получение DigestAlgorithms из CMS сообщения</para>
    /// </summary>
    /// <param name="Message">Предоставляемый CMS message</param>
    /// <returns></returns>
    ///
    public static ICollection<string> GetMessgeDigestAlgorithms(byte[] Message)
    {
      return _CMS.GetMessgeDigestAlgorithms(Message);
    }


    ///
    /// <summary>
    /// <para>Добавление Сертификатов в CMS сообщение</para>
    /// </summary>
    /// <param name="Message">Предоставляемый CMS message</param>
    /// <param name="Certificates">Перечень сертификатов</param>
    /// <returns></returns>
    ///
    public static byte[] AddMessgeCertificates(byte[] Message, X509Certificate2Collection Certificates)
    {
      return _CMS.AddMessgeCertificates(Message, Certificates);
    }


    ///
    /// <summary>
    /// <para>Добавление подписи в CMS сообщение</para>
    /// </summary>
    /// <param name="Message">Предоставляемый CMS message</param>
    /// <param name="Signature">Подпись</param>
    /// <returns></returns>
    ///
    public static byte[] AddMessgeSignature(byte[] Message, byte[] Signature, X509Certificate2 Certificate, string DigestAlgorithmOid, string SignatureAlgorithmOid)
    {
      return _CMS.AddMessgeSignature(Message, Signature, Certificate, DigestAlgorithmOid, SignatureAlgorithmOid);
    }


    public static byte[] GetEncodedMessage(HCRYPTMSG msg)
    {
      // Returns the encoded form of a message the caller holds open; the handle is not disposed.
      return _CMS.GetEncodedMessage(msg);
    }


    /// <summary>
    /// Получение отметок времени
    /// http://tools.ietf.org/html/rfc5652#section-11.1
    /// http://tools.ietf.org/html/rfc3161
    /// </summary>
    /// <param name="message">Сообщение, из котого будут извлекаться отметки времени</param>
    /// <returns></returns>
    public static SignatureTimeStamp[] GetSignatureTimeStamps(Stream message)
    {
      // Works in two passes over the signers. The first pools the certificates from the message
      // and from every timestamp token, so each token can later be matched with certificates
      // carried anywhere in the message. The second builds one result per signer.
      if (message == null)
      {
        throw new ArgumentNullException("message");
      }

      // Parsing fails with an exception if the stream does not hold CMS signed data.
      CmsSignedData signedData = new CmsSignedData(message);
      SignerInformationStore signerInfoStore = signedData.GetSignerInfos();
      ArrayList bouncyCertificates = new ArrayList();

      // A null selector matches everything, so every certificate embedded in the message is
      // pooled.
      bouncyCertificates.AddRange(signedData.GetCertificates("COLLECTION").GetMatches(null));

      foreach (SignerInformation signer in signerInfoStore.GetSigners())
      {
        // Проверка MessageTimeStamp
        if (signer.SignedAttributes != null)
        {
          foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signer.SignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsContentTimestamp))
          {
            foreach (Asn1Encodable value in attribute.AttrValues)
            {
              // Each attribute value is an encoded timestamp token; it is parsed as signed data
              // again to reach the certificates inside it.
              TimeStampToken timeStamp = new TimeStampToken(new CmsSignedData(value.GetDerEncoded()));
              bouncyCertificates.AddRange(timeStamp.GetCertificates("COLLECTION").GetMatches(null));
            }
          }
        }

        // Проверка SignatureTimeStamp
        if (signer.UnsignedAttributes != null)
        {
          foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signer.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAASignatureTimeStampToken))
          {
            foreach (Asn1Encodable value in attribute.AttrValues)
            {
              TimeStampToken timeStamp = new TimeStampToken(new CmsSignedData(value.GetDerEncoded()));
              bouncyCertificates.AddRange(timeStamp.GetCertificates("COLLECTION").GetMatches(null));
            }
          }
        }

        // Проверка CadesTimeStampToken
        if (signer.UnsignedAttributes != null)
        {
          // Tokens under this attribute add certificates to the pool, but the second pass below
          // reports only content and signature timestamp tokens.
          foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signer.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsEscTimeStamp))
          {
            foreach (Asn1Encodable value in attribute.AttrValues)
            {
              TimeStampToken timeStamp = new TimeStampToken(new CmsSignedData(value.GetDerEncoded()));
              bouncyCertificates.AddRange(timeStamp.GetCertificates("COLLECTION").GetMatches(null));
            }
          }
        }
      }

      // One slot per signer, filled in the same GetSigners order as the first pass.
      SignatureTimeStamp[] signatureTimeStamps = new SignatureTimeStamp[signerInfoStore.Count];
      
      int signerIndex = 0;
      foreach (SignerInformation signer in signerInfoStore.GetSigners())
      {
        SignatureTimeStamp signatureTimeStamp = new SignatureTimeStamp()
        {
          IssuerSerial = new X509IssuerSerial()
          {
            IssuerName = new X500DistinguishedName(signer.SignerID.Issuer.GetDerEncoded()).Name,
            SerialNumber = ByteArrayToString(signer.SignerID.SerialNumber.ToByteArray()).Trim(),
          },
          TimeStamps = new List<SignatureTimeStamp.TimeStampInfo>()
        };
        // The entry is stored before its list is filled; because the array holds a reference, the
        // timestamps added below appear in the returned array.
        signatureTimeStamps[signerIndex++] = signatureTimeStamp;

        // MessageTimeStamp
        if (signer.SignedAttributes != null)
        {
          foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signer.SignedAttributes.GetAll(PkcsObjectIdentifiers.IdAAEtsContentTimestamp))
          {
            foreach (Asn1Encodable value in attribute.AttrValues)
            {
              // Every token gets the same pooled certificate list, including certificates from
              // other signers' tokens.
              signatureTimeStamp.TimeStamps.Add(new SignatureTimeStamp.TimeStampInfo(value.GetDerEncoded(), CMS.Signature.SignatureKind.MessageTimeStamp, bouncyCertificates));
            }
          }
        }

        // SignatureTimeStamp
        if (signer.UnsignedAttributes != null)
        {
          foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signer.UnsignedAttributes.GetAll(PkcsObjectIdentifiers.IdAASignatureTimeStampToken))
          {
            foreach (Asn1Encodable value in attribute.AttrValues)
            {
              signatureTimeStamp.TimeStamps.Add(new SignatureTimeStamp.TimeStampInfo(value.GetDerEncoded(), CMS.Signature.SignatureKind.SignatureTimeStamp, bouncyCertificates));
            }
          }
        }
      }
      // Signers without any timestamp still have an entry, with an empty TimeStamps list, so the
      // array length always equals the number of signers.
      return signatureTimeStamps;
    }
  }
}
