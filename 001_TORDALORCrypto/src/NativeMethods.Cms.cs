namespace TORDALOR.Crypto
{
    internal static partial class NativeMethods
    {
        public const uint CMSG_CTRL_ADD_SIGNER = 6;
        public const uint CMSG_CTRL_ADD_CERT = 10;
        public const uint CMSG_SIGNER_CERT_INFO_PARAM = 7;
        public const uint CMSG_CERT_COUNT_PARAM = 11;
        public const uint CMSG_CERT_PARAM = 12;
    }
}
