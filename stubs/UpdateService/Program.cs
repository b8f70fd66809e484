// Stand-in for the remote update service that TORDALOR.UpdateServiceProxyUpdate's UpdateServiceClient calls: hosts the operations the client is
// tried with over BasicHttpBinding on 127.0.0.1 and answers them from the files of one folder:
//   <folder>/<productID>/UpdateInfo.xml   update info (UpdateInfoEx.SaveToString) and, beside it, the update file it names
//   <folder>/news.xml                     news (NewsItemsStore); critical versions are news of that category
//   <folder>/products.xml                 product catalogue (ProductInfoXmlCatalog)
//   <folder>/TaxDepartmentCodes.xml       tax office codes (TaxDepartmentCodesStore)
// Usage: mono UpdateService.exe PORT FOLDER
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using TORDALOR.UpdateServiceProxy;
using TORDALOR.UpdateServiceProxy.Common;
using TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog;

namespace UpdateServiceStub
{
	[ServiceContract(Name = "IUpdateService", Namespace = "http://tempuri.org/")]
	public interface IUpdateService
	{
		[OperationContract]
		void Ping();

		[OperationContract]
		UpdateInfo GetUpdateInfo(string productID);

		[OperationContract]
		Stream GetUpdateStream(string productID, UpdateInfo updateInfo, long offset);

		[OperationContract]
		string GetCriticalVersion(string category);

		[OperationContract]
		NewsItemEx[] WhatNewByVersionEx(string category, Version fromVersion, Version toVersion);

		[OperationContract]
		string[] GetAllTaxDepartmentCodes();

		[OperationContract]
		int GetHashAllTaxDepartmentCodes();

		[OperationContract]
		byte[] GetProductInfo();
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
	public class UpdateService : IUpdateService
	{
		readonly string _dir;

		public UpdateService(string dir)
		{
			_dir = dir;
		}

		string NewsFile { get { return Path.Combine(_dir, "news.xml"); } }

		string ProductsFile { get { return Path.Combine(_dir, "products.xml"); } }

		string ProductDir(string productID)
		{
			return Path.Combine(_dir, Path.GetFileName(productID));
		}

		public void Ping()
		{
		}

		public UpdateInfo GetUpdateInfo(string productID)
		{
			return UpdateInfoEx.LoadFromString(File.ReadAllText(Path.Combine(ProductDir(productID), "UpdateInfo.xml")));
		}

		public Stream GetUpdateStream(string productID, UpdateInfo updateInfo, long offset)
		{
			var stream = File.OpenRead(Path.Combine(ProductDir(productID), Path.GetFileName(updateInfo.FileName)));
			stream.Position = offset;
			return stream;
		}

		public string GetCriticalVersion(string category)
		{
			var versions = new NewsItemsStore(NewsFile).LoadAll().Where(n => n.Category == category && n.ProductVersion != null).Select(n => n.ProductVersion).ToList();
			return versions.Count == 0 ? null : versions.Max().ToString();
		}

		public NewsItemEx[] WhatNewByVersionEx(string category, Version fromVersion, Version toVersion)
		{
			return new NewsItemsStore(NewsFile, new ProductInfoXmlCatalog(ProductsFile)).LoadEx(category, fromVersion, toVersion).ToArray();
		}

		public string[] GetAllTaxDepartmentCodes()
		{
			return TaxDepartmentCodesStore.Load(Path.Combine(_dir, "TaxDepartmentCodes.xml")).TaxDepartmentCodes;
		}

		public int GetHashAllTaxDepartmentCodes()
		{
			return TaxDepartmentCodesStore.Load(Path.Combine(_dir, "TaxDepartmentCodes.xml")).HashCode;
		}

		public byte[] GetProductInfo()
		{
			return File.ReadAllBytes(ProductsFile);
		}
	}

	public static class Program
	{
		public static ServiceHost Start(int port, string dir)
		{
			var host = new ServiceHost(new UpdateService(dir), new Uri("http://127.0.0.1:" + port + "/UpdateService"));
			host.AddServiceEndpoint(typeof(IUpdateService), new BasicHttpBinding(), "");
			host.Open();
			return host;
		}

		static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: UpdateService PORT FOLDER");
				Environment.Exit(2);
			}
			var host = Start(int.Parse(args[0]), Path.GetFullPath(args[1]));
			Console.WriteLine("listening on " + host.BaseAddresses[0]);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
