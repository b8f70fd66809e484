/*
 * Current data-contract news record. It has the same fields as NewsItem plus a nullable
 * ReleaseDate, which NewsItemsStore.LoadEx fills from the product catalog.
 */
using System;
using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public sealed class NewsItemEx
		{
				#region Свойства

				[DataMember]
				public Guid Id { get; set; }

				[DataMember]
				public string Category { get; set; }

				[DataMember]
				public Version ProductVersion { get; set; }

				/// <summary>
				/// LoadEx leaves this null when the catalog returns no product for the item's
				/// category and version.
				/// </summary>
				[DataMember]
				public DateTime? ReleaseDate { get; set; }

				[DataMember]
				public DateTime PublishDateUTC { get; set; }

				[DataMember]
				public DateTime ExpirationDateUTC { get; set; }

				[DataMember]
				public string NewsType { get; set; }

				[DataMember]
				public string Title { get; set; }

				[DataMember]
				public string Text { get; set; }

				/// <summary>
				/// Unserialized local-time view of PublishDateUTC. A set converts the value to UTC,
				/// treating an Unspecified kind as local.
				/// </summary>
				public DateTime PublishDate
				{
						get { return PublishDateUTC.ToLocalTime(); }
						set { PublishDateUTC = value.ToUniversalTime(); }
				}

				public DateTime ExpirationDate
				{
						get { return ExpirationDateUTC.ToLocalTime(); }
						set { ExpirationDateUTC = value.ToUniversalTime(); }
				}

				#endregion // Свойства

				#region Конструктор

				/// <summary>
				/// ReleaseDate stays null here. These defaults apply only on construction and not
				/// on data-contract deserialization.
				/// </summary>
				public NewsItemEx()
				{
						Category = string.Empty;
						PublishDateUTC = DateTime.UtcNow;
						ExpirationDateUTC = DateTime.UtcNow.AddYears(1);
						NewsType = string.Empty;
						Title = string.Empty;
						Text = string.Empty;
				}

				#endregion // Конструктор
		}
}
