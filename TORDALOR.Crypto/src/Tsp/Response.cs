using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;

namespace TORDALOR.Crypto.Tsp
{
    public static class Response
    {
        /// <summary>
        /// Builds a signed reply for an incoming request; algorithms outside acceptedAlgorithms
        /// make the BouncyCastle generator produce a rejection rather than a token.
        /// </summary>
        public static TimeStampResponse GenerateTimeStampResponse(
            TimeStampTokenGenerator timeStampTokenGenerator,
            TimeStampRequest timeStampRequest,
            BigInteger serialNumber,
            DateTime genTime,
            List<string> acceptedAlgorithms,
            List<string> acceptedPolicies = null,
            List<string> acceptedExtensions = null)
        {
            if (timeStampTokenGenerator == null)
            {
                throw new ArgumentException(@"timeStampTokenGenerator");
            }

            if (timeStampRequest == null)
            {
                throw new ArgumentException(@"timeStampRequest");
            }

            if (serialNumber == null)
            {
                throw new ArgumentException(@"serialNumber");
            }

            if (acceptedAlgorithms == null)
            {
                throw new ArgumentException(@"acceptedAlgorithms");
            }

            
            var generator = new TimeStampResponseGenerator(timeStampTokenGenerator, acceptedAlgorithms, acceptedPolicies, acceptedExtensions);

            // BouncyCastle's generator would call the base Generate, which is not virtual, so the
            // request is checked and the token made here, as it does.
            try
            {
                timeStampRequest.Validate(acceptedAlgorithms, acceptedPolicies, acceptedExtensions);
                var token = timeStampTokenGenerator.Generate(timeStampRequest, serialNumber, genTime);
                return new TimeStampResponse(new TimeStampResp(new PkiStatusInfo((int)PkiStatus.Granted, new PkiFreeText(new DerUtf8String("Operation Okay"))), token.ToCmsSignedData().ContentInfo));
            }
            catch (TspValidationException e)
            {
                return generator.GenerateFailResponse(PkiStatus.Rejection, e.FailureCode, e.Message);
            }
            }

        /// <summary>
        /// The PKIFailureInfo BIT STRING identifies a specific failure type when the timestamp server rejects a TSP request.
        /// <para>Ref. https://tools.ietf.org/html/rfc3161#section-2.3.2 </para>
        /// </summary>
        public enum PKIFailureInfo
        {
            /// <summary>
            /// the MessageImprint's hash algorithm is unrecognized to the TSA.
            /// </summary>
            [Description(@"Неизвестный или неподдерживаемый алгоритм хеширования")]
            badAlg = 0,

            /// <summary>
            /// integrity could not be verified (ex. the signature did not verify)
            /// </summary>
            [Description(@"Ошибка в процессе проверки целостности")]
            badMessageCheck = 1,

            /// <summary>
            /// the TSA was unable to process the request due to unsupported transaction.
            /// </summary>
            [Description(@"Транзакция не разрешена или не поддерживается")]
            badRequest = 2,

            /// <summary>
            /// the TSA deems that the request time was not sufficiently close to the system time, according to its policy.
            /// </summary>
            [Description(@"Время в запросе на штамп не достаточно близко к системному времени")]
            badTime = 3,

            /// <summary>
            /// indicates that the TSA was unable to process the request because it does not currently have access to enough information to process the request correctly.
            /// </summary>
            [Description(@"")]
            badCertId = 4,

            /// <summary>
            /// indicates that the TSA was unable to process the request because of incorrect formatting inside extensions fields.
            /// </summary>
            [Description(@"")]
            badDataFormat = 5,

            /// <summary>
            /// the TSA discovered that the source of the request does not have the required authority.
            /// </summary>
            [Description(@"")]
            wrongAuthority = 6,

            [Description(@"")]
            incorrectData = 7,

            [Description(@"")]
            missingTimeStamp = 8,

            [Description(@"")]
            badPOP = 9,

            /// <summary>
            /// indicates that the Network Time Protocol (NTP) Service is not available. An NTP Service is necessary for the TSA to be able to provide reliable time
            /// </summary>
            [Description(@"")]
            timeNotAvailable = 14,

            [Description(@"")]
            unacceptedPolicy = 15,

            /// <summary>
            /// indicates that the extension field is not supported
            /// </summary>
            [Description(@"")]
            unacceptedExtension = 16,

            [Description(@"")]
            addInfoNotAvailable = 17,

            /// <summary>
            /// the request cannot be handled due to system failure
            /// </summary>
            [Description(@"")]
            systemFailure = 25,
        }

        [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = @"RFC definition")]
        public enum PKIStatus
        {
            /// <summary>
            /// Неизвестный статус.
            /// </summary>
            [Description(@"Неизвестный статус")]
            Unknown = -1,

            /// <summary>
            /// you got what you asked for.
            /// </summary>
            [Description(@"Штамп времени сформирован")]
            granted = 0,

            /// <summary>
            /// you got something close to what you asked for.
            /// </summary>
            [Description(@"Штамп времени сформирован с модификациями")]
            grantedWithMods = 1,

            /// <summary>
            /// you don't get it, check with ... ?
            /// </summary>
            [Description(@"В формировании штампа времени отказано")]
            rejection = 2,

            /// <summary>
            /// ... the server is not available.
            /// </summary>
            [Description(@"Служба штампов времени перенагружена")]
            waiting = 3,

            /// <summary>
            /// ... the server knows last
            /// certificate for the given CA is about to be revoked.
            /// </summary>
            [Description(@"В формировании штампа времени отказано по причине скорого отзыва")]
            revocationWarning = 4,

            /// <summary>
            /// ... the server knows that the last certificate for
            /// the given CA has been revoked.
            /// </summary>
            [Description(@"В формировании штампа времени отказано по причине отзыва")]
            revocationNotification = 5,

            /// <summary>
            /// update already done for the oldCertId specified in CertReqMsg.
            /// </summary>
            [Description(@"update already done for the oldCertId specified in CertReqMsg")]
            keyUpdateWarning = 6,
        }
    }
}
