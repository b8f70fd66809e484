/*
 * Data-contract news record. Dates are kept and transmitted in UTC, while PublishDate and
 * ExpirationDate are unserialized local-time views that convert on every get and set.
 */
using System;
using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
		[Obsolete("Используется для поддержки старых клиентов. Заменён на NewsItemEx")]
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public sealed class NewsItem
		{
				#region Свойства

				[DataMember]
				public Guid Id { get; set; }

				[DataMember]
				public string Category { get; set; }

				/// <summary>
				/// NewsItemsStore writes a null version as "*" and reads "*" or a missing version
				/// back as null.
				/// </summary>
				[DataMember]
				public Version ProductVersion { get; set; }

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

				public DateTime PublishDate
				{
						get { return PublishDateUTC.ToLocalTime(); }
						// ToUniversalTime leaves a Utc value unchanged and treats an Unspecified
						// value as local time.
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
				/// Defaults are empty strings instead of null and a publish time of now, expiring
				/// one year later. DataContractSerializer does not call this constructor, so
				/// received items get no defaults.
				/// </summary>
				public NewsItem()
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
