using System;
using System.IO;
using System.Xml.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
		/// <summary>
		/// XML root and element names are in Russian; renaming them breaks existing files.
		/// </summary>
		[XmlRoot("ХранилищеКодовНО")]
		public class TaxDepartmentCodesStore
		{
				/// <summary>
				/// Хэш-код списка кодов НО
				/// </summary>
				[XmlElement("ХэшКод")]
				public int HashCode { get; set; }

				/// <summary>
				/// Массив кодов НО
				/// </summary>
				[XmlElement("КодыНО")]
				public string[] TaxDepartmentCodes { get; set; }

				/// <summary>
				/// Загрузка из файла
				/// </summary>
				/// <param name="fileName">Имя файла</param>
				/// <returns>Объект TaxDepartmentCodesStore</returns>
				public static TaxDepartmentCodesStore Load(string fileName)
				{
						// FileMode.Open throws if the file is missing; the caller must check
						// first.
						using (FileStream fs = new FileStream(fileName, FileMode.Open))
						{
								return (TaxDepartmentCodesStore)new XmlSerializer(typeof(TaxDepartmentCodesStore)).Deserialize(fs);
						}
				}

				/// <summary>
				/// Загрузка из потока с xml
				/// </summary>
				/// <param name="stream">Поток с xml</param>
				/// <returns>Объект TaxDepartmentCodesStore</returns>
				public static TaxDepartmentCodesStore LoadFromXml(Stream stream)
				{
						return (TaxDepartmentCodesStore)new XmlSerializer(typeof(TaxDepartmentCodesStore)).Deserialize(stream);
				}

				/// <summary>
				/// Сохранение в файл xml
				/// </summary>
				/// <param name="fileName">Имя файла</param>
				public void Save(string fileName)
				{
						// FileMode.Create truncates an existing file, so a failed serialization
						// leaves it empty or partly written.
						using (FileStream fs = new FileStream(fileName, FileMode.Create))
						{
								new XmlSerializer(typeof(TaxDepartmentCodesStore)).Serialize(fs, this);
						}
				}
		}
}
