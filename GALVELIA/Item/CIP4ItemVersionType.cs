/*
 * Holds one version's property changes and rebuilds that version of a T from a neighbouring one. A
 * property name maps to a new value or to a list of inserted items, name_added holds the insert
 * positions, and name_deleted holds the removal positions. GetItem applies all deletions before
 * any insertions or assignments, and JsonSerialize writes the pairs plus the version number to a
 * MongoDB document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using GALVELIA.Common;
using MongoDB;

namespace GALVELIA.Item
{
	public class CIP4ItemVersionType<T>
	{

		public Dictionary<string, object> Values { get; private set; }

		public CIP4ItemVersionType()
		{
			Values = new Dictionary<string, object>();
		}

		public CIP4ItemVersionType(Dictionary<string, object> values)
		{
			Values = values;
		}

		public T GetItem(T previousVersion, ISerializerType serializer)
		{
			var previousData = serializer.GetDataForObject(previousVersion);

			var result = (T)serializer.GetObjectForData(previousData);

			foreach (var change in Values)
			{
				var prop = typeof(T).GetProperty(change.Key);
				// Deletions run in a separate first pass so their positions refer to the list as
				// it was before any insertion.
				if (change.Key.EndsWith("_deleted"))
				{
					prop = typeof(T).GetProperty(change.Key.Substring(0,change.Key.Length - "_deleted".Length));
					MvPropertyDelete(prop, result, change.Value);
					// the delete properties land here
				} 
			} 
			// Keys ending in _added or _deleted normally match no property of T, so GetProperty
			// returns null and they are skipped here.
			foreach (var change in Values)
			{
				var prop = typeof(T).GetProperty(change.Key);
				if (prop != null)
				{
					if (change.Value is IList)
						MvPropertyAdd(prop, previousVersion, result, change.Value, Values[change.Key + "_added"]);
					else
						prop.SetValue(result, change.Value, null);
				}
			}
			return result;
		}

		public void MvPropertyAdd(PropertyInfo prop, object previousVersion, object nextVersion, object values, object indexesObject)
		{
			var indexes = (IList)indexesObject;
			var previousValues = (IList)prop.GetValue(previousVersion, new object[]{});
			var nextValues = (IList)prop.GetValue(nextVersion, new object[]{});
			if (previousValues == null || previousValues.Count == 0)
			{
				// this is the case where the previous version is empty,
				// so the list becomes the original 
				prop.SetValue(nextVersion, values, null);
				return;
			}
			IList changes = (IList)values;
			// Positions index into the list being built, so ascending order works: [a,c] with b at
			// 1 gives [a,b,c].
			for (int i = 0; i < changes.Count; i++)
			{
				nextValues.Insert((int)indexes[i], changes[i]);
			}
		}

		public void MvPropertyDelete(PropertyInfo prop, object nextVersion, object indexes)
		{
			var nextValues = (IList)prop.GetValue(nextVersion, new object[]{});
			if (nextValues == null || nextValues.Count == 0)
			{
				throw new ArgumentException(string.Format("Version data is corrupt in {0}", nextVersion));
			}
			IList changes = (IList)indexes;
			// Removes from the highest position down so earlier removals do not shift later ones:
			// [a,b,c,d] with 1,3 gives [a,c].
			for (int i = changes.Count - 1; i >= 0; i--)
			{
				nextValues.RemoveAt((int)changes[i]);
			}

		}

		public Document JsonSerialize(long version)
		{
			Document doc = new Document();
			foreach (var value in Values)
			{
				doc.Add(value.Key, value.Value);
			}
			doc.Add("_version", version);
			return doc;
		}
	}
}
