/*
 * Converts between BSON values and typed objects by matching a type-name string, for ViewType and
 * the connection-attribute types. DeSerializeFromJson casts the value to a BsonDocument and hands
 * it to that type's serializer's SetProperties. SerializeToJson casts the object to its concrete
 * class and calls that serializer's SerializeValue. Any name not listed falls through to the
 * SerializerBaseType helpers. The two switches list the same names, so a type added to one must
 * also be added to the other.
 */
using System;

using MongoDB.Bson;

using GALVELIA.Common;
using GALVELIA.Browser;

namespace GALVELIA.Serializer
{
    /// <summary>
    /// Derives from SerializerBaseType so that each generated per-type serializer in this namespace
    /// can inherit this dispatcher as well as the shared conversion helpers.
    /// </summary>
    public class GALVELIA_Browser_SerializerBaseType : SerializerBaseType
    {
        /// <summary>
        /// For a listed name, value must be a BsonDocument or the cast throws InvalidCastException.
        /// Its top-level fields are read directly as the object's properties. Each call stamps
        /// DateTime.Now as the version timestamp and passes null for the enclosing document, the
        /// stream seeds and the property path.
        /// </summary>
        public static object DeSerializeFromJson(string typeName, BsonValue value)
        {
            // Matching is exact and case-sensitive, so "viewtype" is not matched here and goes to
            // the default branch.
            switch (typeName)
            {
                case "ViewType": return ViewType_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4ConnectionAttribute": return CIP4ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4SqlConnectionAttribute": return CIP4SqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MySqlConnectionAttribute": return CIP4MySqlConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MossoConnectionAttribute": return CIP4MossoConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4S3ConnectionAttribute": return CIP4S3ConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4XmlFileConnectionAttribute": return CIP4XmlFileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4FileConnectionAttribute": return CIP4FileConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4DictionaryConnectionAttribute": return CIP4DictionaryConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4CassandraConnectionAttribute": return CIP4CassandraConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MongoDBConnectionAttribute": return CIP4MongoDBConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MigratorConnectionAttribute": return CIP4MigratorConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MultiThreadConnectionAttribute": return CIP4MultiThreadConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MassTransitConnectionAttribute": return CIP4MassTransitConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4SliceConnectionAttribute": return CIP4SliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4GenericSliceConnectionAttribute": return CIP4GenericSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4MongoDBSliceConnectionAttribute": return CIP4MongoDBSliceConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 
                case "CIP4TemplateConnectionAttribute": return CIP4TemplateConnectionAttribute_Serializer.SetProperties(DateTime.Now, null, (BsonDocument)value, null, null); 

                // For an unlisted name, the name is first resolved to a Type and the conversion is
                // left to ValueFromObject. What happens with an unknown name is decided by those
                // helpers.
                default: return SerializerBaseType.ValueFromObject(SerializerBaseType.GetTypeForName(typeName), value);
            }
        }

        /// <summary>
        /// For a listed name, value must be an instance of that exact class (the connection
        /// attributes come from GALVELIA.Simple), or the cast throws InvalidCastException. Stream
        /// seeds, property path and serializer wrapper are all passed as null.
        /// </summary>
        public static BsonValue SerializeToJson(string typeName, object value)
        {
            switch (typeName)
            {
                // Because the path is null, the ViewType serializer builds its path as "" + "." +
                // "ViewType", giving ".ViewType". The result is a document with a single
                // "ViewType" element that holds the properties.
                case "ViewType": return ViewType_Serializer.SerializeValue((ViewType)value, null, null, null);
                case "CIP4ConnectionAttribute": return CIP4ConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4ConnectionAttribute)value, null, null, null);
                case "CIP4SqlConnectionAttribute": return CIP4SqlConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4SqlConnectionAttribute)value, null, null, null);
                case "CIP4MySqlConnectionAttribute": return CIP4MySqlConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MySqlConnectionAttribute)value, null, null, null);
                case "CIP4MossoConnectionAttribute": return CIP4MossoConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MossoConnectionAttribute)value, null, null, null);
                case "CIP4S3ConnectionAttribute": return CIP4S3ConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4S3ConnectionAttribute)value, null, null, null);
                case "CIP4XmlFileConnectionAttribute": return CIP4XmlFileConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4XmlFileConnectionAttribute)value, null, null, null);
                case "CIP4FileConnectionAttribute": return CIP4FileConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4FileConnectionAttribute)value, null, null, null);
                case "CIP4DictionaryConnectionAttribute": return CIP4DictionaryConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4DictionaryConnectionAttribute)value, null, null, null);
                case "CIP4CassandraConnectionAttribute": return CIP4CassandraConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4CassandraConnectionAttribute)value, null, null, null);
                case "CIP4MongoDBConnectionAttribute": return CIP4MongoDBConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MongoDBConnectionAttribute)value, null, null, null);
                case "CIP4MigratorConnectionAttribute": return CIP4MigratorConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MigratorConnectionAttribute)value, null, null, null);
                case "CIP4MultiThreadConnectionAttribute": return CIP4MultiThreadConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)value, null, null, null);
                case "CIP4MassTransitConnectionAttribute": return CIP4MassTransitConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MassTransitConnectionAttribute)value, null, null, null);
                case "CIP4SliceConnectionAttribute": return CIP4SliceConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4SliceConnectionAttribute)value, null, null, null);
                case "CIP4GenericSliceConnectionAttribute": return CIP4GenericSliceConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)value, null, null, null);
                case "CIP4MongoDBSliceConnectionAttribute": return CIP4MongoDBSliceConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)value, null, null, null);
                case "CIP4TemplateConnectionAttribute": return CIP4TemplateConnectionAttribute_Serializer.SerializeValue((GALVELIA.Simple.CIP4TemplateConnectionAttribute)value, null, null, null);

                // Unlike the deserializing default, this one passes the name string itself rather
                // than a resolved Type.
                default: return SerializerBaseType.BsonValueFromObject(typeName, value);
            }
        }
    }
}
