/*
 * Extends UpdateInfo with a hash and a description for data-contract transport, and round-trips
 * the object through XML text with XmlSerializer. System.Version has only read-only properties, so
 * SaveToString first copies it into VersionString and LoadFromString parses it back. ToUpdateInfo
 * strips the object back to the base fields.
 */
namespace TORDALOR.UpdateServiceProxy.Common
{
	using System;
	using System.Xml.Serialization;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.IO;
	using System.Xml;
	using System.Text;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public class UpdateInfoEx : UpdateInfo
	{
		/// <summary>
		/// Хэш файла обновления
		/// </summary>
		[DataMember]
		public string Hash { get; set; }

		/// <summary>
		/// Описание обновления
		/// </summary>
		[DataMember]
		public string Description { get; set; }
		
		/// <summary>
		/// Версия
		/// </summary>
		public string VersionString { get; set; }

		public static string SaveToString(UpdateInfoEx updateInfoEx)
		{
			if (updateInfoEx == null)
			{
				throw new ArgumentNullException("updateInfoEx");
			}

			// This writes VersionString on the caller's own object. A null Version stays null
			// here, and LoadFromString then leaves Version unset.
			updateInfoEx.VersionString = updateInfoEx.Version == null ? null : updateInfoEx.Version.ToString();

			StringBuilder sb = new StringBuilder();
			using (StringWriter sw = new StringWriter(sb))
			using (XmlTextWriter tw = new XmlTextWriter(sw))
			{
				XmlSerializer xs = new XmlSerializer(typeof(UpdateInfoEx));
				xs.Serialize(tw, updateInfoEx);
			}

			return sb.ToString();
		}

		public static UpdateInfoEx LoadFromString(string xml)
		{
			if (string.IsNullOrEmpty(xml))
			{
				// An empty string is also reported as ArgumentNullException.
				throw new ArgumentNullException("xml");
			}

			using (StringReader sr = new StringReader(xml))
			{
				XmlSerializer xs = new XmlSerializer(typeof(UpdateInfoEx));
				UpdateInfoEx res = xs.Deserialize(sr) as UpdateInfoEx;
				// new Version throws on strings it cannot parse: "1.2" gives 1.2, but "1" throws
				// ArgumentException because at least two components are required.
				if (res != null && !string.IsNullOrEmpty(res.VersionString))
				{
					res.Version = new Version(res.VersionString);
				}
				return res;
			}
		}

		/// <summary>
		/// Hash, Description and VersionString are dropped. The result refers to the same Version
		/// instance.
		/// </summary>
		public UpdateInfo ToUpdateInfo()
		{
			return new UpdateInfo
			{
				FileName = this.FileName,
				RelatedFilePath = this.RelatedFilePath,
				Size = this.Size,
				Version = this.Version
			};
		}
	}
}
