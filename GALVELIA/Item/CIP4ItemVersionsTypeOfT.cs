/*
 * Keeps an item's current state and a time-ordered set of change records keyed by tick counts.
 * AddValue and MakeMvDelta write into the single record keyed by the instance's own version, and
 * AddVersion loads stored records. GetItemVersions replays the records newest first from the
 * current state to reconstruct earlier states. JsonSerialize writes all records as a Versions
 * array.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using GALVELIA.Common;
using MongoDB;

namespace GALVELIA.Item
{
	public class CIP4ItemVersionsType<T>
	{
		/// <summary>
		/// Tick key under which every change recorded by this instance is stored; it is taken from
		/// the clock at construction unless a timestamp is given.
		/// </summary>
		private readonly long _version;
		private readonly T _currentState;
		private readonly SortedDictionary<long, CIP4ItemVersionType<T>> _versions;
		public SortedDictionary<long, CIP4ItemVersionType<T>> Versions
		{
			get
			{
				return _versions;
			}
		}

		public CIP4ItemVersionsType()
		{
			_versions = new SortedDictionary<long, CIP4ItemVersionType<T>>();
			_version = DateTime.Now.Ticks;
		}

		public CIP4ItemVersionsType(T current)
		{
			_versions = new SortedDictionary<long, CIP4ItemVersionType<T>>();
			_version = DateTime.Now.Ticks;
			_currentState = current;
		}

		public CIP4ItemVersionsType(DateTime versionTimestamp, T current)
		{
			_versions = new SortedDictionary<long, CIP4ItemVersionType<T>>();
			_version = versionTimestamp.Ticks;
			_currentState = current;
		}

		/// <summary>
		/// Creates the record lazily; a second value for the same property replaces the first.
		/// </summary>
		public void AddValue(string propertyName, object propertyValue)
		{
			if (!Versions.ContainsKey(_version))
				Versions.Add(_version, new CIP4ItemVersionType<T>());
			if (!Versions[_version].Values.ContainsKey(propertyName))
				Versions[_version].Values.Add(propertyName, propertyValue);
			else
				Versions[_version].Values[propertyName] = propertyValue;
		}

		public void AddVersion(string versionId, Dictionary<string, object> values)
		{
			// The id must parse as a long, and a duplicate key makes SortedDictionary.Add throw.
			Versions.Add(long.Parse(versionId), new CIP4ItemVersionType<T>(values));
		}

		public delegate bool IsEqualDelegate(Object one, Object two);

		public void MakeMvDelta<TT>(string propertyName, List<TT> one, List<TT> two, IEqualityComparer<TT> isEqual)
		{
			// Intersect yields distinct matches and ignores order, so [a,b] against [b,a] counts
			// as unchanged and records nothing.
			List<TT> common = new List<TT>(one.Intersect(two, isEqual));
			if (common.Count == one.Count && one.Count == two.Count)
				return;
			var usedInTwo = new bool[two.Count];
			var deletions = new List<TT>();
			var deletedAt = new List<int>();
			// Greedy match: each item of one claims the first unused equal item of two, and items
			// left unmatched become deletions at their index in one.
			for (int i = 0; i < one.Count; i++)
			{
				int at = -1;
				for (int j = 0; j < two.Count && at < 0; j++)
					if (!usedInTwo[j] && isEqual.Equals(one[i], two[j]))
						at = j;
				if (at < 0)
				{
					deletions.Add(one[i]);
					deletedAt.Add(i);
				}
				else
					usedInTwo[at] = true;
			}
			var adds = new List<TT>();
			var addedAt = new List<int>();
			// Unclaimed items of two become insertions at their index in two. With one [a,b,c] and
			// two [a,c,d]: deleting 1 gives [a,c], and inserting d at 2 gives [a,c,d].
			for (int j = 0; j < two.Count; j++)
			{
				if (!usedInTwo[j])
				{
					adds.Add(two[j]);
					addedAt.Add(j);
				}
			}
			List<TT> addValues =  new List<TT>();
			List<int> addedIndexes = new List<int>();
			List<int> deletedIndexes = new List<int>();
			foreach (var item in adds)
			{
				var value1 = item;
				addValues.Add(value1);
				// The position recorded is the one the item was matched at in two.
				addedIndexes.Add(addedAt[addValues.Count - 1]);
			}
			foreach (var item in deletions)
			{
				var value1 = item;
				deletedIndexes.Add(deletedAt[deletedIndexes.Count]);
			}

			if (!Versions.ContainsKey(_version))
				Versions.Add(_version, new CIP4ItemVersionType<T>());
			// Empty add or delete sets leave their keys unwritten; GetItem treats a list stored
			// under the property name as insertions.
			if (addValues.Count > 0)
			{
				if (!Versions[_version].Values.ContainsKey(propertyName))
					Versions[_version].Values.Add(propertyName, addValues);
				else
					Versions[_version].Values[propertyName] = addValues;
				if (!Versions[_version].Values.ContainsKey(propertyName + "_added"))
					Versions[_version].Values.Add(propertyName + "_added", addedIndexes);
				else
					Versions[_version].Values[propertyName + "_added"] = addedIndexes;
			}
			if (deletedIndexes.Count > 0)
			{
				if (!Versions[_version].Values.ContainsKey(propertyName + "_deleted"))
					Versions[_version].Values.Add(propertyName + "_deleted", deletedIndexes);
				else
					Versions[_version].Values[propertyName + "_deleted"] = deletedIndexes;
			}

		}

		public T GetCurrent()
		{
			return _currentState;
		}
		public SortedDictionary<DateTime, T> GetItemVersions(ISerializerType serializer)
		{
			SortedDictionary<DateTime, T> versions = new SortedDictionary<DateTime, T>();
			versions.Add(DateTime.Now, GetCurrent());
			T previous = GetCurrent();
			// In descending key order, each record turns the state after it into the state at its
			// own timestamp.
			foreach (var versionedChanges in Versions.Reverse())
			{
				previous = versionedChanges.Value.GetItem(previous, serializer);
				versions.Add(new DateTime(versionedChanges.Key), previous);
			}
			return versions;
		}

		public Document JsonSerialize(Document doc)
		{
			List<Document> docs = new List<Document>();
			foreach (var version in Versions)
			{
				docs.Add(version.Value.JsonSerialize(version.Key));
			}
			return doc.Add("Versions", docs);
		}
	}
}
