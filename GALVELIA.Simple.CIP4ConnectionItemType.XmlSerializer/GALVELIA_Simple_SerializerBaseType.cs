/*
 * Dispatches XML conversion by simple type name to the per-type serializer for each connection
 * attribute type, CIP4ConnectionItemType and ViewType. Any name without a case falls through to
 * the SerializerBaseType value conversions. Both directions work on the bare content element, with
 * no Item envelope, no stream seeds and no property path. Writing runs with versioning off. Both
 * switches list the same type names, so a new type needs a case in each.
 */
using System;
using System.Resources;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
public class GALVELIA_Simple_SerializerBaseType : SerializerBaseType
{
  /// <summary>
  /// element must be the type's content element itself, because SetProperties receives it directly
  /// with a null itemElement. For the default case it must be non-null, because its Value is read.
  /// </summary>
  public static object DeSerializeFromXElement(string typeName, XElement element)
  {
    switch (typeName)
    {
      // Each call stamps the result with the current local time instead of a stored version time.
      case "CIP4ConnectionItemType": return CIP4ConnectionItemType_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4ConnectionAttribute": return CIP4ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4SqlConnectionAttribute": return CIP4SqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MySqlConnectionAttribute": return CIP4MySqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MossoConnectionAttribute": return CIP4MossoConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4S3ConnectionAttribute": return CIP4S3ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4XmlFileConnectionAttribute": return CIP4XmlFileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4FileConnectionAttribute": return CIP4FileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4DictionaryConnectionAttribute": return CIP4DictionaryConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4CassandraConnectionAttribute": return CIP4CassandraConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MongoDBConnectionAttribute": return CIP4MongoDBConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MigratorConnectionAttribute": return CIP4MigratorConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MultiThreadConnectionAttribute": return CIP4MultiThreadConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MassTransitConnectionAttribute": return CIP4MassTransitConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4SliceConnectionAttribute": return CIP4SliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4GenericSliceConnectionAttribute": return CIP4GenericSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4MongoDBSliceConnectionAttribute": return CIP4MongoDBSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "CIP4TemplateConnectionAttribute": return CIP4TemplateConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      case "ViewType": return ViewType_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      // Any other typeName is treated as a simple value and parsed from the element's text.
      default: return GALVELIA.Serializer.SerializerBaseType.ValueFromString(typeName, element.Value);
    }
  }

  /// <summary>
  /// value is cast to the named type, so a value of another type throws InvalidCastException.
  /// keyValue becomes the Key attribute of the written element when it is not empty.
  /// </summary>
  public static void SerializeToXml(string typeName, object value, string keyValue, XmlTextWriter xwrtr )
  {
    switch (typeName)
    {
      // Null seeds, path and wrapper with versioning off match what DeSerializeFromXElement passes
      // when reading back.
      case "CIP4ConnectionItemType": CIP4ConnectionItemType_Serializer.Serialize((CIP4ConnectionItemType)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4ConnectionAttribute": CIP4ConnectionAttribute_Serializer.Serialize((CIP4ConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4SqlConnectionAttribute": CIP4SqlConnectionAttribute_Serializer.Serialize((CIP4SqlConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MySqlConnectionAttribute": CIP4MySqlConnectionAttribute_Serializer.Serialize((CIP4MySqlConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MossoConnectionAttribute": CIP4MossoConnectionAttribute_Serializer.Serialize((CIP4MossoConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4S3ConnectionAttribute": CIP4S3ConnectionAttribute_Serializer.Serialize((CIP4S3ConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4XmlFileConnectionAttribute": CIP4XmlFileConnectionAttribute_Serializer.Serialize((CIP4XmlFileConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4FileConnectionAttribute": CIP4FileConnectionAttribute_Serializer.Serialize((CIP4FileConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4DictionaryConnectionAttribute": CIP4DictionaryConnectionAttribute_Serializer.Serialize((CIP4DictionaryConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4CassandraConnectionAttribute": CIP4CassandraConnectionAttribute_Serializer.Serialize((CIP4CassandraConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MongoDBConnectionAttribute": CIP4MongoDBConnectionAttribute_Serializer.Serialize((CIP4MongoDBConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MigratorConnectionAttribute": CIP4MigratorConnectionAttribute_Serializer.Serialize((CIP4MigratorConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MultiThreadConnectionAttribute": CIP4MultiThreadConnectionAttribute_Serializer.Serialize((CIP4MultiThreadConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MassTransitConnectionAttribute": CIP4MassTransitConnectionAttribute_Serializer.Serialize((CIP4MassTransitConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4SliceConnectionAttribute": CIP4SliceConnectionAttribute_Serializer.Serialize((CIP4SliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4GenericSliceConnectionAttribute": CIP4GenericSliceConnectionAttribute_Serializer.Serialize((CIP4GenericSliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4MongoDBSliceConnectionAttribute": CIP4MongoDBSliceConnectionAttribute_Serializer.Serialize((CIP4MongoDBSliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "CIP4TemplateConnectionAttribute": CIP4TemplateConnectionAttribute_Serializer.Serialize((CIP4TemplateConnectionAttribute)value, keyValue, xwrtr, null, null, null, false); break;
      case "ViewType": ViewType_Serializer.Serialize((ViewType)value, keyValue, xwrtr, null, null, null, false); break;
      // Types without a case are written as simple values by the base class.
      default: GALVELIA.Serializer.SerializerBaseType.XmlValueFromObject(typeName, value, keyValue, xwrtr); break;
    }
  }

}

}
