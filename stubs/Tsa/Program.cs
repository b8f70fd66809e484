// Stand-in for the RFC 3161 timestamp server (TSA) that Tsp.Request.GetTimeStamp posts to: an HTTP server on
// 127.0.0.1 that answers POSTs of application/timestamp-query with a response made by BouncyCastle's
// TimeStampResponseGenerator, signed with an RSA key and a self-signed timestamping certificate made at start.
// Usage: mono Tsa.exe PORT
using System;
using System.Net;
using System.Threading;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

namespace TsaStub
{
	public static class Program
	{
		public const string Policy = "1.2.3.4.1";

		public static HttpListener Start(int port)
		{
			var keys = new RsaKeyPairGenerator();
			keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
			AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
			var name = new X509Name("CN=Stand-in TSA");
			var certificates = new X509V3CertificateGenerator();
			certificates.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
			certificates.SetIssuerDN(name);
			certificates.SetSubjectDN(name);
			certificates.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			certificates.SetNotAfter(DateTime.UtcNow.AddYears(1));
			certificates.SetPublicKey(pair.Public);
			certificates.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping));
			X509Certificate certificate = certificates.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));

			var tokens = new TimeStampTokenGenerator(pair.Private, certificate, NistObjectIdentifiers.IdSha256.Id, Policy);
			tokens.SetCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { certificate })));

			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				// Serials restart at 1 on each run and the key is new each start, whereas RFC 3161
				// requires a TSA's serial numbers to be unique across all its tokens.
				for (long serial = 1; ; serial++)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					Answer(context, tokens, serial);
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		static void Answer(HttpListenerContext context, TimeStampTokenGenerator tokens, long serial)
		{
			using (HttpListenerResponse response = context.Response)
			{
				if (context.Request.HttpMethod != "POST" || context.Request.ContentType != "application/timestamp-query")
				{
					response.StatusCode = 415;
					return;
				}
				byte[] body;
				try
				{
					var request = new TimeStampRequest(context.Request.InputStream);
					body = new TimeStampResponseGenerator(tokens, TspAlgorithms.Allowed).Generate(request, BigInteger.ValueOf(serial), DateTime.UtcNow).GetEncoded();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e.Message);
					response.StatusCode = 400;
					return;
				}
				response.ContentType = "application/timestamp-reply";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			}
		}

		static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			Start(port);
			Console.WriteLine("TSA listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
