using System;
using TORDALOR.Crypto;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Не удалось найти сертификат, заданный для использования службой WCF.
    /// </summary>
    public class CertificateNotFoundException : Exception
    {
        /// <summary>
        /// Сервис, который испытал исключение и требует такой сертификат.
        /// </summary>
        public String FailingEndPoint { get; set; }

        /// <summary>
        /// Отпечаток сертификата.
        /// </summary>
        public String Thumpbrint { get; private set; }

        /// <summary>
        /// Хранилище сертификатов.
        /// </summary>
        public CertificateStorageEnum CertificateStorage { get; private set; }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        public CertificateNotFoundException(String thumbprint)
            : base(String.Empty)
        {
            // Only the thumbprint is set here, so CertificateStorage keeps the enum's default
            // value and Message will report that value as the store.
            Thumpbrint = thumbprint;
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        public CertificateNotFoundException(String thumbprint, CertificateStorageEnum storage)
            : base(String.Empty)
        {
            // Thumbprint and store are kept as given; the message is built from them only when no
            // explicit message is passed.
            Thumpbrint = thumbprint;
            CertificateStorage = storage;
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        /// <param name="message">Сообщение, описывающее исключение.</param>
        public CertificateNotFoundException(String thumbprint, CertificateStorageEnum storage, String message)
            : base(message)
        {
            // An explicit message here takes precedence in Message, so these two values are not
            // shown in its text.
            Thumpbrint = thumbprint;
            CertificateStorage = storage;
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        /// <param name="message">Сообщение, описывающее исключение.</param>
        /// <param name="innerException">Предыдущее исключение, повлекшее за собой текущее исключение.</param>
        public CertificateNotFoundException(String thumbprint, CertificateStorageEnum storage, String message, Exception innerException)
            : base(message, innerException)
        {
            // The inner exception is passed to the base constructor, so the original failure is
            // kept alongside the thumbprint and store.
            Thumpbrint = thumbprint;
            CertificateStorage = storage;
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        public CertificateNotFoundException(String thumbprint, String storage)
            : base(String.Empty)
        {
            Thumpbrint = thumbprint;
            // Enum.Parse is case-sensitive and throws on a null, empty or unknown name, so a bad
            // store name raises ArgumentException instead of this exception.
            CertificateStorage = (CertificateStorageEnum)Enum.Parse(typeof(CertificateStorageEnum), storage);
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        /// <param name="message">Сообщение, описывающее исключение.</param>
        public CertificateNotFoundException(String thumbprint, String storage, String message)
            : base(message)
        {
            Thumpbrint = thumbprint;
            // As in the other string overloads, the store name must exactly match a
            // CertificateStorageEnum member, or the constructor itself throws.
            CertificateStorage = (CertificateStorageEnum)Enum.Parse(typeof(CertificateStorageEnum), storage);
        }

        /// <summary>
        /// Конструктор класса CertificateNotFoundException.
        /// </summary>
        /// <param name="thumbprint">Отпечаток сертификата, который не удалось найти.</param>
        /// <param name="storage">Хранилище сертификатов, в котором осуществлялся поиск сертификата.</param>
        /// <param name="message">Сообщение, описывающее исключение.</param>
        /// <param name="innerException">Предыдущее исключение, повлекшее за собой текущее исключение.</param>
        public CertificateNotFoundException(String thumbprint, String storage, String message, Exception innerException)
            : base(message, innerException)
        {
            Thumpbrint = thumbprint;
            // If the store name fails to parse, that parse error replaces this exception and the
            // inner exception passed in is lost.
            CertificateStorage = (CertificateStorageEnum)Enum.Parse(typeof(CertificateStorageEnum), storage);
        }

        /// <summary>
        /// Message that describes the current exception.
        /// </summary>
        public override string Message
        {
            get
            {
                // The constructors without a message pass an empty one, so the formatted text
                // below is given in their case.
                if (!String.IsNullOrEmpty(base.Message))
                    return base.Message;

                // The store is formatted by its enum member name, for example "My".
                return String.Format("Сертификат с отпечатком \"{0}\" не найден в хранилище \"{1}\".", Thumpbrint, CertificateStorage);
            }
        }
    }
}
