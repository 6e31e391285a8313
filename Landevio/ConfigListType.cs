/*
 * Exposes a set of child elements of one XML element as a typed list, converting with
 * caller-supplied delegates. Reads turn tracked elements into values through the make-from-XML
 * delegate, and writes build elements through the make-XML-from delegate and edit the parent
 * element in place. The tracked elements are captured once in the constructor and kept in _Enum
 * beside the tree, so each edit updates both. Values are matched by the string form of their
 * elements, not by value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Landevio
{
	/// <summary>
	/// XML deserialized from a list of XML elements in the document that match a certain XML local name
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(GenericTypeConverter))]
	[System.ComponentModel.Browsable(true)]
	public class ConfigListType<valueType> : System.Collections.Generic.IList<valueType>
	{
		public delegate IEnumerable<XElement> GetElementsDelegate();
		public delegate object MakeFromXmlDelegate(XElement element);
		public delegate XElement MakeXmlFromDelegate(object value);

		MakeFromXmlDelegate _MakeFromXml;
		MakeXmlFromDelegate _MakeXmlFrom;
		GetElementsDelegate _GetElements;
		XElement _Element;
		System.Collections.Generic.List<XElement> _Enum;

		public ConfigListType(XElement element, GetElementsDelegate getElements, MakeFromXmlDelegate makeFromXml, MakeXmlFromDelegate makeXmlFrom)
		{
			_MakeFromXml = makeFromXml;
			_MakeXmlFrom = makeXmlFrom;
			_GetElements = getElements;
			_Element = element;
			// The element query runs only here, so children added to the tree elsewhere later are
			// not tracked.
			_Enum = new List<XElement>(_GetElements());
		}

		private void AddValue(valueType value)
		{
			XElement element = _MakeXmlFrom(value);
			// Duplicates are checked against every child of the parent, tracked or not, by
			// serialized XML text; a match makes the add do nothing.
			foreach (XElement elem in _Element.Elements())
				if (elem.ToString() == element.ToString())
					return;
			// New values go to the front of both the tree and the tracked list, so index 0 holds
			// the latest add.
			_Element.AddFirst(element);
			_Enum.Insert(0, element);
		}
		private bool RemoveValue(valueType value)
		{
			XElement element = _MakeXmlFrom(value);
			// The first child with matching text is detached and dropped from the tracked list;
			// false only when no child matches.
			foreach (XElement elem in _Element.Elements())
				if (elem.ToString() == element.ToString())
				{
					elem.Remove();
					_Enum.Remove(elem);
					return true;
				}
			return false;
		}

		public void ReplaceValue(System.Collections.Generic.List<valueType> withValues)
		{
			// Clearing happens first so AddValue's duplicate check runs only against values from
			// the new list and against untracked children. AddValue puts each value first, so the
			// list is walked from its end to keep its order.
			this.Clear();
			foreach (valueType item in Enumerable.Reverse(withValues))
			{
				this.AddValue(item);
			}
		}

		#region IList<valueType> Members

		public void Add(valueType item)
		{
			AddValue(item);
		}

		public bool Remove(valueType item)
		{
			return RemoveValue(item);
		}

		public int IndexOf(valueType item)
		{
			foreach (XElement elem in _Enum)
				if (elem.ToString() == _MakeXmlFrom(item).ToString())
					return _Enum.IndexOf(elem);
			return -1;
		}

		public void Insert(int index, valueType item)
		{
			throw new System.NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new System.NotSupportedException();
		}

		public valueType this[int index]
		{
			get
			{
				return (valueType)_MakeFromXml(_Enum[index]);
			}
			set
			{
				XElement element = _MakeXmlFrom(value);
				XElement old = _Enum[index];
				// The tree is changed only when the old element is still attached and the new one
				// exists; the tracked slot is overwritten either way.
				if (old != null && old.Parent != null && element != null)
					old.ReplaceWith(element);
				_Enum[index] = element;
			}
		}

		#endregion

		#region ICollection<valueType> Members

		public void Clear()
		{
			// Only tracked elements are detached, so other children of the parent remain.
			foreach (XElement elem in _Enum)
				elem.Remove();
			_Enum.Clear();
		}

		public bool Contains(valueType item)
		{
			return IndexOf(item) > -1;
		}

		public void CopyTo(valueType[] array, int arrayIndex)
		{
			// The array needs room for Count values from arrayIndex onward.
			int i = arrayIndex;
			foreach (XElement elem in _Enum)
				array[i++] = (valueType)_MakeFromXml(elem);
		}

		public int Count
		{
			get { return _Enum.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		void System.Collections.Generic.ICollection<valueType>.Add(valueType item)
		{
			AddValue(item);
		}

		bool System.Collections.Generic.ICollection<valueType>.Remove(valueType item)
		{
			return RemoveValue(item);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Every tracked element is converted up front into a snapshot, so list edits during
			// enumeration do not affect it.
			List<valueType> list = new List<valueType>();
			foreach (XElement elem in _Enum)
				list.Add((valueType)_MakeFromXml(elem));
			return list.GetEnumerator();
		}

		#endregion

		#region IEnumerable<valueType> Members

		System.Collections.Generic.IEnumerator<valueType> System.Collections.Generic.IEnumerable<valueType>.GetEnumerator()
		{
			List<valueType> list = new List<valueType>();
			foreach (XElement elem in _Enum)
				list.Add((valueType)_MakeFromXml(elem));
			return list.GetEnumerator();
		}

		#endregion

		public void Dispose()
		{
		}
	}
}
