using System;

namespace TORDALOR.Crypto
{
    /// <summary>
    /// A qualified-certificate (FZ-63) requirement the certificate or request does not meet.
    /// </summary>
    public class FZ63Exception : Exception
    {
        public enum SeverityType
        {
            Error,
            Warning
        }

        public FZ63Exception(string message, SeverityType severity)
            : base(message)
        {
            Severity = severity;
        }

        public SeverityType Severity { get; private set; }
    }
}
