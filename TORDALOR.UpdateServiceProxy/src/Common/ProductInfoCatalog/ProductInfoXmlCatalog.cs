/*
 * Keeps a catalog of products and their versions in an XML file, deserialized into a
 * ProductsInfoXmlProxy tree on first access and then held in memory. Every public method works on
 * that cached tree under one lock, and the add and delete methods rewrite the whole file
 * afterwards. Versions are matched as strings, and each stored version becomes a ProductInfo
 * through BuildProductInfo.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using TORDALOR.UpdateServiceProxy.Common.NewsItem;
using TORDALOR3.Utility.Extensions;

namespace TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog
{
	public class ProductInfoXmlCatalog : IProductInfoCatalog
	{
		readonly string _catalogFilePath;
		readonly object _lockObject;
		/// <summary>
		/// Cached tree, null until ProductsInfo is first read; the file is not read again after
		/// that, so later edits to it by other code go unseen.
		/// </summary>
		ProductsInfoXmlProxy _info;

		public ProductInfoXmlCatalog(string catalogFilePath)
		{
			_catalogFilePath = catalogFilePath;
			_lockObject = new object();
		}

		ProductsInfoXmlProxy ProductsInfo
		{
			get
			{
				// A missing file gives an empty catalog in memory; nothing is written until an add
				// or delete call saves it.
				if(_info == null)
					_info = File.Exists(_catalogFilePath) ? LoadProductsInfo() : new ProductsInfoXmlProxy();

				return _info;
			}
		}

		public IProductInfo GetProductInfoBy(string productKey, System.Version productVersion)
		{
			lock (_lockObject)
			{
				var productsInfo = ProductsInfo;
				if(productsInfo == null)
					return null;

				var productInfo = productsInfo.ProductInfoCollection.FirstOrDefault(p => p.Name == productKey);
				if(productInfo == null)
					return null;

				// Matching uses Version.ToString, so a request for 1.2 finds only a stored Number
				// of exactly "1.2", not "1.2.0"; productVersion must not be null.
				var version = productInfo.VersionInfoCollection.FirstOrDefault(v => v.Number == productVersion.ToString());
				if (version == null)
					return null;

				return BuildProductInfo(productKey, version);
			}
		}

		public IEnumerable<IProductInfo> GetAllProductsInfo()
		{
			lock (_lockObject)
			{
				var infos = new List<IProductInfo>();
				if (ProductsInfo.With(p => p.ProductInfoCollection).IsNull())
					return infos;

				foreach (var productInfo in ProductsInfo.ProductInfoCollection)
				{
					// Flattens the tree into one entry per product and version pair, so a product
					// with three versions contributes three items.
					infos.AddRange(productInfo.VersionInfoCollection.Select(v => BuildProductInfo(productInfo.Name, v)).Cast<IProductInfo>());
				}

				return infos;
			}
		}

		public void AddProductInfo(string productName, string productVersion, System.DateTime? releaseDate)
		{
			lock (_lockObject)
			{
				var productInfoProxy = ProductsInfo.ProductInfoCollection.FirstOrDefault(c => c.Name == productName);
				// For a known product the version is appended without a duplicate check, so adding
				// the same version twice stores two entries.
				if(productInfoProxy.IsNotNull() && !productVersion.IsNullEmpty() )
				{
					productInfoProxy.VersionInfoCollection.Add(new VersionInfoXmlProxy
					                                           	{
					                                           		Number = productVersion,
					                                           		ReleaseDate = releaseDate.HasValue ? releaseDate.Value.ToShortDateString() : null
					                                           	});
				}
				else if(!productName.IsNullEmpty() && !productVersion.IsNullEmpty())
				{
					ProductsInfo.ProductInfoCollection.Add(new ProductInfoXmlProxy
					                                       	{
					                                       		Name = productName,
					                                       		VersionInfoCollection = new List<VersionInfoXmlProxy>
					                                       		                        	{
					                                       		                        		new VersionInfoXmlProxy
					                                       		                        			{
					                                       		                        				Number = productVersion,
					                                       		                        				ReleaseDate = releaseDate.HasValue ? releaseDate.Value.ToShortDateString() : null
					                                       		                        			}
					                                       		                        	}
					                                       	});
				}

				SaveToXML();
			}
		}

		public void DeleteProductInfo(IProductInfo productInfo)
		{
			lock (_lockObject)
			{
				var product = ProductsInfo.ProductInfoCollection.FirstOrDefault(p => p.Name == productInfo.ProductName);
				if(product.IsNull())
					return;

				// Only the matching versions are removed; the product entry stays even when its
				// version list becomes empty.
				product.VersionInfoCollection.RemoveAll(v => v.Number == productInfo.ProductVersion.ToString());
				SaveToXML();
			}
		}

		ProductsInfoXmlProxy LoadProductsInfo()
		{
			using (var stream = File.OpenRead(_catalogFilePath))
			{
				// The reader leaves the file stream open so that the outer using block closes it.
				var settings = new XmlReaderSettings { CloseInput = false };
				using (var xmlReader = XmlReader.Create(stream, settings))
				{
					var serializer = new XmlSerializer(typeof (ProductsInfoXmlProxy));
					return (ProductsInfoXmlProxy)serializer.Deserialize(xmlReader);
				}
			}
		}

		ProductInfo BuildProductInfo(string productName, VersionInfoXmlProxy xmlProxy)
		{
			System.DateTime date;
			// A null or unparsable ReleaseDate falls through to the constructor without a date.
			if (System.DateTime.TryParse(xmlProxy.ReleaseDate, out date))
				return new ProductInfo(productName, xmlProxy.Number, date);

			return new ProductInfo(productName, xmlProxy.Number);
		}

		void SaveToXML()
		{
			var xmlSerializer = new XmlSerializer(typeof(ProductsInfoXmlProxy));
			// The file is overwritten with the full in-memory tree, not merged with what is on
			// disk.
			var streamWriter = new StreamWriter(_catalogFilePath);
			xmlSerializer.Serialize(streamWriter, ProductsInfo);
			streamWriter.Close();
		}
	}
}
