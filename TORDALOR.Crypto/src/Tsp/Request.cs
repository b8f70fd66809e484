/*
 * Requests an RFC 3161 time stamp over HTTP with BouncyCastle and optionally checks the answer.
 * GetTimeStamp builds and DER-encodes the request and posts it to the TSA address. It then parses
 * the reply into a TimeStampResponse and, when validate is set, passes the same request object to
 * ValidateTimeStampResponse. That method turns a refused or unverifiable reply into a
 * TspValidationException with a Russian message, and uses GetVariantDescription to name the
 * status.
 */
namespace TORDALOR.Crypto.Tsp
{
    using System;
    using System.IO;
    using System.Net;

    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.Tsp;
    
    public static class Request
    {
        /// <summary>
        /// timeout is in milliseconds and bounds both waiting for the response and each stream read
        /// or write, so the default of 5000 allows five seconds for each.
        /// </summary>
        public static TimeStampResponse GetTimeStamp(string digestAlgorithmOid, byte[] digest, bool useNonce, string tsaAddress, bool validate = true, bool certReq = true, int timeout = 5000)
        {
            var generator = new TimeStampRequestGenerator();
            generator.SetCertReq(certReq);

            TimeStampRequest timeStampRequest;
            if (useNonce)
            {
                var random = new SecureRandom();
                // The nonce is a random integer of up to 64 bits; validation later compares it
                // with the one echoed in the token, which ties the reply to this request.
                var nonce = new BigInteger(64, random);
                timeStampRequest = generator.Generate(digestAlgorithmOid, digest, nonce);
            }
            else
            {
                timeStampRequest = generator.Generate(digestAlgorithmOid, digest);
            }

            var tspData = timeStampRequest.GetEncoded();

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(tsaAddress);
            httpWebRequest.Timeout = timeout;
            httpWebRequest.ReadWriteTimeout = timeout;

            httpWebRequest.Method = @"POST";
            httpWebRequest.ContentType = @"application/timestamp-query";
            // ContentLength must match the number of bytes written below, or the request body is
            // rejected.
            httpWebRequest.ContentLength = tspData.Length;

            using (var requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(tspData, 0, tspData.Length);
            }

            using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                var responseStream = httpWebResponse.GetResponseStream();
                if (responseStream == null)
                {
                    throw new ApplicationException("Не получен ответ от службы штампов времени");
                }

                using (responseStream)
                {
                    using (var bufferedStream = new BufferedStream(responseStream))
                    {
                        var timeStampResponse = new TimeStampResponse(bufferedStream);
                        // The original request object is needed here, so validation can only
                        // happen inside this call and not after the response is returned.
                        if (validate)
                        {
                            ValidateTimeStampResponse(timeStampRequest, timeStampResponse);
                        }

                        return timeStampResponse;
                    }
                }
            }
        }

        /// <summary>
        /// Checks, in order, that the status grants a stamp, that a TSA certificate can be found in
        /// the token, that the token's signature verifies with it, and that the response matches
        /// the request; any failure throws.
        /// </summary>
        private static void ValidateTimeStampResponse(TimeStampRequest timeStampRequest, TimeStampResponse timeStampResponse)
        {
            var status = Response.PKIStatus.Unknown;

            try
            {
                // The numeric status is mapped by its text, so status 0 gives "0" and then
                // granted; if parsing throws ArgumentException, status stays Unknown and the reply
                // is treated as refused.
                status = (Response.PKIStatus)Enum.Parse(typeof(Response.PKIStatus), timeStampResponse.Status.ToString());
            }
            catch (ArgumentException)
            {
            }

            if (status == Response.PKIStatus.granted || status == Response.PKIStatus.grantedWithMods)
            {
                // Ищем сертификат Сервера службы штампов времени.
                var tspCertificate = Utils.GetTsaCertificate(timeStampResponse.TimeStampToken);
                if (tspCertificate == null)
                {
                    throw new TspValidationException("Не найден сертификат службы штампов времени для проверки подписи штампа времени.");
                }

                // Валидируем ответ службы штампов времени.
                timeStampResponse.TimeStampToken.Validate(tspCertificate);


                // A mismatch between response and request throws here; only the exception whose
                // message is exactly the one below is ignored, and every other exception is
                // rethrown in translated form.
                try
                {
                    timeStampResponse.Validate(timeStampRequest);
                }
                catch (TspValidationException ex)
                {
                    if (ex.Message != @"conflicting signing certificate attributes present.")
                    {
                        throw Utils.TspValidationExceptionToRussian(ex);
                    }
                }
            }
            else
            {
                // Example: status rejection produces "(2)" followed by that value's Description
                // text, and the server's status string is appended when the server sent one.
                var msg = string.Format("Ошибка при получении штампа времени: cтатус: \"({0}) {1}\"", (int)status, GetVariantDescription(status));
                if (timeStampResponse.GetStatusString() != null)
                {
                    msg += "; информация о статусе: \"" + timeStampResponse.GetStatusString() + "\"";
                }

                msg += ".";

                // The numeric status becomes the exception's failure code, so callers can branch
                // on it without parsing the message.
                throw new TspValidationException(msg, (int)status);
            }
        }

        /// <summary>
        /// Returns the text of the <see cref="System.ComponentModel.DescriptionAttribute"/> of an enum value.
        /// </summary>
        static string GetVariantDescription(Enum env)
        {
            // Finds the enum field whose name equals the value's name; a value with no named
            // member matches no field, so the method returns an empty string.
            foreach (var envField in env.GetType().GetFields())
            {
                if (envField.Name == Enum.GetName(env.GetType(), env))
                {
                    var attrArray = (System.ComponentModel.DescriptionAttribute[])(envField.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false));
                    if (attrArray.Length > 0)
                    {
                        return attrArray[0].Description;
                    }
                }
            }

            return "";
        }
    }
}
