/*
 * Classifies a CLR type for the serializer by setting OriginalType, whose setter fills in TheType,
 * the name properties, HostTypeName and, in some branches, TheOtherType, ItemAttribute and
 * IsNullable. Its branches are tried in order: lists, arrays and HashSet, then dictionaries,
 * CIP4ReferenceType, CIP4ScalablePropertyType, other non-Nullable generics, and finally plain
 * types. GetHostTypeName and GetActualType supply the stripped names and unwrapped types.
 * SerializeAs, HasExternalID, VersionProperty and ToString all read TheType, so OriginalType must
 * be set first; the Type constructor does this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALVELIA.Item;

namespace GALVELIA.Serializer
{
	/// <summary>
	/// <para>
	///   Associate a type with the names that we plan to use for accessing it:
	/// </para>
	/// <para>
	///   TheTypeName is the name of the GALVELIA object's type, e.g. Foo for CIP4Item&lt;Foo&gt;. 
	/// </para>
	/// <para>
	///   TheTypeSpecificName is the generic parameter (e.g. Foo in CIP4Item&lt;Foo&gt;) or TheTypeName.
	/// </para>
	/// <para>
	///   HostTypeName is the name that _hosts_ the type, e.g. CIP4Item for CIP4Item&lt;Foo&gt;.
	/// </para>
	/// <para>
	///   TheTypeNameSpace is the .NET namespace in which the type resides.
	/// </para>
	/// </summary>
	public class TypeContextType
	{
		/// <summary>
		/// The setter assigns this only in the list, scalable-property and plain-type branches; the
		/// other branches leave whatever it already held.
		/// </summary>
		public GALVELIA.Item.CIP4ItemAttribute ItemAttribute { get; set; }

		private Type _originalType;

		/// <summary>
		/// Cache for VersionProperty; the flag below keeps the property scan to a single run even
		/// when no match is found.
		/// </summary>
		private PropertyInfo _versionProperty;
		private bool _alreadyLookedForAVersionProperty = false;

		public Type OriginalType
		{
			get
			{
				return _originalType;
			}
			set
			{
				_originalType = value;

				// Collections are described by their element type, while HostTypeName still names
				// the collection; HashSet is matched by name alone.
				if (_originalType.GetInterface("IList`1") != null || _originalType.Name == "HashSet`1")
				{
					Type elementType = null;
					// Takes the generic argument first, then the array element type, then the
					// first argument of the first generic interface that GetInterfaces returns.
					if (_originalType.IsGenericType)
						elementType = _originalType.GetGenericArguments()[0];
					else if (_originalType.IsArray)
						elementType = _originalType.GetElementType();
					else
					{
						// now find it as the parameter type of the interface that is an IList
						foreach (Type lInterface in _originalType.GetInterfaces())
						{
							if (lInterface.IsGenericType)
							{
								elementType = lInterface.GetGenericArguments()[0];
								break;
							}
						}
					}

					if (elementType == null)
						throw new ArgumentException(String.Format("Unable to determine the parameter type for {0}", _originalType.ToString()));

					// check for a special reference to a GALVELIA item
					if (GetHostTypeName(elementType) == "CIP4ReferenceType")
					{
						// For example, List<CIP4ReferenceType<Foo>> gives TheType Foo, because
						// GetActualType takes the last generic argument, and TypeSerializerName
						// "Foo_Serializer".
						TheTypeName = "CIP4ReferenceType";
						TheTypeSpecificName = TheTypeName;
						TheType = GetActualType(elementType);
						HostTypeName = "CIP4ReferenceType";
						TypeSerializerName = TheType.Name + "_Serializer";
					}
					else
					{
						// get the attribute to see if we are overriding the serialization name
						ItemAttribute = Item.CIP4ItemAttribute.GetAttribute(elementType);

						// For example, List<int?> gives IsNullable true, TheType Int32,
						// TypeSerializerName "Int32_Serializer" and HostTypeName "List".
						IsNullable = GetHostTypeName(elementType) == "Nullable";

						TheType = GetActualType(elementType);
						TheTypeName = TheType.Name;
						TheTypeSpecificName = TheTypeName;
						TypeSerializerName = TheTypeName + "_Serializer";
						TheTypeNamespace = TheType.Namespace;

						// Hack - if it's a list/array/set we still want the attribute to be the one on the list itself.
						HostTypeName = GetHostTypeName(_originalType);
					}
				}
				else if (_originalType.GetInterface("IDictionary") != null)
				{
					// Only the value type, the second generic argument, drives naming; the key
					// type is not recorded. Dictionary<string, int?> gives IsNullable true,
					// TheType Int32 and HostTypeName "Dictionary".
					IsNullable = _originalType.IsGenericType && GetHostTypeName(_originalType.GetGenericArguments()[1]) == "Nullable";

					if (_originalType.IsGenericType)
						TheType = GetActualType(_originalType.GetGenericArguments()[1]);
					else
						throw new ArgumentException(String.Format("Only generic Dictionaries are supported: {0}", _originalType.ToString()));

					TheTypeName = TheType.Name;
					TheTypeSpecificName = TheTypeName;
					TypeSerializerName = TheTypeName + "_Serializer";
					TheTypeNamespace = TheType.Namespace;

					HostTypeName = GetHostTypeName(_originalType);
				}
				else if (GetHostTypeName(_originalType) == "CIP4ReferenceType")
				{
					// The referenced type must carry CIP4ItemAttribute, otherwise the setter
					// throws.
					TheType = _originalType.GetGenericArguments()[0];
					if (Item.CIP4ItemAttribute.GetAttribute(TheType) == null)
						throw new ArgumentException(String.Format("Only item types (i.e. classes that have the CIP4ItemAttribute) can be used as CIP4ReferenceType types: {0}", _originalType.ToString()));
					TheTypeName = TheType.Name;
					TheTypeSpecificName = TheTypeName;
					TypeSerializerName = TheTypeName + "_Serializer";
					TheTypeNamespace = TheType.Namespace;

					// Hack - to _know_ we have one of these by map HostTypeName back to CIP4ReferenceType
					HostTypeName = GetHostTypeName(_originalType);
				}
				else if (GetHostTypeName(_originalType) == "CIP4ScalablePropertyType")
				{
					// TheType stays the generic type itself, and the unwrapped argument goes to
					// TheOtherType. For CIP4ScalablePropertyType<N.Foo> this gives TheTypeName
					// "CIP4ScalablePropertyType<N.Foo>" and TypeSerializerName
					// "CIP4ScalablePropertyType_Serializer_Foo".
					TheType = _originalType;
					TheOtherType = GetActualType(_originalType.GetGenericArguments()[0]);
					ItemAttribute = Item.CIP4ItemAttribute.GetAttribute(TheType);
					TheTypeName = String.Format("CIP4ScalablePropertyType<{0}>", TheOtherType.FullName);
					TheTypeSpecificName = "CIP4ScalablePropertyType";
					TheTypeNamespace = "GALVELIA.Simple";

					HostTypeName = GetHostTypeName(_originalType);

					TypeSerializerName = HostTypeName + "_Serializer_" + TheOtherType.Name;
				}
				else if (_originalType.IsGenericType && GetHostTypeName(_originalType) != "Nullable")
				{
					TheType = _originalType;
					// For example, Box<X.Bar> gives TheTypeName "Box<X.Bar>", TheTypeSpecificName
					// "X.Bar" and TypeSerializerName "Box_Serializer_Bar".
					TheTypeName = GetHostTypeName(_originalType) + "<" + GetActualType(_originalType).FullName + ">";
					TheTypeSpecificName = GetActualType(_originalType).FullName;
					TypeSerializerName = GetHostTypeName(_originalType) + "_Serializer_" + GetActualType(_originalType).Name;
					TheTypeNamespace = TheType.Namespace;

					HostTypeName = GetHostTypeName(_originalType);
					TheOtherType = GetActualType(_originalType);
				}
				else
				{
					// Plain types land here, and so do Nullable types, which GetActualType unwraps
					// (int? becomes Int32).
					TheType = GetActualType(_originalType);
					ItemAttribute = Item.CIP4ItemAttribute.GetAttribute(TheType);
					TheTypeName = TheType.Name;
					TheTypeSpecificName = TheTypeName;
					TypeSerializerName = TheTypeName + "_Serializer";
					if(string.IsNullOrEmpty(TheType.FullName)) throw new ApplicationException("Type must have a full name");
					// For a nested type the namespace is the outer type's full name. N.Outer+Inner
					// gives "N.Outer", so TheTypeFullName becomes "N.Outer.Inner".
					TheTypeNamespace = TheType.FullName.Contains("+")?TheType.FullName.Substring(0,TheType.FullName.IndexOf("+")):TheType.Namespace;

					HostTypeName = GetHostTypeName(_originalType);
				}
			}
		}
		public Type TheType { get; private set; }
		public Type TheOtherType { get; private set; }
		public string TheTypeName { get; private set; }
		public string TheTypeSpecificName { get; private set; }
		public string TypeSerializerName { get; private set; }
		public string TheTypeFullName
		{
			get
			{
				return TheTypeNamespace + "." + TheTypeName;
			}
		}
		public string TheTypeNamespace { get; private set; }

		public string HostTypeName { get; set; }

		public string SerializeAs
		{
			get
			{
				// An empty SerializeAs on the attribute falls back to the CLR type name.
				if (ItemAttribute != null && !String.IsNullOrEmpty(ItemAttribute.SerializeAs))
					return ItemAttribute.SerializeAs;
				else
					return TheType.Name;
			}
		}

		public bool HasExternalID
		{
			get
			{
				// Scans the public properties on every call, with no caching.
				foreach (PropertyInfo lInfo in TheType.GetProperties())
				{
					GALVELIA.Item.CIP4ExternalIDAttribute lia = Item.CIP4ExternalIDAttribute.GetAttribute(lInfo);
					if (lia != null)
						return true;
				}
				return false;
			}
		}

		public bool IsNullable { get; set; }

		public PropertyInfo VersionProperty
		{
			get
			{
				// Matches by type name only, not type identity. The flag is set after the first
				// call, so a null result is not searched again.
				if (_alreadyLookedForAVersionProperty == false && _versionProperty == null)
					_versionProperty = TheType.GetProperties().FirstOrDefault(p => p.PropertyType.Name == typeof(CIP4ItemVersionsType).Name);
				_alreadyLookedForAVersionProperty = true;
				return _versionProperty;
			}
		}

		public TypeContextType() { }

		public TypeContextType(Type aTYpe)
		{
			this.OriginalType = aTYpe;
		}

		public override string ToString()
		{
			// TheType is generic in the scalable-property and other-generic branches, which are
			// the branches that also set TheOtherType.
			return this.TheType.FullName + (this.TheType.IsGenericType ? "'" + this.TheOtherType.FullName : String.Empty);
		}

		private static string GetHostTypeName(Type t)
		{
			// Drops the arity suffix, so "Dictionary`2" becomes "Dictionary". Non-generic names
			// come back whole, so int[] gives "Int32[]".
			if (t.IsGenericType)
				return t.Name.Substring(0, t.Name.IndexOf('`'));
			else
				return t.Name;
		}
		private static Type GetActualType(Type t)
		{
			// Does one pass each: array to element, Nullable to underlying, generic to its last
			// argument. int?[] ends as Int32, but List<int?> ends as Nullable<Int32> because the
			// generic step comes last.
			Type lRetType = t;
			if (t.IsArray)
				lRetType = t.GetElementType();

			if (lRetType == null)
				throw new ApplicationException("Unexpected null type");

			if (Nullable.GetUnderlyingType(lRetType) != null)
				lRetType = Nullable.GetUnderlyingType(lRetType);

			if (lRetType.IsGenericType)
			{
				Type[] lArgs = lRetType.GetGenericArguments();
				lRetType = lArgs[lArgs.Length - 1];
			}

			return lRetType;
		}
	}
}
