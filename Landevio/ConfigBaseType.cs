/*
 * Base for the configuration wrappers: holds one XElement and gives subclasses helpers that read
 * and write its child elements or attributes by name. Every property built on these helpers edits
 * the shared XML tree directly instead of keeping its own copy of the value.
 */
using System;


namespace Landevio
{
	public abstract class ConfigBaseType
	{
		private System.Xml.Linq.XElement _Element;

		
		public System.Xml.Linq.XElement Element
		{
			get
			{
				return _Element;
			}
			set
			{
				_Element = value;
			}
		}

		protected t ValueForElement<t>(string name)
		{
			string value = ValueForElement(name);

			// A missing or empty element yields default(t), so absent numbers read as 0 and absent
			// flags as false. Any other text goes through Convert.ChangeType and throws if it does
			// not parse.
			if (string.IsNullOrEmpty(value))
				return default(t);

			return (t)Convert.ChangeType(value, typeof(t));
		}

		
		protected string ValueForElement(string name)
		{
			System.Xml.Linq.XElement element = _Element.Element(name);

			if (element != null)
				return element.Value;

			return string.Empty;
		}

		protected string ValueForAttribute(string name)
		{
			System.Xml.Linq.XAttribute attribute = _Element.Attribute(name);
			if (attribute != null)
				return attribute.Value;

			return string.Empty;
		}

		protected t ValueForAttribute<t>(string name)
		{
			string value = ValueForAttribute(name);

			if (string.IsNullOrEmpty(value))
				return default(t);

			// Trailing percent signs are removed before conversion, so "20%" becomes 20.
			return (t)Convert.ChangeType(value.TrimEnd(new char[] { '%' }), typeof(t));
		}
		
		protected void SetElementValue(object value, string name)
		{
			System.Xml.Linq.XElement element = _Element.Element(name);

			// A missing child element is created and appended to the wrapped element before its
			// value is set.
			if (element == null)
			{
				element = new System.Xml.Linq.XElement(name);
				_Element.Add(element);
			}

			element.SetValue(value);
		}

		protected void SetAttributeValue(object value, string name)
		{
			System.Xml.Linq.XAttribute attribute = _Element.Attribute(name);

			if (attribute == null)
			{
				attribute = new System.Xml.Linq.XAttribute(name, value);
				_Element.Add(attribute);
			}
			else
			{
				attribute.SetValue(value);
			}
		}
		
		protected ConfigBaseType(System.Xml.Linq.XElement element)
		{
			_Element = element;
		}
	}
}
