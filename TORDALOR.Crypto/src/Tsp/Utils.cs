/*
 * Picks the signer's certificate out of a BouncyCastle time-stamp token and turns known English
 * validation messages into Russian ones. The two helpers share no state besides the read-only
 * message table.
 */
namespace TORDALOR.Crypto.Tsp
{
    using System;
    using System.Collections.Generic;

    using Org.BouncyCastle.Tsp;

    using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

    public static class Utils
    {
        /// <summary>
        /// Keys are looked up with the default case-sensitive ordinal comparer, so an English
        /// message must match its key exactly, trailing period included, or it stays untranslated.
        /// </summary>
        static readonly Dictionary<string, string> TspValidationMessages = new Dictionary<string, string>
        {
            { "response contains wrong nonce value.", "Ответ службы штампов времени содержит неверное значение nonce." },
            { "time stamp token found in failed request.", "В ответе на отклонённый запрос найден штамп времени." },
            { "response for different message imprint digest.", "Ответ службы штампов времени выдан для другого значения хеша." },
            { "response for different message imprint algorithm.", "Ответ службы штампов времени выдан для другого алгоритма хеширования." },
            { "no signing certificate attribute present.", "В штампе времени отсутствует атрибут сертификата подписи." },
            { "TSA policy wrong for request.", "Политика службы штампов времени не соответствует запросу." },
            { "no time stamp token found and one expected.", "В ответе службы штампов времени отсутствует штамп времени." },
        };

        /// <summary>
        /// Returns the certificate embedded in the token that matches its signer's issuer and
        /// serial number, or null when the token carries none.
        /// </summary>
        public static X509Certificate GetTsaCertificate(TimeStampToken timeStampToken)
        {
            // The loop returns on its first match, so if several embedded certificates match the
            // signer, the first one found wins.
            foreach (X509Certificate certificate in timeStampToken.GetCertificates("Collection").GetMatches(timeStampToken.SignerID))
            {
                return certificate;
            }

            // Reached when no embedded certificate matches the signer, for example a token sent
            // without certificates.
            return null;
        }

        /// <summary>
        /// Gives a known BouncyCastle validation message in Russian, keeping the failure code; any
        /// other exception is returned unchanged.
        /// </summary>
        public static Exception TspValidationExceptionToRussian(Exception exception)
        {
            string message;
            var tspValidationException = exception as TspValidationException;
            // Anything other than a TSP validation exception, or one whose text has no entry,
            // falls through here.
            if (tspValidationException == null || !TspValidationMessages.TryGetValue(tspValidationException.Message, out message))
            {
                return exception;
            }

            // The original exception's stack trace and inner exception are not carried into the
            // new one.
            return new TspValidationException(message, tspValidationException.FailureCode);
        }
    }
}
