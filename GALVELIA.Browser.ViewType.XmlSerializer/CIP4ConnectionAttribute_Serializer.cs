/*
 * Converts CIP4ConnectionAttribute values to and from XML and reads their properties by name path.
 * Each operation first finds the concrete subtype and hands the work to that subtype's serializer:
 * writing and path lookup test the runtime type, while reading tests the XML element's local name.
 * Only a value of none of the listed subtypes is handled here, and then only ProviderKind and
 * SerializerKind are involved. The list and dictionary readers call DeSerialize once per child
 * element, and SerializeItem, SerializeToXElement and the nested comparer all go through
 * Serialize. The only static state is the lazily created key list.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using GALVELIA.Common;
using GALVELIA.Simple;


namespace GALVELIA.Serializer
{  
	/// <summary>
	/// Serializer for the connection attribute base type. Its work is mostly dispatch to the
	/// subtype serializers, so adding a subtype means adding a branch in GetValueForPath,
	/// DeSerialize and Serialize alike.
	/// </summary>
	public class CIP4ConnectionAttribute_Serializer : GALVELIA_Browser_SerializerBaseType
    {
        /// <summary>
        /// Created on the first GetKeys call and kept for the life of the process. Every caller
        /// receives this same instance.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> _Keys;

        /// <summary>
        /// Returns a list of name/number pairs. In this class it is created empty and nothing here
        /// adds to it. Two threads making the first call together can each create a list, and only
        /// the last assignment is kept.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, int>> GetKeys()
        {
            if (_Keys == null)
            {
                _Keys =  new List<KeyValuePair<string, int>>();
            }
            return _Keys;
        }

        /// <summary>
        /// Looks up the property named by path[index] on item. A null item yields null before path
        /// is touched. A null path, or an index at or past its end, throws once the switch is
        /// reached.
        /// </summary>
        public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4ConnectionAttribute item)
        {
            // The type tests below run in order and the first match wins. If one listed type
            // derives from another listed earlier, the earlier serializer will handle it, so a new
            // subtype must go above any listed type it derives from.
            if (item == null) return null;
            if (item is GALVELIA.Simple.CIP4SqlConnectionAttribute) return CIP4SqlConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4SqlConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MySqlConnectionAttribute) return CIP4MySqlConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MySqlConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MossoConnectionAttribute) return CIP4MossoConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MossoConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4S3ConnectionAttribute) return CIP4S3ConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4S3ConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4XmlFileConnectionAttribute) return CIP4XmlFileConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4XmlFileConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4FileConnectionAttribute) return CIP4FileConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4FileConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4DictionaryConnectionAttribute) return CIP4DictionaryConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4DictionaryConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4CassandraConnectionAttribute) return CIP4CassandraConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4CassandraConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MongoDBConnectionAttribute) return CIP4MongoDBConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MongoDBConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MigratorConnectionAttribute) return CIP4MigratorConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MigratorConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MultiThreadConnectionAttribute) return CIP4MultiThreadConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MassTransitConnectionAttribute) return CIP4MassTransitConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MassTransitConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4SliceConnectionAttribute) return CIP4SliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4SliceConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4GenericSliceConnectionAttribute) return CIP4GenericSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute) return CIP4MongoDBSliceConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)item);
            if (item is GALVELIA.Simple.CIP4TemplateConnectionAttribute) return CIP4TemplateConnectionAttribute_Serializer.GetValueForPath(path, index, (GALVELIA.Simple.CIP4TemplateConnectionAttribute)item);
            // Reached only for an item of none of the listed subtypes. Only the two enum
            // properties resolve to a value. A name outside this switch, for example "Foo", falls
            // to default and returns null.
            switch (path[index]) {
                case "ProviderKind":
                    return item.ProviderKind;
                case "SerializerKind":
                    return item.SerializerKind;
                case "TypeId":
                    #warning object properties are not supported in expressions at this time: TypeId
                    throw new NotImplementedException("object properties are not supported in expressions at this time: TypeId");
                default:
                    break;
            }
            return null;
        }

		/// <summary>
		/// Rebuilds a connection attribute from an element. A null element returns the caller's
		/// defaultValue. Otherwise the element's local name chooses the subtype serializer, and the
		/// namespace is ignored. Each subtype serializer receives null as its default instead of
		/// defaultValue.
		/// </summary>
		public static GALVELIA.Simple.CIP4ConnectionAttribute DeSerialize(System.DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4ConnectionAttribute defaultValue)
		{
            if (element == null) return defaultValue;
        	// Each comparison is exact and case-sensitive, so "cip4sqlconnectionattribute" matches
        	// none of them.
        	if (element.Name.LocalName == "CIP4SqlConnectionAttribute") return CIP4SqlConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4MySqlConnectionAttribute") return CIP4MySqlConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4MossoConnectionAttribute") return CIP4MossoConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4S3ConnectionAttribute") return CIP4S3ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4XmlFileConnectionAttribute") return CIP4XmlFileConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4FileConnectionAttribute") return CIP4FileConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4DictionaryConnectionAttribute") return CIP4DictionaryConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4CassandraConnectionAttribute") return CIP4CassandraConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	if (element.Name.LocalName == "CIP4MongoDBConnectionAttribute") return CIP4MongoDBConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4MigratorConnectionAttribute") return CIP4MigratorConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4MultiThreadConnectionAttribute") return CIP4MultiThreadConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4MassTransitConnectionAttribute") return CIP4MassTransitConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4SliceConnectionAttribute") return CIP4SliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4GenericSliceConnectionAttribute") return CIP4GenericSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4MongoDBSliceConnectionAttribute") return CIP4MongoDBSliceConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
    if (element.Name.LocalName == "CIP4TemplateConnectionAttribute") return CIP4TemplateConnectionAttribute_Serializer.DeSerialize(versionTimestamp, element, StreamSeeds, propertyPath, null);
	// An element named for the base type and an element with any other name both end up returning
	// null, so this method never builds a base-type instance.
	if (element.Name.LocalName != "CIP4ConnectionAttribute") return null;
		return null;
	}
		
		public static GALVELIA.Simple.CIP4ConnectionAttribute SetProperties(System.DateTime versionTimestamp, XElement itemElement, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath)
		{
		return null;
		}

		/// <summary>
		/// Returns previousVersion unchanged for every versionTimestamp, so asking for any version
		/// of an item gives back the instance passed in.
		/// </summary>
		public static GALVELIA.Simple.CIP4ConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4ConnectionAttribute previousVersion)
		{
            return previousVersion;
		}

		public static GALVELIA.Simple.CIP4ConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4ConnectionAttribute previousVersion, Dictionary<string, object> Values)
		{
			return null;
		}

		/// <summary>
		/// Builds one list entry per child element, in document order, and does not check child
		/// names. Children whose names DeSerialize does not recognise become null entries. For
		/// example, three children where one is unrecognised give a list of three with one null. A
		/// present but childless element gives an empty list. Only a missing element returns
		/// defaultValue.
		/// </summary>
		internal static List<GALVELIA.Simple.CIP4ConnectionAttribute> DeSerializeList(System.DateTime versionTimestamp, XElement element, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, List<GALVELIA.Simple.CIP4ConnectionAttribute> defaultValue)
		{
			if (element == null) return defaultValue;
			var val = new List<GALVELIA.Simple.CIP4ConnectionAttribute>();
			foreach (var item in element.Elements()) val.Add(DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return val;
		}

		/// <summary>
		/// Fills the dictionary supplied by getDictionary, with one entry per child element. getKey
		/// turns each child's Key attribute text into the key, and DeSerialize builds the value.
		/// </summary>
		public static System.Collections.IDictionary DeSerializeDictionary(System.DateTime versionTimestamp, XElement element, GetDictionaryDelegate getDictionary, GetKeyDelegate getKey, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue)
        {
			if (element == null) return defaultValue;
			var val = getDictionary();
			foreach (var item in element.Elements())
				val.Add(getKey(item.Attribute("Key").Value), DeSerialize(versionTimestamp, item, StreamSeeds, propertyPath, null));
			return val;
		}
		
		/// <summary>
		/// Writes value as an XML fragment string with versioning on and no Key attribute. The
		/// property path is the full type name. No XML declaration is written because the writer is
		/// never asked to start a document.
		/// </summary>
		public static string SerializeItem(GALVELIA.Simple.CIP4ConnectionAttribute value, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper) {
            DateTime start = new DateTime(DateTime.Now.Ticks);
            StringWriter stringwriter = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(stringwriter);
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4ConnectionAttribute", serializerWrapper, true);
            return stringwriter.ToString();
		}

		/// <summary>
		/// Writes value as one XML element, through a subtype serializer when the runtime type
		/// matches one. As in GetValueForPath, the first matching test wins, so test order matters
		/// for types derived from one another. keyValue, StreamSeeds, propertyPath,
		/// serializerWrapper and doVersioning are passed to the subtype serializer unchanged.
		/// </summary>
		internal static void Serialize(GALVELIA.Simple.CIP4ConnectionAttribute value, string keyValue, XmlTextWriter xwrtr, Dictionary<string, KeyValuePair<PropertyInfo, object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning) {
			if (value is GALVELIA.Simple.CIP4SqlConnectionAttribute) { CIP4SqlConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4SqlConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MySqlConnectionAttribute) { CIP4MySqlConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MySqlConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MossoConnectionAttribute) { CIP4MossoConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MossoConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4S3ConnectionAttribute) { CIP4S3ConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4S3ConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4XmlFileConnectionAttribute) { CIP4XmlFileConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4XmlFileConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4FileConnectionAttribute) { CIP4FileConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4FileConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4DictionaryConnectionAttribute) { CIP4DictionaryConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4DictionaryConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4CassandraConnectionAttribute) { CIP4CassandraConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4CassandraConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MongoDBConnectionAttribute) { CIP4MongoDBConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MongoDBConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MigratorConnectionAttribute) { CIP4MigratorConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MigratorConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MultiThreadConnectionAttribute) { CIP4MultiThreadConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MultiThreadConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MassTransitConnectionAttribute) { CIP4MassTransitConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MassTransitConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4SliceConnectionAttribute) { CIP4SliceConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4SliceConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4GenericSliceConnectionAttribute) { CIP4GenericSliceConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4GenericSliceConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute) { CIP4MongoDBSliceConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4MongoDBSliceConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
			if (value is GALVELIA.Simple.CIP4TemplateConnectionAttribute) { CIP4TemplateConnectionAttribute_Serializer.Serialize((GALVELIA.Simple.CIP4TemplateConnectionAttribute)value, keyValue, xwrtr, StreamSeeds, propertyPath, serializerWrapper, doVersioning); return;}
            // Fallback for a value of none of the listed subtypes. A null value also reaches this
            // point: the start element is written, and reading ProviderKind then throws
            // NullReferenceException.
            xwrtr.WriteStartElement("CIP4ConnectionAttribute", GALVELIA.Common.Globals.cioNS);
			// Key is written only when non-empty, so null and "" both leave it off. Dictionary
			// entries rely on it, because DeSerializeDictionary reads each entry's key from this
			// attribute.
			if (!String.IsNullOrEmpty(keyValue)) xwrtr.WriteAttributeString("Key", keyValue);
			// A ProviderKind equal to the enum's default (numeric zero) is not written. Any other
			// value is nested as
			// <ProviderKind><ProviderTypesEnum>Name</ProviderTypesEnum></ProviderKind>, using the
			// enum's ToString text.
			if (value.ProviderKind != default(GALVELIA.Simple.ProviderTypesEnum)) {
				xwrtr.WriteStartElement("ProviderKind");
				System.String ustrProviderKind = value.ProviderKind.ToString();
				xwrtr.WriteElementString("ProviderTypesEnum", ustrProviderKind);
				xwrtr.WriteEndElement();
			}
			// SerializerKind is left out when it equals CIP4XmlSerializer and is otherwise written
			// in the same nested form. When both properties hold these skipped values, the output
			// is an empty CIP4ConnectionAttribute element in the cioNS namespace.
			if (value.SerializerKind != GALVELIA.Common.SerializerKindEnum.CIP4XmlSerializer) {
				xwrtr.WriteStartElement("SerializerKind");
				System.String ustrSerializerKind = value.SerializerKind.ToString();
				xwrtr.WriteElementString("SerializerKindEnum", ustrSerializerKind);
				xwrtr.WriteEndElement();
			}
			xwrtr.WriteEndElement();
		}

		/// <summary>
		/// Serializes with no key, no stream seeds, no property path and versioning off, then
		/// parses the text back into an XElement. An argument that is not a CIP4ConnectionAttribute
		/// makes the cast throw InvalidCastException.
		/// </summary>
		public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper) {
            StringWriter stringwriter = new StringWriter();
            XmlTextWriter xwrtr = new XmlTextWriter(stringwriter);
			Serialize((GALVELIA.Simple.CIP4ConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			// The parse works because Serialize always writes exactly one root element, either
			// here or in a subtype serializer.
			XElement xe = XElement.Parse(stringwriter.ToString());
			return xe;
		}

		/// <summary>
		/// Compares connection attributes by their serialized XML text. Two values are equal
		/// exactly when their XML strings match, which depends on what the matching subtype
		/// serializer writes. Two base-type values whose properties hold the skipped default values
		/// both serialize to the same empty element, so they compare equal.
		/// </summary>
		public class EqualityComparer : IEqualityComparer<GALVELIA.Simple.CIP4ConnectionAttribute>
		{
            /// <summary>
            /// Serializes both arguments on every call. A null argument throws rather than
            /// comparing, because Serialize reads properties of a null value.
            /// </summary>
            public bool Equals(GALVELIA.Simple.CIP4ConnectionAttribute x, GALVELIA.Simple.CIP4ConnectionAttribute y)
			{
			  	return CIP4ConnectionAttribute_Serializer.SerializeToXElement(x, null).ToString() == CIP4ConnectionAttribute_Serializer.SerializeToXElement(y,null).ToString();
			}

			/// <summary>
			/// Hashes the same string that Equals compares, so values that Equals reports as equal
			/// always get the same hash code. The string hash can differ between processes, so
			/// these codes should only be used within one run.
			/// </summary>
			public int GetHashCode(GALVELIA.Simple.CIP4ConnectionAttribute obj)
			{
			  	return CIP4ConnectionAttribute_Serializer.SerializeToXElement(obj, null).ToString().GetHashCode();
			}
		}
        
	}
}
