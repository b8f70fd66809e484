/*
 * Contract for a catalog of product versions: lookup, listing, adding and removing entries; adding
 * takes the version as a string, while lookups use System.Version.
 */
using System;
using System.Collections.Generic;
using TORDALOR.UpdateServiceProxy.Common.NewsItem;

namespace TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog
{
	public interface IProductInfoCatalog
	{
		IProductInfo GetProductInfoBy(string productKey, System.Version productVersion);
		IEnumerable<IProductInfo> GetAllProductsInfo();
		void AddProductInfo(string productName, string productVersion, DateTime? releaseDate);
		void DeleteProductInfo(IProductInfo productInfo);
	}
}
