namespace TORDALOR.UpdateServiceProxy
{
	using System;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Хранит сведения о пакете обновлений (.update), который 
	/// необходимо установить новой версии.
	/// </summary>
	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	[KnownType(typeof(Common.UpdateInfoEx))]
	public class UpdateInfo
	{
		/// <summary>
		/// Хранит версию пакета обновлений
		/// </summary>
		[DataMember]
		public Version Version { get; set; }
		
		/// <summary>
		/// Хранит файл пакета обновлений, используемый вновь установленной версией
		/// после обновления
		/// </summary>
		[DataMember]
		public string RelatedFilePath { get; set; }
		
		/// <summary>
		/// Хранит имя файла пакета обновлений, используемый вновь установленной версией
		/// после обновления
		/// </summary>
		[DataMember]
		public string FileName { get; set; }

		/// <summary>
		/// Хранит размер файла обновления
		/// </summary>
		[DataMember]
		public long Size { get; set; }
	}

	/// <summary>
	/// Статический класс с набором необходимых служебных методов 
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Used by the store so that null strings are written and read as empty attributes.
		/// </summary>
		internal static string EmptyIfNull(this string str)
		{
			return str == null ? string.Empty : str;
		}

		public static bool IsSpecialCategory(this string category)
		{
			// Matching is exact and case-sensitive against the three special categories.
			return Constants.GetSpecialCategories().Contains(category);
		}
	}
}
