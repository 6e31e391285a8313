/*
 * Wraps one ColumnFamily XML element of a keyspace. Each setting is read and written as an
 * attribute of that element through the ConfigBaseType helpers, and the object keeps the
 * KeySpaceType that created it.
 */
using System;


namespace Landevio
{
	public class ColumnFamilyType : ConfigBaseType
	{
		private KeySpaceType _Parent;

		public KeySpaceType Parent
		{
			get 
			{ 
				return _Parent;  
			}
			set 
			{ 
				_Parent = value;  
			}
		}
		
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
		public string ColumnType
		{
			get
			{
				return ValueForAttribute("ColumnType");
			}  
			
			set
			{
				SetAttributeValue(value, "ColumnType");
			}  
		}
		public string CompareWith
		{
			get
			{
				return ValueForAttribute("CompareWith");
			}  
			
			set
			{
				SetAttributeValue(value, "CompareWith");
			}  
		}
		public string CompareSubcolumnsWith
		{
			get
			{
				return ValueForAttribute("CompareSubcolumnsWith");
			}  
			
			set
			{
				SetAttributeValue(value, "CompareSubcolumnsWith");
			}  
		}
		/// <summary>
		/// Stored without a percent sign. An absent or empty attribute reads as 0.
		/// </summary>
		public Int64 RowsCached
		{
			get
			{
				return ValueForAttribute<Int64>("RowsCached");
			}  
			
			set
			{
				SetAttributeValue(value, "RowsCached");
			}  
		}
		public Int64 KeysCached
		{
			get
			{
				return ValueForAttribute<Int64>("KeysCached");
			}  
			
			set
			{
				// Written with a trailing percent sign, which the typed attribute reader strips.
				// Setting 20 stores "20%", and reading it back gives 20.
				SetAttributeValue((value).ToString() + "%", "KeysCached");
			}  
		}
		public string Comment
		{
			get
			{
				return ValueForAttribute("Comment");
			}  
			
			set
			{
				SetAttributeValue(value, "Comment");
			}  
		}

		public ColumnFamilyType(System.Xml.Linq.XElement element, KeySpaceType parent)
			: base(element)
		{
			this.Parent = parent;
		}
	}
}
