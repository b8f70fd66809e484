/*
 * Root XmlSerializer shape holding the products, each read into ProductInfoXmlProxy. Because the
 * constructor creates the list, a document with no products yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORDALOR.UpdateServiceProxy.Common
  {
  [Serializable]
  [XmlRoot("ИнформацияОПродуктах")]
  public class ProductsInfoXmlProxy
    {
    public ProductsInfoXmlProxy()
      {
      продуктField = new List<ProductInfoXmlProxy>();
      }
      
    [XmlElement("Продукт")]
    public List<ProductInfoXmlProxy> ProductInfoCollection
      {
      get
        {
        return продуктField;
        }
      set
        {
        продуктField = value;
        }
      }

    private List<ProductInfoXmlProxy> продуктField;
    }
  }
