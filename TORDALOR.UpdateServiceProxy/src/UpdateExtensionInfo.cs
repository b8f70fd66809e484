using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
		[Serializable]
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public class UpdateExtensionInfo
		{
				#region Открытые свойства (публичные свойства)

				[DataMember]
				[XmlAttribute(@"fileName")]
				public string FileName { get; set; }

				[DataMember]
				[XmlAttribute(@"fileSize")]
				public long FileSize { get; set; }

				[DataMember]
				[XmlAttribute(@"fileHash")]
				public string FileHash { get; set; }

				#endregion // Открытые свойства (публичные свойства)

				#region Открытые методы (публичные методы)

				/// <summary>
				/// Создаст объект <see cref="UpdateExtensionInfo"/>, заполнив его свойства 
				/// на основе открытия файла по указанному пути.
				/// </summary>
				/// <param name="filePath">Путь к файлу</param>
				/// <returns>Созданный объект.</returns>
				public static UpdateExtensionInfo Create(string filePath)
				{
						if (string.IsNullOrEmpty(filePath))
						{
								throw new ArgumentException(@"filePath: is null or empty");
						}

						// The whole file is read into memory to compute the hash.
						byte[] content = File.ReadAllBytes(filePath);
						var md5Provider = new MD5CryptoServiceProvider();
						byte[] hashArr = md5Provider.ComputeHash(content);
						var fileInfo = new FileInfo(filePath);

						return new UpdateExtensionInfo
						{
								FileName = fileInfo.Name,
								FileSize = fileInfo.Length,
								FileHash = Convert.ToBase64String(hashArr)
						};
				}

				/// <summary>
				/// Создаст объект <see cref="UpdateExtensionInfo"/>, заполнив его свойства 
				/// на основе заданных параметров.
				/// </summary>
				/// <param name="fileName">Имя файла обновления</param>
				/// <param name="fileSize">Размер файла обновления</param>
				/// <param name="fileContent">Контент файла для обновления (файла с маске *.update))</param>
				/// <returns>Созданный объект.</returns>
				public static UpdateExtensionInfo Create(string fileName, long fileSize, byte[] fileContent)
				{
						var md5Provider = new MD5CryptoServiceProvider();
						byte[] hashArr = md5Provider.ComputeHash(fileContent);

						return new UpdateExtensionInfo
						{
								FileName = fileName,
								FileSize = fileSize,
								FileHash = Convert.ToBase64String(hashArr)
						};
				}

				/// <summary>
				/// Создает несколько объектов <see cref="UpdateExtensionInfo"/>, заполнив их свойства 
				/// на основе каждого файла из указанной папки.
				/// </summary>
				/// <param name="dirPath">Путь к папке с файлами обновлений</param>
				/// <param name="match">Фильтр файлов; без него ни один файл не включается</param>
				/// <returns>Массив созданных объектов</returns>
				public static UpdateExtensionInfo[] CreateMany(string dirPath, Predicate<FileInfo> match)
				{
						if (string.IsNullOrEmpty(dirPath))
						{
								throw new ArgumentException("dirPath: is null or empty");
						}

						var updateList = new List<UpdateExtensionInfo>();

						var dirInfo = new DirectoryInfo(dirPath);
						foreach (FileInfo fileInfo in dirInfo.GetFiles())
						{
								// A null match includes no files at all, rather than all files.
								if (match != null && match(fileInfo))
								{
										updateList.Add(Create(fileInfo.FullName));
								}
						}

						return updateList.ToArray();
				}

				/// <summary>
				/// Загружает файл xml c информацией об обновлениях
				/// </summary>
				/// <param name="path">Путь к файлу</param>
				/// <param name="ignoreErrors">Если указан <c>true</c>, в случае ошибок
				/// вернется пустая коллекция, а не выброшено исключение</param>
				/// <returns>Коллекция UpdateExtensionInfo</returns>
				public static UpdateExtensionInfo[] LoadXml(string path, bool ignoreErrors)
				{
						UpdateExtensionInfo[] res;
						try
						{
								var xs = new XmlSerializer(typeof(UpdateExtensionInfo[]));
								// FileShare.ReadWrite allows reading while another process still
								// has the file open for writing.
								using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
								{
										res = xs.Deserialize(stream) as UpdateExtensionInfo[];
								}
						}
						catch (Exception)
						{
								if (!ignoreErrors)
								{
										throw;
								}
								res = new UpdateExtensionInfo[0];
						}
						return res;
				}

				/// <summary>
				/// Сохраняет файл xml c информацией об обновлениях
				/// </summary>
				/// <param name="path">Путь к файлу</param>
				/// <param name="data">Коллекция UpdateExtensionInfo</param>
				public static void SaveXml(string path, UpdateExtensionInfo[] data)
				{
						if (data == null)
						{
								throw new ArgumentNullException("data");
						}

						var xs = new XmlSerializer(typeof(UpdateExtensionInfo[]));

						using (Stream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
						{
								// The file is opened without truncation, so it is cleared here;
								// otherwise leftover bytes from a longer old file would remain.
								stream.SetLength(0);
								xs.Serialize(stream, data);
						}
				}

				#endregion // Открытые методы (публичные методы)
		}

		/// <summary>
		/// Реализует интерфейс <see cref="T:System.Collections.Generic.IEqualityComparer{UpdateExtensionInfo}"/> для 
		/// сравнения объектов с типом UpdateExtensionInfo
		/// </summary>
		public sealed class UpdateExtensionInfoEqualityComparer : IEqualityComparer<UpdateExtensionInfo>
		{
				public bool Equals(UpdateExtensionInfo x, UpdateExtensionInfo y)
				{
						if (null == x || null == y)
						{
								return false;
						}

						// Items with a null name or hash never compare as equal, not even to
						// themselves.
						if (null == x.FileName || null == y.FileName ||
							null == x.FileHash || null == y.FileHash)
						{
								return false;
						}

						return x.FileName.Equals(y.FileName) &&
							   x.FileSize == y.FileSize &&
							   x.FileHash.Equals(y.FileHash);
				}

				/// <summary>
				/// This returns the comparer's own hash and ignores obj, so all items get the same
				/// hash code.
				/// </summary>
				public int GetHashCode(UpdateExtensionInfo obj)
				{
						return base.GetHashCode();
				}
		}
}
