/*
 * Exercises Request.GetTimeStamp against a local stub time-stamping authority, which the Tsa
 * fixture starts once for the whole class on a free loopback port. One test expects a granted
 * response to echo the SHA-256 algorithm and digest. A theory expects a refused response, or one
 * without the service certificate, to raise TspValidationException with a Russian message. The
 * last test points the call at a port where nothing listens and expects a WebException with
 * ConnectFailure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Tsp;
using TORDALOR.Crypto.Tsp;
using Xunit;

namespace Crypto.Tests
{
    public class TspTests : IClassFixture<TspTests.Tsa>
    {
        /// <summary>
        /// As an IClassFixture, xUnit creates one Tsa for all tests in the class and disposes it
        /// after them, so every test shares the listener and its address.
        /// </summary>
        public class Tsa : IDisposable
        {
            readonly HttpListener listener;
            public readonly string Address;

            public Tsa()
            {
                int port = FreePort();
                listener = TsaStub.Program.Start(port);
                Address = "http://127.0.0.1:" + port + "/";
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>
        /// All tests send the same 32-byte SHA-256 digest of the UTF-8 text "document".
        /// </summary>
        static readonly byte[] Digest = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("document"));
        readonly Tsa tsa;

        public TspTests(Tsa tsa) => this.tsa = tsa;

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port, and stopping the probe releases it
        /// for the stub or, in the last test, leaves it with no listener.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void GetTimeStamp_ValidatedGrant_StampsTheDigestGiven()
        {
            TimeStampResponse response = Request.GetTimeStamp(TspAlgorithms.Sha256, Digest, true, tsa.Address);

            // Status 0 is the RFC 3161 "granted" value.
            Assert.Equal(0, response.Status);
            Assert.Equal(TspAlgorithms.Sha256, response.TimeStampToken.TimeStampInfo.MessageImprintAlgOid);
            Assert.Equal(Digest, response.TimeStampToken.TimeStampInfo.GetMessageImprintDigest());
        }

        [Theory]
        [InlineData("1.2.3.4.5", true, "cтатус: \"(2) В формировании штампа времени отказано\"; информация о статусе: \"request contains unknown algorithm\".")]
        [InlineData("2.16.840.1.101.3.4.2.1", false, "Не найден сертификат службы штампов времени")]
        public void GetTimeStamp_RefusedResponse_ThrowsTspValidationException(string digestAlgorithmOid, bool certReq, string message)
        {
            // In the first case the stub refuses the unknown OID with status 2 and the given
            // status text. In the second case certReq is false, so no service certificate is found
            // to validate the token.
            var e = Assert.Throws<TspValidationException>(() => Request.GetTimeStamp(digestAlgorithmOid, Digest, false, tsa.Address, true, certReq));

            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void GetTimeStamp_TsaNotListening_ThrowsConnectFailure()
        {
            // A fresh port with no listener makes the connection fail at once instead of reaching
            // a server.
            var e = Assert.Throws<WebException>(() => Request.GetTimeStamp(TspAlgorithms.Sha256, Digest, true, "http://127.0.0.1:" + FreePort() + "/"));

            Assert.Equal(WebExceptionStatus.ConnectFailure, e.Status);
        }
    }
}
