/*
 * Keeps an object's current state beside a sorted map of version entries keyed by tick counts. The
 * recording methods all write into the one entry whose key is the timestamp fixed at construction,
 * creating it on first use. Reading walks the entries from newest to oldest, handing each entry's
 * values and the state rebuilt so far to a caller-supplied delegate, so every step derives an
 * older state from a newer one. The current state must be given through a constructor or
 * SetCurrent before reading, since reconstruction starts from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVELIA.Common;

namespace GALVELIA.Item
{
    public class CIP4ItemVersionsType
    {
        /// <summary>
        /// Versions of the InstanceItem. Key is the version timestamp (DateTime.Now.Ticks), and the value is the values that changed
        /// from the currentState for the specific version. So, when building them, you need to use the difference method to generate the
        /// exact values for the version. Each dictionary value for the version should have a key being the property string
        /// name of the item which needs to change, and the corresponding value being the value of the property.
        /// </summary>
        private readonly long _version;
        /// <summary>
        /// Newest known state and the starting point of every reconstruction; null unless a
        /// constructor or SetCurrent supplies it.
        /// </summary>
        private object _currentState;
        public SortedDictionary<long, CIP4ItemVersionType> Versions { get { return _versions; } }
        /// <summary>
        /// Sorted ascending by ticks, so Reverse yields the newest entry first.
        /// </summary>
        private readonly SortedDictionary<long, CIP4ItemVersionType> _versions;

        public CIP4ItemVersionsType()
        {
            _versions = new SortedDictionary<long, CIP4ItemVersionType>();
            // Fixed once per instance, so every later recording call on this object lands in the
            // same entry.
            _version = DateTime.Now.Ticks;
        }
        public CIP4ItemVersionsType(DateTime versionTimestamp)
        {
            _versions = new SortedDictionary<long, CIP4ItemVersionType>();

            _version = versionTimestamp.Ticks;
        }
        public CIP4ItemVersionsType(object current)
        {
            _versions = new SortedDictionary<long, CIP4ItemVersionType>();
            _version = DateTime.Now.Ticks;
            _currentState = current;
        }
        public CIP4ItemVersionsType(DateTime versionTimestamp, object current)
        {
            _versions = new SortedDictionary<long, CIP4ItemVersionType>();
            _version = versionTimestamp.Ticks;
            _currentState = current;
        }

        /// <summary>
        /// Creates the entry for this instance's timestamp if needed; a second call with the same
        /// property name overwrites the first value.
        /// </summary>
        public void AddValue(string propertyName, object propertyValue)
        {
            if (!Versions.ContainsKey(_version))
                Versions.Add(_version, new CIP4ItemVersionType());
            if (!Versions[_version].Values.ContainsKey(propertyName))
                Versions[_version].Values.Add(propertyName, propertyValue);
            else
                Versions[_version].Values[propertyName] = propertyValue;
        }

        /// <summary>
        /// versionId must be a tick count: Int64.Parse throws on non-numeric text and Add throws if
        /// that key already exists; the given dictionary is stored by reference.
        /// </summary>
        public void AddVersion(string versionId, Dictionary<string, object> values)
        {
            Versions.Add(Int64.Parse(versionId), new CIP4ItemVersionType(values));
        }

        /// <summary>
        /// Compares by position. Example: old [a,b,c], new [a,x]: index 1 differs, so deletes is
        /// [1]; adds is [1,2] with list [b,c], index 2 being past the new end; the record holds
        /// propertyName=[b,c], _added=[1,2], _deleteThese=[1].
        /// </summary>
        public void MakeMvDelta<TT>(string propertyName, List<TT> newValues, List<TT> oldValues,
            IEqualityComparer<TT> isEqual, SerializeToDataDelegate serializeToXElement)
        {
            // Both null records nothing and creates no entry.
            if (oldValues == null && newValues == null) return;
            // are they equal?
            if (oldValues != null && newValues != null && oldValues.Count == newValues.Count)
            {
                var equal = true;
                for (var i = 0; i < oldValues.Count; i++)
                    if (!isEqual.Equals(oldValues[i], newValues[i]))
                    {
                        equal = false;
                        break;
                    }
                if (equal) return; // no changes
            }
            // Indexes in the new list whose item differs from the old one or has no old
            // counterpart.
            var deletes = new List<int>();
            if (newValues != null)
            {
                for (var i = 0; i < newValues.Count; i++)
                {
                    if (oldValues != null && i < oldValues.Count)
                    {
                        if (!isEqual.Equals(newValues[i], oldValues[i])) deletes.Add(i);
                    }
                    else
                    {
                        deletes.Add(i);
                    }
                }
            }

            // adds and list run in parallel: each old index that differs or lies past the new
            // list's end, and the old item at that index.
            var adds = new List<int>();
            var list = new List<TT>();
            if (oldValues != null)
            {
                for (var i = 0; i < oldValues.Count; i++)
                {
                    if (newValues != null && i < newValues.Count)
                    {

                        if (!isEqual.Equals(newValues[i], oldValues[i]))
                        {
                            adds.Add(i);
                            list.Add(oldValues[i]);
                        }
                    }
                    else
                    {
                        adds.Add(i);
                        list.Add(oldValues[i]);
                    }
                }
            }
            // The entry is created even when both index lists end up empty, for example a null old
            // list with an empty new list.
            if (!Versions.ContainsKey(_version))
                Versions.Add(_version, new CIP4ItemVersionType());
            // Storing again for the same property replaces what an earlier call recorded in this
            // entry.
            if (adds.Count > 0)
            {
                if (!Versions[_version].Values.ContainsKey(propertyName))
                    Versions[_version].Values.Add(propertyName, list);
                else
                    Versions[_version].Values[propertyName] = list;
                if (!Versions[_version].Values.ContainsKey(propertyName + "_added"))
                    Versions[_version].Values.Add(propertyName + "_added", adds);
                else
                    Versions[_version].Values[propertyName + "_added"] = adds;
            }
            if (deletes.Count > 0)
            {
                if (!Versions[_version].Values.ContainsKey(propertyName + "_deleteThese"))
                    Versions[_version].Values.Add(propertyName + "_deleteThese", deletes);
                else
                    Versions[_version].Values[propertyName + "_deleteThese"] = deletes;
            }
        }

        /// <summary>
        /// Records a keyed collection. Keys only in the old dictionary are kept with their old
        /// values under the property name; keys only in the new one are listed under
        /// "_deleteThese". Keys present in both whose values differ are recorded in both places,
        /// with the old value kept.
        /// </summary>
        public void MakeDictionaryDelta<TK, TT>(string propertyName, Dictionary<TK, TT> newValues, Dictionary<TK, TT> oldValues,
            IEqualityComparer<TT> isEqual, SerializeToDataDelegate serializeToXElement)
        {
            // Example: old {a:1,b:2}, new {b:3,c:4} gives adds {a:1,b:2} and deletes [b,c].
            if (newValues == null && oldValues == null) return; // no changes as both are null
            // The serializer delegate, when given, is applied only when both dictionaries exist,
            // with a null wrapper; with a null new dictionary the old values go in unchanged.
            var adds = (newValues == null)
                ? oldValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value as object)
                : (oldValues != null) ? oldValues.Where(kvp => !newValues.ContainsKey(kvp.Key) || !isEqual.Equals(newValues[kvp.Key], kvp.Value)).ToDictionary(kvp => kvp.Key, kvp => (serializeToXElement == null ? (object)kvp.Value : ((SerializeToDataDelegate)serializeToXElement)(kvp.Value, null))) : new Dictionary<TK, object>();
            var deletes = (newValues == null)
                ? new List<TK>()
                : (oldValues != null) ? newValues.Keys.Where(key => !oldValues.ContainsKey(key) || !isEqual.Equals(newValues[key], oldValues[key])).ToList() : newValues.Keys.ToList();
            // Unlike MakeMvDelta, no entry is created when nothing differs.
            if (deletes.Count == 0 && adds.Count == 0) return; // no changes as neither contains anything
            if (!Versions.ContainsKey(_version))
                Versions.Add(_version, new CIP4ItemVersionType());
            if (adds.Count > 0)
            {
                if (!Versions[_version].Values.ContainsKey(propertyName))
                    Versions[_version].Values.Add(propertyName, adds);
                else
                    Versions[_version].Values[propertyName] = adds;
            }
            if (deletes.Count > 0)
            {
                if (!Versions[_version].Values.ContainsKey(propertyName + "_deleteThese"))
                    Versions[_version].Values.Add(propertyName + "_deleteThese", deletes);
                else
                    Versions[_version].Values[propertyName + "_deleteThese"] = deletes;
            }
        }

        /// <summary>
        /// Plain cast of the stored state; a state of another type throws InvalidCastException.
        /// </summary>
        public T GetCurrent<T>()
        {
            return (T)_currentState;
        }

        public void SetCurrent<T>(T value)
        {
            _currentState = value;
        }

        /// <summary>
        /// The result holds the current state under DateTime.Now, then for each entry, newest
        /// first, the state the delegate rebuilds from it and the previous result, keyed by the
        /// entry's ticks as a DateTime.
        /// </summary>
        public SortedDictionary<DateTime, T> GetItemVersions<T>(ISerializerType serializer)
        {
            GetItemVersionDelegate<T> getItemVersion = (long versionTimestamp, T previousVersion, Dictionary<string, object> values) => (T)serializer.GetItemVersion(versionTimestamp, previousVersion, values);
            var current = GetCurrent<T>();
            var returnDict = new SortedDictionary<DateTime, T> { { DateTime.Now, current } };
            foreach (var kvp in Versions.Reverse())
            {
                current = kvp.Value.GetItem(kvp.Key, current, getItemVersion);
                returnDict.Add(new DateTime(kvp.Key), current);
            }
            return returnDict;
        }

        /// <summary>
        /// Applies every entry at or after the timestamp, newest first, and stops at the first
        /// older one; versions at 10, 20, 30 with timestamp 15 apply 30 then 20. Unlike
        /// GetItemVersions, the delegate receives the requested timestamp, not the entry key.
        /// </summary>
        public T GetItemVersion<T>(long timestamp, GetItemVersionDelegate<T> getItemVersion)
        {
            var current = GetCurrent<T>();
            foreach (var kvp in Versions.Reverse())
            {
                if (kvp.Key < timestamp)
                {
                    break;
                }
                current = kvp.Value.GetItem(timestamp, current, getItemVersion);
            }
            return current;
        }

        public delegate bool IsEqualDelegate(object one, object two);
    }

    public delegate T GetItemVersionDelegate<T>(long versionTimestamp, T previousVersion, Dictionary<string, object> values);

    /// <summary>
    /// One version entry: a map from property names, including the _added and _deleteThese keys, to
    /// recorded values.
    /// </summary>
    public class CIP4ItemVersionType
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

        /// <summary>
        /// Has no logic of its own; the delegate decides how the values change previousVersion.
        /// </summary>
        public T GetItem<T>(long timestamp, T previousVersion, GetItemVersionDelegate<T> getItemVersion)
        {
            return getItemVersion(timestamp, previousVersion, Values);
        }
    }
}
