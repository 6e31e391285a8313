/*
 * Maps a type name string to the matching generated serializer, so XML can be turned into objects
 * and objects back into XML without the caller knowing the concrete type. Both methods switch on
 * the same set of names, ViewType and the connection attribute types, and hand the work to that
 * type's serializer class. Any other name falls through to the generic value conversion in
 * SerializerBaseType. A type added to one switch has to be added to the other as well, or it will
 * be read and written through different paths.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using GALVELIA.Simple;

namespace GALVELIA.Serializer
{
  /// <summary>
  /// Derives from SerializerBaseType so that generated serializers such as ViewType_Serializer,
  /// which derive from this class, get both its helpers (StringValue, Int32Value) and these
  /// dispatch methods.
  /// </summary>
  public class GALVELIA_Browser_SerializerBaseType : SerializerBaseType
  {
    /// <summary>
    /// Builds an object from element when typeName names one of the known types. The element must
    /// be the type's own element, for example a ViewType element, because it goes straight to
    /// SetProperties as the element to read. Each call stamps DateTime.Now as the version timestamp
    /// and passes no item wrapper, no stream seeds and no property path, so the object is built
    /// without any versioning context.
    /// </summary>
    public static object DeSerializeFromXElement(string typeName, XElement element)
    {
      switch (typeName)
      {
        case "ViewType":
          return ViewType_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4ConnectionAttribute":
          return CIP4ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4SqlConnectionAttribute":
          return CIP4SqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MySqlConnectionAttribute":
          return CIP4MySqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MossoConnectionAttribute":
          return CIP4MossoConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4S3ConnectionAttribute":
          return CIP4S3ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4XmlFileConnectionAttribute":
          return CIP4XmlFileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4FileConnectionAttribute":
          return CIP4FileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4DictionaryConnectionAttribute":
          return CIP4DictionaryConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4CassandraConnectionAttribute":
          return CIP4CassandraConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MongoDBConnectionAttribute":
          return CIP4MongoDBConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MigratorConnectionAttribute":
          return CIP4MigratorConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MultiThreadConnectionAttribute":
          return CIP4MultiThreadConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MassTransitConnectionAttribute":
          return CIP4MassTransitConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4SliceConnectionAttribute":
          return CIP4SliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4GenericSliceConnectionAttribute":
          return CIP4GenericSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4MongoDBSliceConnectionAttribute":
          return CIP4MongoDBSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
        case "CIP4TemplateConnectionAttribute":
          return CIP4TemplateConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, element, null, null);
      }
      // Names not in the switch, such as simple values, are converted from the element's text
      // content; the element's own name plays no part, and only typeName decides the conversion.
      return SerializerBaseType.ValueFromString(typeName, element.Value);
    }

    /// <summary>
    /// Writes value as XML through xwrtr, choosing the serializer by typeName rather than by
    /// value's runtime type. value is cast to the named type, so a value of another type makes the
    /// cast throw InvalidCastException. For ViewType, a non-empty keyValue becomes the Key
    /// attribute on the written element, which DeSerializeDictionary later reads back.
    /// </summary>
    public static void SerializeToXml(string typeName, object value, string keyValue, XmlTextWriter xwrtr)
    {
      switch (typeName)
      {
        case "ViewType":
          // Known types are written with no stream seeds, no property path, no serializer wrapper
          // and versioning off, matching the context-free reads in DeSerializeFromXElement.
          ViewType_Serializer.Serialize((Browser.ViewType)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4ConnectionAttribute":
          CIP4ConnectionAttribute_Serializer.Serialize((CIP4ConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4SqlConnectionAttribute":
          CIP4SqlConnectionAttribute_Serializer.Serialize((CIP4SqlConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MySqlConnectionAttribute":
          CIP4MySqlConnectionAttribute_Serializer.Serialize((CIP4MySqlConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MossoConnectionAttribute":
          CIP4MossoConnectionAttribute_Serializer.Serialize((CIP4MossoConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4S3ConnectionAttribute":
          CIP4S3ConnectionAttribute_Serializer.Serialize((CIP4S3ConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4XmlFileConnectionAttribute":
          CIP4XmlFileConnectionAttribute_Serializer.Serialize((CIP4XmlFileConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4FileConnectionAttribute":
          CIP4FileConnectionAttribute_Serializer.Serialize((CIP4FileConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4DictionaryConnectionAttribute":
          CIP4DictionaryConnectionAttribute_Serializer.Serialize((CIP4DictionaryConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4CassandraConnectionAttribute":
          CIP4CassandraConnectionAttribute_Serializer.Serialize((CIP4CassandraConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MongoDBConnectionAttribute":
          CIP4MongoDBConnectionAttribute_Serializer.Serialize((CIP4MongoDBConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MigratorConnectionAttribute":
          CIP4MigratorConnectionAttribute_Serializer.Serialize((CIP4MigratorConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MultiThreadConnectionAttribute":
          CIP4MultiThreadConnectionAttribute_Serializer.Serialize((CIP4MultiThreadConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MassTransitConnectionAttribute":
          CIP4MassTransitConnectionAttribute_Serializer.Serialize((CIP4MassTransitConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4SliceConnectionAttribute":
          CIP4SliceConnectionAttribute_Serializer.Serialize((CIP4SliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4GenericSliceConnectionAttribute":
          CIP4GenericSliceConnectionAttribute_Serializer.Serialize((CIP4GenericSliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4MongoDBSliceConnectionAttribute":
          CIP4MongoDBSliceConnectionAttribute_Serializer.Serialize((CIP4MongoDBSliceConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        case "CIP4TemplateConnectionAttribute":
          CIP4TemplateConnectionAttribute_Serializer.Serialize((CIP4TemplateConnectionAttribute)value, keyValue, xwrtr, null, null, null, false);
          break;
        // Any other name goes to the generic helper, which receives the same typeName and
        // keyValue.
        default:
          SerializerBaseType.XmlValueFromObject(typeName, value, keyValue, xwrtr);
          break;
      }
    }
  }
}
