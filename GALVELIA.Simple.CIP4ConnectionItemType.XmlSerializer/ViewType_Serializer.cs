/*
 * Converts ViewType values to and from XML and derives each value's ExternalID from its ExternalID
 * member. SerializeItem wraps the cioNS ViewType element in a ciiNS Item element that carries the
 * id. DeSerialize accepts either that wrapper or a bare ViewType element and passes the object
 * element to SetProperties, which hands DataConnection to CIP4ConnectionAttribute_Serializer.
 * Property paths grow as reading descends: the root name, then ".DataConnection", "[index]" or
 * "[key]". GetKeys and the nested EqualityComparer both treat ExternalID as the identity.
 */
namespace GALVELIA.Serializer {
	public class ViewType_Serializer : GALVELIA_Simple_SerializerBaseType {
		/// <summary>
		/// Holds one entry, ExternalID at position 0, added on the first GetKeys call.
		/// </summary>
		private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,int>> _Keys;
		public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,int>> GetKeys() {
			if(_Keys == null) {
				_Keys = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string,int>>();
				_Keys.Add(new System.Collections.Generic.KeyValuePair<string, int>("ExternalID",0));
			}
			return _Keys;
		}
		/// <summary>
		/// At index 0, the name ExternalID yields the composed ExternalIDType. At any other index
		/// it falls through to the raw item.ExternalID. DataConnection passes the rest of the path
		/// on: path {"DataConnection","Connection"} at index 0 continues at index 1 in
		/// CIP4ConnectionAttribute_Serializer.
		/// </summary>
		public static object GetValueForPath(string[] path, int index, GALVELIA.Simple.ViewType item) {
			if(item == null)
				return null;
			if(index == 0) {
				switch (path[0]) {
					case "ExternalID":
						return GetExternalIDForObject(item);
				}
			}
			switch (path[index]) {
				case "AssemblyPath":
					return item.AssemblyPath;
				case "BatchSize":
					return item.BatchSize;
				case "CollectionName":
					return item.CollectionName;
				case "CurrentTemplate":
					return item.CurrentTemplate;
				case "CurrentType":
					return item.CurrentType;
				case "DataConnection":
					return CIP4ConnectionAttribute_Serializer.GetValueForPath(path, index+1, item.DataConnection);
				case "ExternalID":
					return item.ExternalID;
			}
			return null;
		}
		/// <summary>
		/// Looks for a cioNS String child on the object element, which is the last child when given
		/// an Item wrapper. If ExternalIDFromParts gives null, it falls back to the ciiNS
		/// ExternalID child of the passed element, read as an escaped string; SerializeItem writes
		/// that child.
		/// </summary>
		public static GALVELIA.Common.ExternalIDType GetExternalID(System.Xml.Linq.XElement itemElement) {
			System.Xml.Linq.XElement hasExternalIDElement = null;
			if (itemElement.Name == System.Xml.Linq.XName.Get("Item", GALVELIA.Common.Globals.ciiNS)) {
				// If I am dealing with an item element, then the last element is the object.
				hasExternalIDElement = GALVELIA.Common.XElementExtension.LastElement(itemElement);
			} else
				hasExternalIDElement = itemElement;
			System.Collections.Generic.List<object> idParts = new System.Collections.Generic.List<object>();
			idParts.Add(SerializerBaseType.StringValue(hasExternalIDElement.Element(System.Xml.Linq.XName.Get("String" , GALVELIA.Common.Globals.cioNS)), string.Empty));
			GALVELIA.Common.ExternalIDType id = GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
			if (id == null)
				return GALVELIA.Common.ExternalIDType.ExternalIDFromEscapedString(SerializerBaseType.StringValue(itemElement.Element(System.Xml.Linq.XName.Get("ExternalID", GALVELIA.Common.Globals.ciiNS)), string.Empty));
			else
				return id;
		}
		/// <summary>
		/// Builds a one-part id from value.ExternalID, so value must be non-null.
		/// </summary>
		public static GALVELIA.Common.ExternalIDType GetExternalIDForObject(GALVELIA.Simple.ViewType value) {
			System.Collections.Generic.List<object> idParts = new System.Collections.Generic.List<object>();
			idParts.Add(value.ExternalID);
			return GALVELIA.Common.ExternalIDType.ExternalIDFromParts(idParts);
		}
		public static GALVELIA.Simple.ViewType DeSerialize(System.DateTime versionTimestamp, object itemData, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath) { 
			return DeSerialize(versionTimestamp, itemData, StreamSeeds, propertyPath, null);
		}
		/// <summary>
		/// A null result from GetXmlData returns defaultValue. Inside an Item wrapper the object is
		/// the last child, and the path resets to the same root name SerializeItem uses. An element
		/// not named ViewType returns null, not defaultValue.
		/// </summary>
		public static GALVELIA.Simple.ViewType DeSerialize(System.DateTime versionTimestamp, object itemData, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, GALVELIA.Simple.ViewType defaultValue) {
			System.Xml.Linq.XElement rootElement = SerializerBaseType.GetXmlData(itemData);
			if (rootElement == null)
				return defaultValue;
			System.Xml.Linq.XElement element = null;
			if(rootElement.Name == System.Xml.Linq.XName.Get("Item", GALVELIA.Common.Globals.ciiNS)) {
				// If I am dealing with an item element, then the last element is the object.
				element = GALVELIA.Common.XElementExtension.LastElement(rootElement);
				propertyPath = "GALVELIA.Simple.ViewType";
			} else
				element = rootElement;
			if(element.Name.LocalName != "ViewType")
				return null;
			GALVELIA.Simple.ViewType item = SetProperties(versionTimestamp, rootElement, element, StreamSeeds, propertyPath);
			return item == null ? defaultValue : item;
		}
		/// <summary>
		/// When a member's child element is missing, that member keeps the value a new ViewType
		/// already holds. ExternalID is not among the members read.
		/// </summary>
		public static GALVELIA.Simple.ViewType SetProperties(System.DateTime versionTimestamp,System.Xml.Linq.XElement itemElement, System.Xml.Linq.XElement element, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath) {
			GALVELIA.Simple.ViewType item = new GALVELIA.Simple.ViewType();
			item.AssemblyPath = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("AssemblyPath", GALVELIA.Common.Globals.cioNS)), item.AssemblyPath);
			// Serialize nests the connection's own element inside a DataConnection wrapper, so
			// FirstElement unwraps it before the nested serializer reads it under propertyPath
			// plus ".DataConnection".
			item.DataConnection = CIP4ConnectionAttribute_Serializer.DeSerialize(versionTimestamp, GALVELIA.Common.XElementExtension.FirstElement(element.Element(System.Xml.Linq.XName.Get("DataConnection", GALVELIA.Common.Globals.cioNS))), StreamSeeds, propertyPath + ".DataConnection", item.DataConnection);
			item.CurrentType = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("CurrentType", GALVELIA.Common.Globals.cioNS)), item.CurrentType);
			item.CollectionName = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("CollectionName", GALVELIA.Common.Globals.cioNS)), item.CollectionName);
			item.BatchSize = SerializerBaseType.Int32Value(element.Element(System.Xml.Linq.XName.Get("BatchSize", GALVELIA.Common.Globals.cioNS)), item.BatchSize);
			item.CurrentTemplate = SerializerBaseType.StringValue(element.Element(System.Xml.Linq.XName.Get("CurrentTemplate", GALVELIA.Common.Globals.cioNS)), item.CurrentTemplate);
			return item;
		}
		public static GALVELIA.Simple.ViewType GetItemVersion(long versionTimestamp, GALVELIA.Simple.ViewType previousVersion) {
			return previousVersion;
		}
		/// <summary>
		/// Five members come from Values when present, converted through ToString, and otherwise
		/// from previousVersion. DataConnection and ExternalID are in neither branch, so they keep
		/// what a new ViewType holds. Example: Values {"BatchSize": "50"} sets BatchSize to 50 and
		/// copies the other four from previousVersion.
		/// </summary>
		public static GALVELIA.Simple.ViewType GetItemVersion(long versionTimestamp, GALVELIA.Simple.ViewType previousVersion, System.Collections.Generic.Dictionary<string,object> Values) {
			GALVELIA.Simple.ViewType item = new GALVELIA.Simple.ViewType();
			if (Values.ContainsKey("AssemblyPath"))
				item.AssemblyPath = SerializerBaseType.StringValue(Values["AssemblyPath"].ToString(), item.AssemblyPath);
			else
				item.AssemblyPath = previousVersion.AssemblyPath;
			if (Values.ContainsKey("CurrentType"))
				item.CurrentType = SerializerBaseType.StringValue(Values["CurrentType"].ToString(), item.CurrentType);
			else
				item.CurrentType = previousVersion.CurrentType;
			if (Values.ContainsKey("CollectionName"))
				item.CollectionName = SerializerBaseType.StringValue(Values["CollectionName"].ToString(), item.CollectionName);
			else
				item.CollectionName = previousVersion.CollectionName;
			if (Values.ContainsKey("BatchSize"))
				item.BatchSize = SerializerBaseType.Int32Value(Values["BatchSize"].ToString(), item.BatchSize);
			else
				item.BatchSize = previousVersion.BatchSize;
			if (Values.ContainsKey("CurrentTemplate"))
				item.CurrentTemplate = SerializerBaseType.StringValue(Values["CurrentTemplate"].ToString(), item.CurrentTemplate);
			else
				item.CurrentTemplate = previousVersion.CurrentTemplate;
			return item;
		}
		/// <summary>
		/// Each child gets its position in the path. With propertyPath "P", the first two children
		/// are read as "P[0]" and "P[1]", because count is incremented after use.
		/// </summary>
		internal static System.Collections.Generic.List<GALVELIA.Simple.ViewType> DeSerializeList(System.DateTime versionTimestamp, System.Xml.Linq.XElement element, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, System.Collections.Generic.List<GALVELIA.Simple.ViewType> defaultValue) {
			if (element == null)
				return defaultValue;
			System.Collections.Generic.List<GALVELIA.Simple.ViewType> List = new System.Collections.Generic.List<GALVELIA.Simple.ViewType>();
			int count = 0;
			foreach (var cur in element.Elements()) {
				List.Add(DeSerialize(versionTimestamp, cur, StreamSeeds, propertyPath+ "["+count++.ToString() + "]", null));
			}
			return List;
		}
		/// <summary>
		/// Every child needs a Key attribute. getKey converts its text once for the dictionary key
		/// and again for the path, so key "a" under "P" gives "P[a]". Whether a repeated key throws
		/// depends on the dictionary that getDictionary returns.
		/// </summary>
		public static System.Collections.IDictionary DeSerializeDictionary(System.DateTime versionTimestamp, System.Xml.Linq.XElement element, SerializerBaseType.GetDictionaryDelegate getDictionary, SerializerBaseType.GetKeyDelegate getKey, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, System.Collections.IDictionary defaultValue) {
			if (element == null)
				return defaultValue;
			System.Collections.IDictionary Dictionary = getDictionary();
			foreach (var cur in element.Elements()) {
				Dictionary.Add(getKey(cur.Attribute("Key").Value), DeSerialize(versionTimestamp, cur, StreamSeeds, propertyPath + "["+getKey(cur.Attribute("Key").Value)+ "]", null));
			}
			return Dictionary;
		}
		/// <summary>
		/// Builds references only: each child yields its external id, and no ViewType is
		/// deserialized. A null element gives null because this method takes no default.
		/// </summary>
		public static System.Collections.Generic.List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType>> DeSerializeReferenceList(System.Xml.Linq.XElement element) {
			if (element == null)
				return null;
			System.Collections.Generic.List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType>> List = new System.Collections.Generic.List<GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType>>();
			foreach (var cur in element.Elements()) {
				GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType> Reference = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType>();
				Reference.TargetExternalID = SerializerBaseType.GetExternalIdFromReferenceElement(cur);
				List.Add(Reference);
			}
			return List;
		}
		/// <summary>
		/// A null or empty extracted id returns defaultValue rather than a reference with no
		/// target.
		/// </summary>
		public static GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType> MakeCIP4Reference(System.Xml.Linq.XElement element, GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType> defaultValue) {
			string externalID = SerializerBaseType.GetExternalIdFromReferenceElement(element);
			// This is only a Reference, if this really has an ExternalID.
			if (!string.IsNullOrEmpty(externalID)) { 
				GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType> Reference = new GALVELIA.Simple.CIP4ReferenceType<GALVELIA.Simple.ViewType>();
				Reference.TargetExternalID = externalID;
				return Reference;
			}
			return defaultValue;
		}
		/// <summary>
		/// Writes the ciiNS Item envelope with fixed Valid and ItemStatus values and the composed
		/// id's text, then writes the ViewType element. DeSerialize and GetExternalID both rely on
		/// the object element being the last child.
		/// </summary>
		public static string SerializeItem(GALVELIA.Simple.ViewType value, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, GALVELIA.Common.ISerializerType serializerWrapper) {
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(swrtr);
			xwrtr.WriteStartElement("Item", GALVELIA.Common.Globals.ciiNS);
			xwrtr.WriteElementString("Valid", "1");
			xwrtr.WriteElementString("ItemStatus", "100");
			xwrtr.WriteElementString("ExternalID", GetExternalIDForObject(value).ToString());
			Serialize(value, null, xwrtr, StreamSeeds, "GALVELIA.Simple.ViewType", serializerWrapper, true);
			xwrtr.WriteEndElement();
			return swrtr.ToString();
		}
		internal static void Serialize(GALVELIA.Simple.ViewType value, string keyValue, System.Xml.XmlTextWriter xwrtr, System.Collections.Generic.Dictionary<string,System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo,object>> StreamSeeds, string propertyPath, GALVELIA.Common.ISerializerType serializerWrapper, bool doVersioning) {
			// The explicit cioNS here overrides an enclosing Item's ciiNS default, and the
			// unprefixed children below inherit cioNS, matching the names SetProperties reads.
			xwrtr.WriteStartElement("ViewType", GALVELIA.Common.Globals.cioNS);
			if (!string.IsNullOrEmpty(keyValue))
				xwrtr.WriteAttributeString("Key", keyValue);
			// Members are written in name order and only when set. Null strings and a null
			// DataConnection are skipped, as is a BatchSize of 0, so a zero BatchSize reads back
			// as whatever new ViewType() assigns.
			if(value.AssemblyPath != null) {
				xwrtr.WriteStartElement("AssemblyPath"); 
				xwrtr.WriteElementString("String", value.AssemblyPath);
                xwrtr.WriteEndElement();
			}
			if(value.BatchSize != 0) {
				xwrtr.WriteStartElement("BatchSize"); 
				xwrtr.WriteElementString("Int32", value.BatchSize.ToString());
                xwrtr.WriteEndElement();
			}
			if(value.CollectionName != null) {
				xwrtr.WriteStartElement("CollectionName"); 
				xwrtr.WriteElementString("String", value.CollectionName);
                xwrtr.WriteEndElement();
			}
			if(value.CurrentTemplate != null) {
				xwrtr.WriteStartElement("CurrentTemplate"); 
				xwrtr.WriteElementString("String", value.CurrentTemplate);
                xwrtr.WriteEndElement();
			}
			if(value.CurrentType != null) {
				xwrtr.WriteStartElement("CurrentType"); 
				xwrtr.WriteElementString("String", value.CurrentType);
                xwrtr.WriteEndElement();
			}
			// The wrapper holds the nested serializer's own element, which SetProperties unwraps
			// with FirstElement. Stream seeds and the versioning flag pass through unchanged.
			if(value.DataConnection != null) {
				xwrtr.WriteStartElement("DataConnection");
				CIP4ConnectionAttribute_Serializer.Serialize(value.DataConnection, null, xwrtr, StreamSeeds, propertyPath + ".DataConnection", serializerWrapper, doVersioning);
				xwrtr.WriteEndElement();
			}
			xwrtr.WriteEndElement();
		}

		/// <summary>
		/// value must be a non-null ViewType. Only the ViewType element is produced, with no Item
		/// wrapper or ExternalID element.
		/// </summary>
		public static object SerializeToXElement(object value, GALVELIA.Common.ISerializerType serializerWrapper) {
			System.IO.StringWriter swrtr = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xwrtr = new System.Xml.XmlTextWriter(swrtr);
			Serialize((GALVELIA.Simple.ViewType)value, null, xwrtr, null, null, serializerWrapper, false);
			System.Xml.Linq.XElement element = System.Xml.Linq.XElement.Parse(swrtr.ToString());
			return element;
		}
	/// <summary>
	/// Two views are equal when their composed ExternalIDs have the same text, whatever their other
	/// members hold. GetHashCode hashes that same text, and both methods need non-null arguments.
	/// </summary>
	public class EqualityComparer : System.Collections.Generic.IEqualityComparer<GALVELIA.Simple.ViewType> {
			public bool Equals(GALVELIA.Simple.ViewType x, GALVELIA.Simple.ViewType y) {
			  return GetExternalIDForObject(x).ToString() == GetExternalIDForObject(y).ToString();
			}
			public int GetHashCode(GALVELIA.Simple.ViewType obj) {
			  return GetExternalIDForObject(obj).ToString().GetHashCode();
			}
		}
	}
}
