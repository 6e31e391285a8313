using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Query;
using GALVELIA.RulesEngine;
using GALVELIA.Serializer;

namespace GALVELIA.Simple
{
	/// <summary>
	/// Wrap a class with an interface that makes it play well
	/// with an object under GALVELIA/IPL control.
	/// </summary>
	/// <typeparam name="TAType">Type which is being managed by this wrapper</typeparam>
	public class StrongWrapper<TAType> : StrongWrapperBase, IWeakWrapper, IDisposable
	{
		#region private fields

		private CIP4ConnectionAttribute _constructorConnectionAttribute;
		private GALVELIA.Item.CIP4ItemAttribute _itemAttribute;
		private string _serializerLocation;
		private bool _checkItemVersionDuringSave;
		private PropertyInfo _versionProperty;
		private bool _alreadyLookedForAVersionProperty;
		private ISerializerType _xmlSerializer;
		private ISerializerType _jsonSerializer;
		private IDataProvider _provider;

		#endregion

		#region public properties

		/// <summary>
		/// Bail out of query if no index
		/// </summary>
		public bool QueryShouldFailOnLinerSearch { get; set; }

		public CIP4QueryType<TAType> Items => new CIP4QueryType<TAType>();

		public override CIP4ConnectionAttribute ClassConnectionAttribute
		{
			get
			{
				object[] atts = typeof(TAType).GetCustomAttributes(typeof(CIP4ConnectionAttribute), true);
				if (atts.Length > 0)
				{
					return (CIP4ConnectionAttribute)atts[0];
				}
				else 
					return null;
			}
		}

		/// <summary>
		/// Return a CollectionType that corresponds to this wrapper.
		/// </summary>
		public CollectionType GetWrapperCollection()
		{
			return new CollectionType(this)
			{
				Name = GetWrapperCollectionName(),
				CollectionCompoundType = GetWrapperActualType(),
				ExternalID = new ExternalIDType(GetWrapperCollectionName())
			};
		}
		
		/// <summary>
		/// Computes the wrapper collection name
		/// IF the TAType is s CIP4SliceType with named type parameters - then the collection name is taken from
		/// the second name type parameter, which is expected to be the type of object stored in the slice
		/// (Cannot use CIP4SliceType<A,B> because that implicitly references A and B before the constructor is called 
		/// and cannot know whether attributes will be applied until after they are constructed.
		/// </summary>
		public string GetWrapperCollectionName()
		{
			// first case - this is a CIP4Slice type - so - get the second parameter name from it
			if (typeof(TAType).IsGenericType && (typeof(TAType).GetGenericTypeDefinition() == typeof(CIP4SliceType<,>)))
			{
				Type storageType = typeof(TAType).GetGenericArguments()[1];
				CIP4ItemAttribute storageItemAttribute = CIP4ItemAttribute.GetAttribute(storageType);
				if (storageItemAttribute != null)
				{
					return String.IsNullOrEmpty(storageItemAttribute.Collection) ? storageType.Name + "_Collection" : storageItemAttribute.Collection;
				}
				else
                {
                    Globals.LoggerWrapper(MajorEnum.Warning, MinorEnum.Others,
                        "The type {0} does not specify a collection so it's not clear where its instances should go. Allocating the arbitrary name {1}",
                        new object[] { storageType.Name, storageType.Name + "_Collection" }, Logger);
                    return storageType.Name + "_Collection";
                }
			}
			// second case - a simple wrapper
			if (ItemAttribute != null)
			{
				return ItemAttribute.Collection;
			}
			else
            {
                Globals.LoggerWrapper(MajorEnum.Warning, MinorEnum.Others,
                    "The type {0} does not specify a collection so it's not clear where its instances should go. Allocating the arbitrary name {1}",
                    new object[] { typeof(TAType).Name, typeof(TAType).Name + "_Collection" }, Logger);
                return typeof(TAType).Name + "_Collection";
			}
		}

		/// <summary>
		/// Get the actual type of object stored in the wrapper
		/// </summary>
		private Type GetWrapperActualType()
		{
			// first case - this is a CIP4Slice type - so - get the second parameter name from it
			if (typeof(TAType).IsGenericType && (typeof(TAType).GetGenericTypeDefinition() == typeof(CIP4SliceType<,>)))
			{
				return typeof(TAType).GetGenericArguments()[1];
			}
			return typeof(TAType);
		}

		public override CIP4ItemAttribute ItemAttribute
		{

			get
			{
				// When no attribute was set through the setter, the attribute is read from the
				// type on every access, and its empty ActualName and Collection are filled with
				// defaults. For example, a type Order with neither value gets ActualName "Order"
				// and Collection "Order_Collection".
				if (_itemAttribute == null)
				{
					CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute(typeof (TAType));
					// A type with no CIP4ItemAttribute cannot be handled without one passed to a
					// constructor.
					if (itemAttribute == null)
						throw new ArgumentException(
							String.Format(
								"Neither the wrapper nor the type have an asociated CIP4ItemAttribute - so don't know how to handle the type {0}",
								typeof (TAType).Name));
					if (String.IsNullOrEmpty(itemAttribute.ActualName))
						itemAttribute.ActualName = typeof (TAType).Name;
					if (String.IsNullOrEmpty(itemAttribute.Collection))
						itemAttribute.Collection = itemAttribute.ActualName + "_Collection";
					return itemAttribute;
				}
				return _itemAttribute;
			}
			// Requires a non-null value. ActualName defaults to the type name so later collection
			// naming has something to use.
			protected set
			{
				_itemAttribute = value;
				if (String.IsNullOrEmpty(_itemAttribute.ActualName))
					_itemAttribute.ActualName = typeof (TAType).Name;
			}
		}

		/// <summary>
		/// Delegate used to determine value of connection string.
		/// May return null - in which case wrapper will use the connection
		/// attributes defined for the type being wrapped
		/// NB: In addition, it is NOT recommended that you use this delegate
		/// as it constitutes magic-strings - and if the string needs to be changed
		/// it will mean multiple points of maintenance - instead - mark types with a 
		/// CIP4ConnectionAttribute giving the connection as a const -and if you need to 
		/// switch data sources, use a CIP4MultipleConnectionAttribute listing
		/// each appropriate connection (see CIP4ConnectionAttribute)
		/// </summary>
		public GetConnectionValuesDelegate GetValues { get; set; }

		/// <summary>
		/// Delegate to call when a messag has to be logged
		/// </summary>
		public override LoggerDelegate Logger { get; set; }

		public string SerializerLocation
		{
			get
			{
				// An empty or null location falls back to the folder of the assembly that defines
				// TAType.
				if (String.IsNullOrEmpty(_serializerLocation))
					_serializerLocation = Path.GetDirectoryName(typeof (TAType).Assembly.Location);
				return _serializerLocation;
			}
			// Dropping both cached serializers forces GetSerializer to rebuild them with the new
			// location on next use.
			set
			{
				// If we have previously created serializers, kill those now
				// as the location has changed
				_jsonSerializer = null;
				_xmlSerializer = null;
				_serializerLocation = value;
			}
		}

		public bool CheckItemVersionDuringSave
		{
			get { return _checkItemVersionDuringSave; }
			// Turning the check on takes effect only when some public property of TAType carries a
			// CIP4ItemVersionAttribute. Otherwise the value quietly stays false. Turning it off
			// always succeeds.
			set
			{
				if (_checkItemVersionDuringSave == value)
					return;
				if (!value)
					_checkItemVersionDuringSave = false;
				else
				{
					if (typeof(TAType).GetProperties().Any(prop => CIP4ItemVersionAttribute.GetAttribute(prop) != null))
					{
						_checkItemVersionDuringSave = true;
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Collection control object
		/// </summary>
		public readonly WrapperStatsType WrapperStats = new WrapperStatsType();

		#region Constructors
		/// <summary>
		/// Construct a StorageWrapper for the class and pass in delegate which
		/// return connection string(s)
		/// </summary>
		/// <param name="logger">Logging method</param>
		public StrongWrapper(LoggerDelegate logger)
		{
			Initialize(null, null, logger);
		}

		/// <summary>
		/// Construct a StorageWrapper for the class and pass in delegate which
		/// return connection string(s)
		/// </summary>
		/// <param name="getValues">If ConnectionString is null - the method will call this delegate to find the connection string</param>
		/// <param name="logger">Logging method</param>
		public StrongWrapper(GetConnectionValuesDelegate getValues, LoggerDelegate logger)
		{
			GetValues = getValues;
			Initialize(null, null, logger);
		}

		/// <summary>
		/// Construct a StorageWrapper for the class and pass in CIP4ItemAttribute 
		/// </summary>
		/// <param name="itemAttribute">Attribute of the class being wrapper</param>
		/// <param name="getValues">If ConnectionString is null - the method will call this delegate to find the connection string</param>
		/// <param name="logger">Delegate to be called to log messages</param>
		public StrongWrapper(GALVELIA.Item.CIP4ItemAttribute itemAttribute, GetConnectionValuesDelegate getValues, LoggerDelegate logger)
		{
			GetValues = getValues;
			Initialize(itemAttribute, null, logger);
		}

		/// <summary>
		/// Construct a StorageWrapper for the class and pass in CIP4ItemAttribute 
		/// </summary>
		/// <param name="itemAttribute">Attribute of the class being wrapper</param>
		/// <param name="logger">Delegate to be called to log messages</param>
		public StrongWrapper(GALVELIA.Item.CIP4ItemAttribute itemAttribute, LoggerDelegate logger)
		{
			Initialize(itemAttribute, null, logger);
		}

		/// <summary>
		/// Construct a StorageWrapper for the class - with a specific connection
		/// </summary>
		/// <param name="connection">If ConnectionString is null - the method will call this delegate to find the connection string</param>
		/// <param name="logger">Logging method</param>
		public StrongWrapper(CIP4ConnectionAttribute connection, LoggerDelegate logger)
		{
			Initialize(null, connection, logger);
		}

		/// <summary>
		/// Construct a StorageWrapper for the class and pass in CIP4ItemAttribute 
		/// </summary>
		/// <param name="itemAttribute">Attribute of the class being wrapper</param>
		/// <param name="connection">The connection to use (may be null in which case wrapper will use other attributes</param>
		/// <param name="logger">Delegate to be called to log messages</param>
		public StrongWrapper(GALVELIA.Item.CIP4ItemAttribute itemAttribute, CIP4ConnectionAttribute connection, LoggerDelegate logger)
		{
			Initialize(itemAttribute, connection, logger);
		}

		#endregion

		public override Type GetWrapperType()
		{
			return typeof(TAType);
		}
		/// <summary>
		/// Get the json or xml serializer that this class uses
		/// </summary>
		public override ISerializerType GetSerializer(SerializerKindEnum serializerKind)
		{
			if (serializerKind == SerializerKindEnum.JSon)
			{
				// If we have not yet created the Serializer - do so now - injecting in
				// the connection string and creation data
				if (_jsonSerializer == null)
				{
					_jsonSerializer = new WrapperSerializerType(SerializerKindEnum.JSon, typeof(TAType), SerializerLocation, ItemAttribute, Logger);
				}
				// Set the check version flag - we can only do this here because
				// factors like the _checkVersion and Serializer location change the 
				// serializer behavior
				((WrapperSerializerType)_jsonSerializer).CheckVersion = CheckItemVersionDuringSave;
				((WrapperSerializerType)_jsonSerializer).SetLogger(Logger);
				return _jsonSerializer;
			}
			else
			{
				if (_xmlSerializer == null)
				{
					// If we have not yet created the Serializer - do so now - injecting in
					// the connection string and creation data
					_xmlSerializer = new WrapperSerializerType(SerializerKindEnum.Xml, typeof(TAType), SerializerLocation, ItemAttribute, Logger);
				}
				//Set the check version flag - we can only do this here because
				// factors like the _checkVersion and Serializer location change the 
				// serializer behavior
				((WrapperSerializerType)_xmlSerializer).CheckVersion = CheckItemVersionDuringSave;
				((WrapperSerializerType)_xmlSerializer).SetLogger(Logger);
				return _xmlSerializer;
			}
		}

		public void ResetProvider()
		{
			_provider = null;
		}

		/// <summary>
		/// The new connection is used only once the provider is rebuilt, which is why the cached
		/// provider is dropped here.
		/// </summary>
		public void ResetProvider(CIP4ConnectionAttribute connection)
		{
			_constructorConnectionAttribute = connection;
			_provider = null;
		}

		public IEnumerable<TAType> GetItems(IBooleanValue searchExpression)
		{
			return GetItems(searchExpression, Logger);
		}

		/// <summary>
		/// Return the items which match the criterion, optionally pass in a local logger delegate - the wrapper will
		/// use this delegate to log the messages it creates during the search operations - and the associated Deserialize actions
		/// </summary>
		/// <param name="searchExpression">Expression to be used for the search - may be null which implies a search on the collection ID</param>
		/// <param name="localLogger">Logger to be used during the GetItems operation.  If not set, will use the logger specified in the constructor</param>
		public IEnumerable<TAType> GetItems(IBooleanValue searchExpression, LoggerDelegate localLogger)
		{
			return GetItems(searchExpression, localLogger, null);
		}

		/// <summary>
		/// Reads results page by page. With no cursor supplied, it keeps asking for the next page
		/// until a page comes back with fewer records than PageSize. For example, with PageSize
		/// 1000, a page of 1000 leads to another request and a page of 400 ends the loop. With a
		/// caller-supplied cursor, only that one page is read.
		/// </summary>
		public IEnumerable<TAType> GetItems(IBooleanValue searchExpression, LoggerDelegate localLogger, CursorType cursor)
		{
			// The local logger stays in force for the whole enumeration, because the using block
			// lives inside the iterator. The previous logger comes back only when enumeration ends
			// or the enumerator is disposed.
			using (new LoggerSwapperType(localLogger, this))
			{
				CursorType subSet = cursor ?? new CursorType(GetSerializer, this)
				{
					PageNumber = 1,
					PageSize = PageSize,
					Logger = localLogger,
					FailOnLinearSearch = QueryShouldFailOnLinerSearch
				};
				while (true)
				{
					// The provider is cached after the first call, so each page normally reuses
					// the same instance.
					IDataProvider dataProvider = GetProvider(localLogger);
					// The page's records are counted here; providers do not report them.
					subSet.RecordCount = 0;
					foreach (object item in dataProvider.GetItems(GetWrapperCollection(), searchExpression, subSet))
					{
						subSet.RecordCount++;
						// Null results are skipped and are not counted in the get statistics.
						if (item == null)
							continue;
						WrapperStats.TotalGetCountIncrement();
						yield return (TAType) item;
					}
					// A caller-owned cursor controls its own paging, so the loop never advances
					// it.
					if (cursor != null)
						break;
					if (subSet.RecordCount < subSet.PageSize)
						break;
					// Page numbers start at 1 and rise by one per full page.
					subSet.PageNumber++;
				}
			}
		}

		public TAType GetViaExternalID(ExternalIDType externalID)
		{
			return GetViaExternalID(externalID, Logger);
		}

		public TAType GetViaExternalID(ExternalIDType externalID, LoggerDelegate localLogger)
		{
			// A null or empty ID returns default(TAType) without querying storage.
			if (externalID == null || string.IsNullOrEmpty(externalID.ToString()))
				return default(TAType);
			// Matches on the ExternalID property equal to the ID text. Only the first match is
			// returned.
			var be = new BooleanExpressionType(BooleanOperatorsEnum.EQL, new List<CIValueType> { new StringAtomType(externalID.ToString()), new StringAtomType(AtomSourceEnum.namedValue, "ExternalID") });
			return GetItems(be, localLogger).FirstOrDefault();
		}

		/// <summary>
		/// Remove objects from the wrapper that are in the collection but
		/// do not have external IDs listed in the external id collection
		/// If you pass a null collection or one with no entries no action
		/// will be taken
		/// </summary>
		public void PurgeItems(IEnumerable<ExternalIDType> externalIDs)
		{
			PurgeItems(externalIDs, Logger);
		}

		/// <summary>
		/// Query TAType objects and remove those that are not on the list provided.
		/// </summary>
		/// <param name="externalIDs">List specifying objects to keep</param>
		/// <param name="localLogger">Delegate to log messages to</param>
		public void PurgeItems(IEnumerable<ExternalIDType> externalIDs, LoggerDelegate localLogger)
		{
			if (externalIDs == null)
				return;
			using (new LoggerSwapperType(localLogger, this))
			{
				IDataProvider storage = GetProvider(localLogger);
				WrapperStats.TotalPurgeTimeStart();
				storage.PurgeItems(externalIDs, GetWrapperCollection(), GetSerializer);
				// The purge count is the number of IDs kept, not the number removed.
				WrapperStats.TotalPurgeCountIncrement(externalIDs.Count());
				WrapperStats.TotalPurgeTimeStop();
				storage.Terminate(localLogger);
			}
		}

		/// <summary>
		/// Query TAType objects matching the expression supplied and remove those
		/// that are not on the list provided.
		/// </summary>
		/// <param name="searchExpression">BooleanExpressionType for TAType - items matching this expression only will be seen and possibly deleted</param>
		/// <param name="localLogger">Delegate to log messages to</param>
		public void PurgeItems(IBooleanValue searchExpression, LoggerDelegate localLogger)
		{
			using (new LoggerSwapperType(localLogger, this))
			{
				var subSet = new CursorType(GetSerializer, this)
				{
					PageNumber = 1,
					PageSize = PageSize,
					Logger = localLogger,
					FailOnLinearSearch = QueryShouldFailOnLinerSearch,
					Marker = String.Empty
				};
				IDataProvider storage = GetProvider(localLogger);
				WrapperStats.TotalPurgeTimeStart();
				storage.PurgeItems(searchExpression, GetWrapperCollection(), subSet);
				WrapperStats.TotalPurgeCountIncrement((int)subSet.RecordCount);
				WrapperStats.TotalPurgeTimeStop();
				storage.Terminate(localLogger);
			}
		}

		public void DeleteCollection()
		{
			DeleteCollection(Logger);
		}

		public void DeleteCollection(LoggerDelegate localLogger)
		{
			using (new LoggerSwapperType(localLogger, this))
			{
				IDataProvider storage = GetProvider(localLogger);
				storage.DeleteCollection(GetWrapperCollection(), localLogger);
				storage.Terminate(localLogger);
			}
		}

		public void SaveItems(IEnumerable<TAType> items)
		{
			SaveItems(items, Logger);
		}


		public void SaveItems(IEnumerable<TAType> items, LoggerDelegate localLogger)
		{
			using (new LoggerSwapperType(localLogger, this))
			{
				IDataProvider storage = GetProvider(localLogger);
				WrapperStats.TotalSaveTimeStart();
				// Items pass through ObjectEnumerable, so nulls are skipped and each non-null item
				// adds to the save count as the provider reads it.
				storage.SaveItems(new ObjectEnumerable(items, WrapperStats), GetWrapperCollection(), GetSerializer);
				WrapperStats.TotalSaveTimeStop();
				storage.Terminate(localLogger);
			}
		}

		public string GetXmlForObject(TAType forObject)
		{
			return (string)GetSerializer(SerializerKindEnum.Xml).GetDataForObject(forObject);
		}


		public TAType GetObjectForXml(XElement element)
		{
			return (TAType)GetSerializer(SerializerKindEnum.Xml).GetObjectForData(element);
		}

		public object GetJsonForObject(TAType forObject)
		{
			return GetSerializer(SerializerKindEnum.JSon).GetDataForObject(forObject);
		}

		public TAType GetObjectForJson(string jsonText)
		{
			return (TAType)GetSerializer(SerializerKindEnum.JSon).GetObjectForData(jsonText);
		}

		/// <summary>
		/// Rebuilds earlier versions by walking the stored versions from newest to oldest. Each one
		/// is derived from the instance rebuilt just before it, starting from the current item. For
		/// example, with version keys 100 and 200, version 200 is built from forItem and version
		/// 100 from that result. The result is keyed by version, so it is always sorted oldest
		/// first, with the current item added last under the current tick count.
		/// </summary>
		public SortedDictionary<long, TAType> GetItemVersions(TAType forItem, SerializerKindEnum serializerKind)
		{
			var retVal = new SortedDictionary<long, TAType>();
			PropertyInfo versionProperty = GetVersionProperty();
			// Assumes TAType has a property whose type name matches CIP4ItemVersionsType and that
			// its value is not null. Otherwise the lookup or the Reverse call throws.
			var versions = (CIP4ItemVersionsType)versionProperty.GetValue(forItem, new object[] { });
			TAType instance = forItem;
			foreach (var versionPair in versions.Versions.Reverse())
			{
				// The instance passed in must be the next newer version, because each step undoes
				// one set of changes. Changing the loop order would rebuild the wrong state.
				instance = (TAType)GetSerializer(serializerKind).GetItemVersion(versionPair.Key, instance, versionPair.Value.Values);
				retVal.Add(versionPair.Key, instance);
			}
			// The one millisecond pause pushes the tick count used as the current item's key past
			// the moment the loop finished. Each tick is 100 ns, so 1 ms is about 10,000 ticks.
			Thread.Sleep(1);
			// Add the "current" version as the NEXT ticks - as sorting puts the 
			// newest version at the END of the collection - so in MOST cases - the
			// current version will be at the end.
			long ticks = DateTime.UtcNow.Ticks;
			// A key collision with a stored version is treated as an error rather than overwriting
			// that version.
			if (!retVal.ContainsKey(ticks))
				retVal.Add(ticks, forItem);
			else
			{
				// Not sure this CAN happen - but fail anyway
				throw new ApplicationException();
			}
			return retVal;
		}

		public IEnumerable<ExternalIDType> ExternalIdsForItems(IEnumerable<TAType> items)
		{
			foreach (TAType item in items)
			{
				yield return GetSerializer(SerializerKindEnum.Xml).GetExternalID(item);
			}
		}

		#region IWeakWrapper Implementation

		/// <summary>
		/// Return an external id collection
		/// </summary>
		/// <param name="items"></param>
		public override IEnumerable<ExternalIDType> ExternalIdsForItems(IEnumerable<object> items)
		{
			foreach (object item in items)
			{
				yield return GetSerializer(SerializerKindEnum.Xml).GetExternalID(item);
			}
		}

		/// <summary>
		/// Get item returns an enumerator of Object
		/// It will not keep the logger, serializer or storage location - these are passed in instead (makes it stateless)
		/// </summary>
		/// <param name="selectionExpression">The selection expression to find objects with</param>
		/// <param name="logger">Logger to use to log messages</param>
		public IEnumerable<object> GetBaseItems(IBooleanValue selectionExpression, LoggerDelegate logger)
		{
			var cursor = new CursorType(GetSerializer, this)
			{
				PageNumber = 1,
				PageSize = 1000,
				Logger = logger
			};
			cursor.FailOnLinearSearch = QueryShouldFailOnLinerSearch;
			while (true)
			{
				cursor.RecordCount = 0;
				foreach (object item in GetProvider(logger).GetItems(GetWrapperCollection(), selectionExpression, cursor))
				{
					cursor.RecordCount++;
					yield return item;
				}
				if (cursor.RecordCount < cursor.PageSize)
					break;
				cursor.PageNumber++;
			}
		}

		/// <summary>
		/// purge the items leaving the objects identified by the provided external ids
		/// </summary>
		public void PurgeBaseItems(IEnumerable<ExternalIDType> externalIDs, LoggerDelegate logger)
		{
			IDataProvider storage = GetProvider(logger);
			storage.PurgeItems(externalIDs, GetWrapperCollection(), GetSerializer);
			storage.Terminate(logger);
		}

		/// <summary>
		/// Update the repository to contain the same collection of objects as the enumeration
		/// </summary>
		/// <param name="items">Objects</param>
		/// <param name="logger">The logger delegate to be used for log messages, NB: may not be null</param>
		public void SaveBaseItems(IEnumerable<object> items, LoggerDelegate logger)
		{
			IDataProvider storage = GetProvider(logger);
			storage.SaveItems(items, GetWrapperCollection(), GetSerializer);
			storage.Terminate(logger);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The search runs at most once, and the flag makes a null result stick too. The match is
		/// by the type's simple name, so a type from another namespace with the same name also
		/// matches.
		/// </summary>
		private PropertyInfo GetVersionProperty()
		{
			if (!_alreadyLookedForAVersionProperty && _versionProperty == null)
				_versionProperty = typeof(TAType).GetProperties().FirstOrDefault(p => p.PropertyType.Name == typeof(CIP4ItemVersionsType).Name);
			_alreadyLookedForAVersionProperty = true;
			return _versionProperty;
		}

		#region Initialization

		/// <summary>
		/// A logger is required. PageSize starts at 1000. A null attribute or a null connection
		/// leaves the existing values in place.
		/// </summary>
		private void Initialize(GALVELIA.Item.CIP4ItemAttribute itemAttribute, CIP4ConnectionAttribute connection, LoggerDelegate logger)
		{
			if (logger == null)
				throw new ArgumentException("You must provide a logger");
			Logger = logger;
			PageSize = 1000;
			Type forType = typeof(TAType);
			if (itemAttribute != null)
				ItemAttribute = itemAttribute;
			if (connection != null)
				_constructorConnectionAttribute = connection;
			// Reading ItemAttribute here throws when neither the argument nor the type supplies an
			// attribute, so construction fails early.
			if (ItemAttribute != null && String.IsNullOrEmpty(ItemAttribute.ActualName))
				ItemAttribute.ActualName = forType.Name;
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Replaces the cached serializer for a kind. A later change to SerializerLocation discards
		/// it again.
		/// </summary>
		internal void SetSerializer(ISerializerType serilizer, SerializerKindEnum serializerKind)
		{
			if (serializerKind == SerializerKindEnum.JSon)
			{
				_jsonSerializer = serilizer;
			}
			else
			{
				_xmlSerializer = serilizer;
			}
		}


		/// <summary>
		/// Missing configuration is only logged. GetActualConnection then picks from the delegate,
		/// the constructor connection and the class attribute, so the result may still be null.
		/// </summary>
		public CIP4ConnectionAttribute GetConnection()
		{
			if (GetValues == null && ClassConnectionAttribute == null && _constructorConnectionAttribute == null)
			{
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.InsufficientConfigurationInformation,
                    "There is not enough information to build a connection for {0} - either the type must have a CIP4ConnectionAttribute or you must provide CIP4ConnectionAttribute to the wrapper constructor, or you must provide a GetValues delegate",
                    new object[] { typeof(TAType).Name }, Logger);
			}
			CIP4ConnectionAttribute retVal = CIP4ConnectionAttribute.GetActualConnection(GetValues, _constructorConnectionAttribute, ClassConnectionAttribute);
			// A slice connection paired with a type that is not a slice is logged as an error but
			// still returned.
			if (retVal is CIP4SliceConnectionAttribute && (!typeof(TAType).IsGenericType || typeof(TAType).GetGenericTypeDefinition() != typeof(CIP4SliceType<,>)))
			{
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.InconsistentConfigurationInformation,
                    "The connection is expecting a CIP4Slice type - {0} is not a CIP4Slice type - your declaration should probably look something like CIP4SliceType<{0}>",
                    new object[] { typeof(TAType).Name }, Logger);
			}
			// we may not want to fail here - as helpers just set up their own connection
			if (!(retVal is CIP4SliceConnectionAttribute) && typeof(TAType).IsGenericType && typeof(TAType).GetGenericTypeDefinition() == typeof(CIP4SliceType<,>))
			{
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.InconsistentConfigurationInformation,
                    "The connection is not expecting a CIP4Slice type - {0} a CIP4Slice type - if you intend to manipuate a part of a larger object in another collection you should use a CIP4SliceConnectionAttribute",
                    new object[] { typeof(TAType).Name }, Logger);
			}
			return retVal;
		}
		#endregion
		/// <summary>
		/// Builds the provider once and reuses it until ResetProvider clears it. When a cache is
		/// configured, it is built first and marked as a cache so its version checks differ. It
		/// gets no secondary provider, and it is passed to the main provider as its front tier.
		/// </summary>
		private IDataProvider GetProvider(LoggerDelegate logger)
		{
			if (_provider == null)
			{
				IDataProvider cache = null;
				// If there is a cache specified, create it now.
				// If you make cached calls - you form here the cache end looks
				// like wht you would expect from the DataProvider - the cache needs to
				// update the actual provider - this is not done here - this simply wires
				// the two tiers together.
				if (GetConnection().Cache != null)
				{
					// NOTE - we pass in NULL here because the
					// cache itself has no secondary lookup
					// also - we tell the cache that it IS a cache - version 
					// checks are different for caches
					cache = DataProvider.GetProvider(GetConnection().Cache, null, Logger);
					((DataProvider)cache).IsACache = true;
				}
				_provider = DataProvider.GetProvider(GetConnection(), cache, logger);
				// If we constructed a provider with a WrapperBase property
				// set the property in the provider to be this wrapper
				// This means the wrapper has to hand out itself to the provider - which it really doesn't want to do
				// therefore we have made this optional via reflection - the property will be set only if
				// the provider has a matching property - which can be nothing and the system will not fail
				if (_provider.GetType().GetProperty("WrapperBase") != null)
					_provider.GetType().GetProperty("WrapperBase").SetValue(_provider, this, new object[] { });
			}
			return _provider;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only logs the exit. GetWrapperCollection runs here, so disposal needs the same attribute
		/// and logger that construction needed.
		/// </summary>
		public void Dispose(bool calledFromDispose)
		{
			Logger(MajorEnum.Others, MinorEnum.None, "Exiting wrapper for {0}", GetWrapperCollection().Name);
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion
		#region Utility Classes

		/// <summary>
		/// An internal class used to supply lists of items to an enumerable function.
		/// It is necessary to supply an object because that object may be accessed
		/// outside of the scope of the object which provides the list.  It may even
		/// be accessed in another thread.
		/// </summary>
		private class ObjectEnumerable : IEnumerable<Object>
		{
			readonly IEnumerable<TAType> _objects;
			readonly WrapperStatsType _wrapperStats;

			internal ObjectEnumerable(IEnumerable<TAType> items, WrapperStatsType wrapperStats)
			{
				_objects = items;
				_wrapperStats = wrapperStats;
			}

			public IEnumerator<Object> GetEnumerator()
			{
				return new ObjectEnumerator(_objects, _wrapperStats);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return new ObjectEnumerator(_objects, _wrapperStats);
			}
		}

		/// <summary>
		/// Helper class that handles converting IEnumerable of TAtype to Object
		/// </summary>
		private class ObjectEnumerator : IEnumerator<Object>
		{
			readonly IEnumerator<TAType> _objects;
			readonly WrapperStatsType _wrapperStats;

			internal ObjectEnumerator(IEnumerable<TAType> items, WrapperStatsType wrapperStats)
			{
				_wrapperStats = wrapperStats;
				_objects = items.GetEnumerator();
			}

			public object Current
			{
				get { return _objects.Current; }
			}

			/// <summary>
			/// Skips null items so the provider never sees them. Only non-null items add to the
			/// save count, and the count goes up as the provider pulls each item.
			/// </summary>
			public bool MoveNext()
			{
				while (_objects.MoveNext())
				{
					if (_objects.Current != null)
					{
						_wrapperStats.TotalSaveCountIncrement();
						return true;
					}
				}
				return false;
			}

			public void Reset()
			{
				// Reset is passed straight to the source enumerator. For iterator-based sources
				// that call can throw.
				_objects.Reset();
			}

			public void Dispose()
			{
				_objects.Dispose();
			}
		}

		/// <summary>
		/// Control for setting the Error Logger.
		/// When this object goes out of scope it resets the logger to what it was when
		/// created.
		/// </summary>
		private class LoggerSwapperType : IDisposable
		{
			readonly LoggerDelegate _savedLogger;
			readonly StrongWrapper<TAType> _wrapper;

			/// <summary>
			/// Saves the wrapper's current logger and installs the given one only when it is not
			/// null. Dispose always restores the saved logger, so nested swaps unwind in reverse
			/// order.
			/// </summary>
			public LoggerSwapperType(LoggerDelegate logger, StrongWrapper<TAType> wrapper)
			{
                _savedLogger = wrapper.Logger;
				if (null != logger) wrapper.Logger = logger;
				_wrapper = wrapper;
			}

			public void Dispose()
			{
				_wrapper.Logger = _savedLogger;
			}
		}
		#endregion
	}
}
