/*
 * Data-contract description of a product: its name, version and an optional release date, exposed
 * through IProductInfo to NewsItemsStore.LoadEx. The three-argument constructors chain to the
 * two-argument forms for name and version, then add the release date.
 */
using System;
using System.Runtime.Serialization;
using TORDALOR.UpdateServiceProxy.Common.NewsItem;

namespace TORDALOR.UpdateServiceProxy
{
		/// <summary>
		/// Class ProductInfo describes the main properties of the Product
		/// </summary>
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public sealed class ProductInfo : IProductInfo
		{
				#region Fields
				private Version _productVersion;

				/// <summary>
				/// Null unless a three-argument constructor or the setter supplies a value.
				/// </summary>
				private DateTime? _releaseDate;

				private string _productName;

				#endregion

				#region Constructors
				public ProductInfo(string productName, Version version, DateTime releaseDate) : this(productName, version)
				{
						_releaseDate = releaseDate;
				}

				public ProductInfo(string productName, string versionString, DateTime releaseDate) : this(productName, versionString)
				{
						_releaseDate = releaseDate;
				}

				public ProductInfo(string productName, Version version)
				{
						_productVersion = version;
						_productName = productName;
				}

				/// <summary>
				/// Only FormatException is caught. For example, "1.x" becomes version 0.0, while
				/// "1" (ArgumentException), null (ArgumentNullException) or an out-of-range
				/// component (OverflowException) propagate to the caller.
				/// </summary>
				public ProductInfo(string productName, string versionString)
				{
						_productName = productName;
						try
						{
								_productVersion = new Version(versionString);
						}
						catch (FormatException)
						{
								_productVersion = new Version();
						}
				}
				#endregion

				#region Properties

				[DataMember]
				public Version ProductVersion
				{
						get { return _productVersion; }
						set { _productVersion = value; }
				}

				[DataMember]
				public DateTime? ReleaseDate
				{
						get { return _releaseDate; }
						set { _releaseDate = value; }
				}

				[DataMember]
				public string ProductName
				{
						get { return _productName; }
						set { _productName = value; }
				}
				#endregion
		}
}
