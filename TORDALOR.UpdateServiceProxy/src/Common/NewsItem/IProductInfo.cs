/*
 * Product name, version and optional release date, each property marked DataMember for
 * data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy.Common.NewsItem
{
	public interface IProductInfo
	{
		[DataMember]
		string ProductName { get; set; }
		[DataMember]
		System.Version ProductVersion { get; set; }
		[DataMember]
		DateTime? ReleaseDate { get; set; }
	}
}
