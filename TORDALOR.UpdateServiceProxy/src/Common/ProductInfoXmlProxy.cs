/*
 * XmlSerializer shapes for one product. A product has its name as an attribute and a repeated list
 * of version entries, and each version keeps its release date and number as plain string
 * attributes that are never parsed.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORDALOR.UpdateServiceProxy.Common
  {
  public class ProductInfoXmlProxy
    {
    /// <summary>
    /// Creating the list up front means a product with no version elements deserializes to an empty
    /// list rather than null.
    /// </summary>
    public ProductInfoXmlProxy()
      {
      версияField = new List<VersionInfoXmlProxy>();
      }

    /// <summary>
    /// Each version element appears directly under the product element, with no wrapping container.
    /// </summary>
    [XmlElement("Версия")]
    public List<VersionInfoXmlProxy> VersionInfoCollection
      {
      get
        {
        return версияField;
        }
      set
        {
        версияField = value;
        }
      }

    [XmlAttribute("Наименование")]
    public string Name
      {
      get
        {
        return наименованиеField;
        }
      set
        {
        наименованиеField = value;
        }
      }

    private List<VersionInfoXmlProxy> версияField;

    private string наименованиеField;
    }

  public class VersionInfoXmlProxy
    {
    /// <summary>
    /// Stored as text, so no date format is checked when reading.
    /// </summary>
    [XmlAttribute("ДатаВыпуска")]
    public string ReleaseDate
      {
      get
        {
        return датаВыпускаField;
        }
      set
        {
        датаВыпускаField = value;
        }
      }

    [XmlAttribute("Номер")]
    public string Number
      {
      get
        {
        return номерField;
        }
      set
        {
        номерField = value;
        }
      }

    private string датаВыпускаField;

    private string номерField;
    }
  }
