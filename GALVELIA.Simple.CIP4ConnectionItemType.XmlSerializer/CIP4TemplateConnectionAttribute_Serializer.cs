/*
 * Converts CIP4TemplateConnectionAttribute values to and from XML in the cioNS namespace.
 * Serialize writes one element with a child for each member that is set. SerializeItem returns
 * that element as text, SerializeToXElement returns it parsed, and the nested EqualityComparer
 * compares that text. DeSerialize reads an element back, and DeSerializeList and
 * DeSerializeDictionary apply it to each child of a container. GetItemVersion builds a new value
 * from a previous one plus changed fields, and GetValueForPath resolves one path step against an
 * instance.
 */
namespace GALVELIA.Serializer {
	public class CIP4TemplateConnectionAttribute_Serializer : GALVELIA_Simple_SerializerBaseType {
		/// <summary>
		/// Created on the first GetKeys call and never filled, so this type reports no key members.
		/// </summary>
		private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,int>> _Keys;
		public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,int>> GetKeys() {
			if(_Keys == null) {
				_Keys = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,int>>();
			}
			return _Keys;
		}
		/// <summary>
		/// Only path[index] is examined. Unknown names and a null item give null. ProviderKind and
		/// SerializerKind are read through a cast to CIP4ConnectionAttribute. Example: path
		/// {"X","Connection"} with index 1 returns item.Connection.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.CIP4TemplateConnectionAttribute item) {
			if(item == null)
				return null;
			switch (path[index]) {
				case "Connection":
					return item.Connection;
				case "ProviderKind":
					return ((GALVELIA.Simple.CIP4ConnectionAttribute )item).ProviderKind;
				case "SerializerKind":
					return ((GALVELIA.Simple.CIP4ConnectionAttribute )item).SerializerKind;
			}
			return null;
		}
		/// <summary>
		/// A null element gives defaultValue, but an element with another local name gives null.
		/// Only Connection is read, from its child in cioNS; when that child is missing,
		/// StringValue falls back to the fresh instance's Connection. ProviderKind and
		/// SerializerKind keep whatever a new instance starts with.
		/// </summary>
		public static GALVELIA.Simple.CIP4TemplateConnectionAttribute DeSerialize(System.DateTime versionTimestamp, System.Xml.Linq.XElement element, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, GALVELIA.Simple.CIP4TemplateConnectionAttribute defaultValue) {
			if (element == null)
				return defaultValue;
			if(element.Name.LocalName != "CIP4TemplateConnectionAttribute")
				return null;
			GALVELIA.Simple.CIP4TemplateConnectionAttribute item = new GALVELIA.Simple.CIP4TemplateConnectionAttribute();
			item.Connection = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("Connection", GALVELIA.Common.Globals.cioNS)), item.Connection);
			return item;
		}
		/// <summary>
		/// Has no null or name check, so element must be non-null. It reads the same single member
		/// as DeSerialize.
		/// </summary>
		public static GALVELIA.Simple.CIP4TemplateConnectionAttribute SetProperties(System.DateTime versionTimestamp,System.Xml.Linq.XElement itemElement, System.Xml.Linq.XElement element, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath) {
			GALVELIA.Simple.CIP4TemplateConnectionAttribute item = new GALVELIA.Simple.CIP4TemplateConnectionAttribute();
			item.Connection = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("Connection", GALVELIA.Common.Globals.cioNS)), item.Connection);
			return item;
		}
		/// <summary>
		/// Returns previousVersion itself, so changing the result changes that same object.
		/// </summary>
		public static GALVELIA.Simple.CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4TemplateConnectionAttribute previousVersion) {
			return previousVersion;
		}
		/// <summary>
		/// Connection comes from Values when the key exists, converted through ToString, and
		/// otherwise from previousVersion. previousVersion may be null only when Values holds
		/// Connection. Example: Values {"Connection": "x"} gives Connection "x" whatever
		/// previousVersion holds.
		/// </summary>
		public static GALVELIA.Simple.CIP4TemplateConnectionAttribute GetItemVersion(long versionTimestamp, GALVELIA.Simple.CIP4TemplateConnectionAttribute previousVersion, System.Collections.Generic.Dictionary<string,object> Values) {
			GALVELIA.Simple.CIP4TemplateConnectionAttribute item = new GALVELIA.Simple.CIP4TemplateConnectionAttribute();
			if (Values.ContainsKey("Connection"))
				item.Connection = SerializerBaseType.StringValue(Values["Connection"].ToString(), item.Connection);
			else
				item.Connection = previousVersion.Connection;
			return item;
		}
		/// <summary>
		/// Each child adds one entry in document order, and a child with another element name adds
		/// null. An element with no children gives an empty list, not defaultValue.
		/// </summary>
		internal static System.Collections.Generic.List<GALVELIA.Simple.CIP4TemplateConnectionAttribute> DeSerializeList(System.DateTime versionTimestamp, System.Xml.Linq.XElement element, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, System.Collections.Generic.List<GALVELIA.Simple.CIP4TemplateConnectionAttribute> defaultValue) {
			if (element == null)
				return defaultValue;
			System.Collections.Generic.List<GALVELIA.Simple.CIP4TemplateConnectionAttribute> List = new System.Collections.Generic.List<GALVELIA.Simple.CIP4TemplateConnectionAttribute>();
			foreach (var cur in element.Elements()) {
				List.Add(DeSerialize(versionTimestamp, cur, StreamSeeds, propertyPath, null));
			}
			return List;
		}
		/// <summary>
		/// Every child must carry a Key attribute, whose text getKey converts. Whether a repeated
		/// key throws depends on the dictionary that getDictionary returns.
		/// </summary>
		public static System.Collections.IDictionary DeSerializeDictionary(System.DateTime versionTimestamp, System.Xml.Linq.XElement element, SerializerBaseType.GetDictionaryDelegate getDictionary, SerializerBaseType.GetKeyDelegate getKey, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue) {
			if (element == null)
				return defaultValue;
			System.Collections.IDictionary Dictionary = getDictionary();
			foreach (var cur in element.Elements()) {
				Dictionary.Add(getKey(cur.Attribute("Key").Value), DeSerialize(versionTimestamp, cur, StreamSeeds, propertyPath, null));
			}
			return Dictionary;
		}
		/// <summary>
		/// Produces the bare element with no Item wrapper, rooted at the type's full name with
		/// versioning on.
		/// </summary>
		public static string SerializeItem(GALVELIA.Simple.CIP4TemplateConnectionAttribute value, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper) {
			System.DateTime now = new System.DateTime(System.DateTime.Now.Ticks);
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(swrtr);
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.CIP4TemplateConnectionAttribute", serializerWrapper, true);
			return swrtr.ToString();
		}
		internal static void Serialize(GALVELIA.Simple.CIP4TemplateConnectionAttribute value, string keyValue, System.Xml.XmlTextWriter xwrtr, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning) {
			// Children written without a namespace inherit the default namespace declared here,
			// which is why DeSerialize finds Connection under cioNS.
			xwrtr.WriteStartElement("CIP4TemplateConnectionAttribute", GALVELIA.Common.Globals.cioNS);
			if (!string.IsNullOrEmpty(keyValue))
				xwrtr.WriteAttributeString("Key", keyValue);
			// Each member is written only when it differs from its empty value: null Connection,
			// default ProviderKind and SerializerKind None are left out. A missing child must
			// therefore be read as that default.
			if(value.Connection != null) {
				xwrtr.WriteStartElement("Connection"); 
				xwrtr.WriteElementString("String", value.Connection);
                xwrtr.WriteEndElement();
			}
			if(value.ProviderKind != default(GALVELIA.Simple.ProviderTypesEnum)) {
				xwrtr.WriteStartElement("ProviderKind"); 
				xwrtr.WriteElementString("ProviderTypesEnum", value.ProviderKind.ToString());
                xwrtr.WriteEndElement();
			}
			if(value.SerializerKind != GALVELIA.Common.SerializerKindEnum.None) {
				xwrtr.WriteStartElement("SerializerKind"); 
				xwrtr.WriteElementString("SerializerKindEnum", value.SerializerKind.ToString());
                xwrtr.WriteEndElement();
			}
			xwrtr.WriteEndElement();
		}

		/// <summary>
		/// value must be a non-null CIP4TemplateConnectionAttribute, or the cast or Serialize
		/// fails. The text is parsed again so the caller gets an XElement, returned as object.
		/// </summary>
		public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper) {
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(swrtr);
			Serialize((GALVELIA.Simple.CIP4TemplateConnectionAttribute)value, null, xwrtr, null, null, serializerWrapper, false);
			System.Xml.Linq.XElement element = System.Xml.Linq.XElement.Parse(swrtr.ToString());
			return element;
		}
	/// <summary>
	/// Two values are equal when their serialized text is identical, so every member Serialize
	/// writes takes part in the comparison. GetHashCode hashes that same text, which keeps it
	/// consistent with Equals. Both methods need non-null arguments.
	/// </summary>
	public class EqualityComparer : System.Collections.Generic.IEqualityComparer<GALVELIA.Simple.CIP4TemplateConnectionAttribute> {
			public bool Equals(GALVELIA.Simple.CIP4TemplateConnectionAttribute x, GALVELIA.Simple.CIP4TemplateConnectionAttribute y) {
			  return SerializeToXElement(x, null).ToString() == SerializeToXElement(y, null).ToString();
			}
			public int GetHashCode(GALVELIA.Simple.CIP4TemplateConnectionAttribute obj) {
			  return SerializeToXElement(obj, null).ToString().GetHashCode();
			}
		}
	}
}
