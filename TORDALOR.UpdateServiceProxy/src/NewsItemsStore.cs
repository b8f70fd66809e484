using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using TORDALOR3.Utility.Extensions;
using TORDALOR.UpdateServiceProxy.Common;
using TORDALOR.UpdateServiceProxy.Common.NewsItem;
using TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog;

namespace TORDALOR.UpdateServiceProxy
{
		/// <summary>
		/// Управляет набором новостей, храня их в XML-файле на диске. Формат файла:
		/// News												корневой элемент, контейнер, не имеет атрибутов
		///    NewsItem									информация о новости
		///		   @id [Guid]							уникальный идентификатор новости
		///		   @category [string]			категория новости
		///		   @version [Version]			версия продукта, из-за которой появилась новость.
		///											"*" означает, что новость относится ко всем версиям.
		///		   @date [DateTime]				дата публикации
		///		   @expDate [DateTime]			дата окончания действия
		///		   @newsType [string]			тип новости
		///		   @title [string]				заголовок новости
		///		   #text [string]				текст новости
		/// </summary>
		public sealed class NewsItemsStore : INewsItemsStore
		{
				#region Константы

				// формат даты/времени, используемый для сериализации.
				private const string DateTimeFormat = "dd.MM.yyyy HH.mm.ss";

				#endregion // Константы

				#region Поля и свойства

				private readonly string filePath;

				private IProductInfoCatalog _productInfoCatalog;

				#endregion // Поля и свойства

				#region Конструктор

				public NewsItemsStore(string theFilePath, IProductInfoCatalog productInfoCatalog)
						: this(theFilePath)
				{
						_productInfoCatalog = productInfoCatalog;
				}

				public NewsItemsStore(string theFilePath)
				{
						if (string.IsNullOrEmpty(theFilePath))
						{
								throw new ArgumentException("theFilePath: is null or empty");
						}

						filePath = theFilePath;
				}

				#endregion // Конструктор

				#region Методы

				/// <summary>
				/// Загружает из хранилища все новости (включая просроченные) без фильтрации по версии.
				/// При отсутствии объектов, соответствующих фильтру, возвращает пустую коллекцию.
				/// </summary>
				/// <returns>Коллекция новостей</returns>
				public IList<NewsItem> LoadAll()
				{
						// Selects every item, with no date or version filter.
						string xpath = string.Format("News/NewsItem");
						return LoadFilterable(xpath, null);
				}

				/// <summary>
				/// Загружает из хранилища новости указанной категории, опубликованные не ранее
				/// указанной даты и срок действия которых не истек.
				/// При отсутствии объектов, соответствующих условиям, возвращает пустую коллекцию.
				/// </summary>
				/// <param name="category">категория новостей</param>
				/// <param name="actualDate">дата, с которой надо искать новости</param>
				/// <returns>Коллекция новостей</returns>
				public IList<NewsItem> Load(string category, DateTime actualDate)
				{
						// The category is inserted into the XPath as is, so a category containing
						// a single quote breaks the query.
						string xpath = string.Format("News/NewsItem[@category='{0}']", category);
						DateTime dtUTC = DateTime.UtcNow;

						return LoadFilterable(xpath,
											  nav =>
											  {
													  DateTime pubDate =
																  DateTime.ParseExact(nav.GetAttribute("date", ""), DateTimeFormat, CultureInfo.InvariantCulture);
													  DateTime expDate =
																  DateTime.ParseExact(nav.GetAttribute("expDate", ""), DateTimeFormat, CultureInfo.InvariantCulture);
													  // actualDate is compared against a UTC value read
													  // from the file, so the caller must pass UTC; expiry
													  // is checked against the current UTC time.
													  return pubDate >= actualDate && expDate > dtUTC;
											  });
				}

				/// <summary>
				/// Загружает из хранилища новости указанной категории.
				/// </summary>
				/// <param name="category">категория новостей</param>
				/// <param name="fromVersion">Начальная версия</param>
				/// <param name="toVersion">Конечная версия</param>
				/// <returns>Коллекция новостей</returns>
				public IList<NewsItem> Load(string category, Version fromVersion, Version toVersion)
				{
						string xpath = string.Format("News/NewsItem[@category='{0}']", category);

						return LoadFilterable(xpath,
											  nav =>
											  {
													  // выборка делается по категории и версии.

													  if (string.IsNullOrEmpty(nav.GetAttribute("version", "").Replace("*", "")))
													  {
															  return false;
													  }

													  Version ver = new Version(nav.GetAttribute("version", ""));
													  // Range is exclusive at the bottom and inclusive at
													  // the top: from 1.0 to 2.0 returns 1.5 and 2.0 but
													  // not 1.0.
													  return ver > fromVersion && ver <= toVersion;
											  });
				}

				/// <summary>
				/// Сохраняет переданные новости в хранилище.
				/// </summary>
				/// <param name="newsItems">Коллекция новостей</param>
				public void Save(IList<NewsItem> newsItems)
				{
						if (null == newsItems)
						{
								throw new ArgumentNullException("newsItems");
						}

						// формируем полное имя файла для сохранения
						string tempFileName =
								Path.Combine(
										Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + @".tmp");

						// Writes to a .tmp file beside the target first, so a failure while
						// writing leaves the existing file untouched.
						using (Stream stream = File.Create(tempFileName, 4096))
						{
								using (XmlWriter wr = XmlWriter.Create(stream))
								{
										wr.WriteStartDocument();
										wr.WriteStartElement("News");
										foreach (NewsItem newsItem in newsItems)
										{
												WriteItem(wr, newsItem);
										}
										wr.WriteEndElement();
										wr.WriteEndDocument();
								}
						}

						// File.Move fails if the target exists, so the old file is deleted first;
						// between these two calls no store file exists.
						File.Delete(filePath);
						File.Move(tempFileName, filePath);
				}

				/// <summary>
				/// Загружает из хранилища новости указанной категории и дополняет их
				/// датой выпуска версии продукта.
				/// </summary>
				/// <param name="category">категория новостей</param>
				/// <param name="fromVersion">Начальная версия</param>
				/// <param name="toVersion">Конечная версия</param>
				/// <returns>Коллекция новостей</returns>
				public IList<NewsItemEx> LoadEx(string category, Version fromVersion, Version toVersion)
				{
						IList<NewsItem> newsItems = Load(category, fromVersion, toVersion);
						List<NewsItemEx> newsItemsEx = new List<NewsItemEx>();

						foreach (NewsItem newsItem in newsItems)
						{
								// Needs the catalog from the two-argument constructor; with the
								// one-argument constructor _productInfoCatalog is null and this
								// call throws.
								IProductInfo productInfo = _productInfoCatalog.GetProductInfoBy(newsItem.Category, newsItem.ProductVersion);

								newsItemsEx.Add(new NewsItemEx
								{
										Id = newsItem.Id,
										Category = newsItem.Category,
										ProductVersion = newsItem.ProductVersion,
										ReleaseDate = productInfo.IsNotNull() ? productInfo.ReleaseDate : null,
										PublishDateUTC = newsItem.PublishDateUTC,
										ExpirationDateUTC = newsItem.ExpirationDateUTC,
										NewsType = newsItem.NewsType,
										Title = newsItem.Title,
										Text = newsItem.Text
								});
						}

						return newsItemsEx;
				}

				#endregion // Методы

				#region Вспомогательные методы

				/// <summary>
				/// Загружает новости из хранилища, используя переданные фильтр и XPath-запрос
				/// </summary>
				/// <param name="xPath">XPath-запрос при чтении из хранилища</param>
				/// <param name="filter">XPath-фильтр, используемый при чтении из хранилища</param>
				/// <returns>Коллекция новостей</returns>
				private IList<NewsItem> LoadFilterable(string xPath, Predicate<XPathNavigator> filter)
				{
						if (string.IsNullOrEmpty(xPath))
						{
								throw new ArgumentException("xPath: is null or empty");
						}

						List<NewsItem> newsItemsList = new List<NewsItem>();

						// проверим наличие файла
						if (!File.Exists(filePath))
						{
								return newsItemsList;
						}

						XPathNodeIterator cacheItemsIter;
						using (Stream stream = File.OpenRead(filePath))
						{
								var xmlDoc = new XPathDocument(stream);
								XPathNavigator nav = xmlDoc.CreateNavigator();
								// XPathDocument holds the whole document in memory, so the
								// iterator can still be used after the stream is closed.
								cacheItemsIter = nav.Select(xPath);
						}

						// сначала отфильтруем по фильтру, который применим к эл-ту XPath после запроса
						// внесем новости в список
						while (cacheItemsIter.MoveNext())
						{
								if (filter == null || filter(cacheItemsIter.Current))
								{
										// Clone is needed because ReadItem moves the navigator to
										// the text child, which would disturb the iterator's
										// current node.
										NewsItem newsItem = ReadItem(cacheItemsIter.Current.Clone());
										newsItemsList.Add(newsItem);
								}
						}

						return newsItemsList;
				}

				// записывает элемент в XML-документ
				private void WriteItem(XmlWriter wr, NewsItem item)
				{
						if (wr == null)
						{
								throw new ArgumentNullException("wr");
						}

						if (item == null)
						{
								throw new ArgumentNullException("item");
						}

						wr.WriteStartElement("NewsItem");

						wr.WriteAttributeString("id", item.Id.ToString());
						wr.WriteAttributeString("category", item.Category.EmptyIfNull());
						// A null version is stored as "*", meaning the item applies to all
						// versions.
						if (null != item.ProductVersion)
						{
								wr.WriteAttributeString("version", item.ProductVersion.ToString());
						}
						else
						{
								wr.WriteAttributeString("version", "*");
						}

						// Dates are written as UTC in a fixed invariant format, for example
						// "05.03.2024 14.07.09"; ReadItem and Load parse the same format.
						wr.WriteAttributeString("date", item.PublishDateUTC.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
						wr.WriteAttributeString("expDate", item.ExpirationDateUTC.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
						wr.WriteAttributeString("newsType", item.NewsType.EmptyIfNull());

						wr.WriteAttributeString("title", item.Title.EmptyIfNull());
						wr.WriteValue(item.Text.EmptyIfNull());

						wr.WriteEndElement();
				}

				// разбирает элемент XML-документа (IXPathNavigable) и создает объект типа NewsItem
				private NewsItem ReadItem(XPathNavigator nav)
				{
						if (nav == null)
						{
								throw new ArgumentNullException("nav");
						}

						NewsItem item = new NewsItem();
						item.Id = new Guid(nav.GetAttribute("id", ""));
						item.Category = nav.GetAttribute("category", "").EmptyIfNull();

						string verStr = nav.GetAttribute("version", "");
						// GetAttribute returns an empty string when the attribute is absent; such an
						// item, like "*", gets no ProductVersion.
						if (!string.IsNullOrEmpty(verStr) && verStr != "*")
						{
								item.ProductVersion = new Version(verStr);
						}

						item.PublishDateUTC = DateTime.ParseExact(nav.GetAttribute("date", ""), DateTimeFormat, CultureInfo.InvariantCulture);
						item.ExpirationDateUTC = DateTime.ParseExact(nav.GetAttribute("expDate", ""), DateTimeFormat, CultureInfo.InvariantCulture);
						item.NewsType = nav.GetAttribute("newsType", "").EmptyIfNull();

						item.Title = nav.GetAttribute("title", "").EmptyIfNull();
						// If there is no text child, the navigator stays on the element, and Value
						// still gives the element's text, which is empty.
						nav.MoveToChild(XPathNodeType.Text);

						item.Text = nav.Value.EmptyIfNull();

						return item;
				}

				#endregion // Вспомогательные методы
		}
}
