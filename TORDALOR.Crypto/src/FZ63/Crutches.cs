using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Asn1 = Org.BouncyCastle.Asn1;


namespace TORDALOR.Crypto.FZ63
{
	/// <summary>
	/// Описание средства электронной подписи участника ИС (для использованиия в сертификатах ключей электронной подписи)
	/// </summary>
	public class IssuerSignTool : Asn1.Asn1Encodable
	{
		internal readonly Asn1.DerUtf8String signTool;
		internal readonly Asn1.DerUtf8String cATool;
		internal readonly Asn1.DerUtf8String signToolCert;
		internal readonly Asn1.DerUtf8String cAToolCert;

		public static IssuerSignTool GetInstance(Asn1.Asn1TaggedObject obj, bool explicitly)
		{
			// The explicit flag is passed to the sequence lookup to unwrap the tag; the result
			// then goes through the four-field checks.
			return GetInstance(Asn1.Asn1Sequence.GetInstance(obj, explicitly));
		}

		public static IssuerSignTool GetInstance(object obj)
		{
			if (obj is IssuerSignTool)
			{
				return (IssuerSignTool)obj;
			}
			if (obj is Asn1.Asn1Sequence)
			{
				return new IssuerSignTool((Asn1.Asn1Sequence)obj);
			}
			if (obj is Asn1.X509.X509Extension)
			{
				// The extension value is decoded and dispatched again, so it must decode to a
				// sequence, which then goes through the same four-field checks.
				return GetInstance(Asn1.X509.X509Extension.ConvertValueToObject((Asn1.X509.X509Extension)obj));
			}

			throw new ArgumentException("unknown object in factory: "
				+ obj.GetType().Name, "obj");
		}

		/// <param name="SignTool">Средство подписания запроса на сертификат владельца ключа проверки ключ ЭП</param>
		/// <param name="CATool">Средство УЦ</param>
		/// <param name="SignToolCert">Сертификат ключа проверки ключа ЭП средства подписания запроса на сертификат владельца ключа проверки ключ ЭП</param>
		/// <param name="CAToolCert">Сертификат ключа проверки ключа ЭП средства УЦ</param>
		public IssuerSignTool(Asn1.DerUtf8String SignTool, Asn1.DerUtf8String CATool, Asn1.DerUtf8String SignToolCert, Asn1.DerUtf8String CAToolCert)
		{
			// Each argument is copied into a new UTF8String. A null argument throws
			// NullReferenceException, and unlike the sequence constructor no length limits are
			// applied.
			this.signTool = new Asn1.DerUtf8String(SignTool.GetString());
			this.cATool = new Asn1.DerUtf8String(CATool.GetString());
			this.signToolCert = new Asn1.DerUtf8String(SignToolCert.GetString());
			this.cAToolCert = new Asn1.DerUtf8String(CAToolCert.GetString());
		}

		protected internal IssuerSignTool(Asn1.Asn1Sequence seq)
		{
			try
			{
				Asn1.DerSequence dseq = seq as Asn1.DerSequence;

				// Only a DER sequence of exactly four elements is accepted. Any other sequence
				// type or count throws here, and the catch-all below turns it into the generic
				// format error.
				if (dseq == null || dseq.Count != 4)
					throw new Exception();

				// Each element must be a UTF8String; any other string type fails the cast and also
				// ends up as the generic format error. The length check runs on the trimmed text,
				// so an all-whitespace field is rejected, but the untrimmed value is what gets
				// stored.
				string value = ((Asn1.DerUtf8String)seq[0]).GetString();
				string vTrimmed = value.Trim();
				// The two tool names allow 1 to 200 characters after trimming; the two certificate
				// fields below allow 1 to 100.
				if (vTrimmed.Length < 1 || vTrimmed.Length > 200)
					throw new FZ63Exception("Поле SignTool дополнения IssuerSignTool имеет неправильный формат.", FZ63Exception.SeverityType.Error);
				this.signTool = new Asn1.DerUtf8String(value);

				value = ((Asn1.DerUtf8String)seq[1]).GetString();
				vTrimmed = value.Trim();
				if (vTrimmed.Length < 1 || vTrimmed.Length > 200)
					throw new FZ63Exception("Поле CATool дополнения IssuerSignTool имеет неправильный формат.", FZ63Exception.SeverityType.Error);
				this.cATool = new Asn1.DerUtf8String(value);

				value = ((Asn1.DerUtf8String)seq[2]).GetString();
				vTrimmed = value.Trim();
				if (vTrimmed.Length < 1 || vTrimmed.Length > 100)
					throw new FZ63Exception("Поле SignToolCert дополнения IssuerSignTool имеет неправильный формат.", FZ63Exception.SeverityType.Error);
				this.signToolCert = new Asn1.DerUtf8String(value);

				value = ((Asn1.DerUtf8String)seq[3]).GetString();
				vTrimmed = value.Trim();
				if (vTrimmed.Length < 1 || vTrimmed.Length > 100)
					throw new FZ63Exception("Поле CAToolCert дополнения IssuerSignTool имеет неправильный формат.", FZ63Exception.SeverityType.Error);
				this.cAToolCert = new Asn1.DerUtf8String(value);
			}
			catch (FZ63Exception e)
			{
				// Rethrown separately so the field-specific message is not replaced by the generic
				// one in the following catch.
				throw e;
			}
			catch
			{
				throw new FZ63Exception("Дополнение IssuerSignTool имеет неправильный формат.", FZ63Exception.SeverityType.Error);
			}
		}

		public override Asn1.Asn1Object ToAsn1Object()
		{
			// A plain sequence of the four UTF8Strings, the form the constructor above reads; a null
			// field is left out rather than encoded as empty.
			Asn1.Asn1EncodableVector av = new Asn1.Asn1EncodableVector();

			if (signTool != null)
				av.Add(signTool);

			if (cATool != null)
				av.Add(cATool);

			if (signToolCert != null)
				av.Add(signToolCert);

			if (cAToolCert != null)
				av.Add(cAToolCert);

			return new Asn1.DerSequence(av);
		}

		/// <summary>
		/// Строковая структура с данными из объекта IssuerSignTool согласно ТТ к ПО УЦ ФЗ-63 1.8 (Приложение 2)
		/// </summary>
		/// <returns>Строковая структура с данными из объекта IssuerSignTool</returns>
		public IssuerSignToolStrings GetIssuerSignToolStrings()
		{
			// Returns the plain text of all four fields; see the struct constructor below for null
			// handling.
			return new IssuerSignToolStrings(signTool, cATool, signToolCert, cAToolCert);
		}

		/// <summary>
		/// Строковая структура с данными из объекта IssuerSignTool согласно ТТ к ПО УЦ ФЗ-63 1.8 (Приложение 2)
		/// </summary>
		public struct IssuerSignToolStrings
		{
			/// <summary>
			/// Средство подписания запроса на сертификат владельца ключа проверки ключ ЭП
			/// </summary>
			public string signTool;
			/// <summary>
			/// Средство УЦ
			/// </summary>
			public string cATool;
			/// <summary>
			/// Сертификат ключа проверки ключа ЭП средства подписания запроса на сертификат владельца ключа проверки ключ ЭП
			/// </summary>
			public string signToolCert;
			/// <summary>
			/// Сертификат ключа проверки ключа ЭП средства УЦ
			/// </summary>
			public string cAToolCert;

			public IssuerSignToolStrings(string SignTool, string CATool, string SignToolCert, string CAToolCert)
			{
				this.signTool = SignTool;
				this.cATool = CATool;
				this.signToolCert = SignToolCert;
				this.cAToolCert = CAToolCert;
			}
			/// <summary>
			/// Calls GetString on every argument, so none may be null.
			/// </summary>
			public IssuerSignToolStrings(Asn1.DerStringBase SignTool, Asn1.DerStringBase CATool, Asn1.DerStringBase SignToolCert, Asn1.DerStringBase CAToolCert)
			{
				this.signTool = SignTool.GetString();
				this.cATool = CATool.GetString();
				this.signToolCert = SignToolCert.GetString();
				this.cAToolCert = CAToolCert.GetString();
			}
		}

	}


	/// <summary>
	/// Используемые объектные идентификаторы (OID) согласно ФЗ-63
	/// </summary>
	public static class Oids
	{
		public static readonly Asn1.DerObjectIdentifier OGRN = new Asn1.DerObjectIdentifier("1.2.643.100.1");
		public static readonly Asn1.DerObjectIdentifier OGRNIP = new Asn1.DerObjectIdentifier("1.2.643.100.5");
		public static readonly Asn1.DerObjectIdentifier INN = new Asn1.DerObjectIdentifier("1.2.643.3.131.1.1");
		public static readonly Asn1.DerObjectIdentifier INNLE = new Asn1.DerObjectIdentifier("1.2.643.100.4");
		public static readonly Asn1.DerObjectIdentifier SNILS = new Asn1.DerObjectIdentifier("1.2.643.100.3");
		public static readonly Asn1.DerObjectIdentifier SubjectSignTool = new Asn1.DerObjectIdentifier("1.2.643.100.111");
		public static readonly Asn1.DerObjectIdentifier IssuerSignTool = new Asn1.DerObjectIdentifier("1.2.643.100.112");
		public static readonly Asn1.DerObjectIdentifier IdentificationKind = new Asn1.DerObjectIdentifier("1.2.643.100.114");

		public static readonly Asn1.DerObjectIdentifier KC1 = new Asn1.DerObjectIdentifier("1.2.643.100.113.1");
		public static readonly Asn1.DerObjectIdentifier KC2 = new Asn1.DerObjectIdentifier("1.2.643.100.113.2");
		public static readonly Asn1.DerObjectIdentifier KC3 = new Asn1.DerObjectIdentifier("1.2.643.100.113.3");
		public static readonly Asn1.DerObjectIdentifier KB1 = new Asn1.DerObjectIdentifier("1.2.643.100.113.4");
		public static readonly Asn1.DerObjectIdentifier KB2 = new Asn1.DerObjectIdentifier("1.2.643.100.113.5");
		public static readonly Asn1.DerObjectIdentifier KA1 = new Asn1.DerObjectIdentifier("1.2.643.100.113.6");

		/// <summary>
		/// КриптоПРО CSP
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier CryptoProCSP = new Asn1.DerObjectIdentifier("1.2.643.100.100.1");
		/// <summary>
		/// Лисси-Дэвид CSP
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier LissiCSP = new Asn1.DerObjectIdentifier("1.2.643.100.100.2");
		/// <summary>
		/// VipNet CSP
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier VipNetCSP = new Asn1.DerObjectIdentifier("1.2.643.100.100.3");
		/// <summary>
		/// JaCartaSE Gost
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier JaCartaSEGost = new Asn1.DerObjectIdentifier("1.2.643.100.100.6");

		/// <summary>
		/// Lists the security-class policies in arc order, from 1.2.643.100.113.1 for KC1 to
		/// 1.2.643.100.113.6 for KA1.
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier[] CertificatePolicies = { KC1, KC2, KC3, KB1, KB2, KA1 };

		/// <summary>
		/// ГОСТ Р 34.10-2001
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_10_2001 = new Asn1.DerObjectIdentifier("1.2.643.2.2.19");
		/// <summary>
		/// ГОСТ Р 34.10-2012 c длиной ключа 256 бит
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_10_2012_256 = new Asn1.DerObjectIdentifier("1.2.643.7.1.1.1.1");
		/// <summary>
		/// ГОСТ Р 34.10-2012 c длиной ключа 512 бит
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_10_2012_512 = new Asn1.DerObjectIdentifier("1.2.643.7.1.1.1.2");
		/// <summary>
		/// ГОСТ Р 34.11-2012 c длиной ключа 256 бит
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_11_2012_256 = new Asn1.DerObjectIdentifier("1.2.643.7.1.1.2.2");
		/// <summary>
		/// ГОСТ Р 34.11-2012 c длиной ключа 512 бит
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_11_2012_512 = new Asn1.DerObjectIdentifier("1.2.643.7.1.1.2.3");
		/// <summary>
		/// ГОСТ Р 34.11-94
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier GOST_R_34_11_94 = new Asn1.DerObjectIdentifier("1.2.643.2.2.9");

		/// <summary>
		/// Поставщик сервиса получения СНИЛС и может разместить адрес шлюза в сертификате ключа проверки ЭП его сервера
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier FssRns = new Asn1.DerObjectIdentifier("1.2.643.3.141.1.1");
		/// <summary>
		/// Сервер портала государственных услуг, проверяющий лицевой счет страхователя для регистрации и информации по начислениям и выплатам
		/// </summary>
		public static readonly Asn1.DerObjectIdentifier FssKp = new Asn1.DerObjectIdentifier("1.2.643.3.141.1.2");

		/// <summary>
		/// Таблица официальных сокращений компонентов Distinguished Name (используется при формировании сертификатов ключей электронной подписи согласно ФЗ-63)
		/// </summary>
		public static readonly Hashtable NameSymbols63 = new Hashtable();

		/// <summary>
		/// Таблица сокращений компонентов Distinguished Name по умолчанию, дополненная сокращениями согласно ФЗ-63
		/// </summary>
		public static readonly Hashtable NameSymbolsAll = new Hashtable();

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so each OID may appear only once in a table; a
		/// repeated entry would make type initialization fail and leave Oids unusable.
		/// </summary>
		static Oids()
		{
			NameSymbols63.Add(Asn1.X509.X509Name.CN, "CN");
			NameSymbols63.Add(Asn1.X509.X509Name.Surname, "SURNAME");
			NameSymbols63.Add(Asn1.X509.X509Name.GivenName, "GIVENNAME");
			NameSymbols63.Add(Asn1.X509.X509Name.C, "C");
			NameSymbols63.Add(Asn1.X509.X509Name.ST, "ST");
			NameSymbols63.Add(Asn1.X509.X509Name.L, "L");
			NameSymbols63.Add(Asn1.X509.X509Name.Street, "STREET");
			NameSymbols63.Add(Asn1.X509.X509Name.O, "O");
			NameSymbols63.Add(Asn1.X509.X509Name.OU, "OU");
			NameSymbols63.Add(Asn1.X509.X509Name.T, "T");
			// These Russian short names are what the subject-name identifiers for OGRN, OGRN IP,
			// INN and SNILS map to. INNLE is deliberately absent from both tables.
			NameSymbols63.Add(OGRN, "ОГРН");
			NameSymbols63.Add(OGRNIP, "ОГРН ИП");
			NameSymbols63.Add(INN, "ИНН");
			NameSymbols63.Add(SNILS, "СНИЛС");
			NameSymbols63.Add(Asn1.X509.X509Name.SerialNumber, "SERIALNUMBER");
			NameSymbols63.Add(Asn1.X509.X509Name.EmailAddress, "E");
			NameSymbols63.Add(Asn1.X509.X509Name.DC, "DC");
			NameSymbols63.Add(Asn1.X509.X509Name.UID, "UID");
			NameSymbols63.Add(Asn1.X509.X509Name.Initials, "INITIALS");
			NameSymbols63.Add(Asn1.X509.X509Name.Generation, "GENERATION");
			NameSymbols63.Add(Asn1.X509.X509Name.UnstructuredAddress, "unstructuredAddress");
			NameSymbols63.Add(Asn1.X509.X509Name.UnstructuredName, "unstructuredName");
			NameSymbols63.Add(Asn1.X509.X509Name.UniqueIdentifier, "UniqueIdentifier");
			NameSymbols63.Add(Asn1.X509.X509Name.DnQualifier, "DN");
			NameSymbols63.Add(Asn1.X509.X509Name.Pseudonym, "Pseudonym");
			NameSymbols63.Add(Asn1.X509.X509Name.PostalAddress, "PostalAddress");
			NameSymbols63.Add(Asn1.X509.X509Name.NameAtBirth, "NameAtBirth");
			NameSymbols63.Add(Asn1.X509.X509Name.CountryOfCitizenship, "CountryOfCitizenship");
			NameSymbols63.Add(Asn1.X509.X509Name.CountryOfResidence, "CountryOfResidence");
			NameSymbols63.Add(Asn1.X509.X509Name.Gender, "Gender");
			NameSymbols63.Add(Asn1.X509.X509Name.PlaceOfBirth, "PlaceOfBirth");
			NameSymbols63.Add(Asn1.X509.X509Name.DateOfBirth, "DateOfBirth");
			NameSymbols63.Add(Asn1.X509.X509Name.PostalCode, "PostalCode");
			NameSymbols63.Add(Asn1.X509.X509Name.BusinessCategory, "BusinessCategory");
			NameSymbols63.Add(Asn1.X509.X509Name.TelephoneNumber, "TelephoneNumber");

			// The library's default table is cloned so that adding the four FZ-63 identifiers does
			// not change the shared defaults used elsewhere. Add would throw if the defaults
			// already contained any of these OIDs.
			NameSymbolsAll = Asn1.X509.X509Name.DefaultSymbols.Clone() as System.Collections.Hashtable;
			NameSymbolsAll.Add(OGRN, "ОГРН");
			NameSymbolsAll.Add(OGRNIP, "ОГРН ИП");
			NameSymbolsAll.Add(INN, "ИНН");
			NameSymbolsAll.Add(SNILS, "СНИЛС");
		}
	}

	/// <summary>
	/// The subject signing-tool extension value is a single UTF8String, so this type derives from
	/// it directly rather than wrapping a sequence.
	/// </summary>
	public class SubjectSignTool : Asn1.DerUtf8String
	{
		public static SubjectSignTool GetInstance(object obj)
		{
			if (obj is SubjectSignTool)
				return (SubjectSignTool)obj;

			// The extension value is decoded first and then dispatched again, so a UTF8String
			// payload ends in the branch below.
			if (obj is Asn1.X509.X509Extension)
				return GetInstance(Asn1.X509.X509Extension.ConvertValueToObject((Asn1.X509.X509Extension)obj));

			// Anything else goes to the UTF8String factory, which throws for objects it cannot
			// convert.
			return new SubjectSignTool(Asn1.DerUtf8String.GetInstance(obj));
		}

		public SubjectSignTool(byte[] str)
				: base(str) { }
		public SubjectSignTool(string str)
				: base(str) { }
		/// <summary>
		/// Copies the text into a new instance; a null argument throws NullReferenceException.
		/// </summary>
		public SubjectSignTool(Asn1.DerUtf8String str)
				: base(str.GetString()) { }
	}
}
