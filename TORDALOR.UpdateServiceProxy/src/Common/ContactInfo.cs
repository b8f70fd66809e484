using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace TORDALOR.UpdateServiceProxy.Common
	{
	/// <summary>
	/// Данные о контактном лице
	/// </summary>
	[Serializable]
	[XmlRoot("Контактные данные")]
	public sealed class ContactInfo
		{
		/// <summary>
		/// Контактное лицо
		/// </summary>
		[XmlElement("Контактное лицо")]
		public String Person { get; set; }

		/// <summary>
		/// Телефон
		/// </summary>
		[XmlElement("Телефон")]
		public String Phone { get; set; }

		/// <summary>
		/// Запрос
		/// </summary>
		[XmlElement("Запрос")]
		public byte[] Request;

		/// <summary>
		/// Сериализация в xml-документ
		/// </summary>
		/// <param name="stream">Поток</param> 
		public void SerializeToStream(Stream stream)
		{
		// CloseOutput = false leaves the caller's stream open after the writer is disposed.
		XmlSerializer xs = new XmlSerializer(typeof(ContactInfo));
		XmlWriterSettings ws = new XmlWriterSettings();
		ws.CloseOutput = false;
		using (XmlWriter writer = XmlWriter.Create(stream, ws))
		{
		xs.Serialize(writer, this);
		}
		}

		/// <summary>
		/// Десериализация из xml-документа 
		/// </summary>
		/// <param name="stream">Поток</param>
		public void SerializeFromStream(Stream stream)
		{
		// Fields are copied onto this instance, so it is filled in place; if the result is null,
		// the instance is left unchanged.
		XmlSerializer xs = new XmlSerializer(typeof(ContactInfo));
		var  res = xs.Deserialize(stream) as ContactInfo;
		if (res != null)
		{ 
				Person = res.Person;
				Phone = res.Phone;
				Request = res.Request;
			}
		}
		}
	}
