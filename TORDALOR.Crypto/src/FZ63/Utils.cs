/*
 * Checks X.509 certificates and PKCS#10 certificate requests against a set of
 * qualified-certificate rules using BouncyCastle ASN.1 types, and validates the INN, INNLE, OGRN,
 * OGRNIP and SNILS numbers carried as name attributes. IsValidCertificate and
 * CheckValidCertificateRequest run independent checks, each in its own try/catch, so an
 * FZ63Exception raised inside one check becomes an entry of the returned list and the remaining
 * checks still run. Name checks go through GetPersonType, which selects CheckIndividualPersonName,
 * CheckIPPersonName or CheckJuridicalPersonName. Those rely on CheckAttribute, CheckInn and
 * CheckNameField, which in turn call the checksum routines. The checksum routines signal a bad
 * number by throwing a plain Exception, which the FZ63Exception handlers do not catch. No state is
 * kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using TORDALOR.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace TORDALOR.Crypto.FZ63
{
    public static class Utils
    {
        /// <summary>
        /// Category of a name chosen by GetPersonType from which identifier attributes are present.
        /// None marks a name that fits no category, and both callers of GetPersonType turn it into
        /// a wrong-format error.
        /// </summary>
        public enum PersonType
        {
            None,
            Individual,
            IP,
            Juridical
        }

        /// <summary>
        /// Returns every problem found, which may be an empty list. Only a null certificate throws
        /// before any check runs. Entries carry Error or Warning severity, and callers such as
        /// ValidateCertificate2 filter on it. Exceptions other than FZ63Exception, such as checksum
        /// failures from the validators or failed casts, are not caught here and propagate to the
        /// caller.
        /// </summary>
        public static IList<FZ63Exception> IsValidCertificate(X509Certificate Certificate, bool checkIdentificationKind = true)
        {
            if (Certificate == null)
                throw new ArgumentNullException("Certificate");

            List<FZ63Exception> errorCertificates = new List<FZ63Exception>();

            // The TBS part is read as a raw sequence so the issuer and subject names can be taken
            // by position. Positions 3 and 5 assume the explicit version element comes first,
            // followed by the serial number, the signature algorithm, the issuer, the validity and
            // the subject.
            Asn1Sequence seq = (Asn1Sequence)Certificate.CertificateStructure.TbsCertificate.ToAsn1Object();

            if (Certificate.CertificateStructure.TbsCertificate.Version != 3)
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат должен иметь версию 3.", FZ63Exception.SeverityType.Error));

            if (Certificate.CertificateStructure.TbsCertificate.SerialNumber == null)
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат должен содержать уникальный номер.", FZ63Exception.SeverityType.Error));

            // The outer signature algorithm and the one inside the signed TBS part must match as
            // ASN.1 structures, so the parameters are compared as well as the OID.
            if (!Certificate.CertificateStructure.SignatureAlgorithm.Equals(Certificate.CertificateStructure.TbsCertificate.Signature))
                errorCertificates.Add(new FZ63Exception("Алгоритм подписи сертификата не совпадает с алгоритмом указанным в сертификате.", FZ63Exception.SeverityType.Error));

            // This is only a Warning, so a certificate signed with another algorithm can still
            // pass ValidateCertificate2.
            if (Certificate.CertificateStructure.SignatureAlgorithm.ObjectID.Id != CryptoProObjectIdentifiers.GostR3411x94WithGostR3410x2001.Id)
                errorCertificates.Add(new FZ63Exception("Алгоритм подписи сертификата должен быть ГОСТ Р 34.11-94/34.10-2001 (1.2.643.2.2.3).", FZ63Exception.SeverityType.Warning));

            // The issuer is always checked under the legal-entity rules, whatever attributes it
            // carries.
            DerSequence issuer = (DerSequence)seq[3];

            try
            {
                CheckJuridicalPersonName("Issuer", issuer);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            if (Certificate.CertificateStructure.TbsCertificate.StartDate == null)
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат должен содержать дату начала его действия.", FZ63Exception.SeverityType.Error));

            if (Certificate.CertificateStructure.TbsCertificate.EndDate == null)
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат должен содержать дату окончания его действия.", FZ63Exception.SeverityType.Error));


            // The rule set for the subject is picked by GetPersonType. An FZ63Exception from
            // GetPersonType itself, such as a missing or repeated INN, lands in the same catch, so
            // at most one subject error is recorded.
            DerSequence Subject = (DerSequence)seq[5];
            try
            {
                switch (GetPersonType("Subject", Subject))
                {
                    case PersonType.Individual:
                        CheckIndividualPersonName("Subject", Subject);
                        break;
                    case PersonType.IP:
                        CheckIPPersonName("Subject", Subject);
                        break;
                    case PersonType.Juridical:
                        CheckJuridicalPersonName("Subject", Subject);
                        break;
                    default:
                        throw new FZ63Exception("Сертификат содержит поле Subject записанное в неправильном формате.", FZ63Exception.SeverityType.Error);
                }
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            if (Certificate.CertificateStructure.TbsCertificate.SubjectPublicKeyInfo == null)
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат должен содержать открытый ключ.", FZ63Exception.SeverityType.Error));


            // This check is skipped when the key info is missing, since that case is already
            // reported just above. Otherwise the key algorithm must be one of the three GOST key
            // OIDs.
            if (Certificate.CertificateStructure.TbsCertificate.SubjectPublicKeyInfo != null &&
                        !Certificate.CertificateStructure.TbsCertificate.SubjectPublicKeyInfo.AlgorithmID.ObjectID.Equals(Oids.GOST_R_34_10_2001)
                            && !Certificate.CertificateStructure.TbsCertificate.SubjectPublicKeyInfo.AlgorithmID.ObjectID.Equals(Oids.GOST_R_34_10_2012_256)
                            && !Certificate.CertificateStructure.TbsCertificate.SubjectPublicKeyInfo.AlgorithmID.ObjectID.Equals(Oids.GOST_R_34_10_2012_512))
                errorCertificates.Add(new FZ63Exception("Квалифицированный сертификат использует в качестве алгоритма открытого ключа не ГОСТ.", FZ63Exception.SeverityType.Error));

            X509Extension subjectSignToolExtension = Certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(Oids.SubjectSignTool);
            try
            {
                if (subjectSignToolExtension == null)
                    throw new FZ63Exception("В сертификате отсутствует дополнение SubjectSignTool (1.2.643.100.111).", FZ63Exception.SeverityType.Error);

                SubjectSignTool ssts = SubjectSignTool.GetInstance(subjectSignToolExtension);

                // The text form of the extension must be between 1 and 200 characters long; a null
                // value is reported the same way as a bad one.
                if (ssts == null || string.IsNullOrEmpty(ssts.ToString()) || ssts.ToString().Length > 200)
                    throw new FZ63Exception("Неправильное значение дополнения SubjectSignTool (1.2.643.100.111).", FZ63Exception.SeverityType.Error);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            X509Extension issuerSignToolExtension = Certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(Oids.IssuerSignTool);
            try
            {
                if (issuerSignToolExtension == null)
                    throw new FZ63Exception("В сертификате отсутствует дополнение IssuerSignTool (1.2.643.100.112).", FZ63Exception.SeverityType.Error);

                // The extension only has to be present and parse. The parsed value is discarded,
                // and its strings are not checked here.
                IssuerSignTool.GetInstance(issuerSignToolExtension);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            X509Extension authorityKeyIdentifierExtension = Certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.AuthorityKeyIdentifier);
            try
            {
                // A non-root certificate must name its issuer's certificate by serial number
                // inside AuthorityKeyIdentifier; a key identifier alone fails. When
                // CertificateHelper.IsRoot reports the certificate as root, this whole block is
                // skipped.
                if (!CertificateHelper.IsRoot(Certificate))
                {
                    if (authorityKeyIdentifierExtension == null)
                        throw new FZ63Exception("В сертификате отсутствует дополнение AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);

                    DerSequence derval = (DerSequence)authorityKeyIdentifierExtension.GetParsedValue();

                    if (derval == null)
                        throw new FZ63Exception("В сертификате отсутствует поле AuthorityCertSerialNumber в дополнении AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);

                    AuthorityKeyIdentifier authorityKeyIdentifier = AuthorityKeyIdentifier.GetInstance(derval);

                    if (authorityKeyIdentifier == null || authorityKeyIdentifier.AuthorityCertSerialNumber == null)
                        throw new FZ63Exception("В сертификате отсутствует поле AuthorityCertSerialNumber в дополнении AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);
                }
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            X509Extension KeyUsageExtension = Certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.KeyUsage);
            try
            {
                // A missing KeyUsage is only a Warning, unlike the other missing extensions in
                // this method.
                if (KeyUsageExtension == null)
                    throw new FZ63Exception("В сертификате отсутствует дополнение KeyUsage (2.5.29.15).", FZ63Exception.SeverityType.Warning);

                KeyUsage ku = KeyUsage.GetInstance(KeyUsageExtension);

                // The masks follow BouncyCastle's KeyUsage constants: 1 is EncipherOnly, 8 is
                // KeyAgreement and 32768 is DecipherOnly. Either "only" flag set without
                // KeyAgreement is an error. Example: IntValue 1 fails, while 9 (1 + 8) passes.
                if (((ku.IntValue & 1) == 1) && ((ku.IntValue & 8) != 8))
                    throw new FZ63Exception("Значение поля EncipherOnly дополнения KeyUsage (2.5.29.15) равно 1, но значение поля KeyAgreement равно 0.", FZ63Exception.SeverityType.Error);

                if (((ku.IntValue & 32768) == 32768) && ((ku.IntValue & 8) != 8))
                    throw new FZ63Exception("Значение поля DecipherOnly дополнения KeyUsage (2.5.29.15) равно 1), но значение поля KeyAgreement равно 0.", FZ63Exception.SeverityType.Error);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            try
            {
                // This call is made only for its exceptions; the returned OID is discarded. It
                // fails when CertificatePolicies is missing or empty, or when the known class
                // policies present have a gap.
                GetMaxCertificatePolicy(Certificate);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            X509Extension identificationKindExtension = Certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(Oids.IdentificationKind);
            try
            {
                // IdentificationKind is required only when checkIdentificationKind is true and the
                // certificate's NotBefore falls after the fixed cutoff, so older certificates may
                // lack it.
                if ((identificationKindExtension == null) && checkIdentificationKind && Certificate.NotBefore > new DateTime(2021, 9, 1))
                    throw new FZ63Exception("В сертификате отсутствует дополнение IdentificationKind (1.2.643.100.114).", FZ63Exception.SeverityType.Error);
            }
            catch (FZ63Exception ex)
            {
                errorCertificates.Add(ex);
            }

            return errorCertificates;
        }

        /// <summary>
        /// Lists the policy identifiers from CertificatePolicies in their encoded order. When the
        /// extension is absent or empty it returns an empty list rather than throwing, unlike
        /// GetMaxCertificatePolicy.
        /// </summary>
        public static List<DerObjectIdentifier> GetCryptToolClasses(X509Certificate2 cert)
        {
            X509Certificate certificate = cert.ConvertCertificate();
            var ret = new List<DerObjectIdentifier>();
            X509Extension certificatePoliciesExtension = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.CertificatePolicies);
            if (certificatePoliciesExtension == null)
                return ret;

            DerSequence derval = (DerSequence)certificatePoliciesExtension.GetParsedValue();
            if (derval == null || derval.Count < 1)
                return ret;

            for (int i = 0; i < derval.Count; i++)
                ret.Add(PolicyInformation.GetInstance(derval[i]).PolicyIdentifier);

            return ret;
        }

        /// <summary>
        /// Maps the highest class found to a number from 1 to 6 by its position in ccid (KC1 is 1,
        /// KA1 is 6), or returns 0 when none is present. Example: policies {KC1, KC2} give a first
        /// match at i = 1, so the result is 2. Gaps among the lower classes are not checked here.
        /// </summary>
        public static int GetCryptToolMaxClass(X509Certificate2 cert)
        {
            var policies = GetCryptToolClasses(cert);

            DerObjectIdentifier[] ccid = new DerObjectIdentifier[] { Oids.KC1, Oids.KC2, Oids.KC3, Oids.KB1, Oids.KB2, Oids.KA1 };

            for (int i = ccid.Length; i-- > 0;)
            {
                if (policies.Contains(ccid[i]))
                    return i + 1;
            }

            return 0;
        }

        /// <summary>
        /// Throws an FZ63Exception when the extension is absent instead of returning null. Decoding
        /// of the strings is left to IssuerSignTool.
        /// </summary>
        public static IssuerSignTool.IssuerSignToolStrings GetIssuerSignToolStrings(X509Certificate2 Certificate)
        {
            if (Certificate == null)
                throw new System.ArgumentNullException("Certificate");

            X509Extension issuerSignToolExtension = Certificate.ConvertCertificate().CertificateStructure.TbsCertificate.Extensions.GetExtension(Oids.IssuerSignTool);

            if (issuerSignToolExtension == null)
                throw new FZ63Exception("В сертификате отсутствует дополнение IssuerSignTool (1.2.643.100.112).", FZ63Exception.SeverityType.Error);

            IssuerSignTool issuerSignTool = IssuerSignTool.GetInstance(issuerSignToolExtension);
            return issuerSignTool.GetIssuerSignToolStrings();
        }
        public static FZ63Exception ValidateCertificate(X509Certificate2 Certificate)
        {
            // Runs with the IdentificationKind check enabled.
            return ValidateCertificate2(Certificate);
        }
        /// <summary>
        /// Returns the first Error-severity entry, in the order IsValidCertificate collects them,
        /// or null when only warnings or no problems were found. Exceptions that escape
        /// IsValidCertificate pass straight through.
        /// </summary>
        public static FZ63Exception ValidateCertificate2(X509Certificate2 Certificate, bool checkIdentificationKind = true)
        {
            if (Certificate == null)
                throw new System.ArgumentNullException("Certificate");

            foreach (FZ63Exception FZ63Exception in Utils.IsValidCertificate(Certificate.ConvertCertificate(), checkIdentificationKind))
                if (FZ63Exception.Severity == FZ63Exception.SeverityType.Error)
                    return FZ63Exception;

            return null;
        }

        /// <summary>
        /// The order of the tests decides the result. More than one INNLE is an error, and exactly
        /// one means Juridical before INN is looked at. Otherwise exactly one INN is required. An
        /// INN starting with "00" means Juridical. Next, no OGRN with one OGRNIP means IP, and no
        /// OGRN and no OGRNIP means Individual. Example: INN "123456789012" with one OGRNIP and no
        /// OGRN gives IP; the same INN with an OGRN gives None.
        /// </summary>
        public static Utils.PersonType GetPersonType(string Field, DerSequence DerSequence)
        {
            if (string.IsNullOrEmpty(Field))
                throw new ArgumentNullException("Field");

            if (DerSequence == null)
                throw new ArgumentNullException("DerSequence");

            Org.BouncyCastle.Asn1.X509.X509Name x509Name = Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(DerSequence);

            IList snils = x509Name.GetValueList(Oids.SNILS);
            IList ogrn = x509Name.GetValueList(Oids.OGRN);
            IList ogrnip = x509Name.GetValueList(Oids.OGRNIP);
            IList inn = x509Name.GetValueList(Oids.INN);
            IList innle = x509Name.GetValueList(Oids.INNLE);

            if (innle.Count > 1)
                throw new FZ63Exception(string.Format("\"{0}\" содержит более одного экземпляра атрибута ИНН ЮЛ.", Field), FZ63Exception.SeverityType.Error);

            if (innle.Count == 1)
                return Utils.PersonType.Juridical;

            if (inn.Count != 1)
                throw new FZ63Exception(string.Format("\"{0}\" не содержит атрибута ИНН либо содержит более одного экземпляра атрибута ИНН.", Field), FZ63Exception.SeverityType.Error);

            // GetValueList returns the attribute values as strings, so the cast holds. The "00"
            // prefix is the same one IsValidInn strips when checking a legal entity.
            if ((inn[0] as string).StartsWith("00"))
                return Utils.PersonType.Juridical;

            if (ogrn.Count == 0 && ogrnip.Count == 1)
                return Utils.PersonType.IP;

            if (ogrn.Count == 0 && ogrnip.Count == 0)
                return Utils.PersonType.Individual;

            // Reached when an OGRN is present, or when there is no OGRN and more than one OGRNIP.
            return Utils.PersonType.None;
        }

        /// <summary>
        /// An individual needs one CN of 1 to 64 characters, an INN accepted by CheckInn and
        /// exactly one valid SNILS.
        /// </summary>
        public static void CheckIndividualPersonName(string Field, DerSequence DerSequence)
        {
            if (string.IsNullOrEmpty(Field))
                throw new ArgumentNullException("Field");

            if (DerSequence == null)
                throw new ArgumentNullException("DerSequence");

            string personType = "физическое лицо";

            Org.BouncyCastle.Asn1.X509.X509Name x509Name = Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(DerSequence);
            CheckNameField(x509Name.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN), Field, personType, "CN (2.5.4.3)", 64, true);

            CheckInn(Field, DerSequence, personType);

            CheckAttribute(personType, Field, DerSequence, Oids.SNILS, "СНИЛС", IsValidSnils, true);
        }

        /// <summary>
        /// No CN is checked for this category. INN and SNILS are required, and OGRNIP is optional
        /// but must be valid and single when present.
        /// </summary>
        public static void CheckIPPersonName(string Field, DerSequence DerSequence)
        {
            if (string.IsNullOrEmpty(Field))
                throw new ArgumentNullException("Field");

            if (DerSequence == null)
                throw new ArgumentNullException("DerSequence");

            string personType = "индивидуального предпринимателя";

            CheckInn(Field, DerSequence, personType);

            CheckAttribute(personType, Field, DerSequence, Oids.SNILS, "СНИЛС", IsValidSnils, true);

            CheckAttribute(personType, Field, DerSequence, Oids.OGRNIP, "ОГРНИП", IsValidOgrnIp, false);
        }

        /// <summary>
        /// Also used for issuer names. CN is required, INN or INNLE is checked by CheckInn, and
        /// OGRN is optional but validated when present.
        /// </summary>
        public static void CheckJuridicalPersonName(string Field, DerSequence DerSequence)
        {
            if (string.IsNullOrEmpty(Field))
                throw new ArgumentNullException("Field");

            if (DerSequence == null)
                throw new ArgumentNullException("DerSequence");

            string personType = "юридическое лицо";

            Org.BouncyCastle.Asn1.X509.X509Name x509Name = Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(DerSequence);

            if (x509Name.GetValueList(Oids.INNLE).Count == 0)
                x509Name.GetValueList(Oids.INN);

            CheckNameField(x509Name.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN), Field, personType, "CN (2.5.4.3)", 64, true);

            CheckInn(Field, DerSequence, personType);

            // SNILS is optional here. When a valid one is found, G and SN both become required,
            // each with 1 to 64 characters.
            if (CheckAttribute(personType, Field, DerSequence, Oids.SNILS, "СНИЛС", IsValidSnils, false))
            {
                CheckNameField(x509Name.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.GivenName), Field, personType, "G (2.5.4.42)", 64, true);
                CheckNameField(x509Name.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.Surname), Field, personType, "SN (2.5.4.4)", 64, true);
            }

            CheckAttribute(personType, Field, DerSequence, Oids.OGRN, "ОГРН", IsValidOgrn, false);
        }

        /// <summary>
        /// Returns false only for a value containing a space, which CheckAttribute reports as wrong
        /// format. Any other bad value makes CheckOgrn throw a plain Exception, so a false result
        /// never comes from a checksum.
        /// </summary>
        public static bool IsValidOgrn(DerNumericString Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            string s = Value.GetString();

            if (s.Contains(" "))
                return false;

            Utils.CheckOgrn(s);

            return true;
        }

        /// <summary>
        /// Same contract as IsValidOgrn, with the OGRNIP rules of CheckOgrnip.
        /// </summary>
        public static bool IsValidOgrnIp(DerNumericString Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            string s = Value.GetString();

            if (s.Contains(" "))
                return false;

            Utils.CheckOgrnip(s);

            return true;
        }

        /// <summary>
        /// A null, non-string or empty value returns without any check. After trimming, the value
        /// must be 13 digits starting with 1, 2 or 5, and its last digit must equal the first 12
        /// digits, read as a number, mod 11 then mod 10.
        /// </summary>
        public static void CheckOgrn(object value)
        {
            string erg = value as string;
            if (erg != null && erg.Length > 0)
            {
                erg = erg.Trim();
                // The all-zero 13-digit value is accepted without a checksum.
                if ("0000000000000" == erg)
                {
                    return;
                }
                bool result = false;
                // Input that is not all digits skips this block and leaves result false, so it is
                // reported as a checksum error rather than a length error.
                if (Regex.IsMatch(erg, "^[0-9]+$", RegexOptions.Compiled))
                {
                    if (erg.Length == 13)
                    {
                        int[] reg = Array.ConvertAll(erg.ToCharArray(), (c => c - '0'));
                        // Any other leading digit leaves result false. Example: "1000000000000"
                        // has 100000000000 mod 11 = 10, and 10 mod 10 = 0, which equals the last
                        // digit, so it passes.
                        if (reg[0] == 1 || reg[0] == 5 || reg[0] == 2)
                        {
                            result = long.Parse(erg.Substring(0, 12)) % 11 % 10 == reg[12];
                        }
                    }
                    else
                    {
                        throw new Exception("Неверная длина ОГРН.");
                    }
                }
                if (result == false)
                {
                    throw new Exception("Неверная контрольная сумма ОГРН.");
                }
            }
        }

        /// <summary>
        /// Same shape as CheckOgrn, but for 15 digits starting with 3 or 4, with the check digit
        /// equal to the first 14 digits mod 13 then mod 10. Example: "300000000000004" has
        /// 30000000000000 mod 13 = 4, and 4 mod 10 = 4, which matches.
        /// </summary>
        public static void CheckOgrnip(object value)
        {
            string erg = value as string;
            if (erg != null && erg.Length > 0)
            {
                erg = erg.Trim();
                // The all-zero 15-digit value is accepted without a checksum.
                if ("000000000000000" == erg)
                {
                    return;
                }
                bool result = false;
                if (Regex.IsMatch(erg, "^[0-9]+$", RegexOptions.Compiled))
                {
                    if (erg.Length == 15)
                    {
                        int[] reg = Array.ConvertAll(erg.ToCharArray(), (c => c - '0'));
                        if (reg[0] == 3 || reg[0] == 4)
                        {
                            result = long.Parse(erg.Substring(0, 14)) % 13 % 10 == reg[14];
                        }
                    }
                    else
                    {
                        throw new Exception("Неверная длина ОГРНИП.");
                    }
                }
                if (result == false)
                {
                    throw new Exception("Неверная контрольная сумма ОГРНИП.");
                }
            }
        }

        /// <summary>
        /// Unlike the OGRN validators there is no space test here. The value goes to the string
        /// overload with JuridicalPerson null, so either the legal-entity or the individual form is
        /// accepted.
        /// </summary>
        public static bool IsValidInn(DerNumericString Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            return Utils.IsValidInn(Value.GetString());
        }

        /// <summary>
        /// Delegates to the string overload, which accepts exactly 10 characters after trimming.
        /// </summary>
        public static bool IsValidInnLE(DerNumericString Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            return Utils.IsValidInnLE(Value.GetString());
        }

        /// <summary>
        /// With true, the value must start with "00", which is removed before the check, so "00"
        /// plus 10 digits is checked as a 10-digit INN. With false, the value must not start with
        /// "00" and is checked as 10 or 12 digits. A prefix mismatch returns false, while a bad
        /// length or checksum throws. Example: "001000000002" with null goes to the true branch, is
        /// reduced to "1000000002" and passes CheckINN_10.
        /// </summary>
        public static bool IsValidInn(string Value, bool ?JuridicalPerson = null)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            if (JuridicalPerson == null)
                return Utils.IsValidInn(Value, true) || Utils.IsValidInn(Value, false);

            string innLE = Value.Trim();

            if ((JuridicalPerson == true ? !innLE.StartsWith("00") : innLE.StartsWith("00")))
                return false;
            else if (JuridicalPerson.Value == true)
                innLE = innLE.Substring(2);

            switch (innLE.Length)
            {
                case 10: CheckINN_10(innLE); break;
                case 12: CheckINN_12(innLE); break;
                default: throw new Exception("Неверная длина ИНН.");
            };
            return true;
        }

        /// <summary>
        /// No "00" prefix is stripped here, so only a bare 10-character value, checked by
        /// CheckINN_10, is accepted.
        /// </summary>
        public static bool IsValidInnLE(string Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            string innLE = Value.Trim();

            switch (innLE.Length)
            {
                case 10: CheckINN_10(innLE); break;
                default: throw new Exception("Неверная длина ИНН.");
            };
            return true;
        }

        /// <summary>
        /// The first nine digits are multiplied by the weights; the final weight 0 leaves the check
        /// digit out of the sum. The sum mod 11 must equal the tenth digit. Example: "1000000002"
        /// gives 1 × 2 = 2, and 2 mod 11 = 2, which matches the last digit. A non-digit character
        /// makes int.Parse throw FormatException. Callers pass exactly 10 characters.
        /// </summary>
        private static void CheckINN_10(string value)
        {
            int[] mul = new int[] { 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
            int result = 0;

            for (int i = 0; i < mul.Length; i++)
                result += int.Parse(value[i].ToString()) * mul[i];

            result %= 11;

            // A remainder of 10 becomes 0, while remainders from 0 to 9 are used as they are.
            if (result > 9)
                result %= 10;

            if (result != int.Parse(value[mul.Length - 1].ToString()))
                throw new Exception("Неверная контрольная сумма ИНН.");
        }

        /// <summary>
        /// Two check digits. The 11th digit is checked over the first ten digits, and the 12th over
        /// the first eleven, including the 11th. Example: "100000000074" gives a first sum of 1 × 7
        /// = 7, which matches digit 11. The second sum is 1 × 3 + 7 × 8 = 59, and 59 mod 11 = 4,
        /// which matches digit 12.
        /// </summary>
        private static void CheckINN_12(string value)
        {
            int[] mul11 = new int[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };
            int[] mul12 = new int[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8, 0 };


            int result = 0;

            for (int i = 0; i < mul11.Length; i++)
                result += int.Parse(value[i].ToString()) * mul11[i];

            result %= 11;

            if (result > 9)
                result %= 10;

            if (result != int.Parse(value[mul11.Length - 1].ToString()))
                throw new Exception("Неверная контрольная сумма ИНН.");

            // The second pass reuses result, so it must be reset before summing with the 12
            // weights.
            result = 0;

            for (int i = 0; i < mul12.Length; i++)
                result += int.Parse(value[i].ToString()) * mul12[i];

            result %= 11;

            if (result > 9)
                result %= 10;

            if (result != int.Parse(value[mul12.Length - 1].ToString()))
                throw new Exception("Invalid INN CheckSum.");
        }

        /// <summary>
        /// Walks the name's RDNs in the same way as CheckAttribute. INN values must be
        /// NumericString and pass IsValidInn, using the legal-entity form when personType is the
        /// legal-entity label. INNLE values must pass IsValidInnLE. Each may occur once, and at
        /// least one of the two must be present.
        /// </summary>
        private static void CheckInnAttribute(string personType, string Field, DerSequence DerSequence)
        {
            DerNumericString inn = null, innLE = null;

            foreach (Org.BouncyCastle.Asn1.Asn1Set asn1Set in DerSequence)
            {
                // Only the first AttributeTypeAndValue of each RDN set is examined. A name not
                // built as sets of sequences makes these casts throw InvalidCastException.
                DerSequence derSequence = (DerSequence)((DerSet)asn1Set)[0];
                DerObjectIdentifier attr = (DerObjectIdentifier)derSequence[0];

                if (attr.Equals(Oids.INN))
                {
                    if (derSequence[1] is DerNumericString && Utils.IsValidInn(((DerNumericString)derSequence[1]).GetString(), personType == "юридическое лицо"))
                    {
                        if (inn != null)
                            throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит более одного экземпляра атрибута ИНН.", Field, personType), FZ63Exception.SeverityType.Error);

                        inn = (DerNumericString)derSequence[1];
                    }
                    else
                        throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит атрибут ИНН записанный в неправильном формате.", Field, personType), FZ63Exception.SeverityType.Error);
                }

                if (attr.Equals(Oids.INNLE))
                {
                    if (derSequence[1] is DerNumericString && Utils.IsValidInnLE(((DerNumericString)derSequence[1]).GetString()))
                    {
                        if (innLE != null)
                            throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит более одного экземпляра атрибута ИНН ЮЛ.", Field, personType), FZ63Exception.SeverityType.Error);

                        innLE = (DerNumericString)derSequence[1];
                    }
                    else
                        throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит атрибут ИНН ЮЛ записанный в неправильном формате.", Field, personType), FZ63Exception.SeverityType.Error);
                }
            }
            if (inn == null && innLE == null)
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и не содержит атрибут ИНН.", Field, personType), FZ63Exception.SeverityType.Error);
        }

        /// <summary>
        /// SNILS-only form of the CheckAttribute pattern. It returns whether a valid SNILS was
        /// found and throws when none is found and required is true.
        /// </summary>
        private static bool CheckSnilsAttribute(string personType, string Field, DerSequence DerSequence, bool required = true)
        {
            DerNumericString snils = null;

            foreach (Org.BouncyCastle.Asn1.Asn1Set asn1Set in DerSequence)
            {
                DerSequence derSequence = (DerSequence)((DerSet)asn1Set)[0];
                DerObjectIdentifier oid = (DerObjectIdentifier)derSequence[0];

                if (oid.Equals(Oids.SNILS))
                    if ((derSequence[1] is DerNumericString) && Utils.IsValidSnils((DerNumericString)derSequence[1]))
                    {
                        if (snils != null)
                            throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит более одного экземпляра атрибута СНИЛС.", Field, personType), FZ63Exception.SeverityType.Error);

                        snils = (DerNumericString)derSequence[1];
                    }
                    else
                        throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит атрибут СНИЛС записанный в неправильном формате.", Field, personType), FZ63Exception.SeverityType.Error);
            }

            if (snils == null && required)
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и не содержит атрибут СНИЛС.", Field, personType), FZ63Exception.SeverityType.Error);
            return snils != null;
        }

        /// <summary>
        /// A validator returns false for a value in the wrong format, which CheckAttribute reports
        /// as an FZ63Exception. It may instead throw a plain Exception for a bad checksum.
        /// </summary>
        private delegate bool IsValidField(DerNumericString Value);
        /// <summary>
        /// Each occurrence of oid in the name must be a NumericString accepted by vf. A second
        /// valid occurrence is an error. When required is true, absence is an error. Returns
        /// whether a value was found, which callers such as CheckInn and CheckJuridicalPersonName
        /// use to enable further checks. Plain exceptions thrown by vf pass through uncaught.
        /// </summary>
        private static bool CheckAttribute(string personType, string field, DerSequence derSequence, DerObjectIdentifier oid, string attrName, IsValidField vf, bool required = true)
        {
            DerNumericString found = null;

            foreach (Org.BouncyCastle.Asn1.Asn1Set asn1Set in derSequence)
            {
                DerSequence derSeq = (DerSequence)((DerSet)asn1Set)[0];
                DerObjectIdentifier curOid = (DerObjectIdentifier)derSeq[0];

                if (curOid.Equals(oid))
                    if ((derSeq[1] is DerNumericString) && vf((DerNumericString)derSeq[1]))
                    {
                        if (found != null)
                            throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит более одного экземпляра атрибута {2}.", field, personType, attrName), FZ63Exception.SeverityType.Error);

                        found = (DerNumericString)derSeq[1];
                    }
                    else
                        throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит атрибут {2} записанный в неправильном формате.", field, personType, attrName), FZ63Exception.SeverityType.Error);
            }

            if (found == null && required)
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и не содержит атрибут {2}.", field, personType, attrName), FZ63Exception.SeverityType.Error);
            return found != null;
        }

        /// <summary>
        /// Returns false only for a value containing a space. Otherwise CheckSnils either returns
        /// true or throws.
        /// </summary>
        public static bool IsValidSnils(DerNumericString Value)
        {
            if (Value == null)
                throw new System.ArgumentNullException("Value");

            string s = Value.GetString();

            if (s.Contains(" "))
                return false;

            return Utils.CheckSnils(s);
        }

        /// <summary>
        /// After trimming, the value must have 11 characters. The first nine digits are weighted 9
        /// down to 1 and summed. A sum above 101 is reduced mod 101. A result below 100 must equal
        /// the last two digits read as a number, and a result of 100 or 101 requires the last two
        /// digits to be "00". Example: "00000000101" has the sum 1 × 1 = 1, which matches "01".
        /// </summary>
        public static bool CheckSnils(object value)
        {
            string snils = value as string;
            snils = snils.Trim();
            if (snils.Length != 11)
            {
                throw new Exception("Неверная длина СНИЛС.");
            }

            CultureInfo invariantInfo = CultureInfo.InvariantCulture;

            int[] mul = new int[] { 9, 8, 7, 6, 5, 4, 3, 2, 1 };
            int result = 0;

            for (int i = 0; i < snils.Length - 2; i++)
                result += int.Parse(snils[i].ToString(invariantInfo), NumberStyles.Integer, invariantInfo) * mul[i];

            // The largest possible sum is 405 (all nines). A sum of exactly 100 or 101 is not
            // reduced, and is handled by the second arm below. Example: a sum of 102 becomes 1,
            // which needs "01".
            if (result > 101)
                result %= 101;

            if ((result < 100 && int.Parse(snils[snils.Length - 2].ToString(invariantInfo) + snils[snils.Length - 1].ToString(invariantInfo), NumberStyles.Integer, invariantInfo) == result) ||
                ((result == 100 || result == 101) && (snils[snils.Length - 2] == '0' && snils[snils.Length - 1] == '0')))
                return true;


            throw new Exception("Неверная контрольная сумма СНИЛС.");
        }



        /// <summary>
        /// The name attribute may appear at most once, must be present when Required is set, and
        /// must not be empty or longer than Length characters.
        /// </summary>
        public static void CheckNameField(IList Values, string Name, string Type, string Field, uint Length, bool Required)
        {
            if (Values == null)
                throw new ArgumentNullException("Values");

            if (string.IsNullOrEmpty(Name))
                throw new ArgumentException("Name");

            if (string.IsNullOrEmpty(Type))
                throw new ArgumentException("Type");

            if (string.IsNullOrEmpty(Field))
                throw new ArgumentException("Field");

            // Duplicates are rejected even when the attribute is optional.
            if (Values.Count > 1)
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит более одного экземпляра атрибута {2}.", Name, Type, Field), FZ63Exception.SeverityType.Error);

            if ((Values.Count < 1) && Required)
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и не содержит атрибута {2}.", Name, Type, Field), FZ63Exception.SeverityType.Error);

            // Length is counted on ToString() in UTF-16 characters. An empty value fails even when
            // Required is false, while zero values with Required false pass.
            if (Values.Count == 1 && (Values[0].ToString().Length < 1 || Values[0].ToString().Length > Length))
                throw new FZ63Exception(string.Format("Поле \"{0}\" описывает {1} и содержит атрибут {2} записанный в неправильном формате.", Name, Type, Field), FZ63Exception.SeverityType.Error);
        }

        /// <summary>
        /// A request whose signature fails throws here, before any problem is collected, so
        /// such a request produces an exception rather than a list.
        /// </summary>
        public static IList<FZ63Exception> CheckValidCertificateRequest(byte[] CertificateRequest)
        {
            if (CertificateRequest == null)
                throw new ArgumentNullException("CertificateRequest");

            List<FZ63Exception> ret = new List<FZ63Exception>();

            var cr = CertificateHelper.ReadVerifiedRequest(CertificateRequest);

            CertificationRequestInfo certificationRequestInfo = cr.GetCertificationRequestInfo();
            
            // When the subject does not decode as a DerSequence, this is null and GetPersonType
            // throws ArgumentNullException, which the catch below does not intercept.
            DerSequence Subject = certificationRequestInfo.Subject.ToAsn1Object() as DerSequence;
            try
            {
                // Same dispatch as the subject check in IsValidCertificate.
                switch (GetPersonType("Subject", Subject))
                {
                    case PersonType.Individual:
                        CheckIndividualPersonName("Subject", Subject);
                        break;
                    case PersonType.IP:
                        CheckIPPersonName("Subject", Subject);
                        break;
                    case PersonType.Juridical:
                        CheckJuridicalPersonName("Subject", Subject);
                        break;
                    default:
                        throw new FZ63Exception("Запрос на сертификат содержит поле Subject записанное в неправильном формате.", FZ63Exception.SeverityType.Error);
                }
            }
            catch (FZ63Exception ex)
            {
                ret.Add(ex);
            }

            if (certificationRequestInfo.SubjectPublicKeyInfo == null)
                ret.Add(new FZ63Exception("Запрос на квалифицированный сертификат должен содержать открытый ключ.", FZ63Exception.SeverityType.Error));

            try
            {
                X509Extension keyUsageExtension = null;
                // Requested extensions may sit in the PKCS#9 extensionRequest attribute or in the
                // alternative extended-certificate-attributes type. Only the first value of each
                // attribute is read. A KeyUsage found in two such attributes is an error.
                foreach (object o in certificationRequestInfo.Attributes)
                {
                    var attr = new Attribute((DerSequence)o);
                    if (attr.AttrType.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest) || attr.AttrType.Equals(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes))
                    {
                        X509Extension tmp = X509Extensions.GetInstance(attr.AttrValues[0]).GetExtension(X509Extensions.KeyUsage);
                        if (tmp != null && keyUsageExtension != null)
                            throw new FZ63Exception("В сертификате присутствует более одного дополнения KeyUsage (2.5.29.15).", FZ63Exception.SeverityType.Error);
                        keyUsageExtension = tmp ?? keyUsageExtension;
                    }
                }

                // A missing KeyUsage is only a Warning, as in IsValidCertificate.
                if (keyUsageExtension == null)
                    throw new FZ63Exception("В сертификате отсутствует дополнение KeyUsage (2.5.29.15).", FZ63Exception.SeverityType.Warning);

                KeyUsage ku = KeyUsage.GetInstance(keyUsageExtension);

                // Same bit masks as in IsValidCertificate: 1 is EncipherOnly, 8 is KeyAgreement
                // and 32768 is DecipherOnly.
                if (((ku.IntValue & 1) == 1) && ((ku.IntValue & 8) != 8))
                    throw new FZ63Exception("В сертификате присутствует расширение KeyUsage (2.5.29.15) и значение его поля EncipherOnly равно 1, но значение поля KeyAgreement равно 0.", FZ63Exception.SeverityType.Error);

                if (((ku.IntValue & 32768) == 32768) && ((ku.IntValue & 8) != 8))
                    throw new FZ63Exception("В сертификате присутствует расширение KeyUsage (2.5.29.15) и значение его поля DecipherOnly равно 1, но значение поля KeyAgreement равно 0.", FZ63Exception.SeverityType.Error);
            }
            catch (FZ63Exception ex)
            {
                ret.Add(ex);
            }

            try
            {
                // Uses the same attribute search as for KeyUsage. ExtendedKeyUsage is mandatory
                // for a request, so a missing or empty one is an Error.
                X509Extension extendedKeyUsageExtension = null;
                foreach (object o in certificationRequestInfo.Attributes)
                {
                    var attr = new Attribute((DerSequence)o);
                    if (attr.AttrType.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest) || attr.AttrType.Equals(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes))
                    {
                        X509Extension tmp = X509Extensions.GetInstance(attr.AttrValues[0]).GetExtension(X509Extensions.ExtendedKeyUsage);
                        if (tmp != null && extendedKeyUsageExtension != null)
                            throw new FZ63Exception("В сертификате присутствует более одного дополнения ExtendedKeyUsage (2.5.29.37).", FZ63Exception.SeverityType.Error);
                        extendedKeyUsageExtension = tmp ?? extendedKeyUsageExtension;
                    }
                }

                if (extendedKeyUsageExtension == null)
                    throw new FZ63Exception("В сертификате отсутствует дополнение ExtendedKeyUsage (2.5.29.37).", FZ63Exception.SeverityType.Error);

                DerSequence Value = (DerSequence)extendedKeyUsageExtension.GetParsedValue();
                if (Value == null || Value.Count < 1)
                    throw new FZ63Exception("Неправильное значение дополнения ExtendedKeyUsage (2.5.29.37).", FZ63Exception.SeverityType.Error);
            }
            catch (FZ63Exception ex)
            {
                ret.Add(ex);
            }
            return ret;
        }

        /// <summary>
        /// A lighter check that looks only at INN and INNLE in the subject. Values here must be
        /// PrintableString or UTF8String rather than NumericString. A subject with neither
        /// attribute produces no entry, and ExtendedKeyUsage and KeyUsage are not examined.
        /// </summary>
        public static IList<FZ63Exception> CheckValidNotqualifiedCertificateRequest(byte[] CertificateRequest)
        {
            if (CertificateRequest == null)
                throw new ArgumentNullException("CertificateRequest");

            List<FZ63Exception> ret = new List<FZ63Exception>();

            var cr = CertificateHelper.ReadVerifiedRequest(CertificateRequest);

            CertificationRequestInfo certificationRequestInfo = cr.GetCertificationRequestInfo();

            try //ИНН
            {
                DerSequence Subject = certificationRequestInfo.Subject.ToAsn1Object() as DerSequence;
                // ArgumentNullException is not an FZ63Exception, so a missing subject escapes to
                // the caller instead of being listed.
                if (Subject == null)
                    throw new ArgumentNullException("В запросе отсутствует Subject.");

                DerStringBase inn = null, innLE = null;

                foreach (Org.BouncyCastle.Asn1.Asn1Set asn1Set in Subject)
                {
                    DerSequence derSequence = (DerSequence)((DerSet)asn1Set)[0];
                    DerObjectIdentifier attr = (DerObjectIdentifier)derSequence[0];

                    if (attr.Equals(Oids.INN))
                    {
                        // IsValidInn is called with no legal-entity flag, so either the
                        // "00"-prefixed form or a plain 10- or 12-digit form is accepted. Checksum
                        // failures throw past the catch.
                        if ((derSequence[1] is DerPrintableString || derSequence[1] is DerUtf8String) && Utils.IsValidInn(((DerStringBase)derSequence[1]).GetString()))
                        {
                            if (inn != null)
                                throw new FZ63Exception("Поле \"Subject\" содержит более одного экземпляра атрибута ИНН.", FZ63Exception.SeverityType.Error);

                            inn = (DerStringBase)derSequence[1];
                        }
                        else
                            throw new FZ63Exception("Поле \"Subject\" содержит атрибут ИНН записанный в неправильном формате.", FZ63Exception.SeverityType.Error);
                    }

                    if (attr.Equals(Oids.INNLE))
                    {
                        if ((derSequence[1] is DerPrintableString || derSequence[1] is DerUtf8String) && Utils.IsValidInnLE(((DerStringBase)derSequence[1]).GetString()))
                        {
                            if (innLE != null)
                                throw new FZ63Exception("Поле \"Subject\" содержит более одного экземпляра атрибута ИНН ЮЛ.", FZ63Exception.SeverityType.Error);

                            innLE = (DerStringBase)derSequence[1];
                        }
                        else
                            throw new FZ63Exception("Поле \"Subject\" содержит атрибут ИНН ЮЛ записанный в неправильном формате.", FZ63Exception.SeverityType.Error);
                    }
                }
            }
            catch (FZ63Exception ex)
            {
                ret.Add(ex);
            }
            return ret;
        }

        /// <summary>
        /// Applies the same requirements as the AuthorityKeyIdentifier block in IsValidCertificate,
        /// but throws instead of collecting, and checks no root exemption. Returns the issuer
        /// certificate's serial number as the byte array produced by its BigInteger.
        /// </summary>
        public static byte[] GetAuthorityCertSerialNumber(X509Certificate2 Certificate)
        {
            X509Extension authorityKeyIdentifierExtension = Certificate.ConvertCertificate().CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.AuthorityKeyIdentifier);

            if (authorityKeyIdentifierExtension == null)
                throw new FZ63Exception("В сертификате отсутствует дополнение AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);

            DerSequence derval = (DerSequence)authorityKeyIdentifierExtension.GetParsedValue();

            if (derval == null)
                throw new FZ63Exception("В сертификате отсутствует поле AuthorityCertSerialNumber в дополнении AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);

            AuthorityKeyIdentifier authorityKeyIdentifier = AuthorityKeyIdentifier.GetInstance(derval);

            if (authorityKeyIdentifier == null || authorityKeyIdentifier.AuthorityCertSerialNumber == null)
                throw new FZ63Exception("В сертификате отсутствует поле AuthorityCertSerialNumber в дополнении AuthorityKeyIdentifierExtension (2.5.29.35).", FZ63Exception.SeverityType.Error);

            return authorityKeyIdentifier.AuthorityCertSerialNumber.ToByteArray();
        }

        /// <summary>
        /// Oids.CertificatePolicies is scanned from its end. Once a class is found, every earlier
        /// entry must also be present, or the policies are rejected. Example: with the list [A, B,
        /// C], policies {A, B} return B, {A, C} throw because B is missing below C, and {} throws.
        /// </summary>
        public static DerObjectIdentifier GetMaxCertificatePolicy(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            X509Extension certificatePoliciesExtension = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.CertificatePolicies);
            if (certificatePoliciesExtension == null)
                throw new FZ63Exception("В сертификате отсутствует дополнение CertificatePolicies (2.5.29.32).", FZ63Exception.SeverityType.Error);

            DerSequence derval = (DerSequence)certificatePoliciesExtension.GetParsedValue();
            if (derval == null || derval.Count < 1)
                throw new FZ63Exception("В сертификате отсутствует дополнение CertificatePolicies (2.5.29.32).", FZ63Exception.SeverityType.Error);

            List<DerObjectIdentifier> policies = new List<DerObjectIdentifier>(derval.Count);
            // Each entry is parsed as PolicyInformation, and only its identifier is kept;
            // qualifiers are ignored.
            foreach (Asn1Encodable asn1Encodable in derval)
                policies.Add(PolicyInformation.GetInstance(asn1Encodable).PolicyIdentifier);

            DerObjectIdentifier maxPolicy = null;

            DerObjectIdentifier[] maxPolicies = Oids.CertificatePolicies;

            // The first hit of the scan from the end is the highest class.
            for (int i = maxPolicies.Length; i-- > 0; )
                if (policies.Contains(maxPolicies[i]))
                    maxPolicy = maxPolicy ?? maxPolicies[i];
                else if (maxPolicy != null)
                    throw new FZ63Exception("Неправильное значение дополнения CertificatePolicies (2.5.29.32).", FZ63Exception.SeverityType.Error);

            if (maxPolicy == null)
                throw new FZ63Exception("Неправильное значение дополнения CertificatePolicies (2.5.29.32).", FZ63Exception.SeverityType.Error);

            return maxPolicy;
        }

        /// <summary>
        /// Converts to the BouncyCastle form and applies the same rules.
        /// </summary>
        public static DerObjectIdentifier GetMaxCertificatePolicy(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            return GetMaxCertificatePolicy(certificate.ConvertCertificate());
        }

        /// <summary>
        /// The presence of the SubjectSignTool extension alone decides the result, read directly
        /// from the .NET extension list. Its content is not validated here; IsValidCertificate does
        /// that.
        /// </summary>
        public static bool IsQualifiedCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            var extensionEnumerator = certificate.Extensions.GetEnumerator();
            while (extensionEnumerator.MoveNext())
            {
                if (extensionEnumerator.Current.Oid.Value == Oids.SubjectSignTool.Id)
                {
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// A valid single INNLE without any SNILS attribute is enough. Otherwise a valid single INN
        /// is required, even when an INNLE is also present. Example: a name with INNLE and SNILS
        /// but no INN fails. INNLE is still validated when present, whatever the person type.
        /// </summary>
        private static void CheckInn(string field, DerSequence derSequence, string personType)
        {            
            if (CheckAttribute(personType, field, derSequence, Oids.INNLE, "ИНН ЮЛ", IsValidInnLE, false) && (Org.BouncyCastle.Asn1.X509.X509Name.GetInstance(derSequence).GetValueList(Oids.SNILS).Count == 0))
                return;
            // сертификат выписан на ЮЛ, его собственника или сотрудника
            CheckAttribute(personType, field, derSequence, Oids.INN, "ИНН", IsValidInn, true);
        }
    }
}
