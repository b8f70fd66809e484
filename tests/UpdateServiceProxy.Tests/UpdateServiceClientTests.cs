/*
 * Runs the UpdateServiceClient proxy over BasicHttpBinding against UpdateServiceStub, a local host
 * serving the test's temporary directory on a free port. The first test fills the folder with an
 * update package and its description, tax codes, a product catalog and news. It then calls
 * synchronous, Begin/End and event-based operations and checks each answer against those files.
 * The theory expects either an unserved operation or a port with no host to surface as a
 * CommunicationException. The host is closed in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using TORDALOR.UpdateServiceProxy;
using TORDALOR.UpdateServiceProxy.Common;
using TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog;
using TORDALOR.UpdateServiceProxy.UpdateServiceReference;
using Xunit;

namespace UpdateServiceProxy.Tests
{
	public class UpdateServiceClientTests : TempDirTest
	{
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static UpdateServiceClient Client(int port) =>
			new UpdateServiceClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + port + "/UpdateService"));

		/// <summary>
		/// The handler is subscribed before the call so that a completion raised quickly is not
		/// missed. The wait is capped at 30 seconds, and asserting that the event's task finished
		/// first makes a missing event fail instead of hanging.
		/// </summary>
		static async Task<T> Completed<T>(Action<Action<T>> subscribe, Action call)
		{
			var done = new TaskCompletionSource<T>();
			subscribe(done.SetResult);
			call();
			Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)));
			return done.Task.Result;
		}

		[Fact]
		public async Task ClientGetsAnswersComputedFromTheServedFolder()
		{
			// The 5000 bytes cycle through 0 to 255, so a wrong offset changes the compared
			// content.
			var data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
			Directory.CreateDirectory(P("prod"));
			File.WriteAllBytes(P("prod/u.update"), data);
			File.WriteAllText(P("prod/UpdateInfo.xml"), UpdateInfoEx.SaveToString(new UpdateInfoEx { Version = new Version(3, 2), FileName = "u.update", Size = data.Length, Hash = "h1" }));
			new TaxDepartmentCodesStore { HashCode = 5, TaxDepartmentCodes = new[] { "7701", "7702" } }.Save(P("TaxDepartmentCodes.xml"));
			new ProductInfoXmlCatalog(P("products.xml")).AddProductInfo("A", "1.5", new DateTime(2024, 3, 5));
			var news = News("A", "1.5");
			new NewsItemsStore(P("news.xml")).Save(new[] { news, News("A", "2.5"), News(Constants.TORDALORCriticalVersion, "3.0.5"), News(Constants.TORDALORCriticalVersion, "3.1") });

			int port = FreePort();
			var host = UpdateServiceStub.Program.Start(port, Dir);
			try
			{
				var client = Client(port);
				client.Ping();
				// The declared result type is broader; IsType checks that the derived UpdateInfoEx
				// arrives with its Hash.
				var info = Assert.IsType<UpdateInfoEx>(client.GetUpdateInfo("prod"));
				Assert.Equal(("h1", new Version(3, 2), 5000L), (info.Hash, info.Version, info.Size));
				var copy = new MemoryStream();
				// Reading from offset 1000 should give exactly the last 4000 bytes.
				using (var stream = client.GetUpdateStream("prod", info, 1000))
					stream.CopyTo(copy);
				Assert.Equal(data.Skip(1000), copy.ToArray());
				// The hash comes from the stored HashCode 5, not from the codes.
				Assert.Equal(5, client.GetHashAllTaxDepartmentCodes());

				// Of the two critical-version items, 3.0.5 and 3.1, the answer is expected to be
				// 3.1.
				Assert.Equal("3.1", client.EndGetCriticalVersion(client.BeginGetCriticalVersion(Constants.TORDALORCriticalVersion, null, null)));
				Assert.Equal(new[] { "7701", "7702" }, client.EndGetAllTaxDepartmentCodes(client.BeginGetAllTaxDepartmentCodes(null, null)));

				var items = (await Completed<WhatNewByVersionExCompletedEventArgs>(h => client.WhatNewByVersionExCompleted += (s, e) => h(e),
					() => client.WhatNewByVersionExAsync("A", new Version(1, 0), new Version(2, 0)))).Result;
				// The range (1.0, 2.0] keeps only the 1.5 item, whose release date comes from the
				// catalog.
				Assert.Equal((news.Id, new DateTime?(new DateTime(2024, 3, 5))), (items.Single().Id, items.Single().ReleaseDate));
				var product = await Completed<GetProductInfoCompletedEventArgs>(h => client.GetProductInfoCompleted += (s, e) => h(e), () => client.GetProductInfoAsync());
				// The product info answer is the raw bytes of products.xml.
				Assert.Equal(File.ReadAllBytes(P("products.xml")), product.Result);
				client.Close();
			}
			finally
			{
				host.Close();
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void UnservedOperationOrSilentServiceSurfacesAsClientException(bool listening)
		{
			int port = FreePort();
			var host = listening ? UpdateServiceStub.Program.Start(port, Dir) : null;
			try
			{
				// Whether the stub is listening or not, the client is expected to throw some
				// CommunicationException.
				Assert.ThrowsAny<CommunicationException>(() => Client(port).GetFsrarCertThumbprint());
			}
			finally
			{
				host?.Close();
			}
		}
	}
}
