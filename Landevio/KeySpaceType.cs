/*
 * Wraps one Keyspace XML element: Name is an attribute, the replication settings are child
 * elements, and column families are the element's own ColumnFamily children.
 */
namespace Landevio
{
	[System.ComponentModel.Browsable(true)]
	[global::System.ComponentModel.TypeConverter(typeof(GenericTypeConverter))]

	public class KeySpaceType : ConfigBaseType
	{
		public string Name
		{
			get
			{
				return ValueForAttribute("Name");
			}  
			
			set
			{
				SetAttributeValue(value, "Name");
			}  
		}
		
		public ConfigListType<ColumnFamilyType> ColumnFamilies 
		{ 
			get
			{
				// A new list is built on every read. The keyspace element is the holder, and each
				// ColumnFamily child is wrapped with this keyspace as its Parent, so each read
				// returns a separate list object.
				return new ConfigListType<ColumnFamilyType>(Element, // holder element
				                                    () => Element.Elements("ColumnFamily"),  // "collection" element
													(element) => new ColumnFamilyType(element, this),  // element creator function given element
													(value) => ((ColumnFamilyType)value).Element		// element creator function given value
				                                    );
			}
		}
		
		public string ReplicaPlacementStrategy
		{
			get
			{
				return ValueForElement("ReplicaPlacementStrategy");
			}
			set
			{
				SetElementValue(value, "ReplicaPlacementStrategy");
			}
		}
		
		public int ReplicationFactor
		{
			get
			{
				return ValueForElement<int>("ReplicationFactor");
			}
			set
			{
				SetElementValue(value, "ReplicationFactor");
			}
		}
		
		public string EndPointSnitch
		{
			get
			{
				return ValueForElement("EndPointSnitch");
			}
			set
			{
				SetElementValue(value, "EndPointSnitch");
			}
		}

		public KeySpaceType(System.Xml.Linq.XElement element) : base(element)
		{
		}
	}
}
