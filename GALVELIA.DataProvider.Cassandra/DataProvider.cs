/*
 * Stores and reads serialized objects in a Cassandra column family through the Aquiles client.
 * Each object is one row keyed by its external ID, with its XML held in a single column named
 * "Data". The constructor resolves the keyspace and column family from a Cassandra connection
 * attribute and calls MakeColumnFamily, which calls MakeKeySpace first, so both exist before any
 * read or write. GetItems, SaveItems, PurgeItems and DeleteCollection open a fresh connection for
 * each command and repeat their work on an optional caching provider. Reads either fetch one row
 * by the external ID found in the selection expression, or page through the column family using
 * cursor.Marker to remember where the last block ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Aquiles;
using Aquiles.Command;
using Aquiles.Command.System;
using Aquiles.Model;
using Aquiles.Exceptions;

using GALVELIA.Common;
using GALVELIA.Simple;

namespace GALVELIA.DataProvider.Cassandra
{
    /// <summary>
    /// Implements IDataProvider on top of the Simple base provider and adds Cassandra storage.
    /// Callers that pass another connection type get a provider with no keyspace, column family or
    /// cache set.
    /// </summary>
    public class DataProvider : GALVELIA.Simple.DataProvider, IDataProvider
    {
        /// <summary>
        /// Cluster name passed to every AquilesHelper.RetrieveConnection call. Schema commands in
        /// MakeKeySpace and MakeColumnFamily connect with the cluster alone, while data commands
        /// also name _keySpace.
        /// </summary>
        private const string ClusterName = "CIP4Cluster";
        /// <summary>
        /// Assigned only in the constructor, and only for a CIP4CassandraConnectionAttribute;
        /// otherwise it stays null.
        /// </summary>
        private readonly string _keySpace;
        private readonly string _columnFamily;

        /// <summary>
        /// Provides the UTF8 encoding instance.
        /// </summary>
        public Encoding Utf8Encoding = Encoding.UTF8;

        /// <summary>
        /// Holds the ToString form of the connection attribute; it is set only when the connection
        /// type check passes.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Optional second provider that mirrors reads, saves, purges and deletes. It may be null,
        /// and every use checks for that first.
        /// </summary>
        private IDataProvider Cache { get; set; }

        #region Constuctors

        /// <summary>
        /// Constructor (abstract from base)
        /// </summary>
        /// <param name="DataProviderConnection"></param>
        /// <param name="cachingProvider"></param>
        /// <param name="logger"></param>
        public DataProvider(CIP4ConnectionAttribute DataProviderConnection, IDataProvider cachingProvider,
            LoggerDelegate logger)
            : base(DataProviderConnection)
        {
            // Only a Cassandra connection attribute carries the Keyspace and ColumnFamily values
            // read below.
            if (!(DataProviderConnection is CIP4CassandraConnectionAttribute))
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.Connect, "{0} is not an acceptable connection type",
                              new object[] {DataProviderConnection.ToString()}, logger);
                // Returns after logging, so the keyspace, column family, connection string and
                // Cache are all left unassigned.
                return;
            }
            // Failed schema setup is logged inside MakeColumnFamily and MakeKeySpace rather than
            // thrown, so construction still completes when the cluster cannot be reached.
            LoggerWrapper(MajorEnum.DataProvider, MinorEnum.Initialize, "Initalizing Provider: {0}", new object[] { DataProviderConnection }, logger);

            var connection = (CIP4CassandraConnectionAttribute) DataProviderConnection;
            this._keySpace = connection.Keyspace;
            this._columnFamily = connection.ColumnFamily;

            this.ConnectionString = DataProviderConnection.ToString();

            // verify the keyspace and create it if necessary
            MakeColumnFamily(logger);

            // Cache is assigned after the schema check, so creating the keyspace or column family
            // never involves the cache.
            this.Cache = cachingProvider;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Drops the whole column family and recreates it empty. The collection argument is used
        /// only for the lock name, the cache call and logging, so every collection sharing this
        /// column family is emptied.
        /// </summary>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            // The lock is keyed by collection name and released when the using block ends, which
            // covers the cache delete, the drop and the recreate.
            using (var lck = new CollectionLockType(collection.Name))
            {
                // When LoggerWrapper returns false, the method stops before touching the cache or
                // Cassandra.
                if (
                    !LoggerWrapper(MajorEnum.DataProvider, MinorEnum.Open, "Started {0}",
                                   new object[] {MinorEnum.DeleteCollection}, logger))
                    return;
                /*
                 * Set up to use ONE or ALL consistency. We only need to get this column as many times as
                 * ReplicationFactor says we have. One node should be fine. Using ONE gives us better 
                 * performance while maintaining a high chance of finding the data
                 */
                var deleteCommand = new DropColumnFamilyCommand {ColumnFamily = _columnFamily};
                deleteCommand.ConsistencyLevel = AquilesConsistencyLevel.ONE;
                try
                {
                    // The cache is cleared before the drop runs, so it is already empty even if
                    // the Cassandra command then throws.
                    if (Cache != null)
                        Cache.DeleteCollection(collection, logger);

                    using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                    {
                        connection.Execute(deleteCommand);
                        // Recreates the column family with the same definition straight away, so
                        // later SaveItems and GetItems calls find it present.
                        MakeColumnFamily(logger);
                    }
                    LoggerWrapper(MajorEnum.Trace, MinorEnum.DeleteCollection, "Collection deleted {0}",
                                  new object[] {collection}, logger);
                }
                catch (AquilesCommandParameterException e)
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.DataModify, "Error deleting collection: {0}",
                                  new object[] {e}, logger);
                }
            }
        }

        /// <summary>
        /// Retrieve Items from an collection with a selection
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="selectionExpression">Expression</param>
        /// <param name="cursor"></param>
        public override IEnumerable<Object> GetItems(CollectionType collection,
            IBooleanValue selectionExpression, CursorType cursor)
        {
            // The single result list returned on every path; the finally block reports its Count.
            IList<Object> localColl = new List<Object>();

            if (
                !LoggerWrapper(MajorEnum.DataProvider, MinorEnum.Open, "Started {0}",
                               new object[] {MinorEnum.GetCollection}, cursor.Logger))
                return localColl;

            try
            {
                var serializer = cursor.GetSerializer(SerializerKindEnum.XMLSerializer);

                // A non-empty external ID selects the direct key lookup below; otherwise the
                // method falls through to the paged scan.
                var externalIDValue = GetExternalIdValueFromSelectionExpression(selectionExpression, serializer);

                // get from cache
                if (!String.IsNullOrEmpty(externalIDValue))
                {
                    if (Cache != null)
                    {
                        // On a cache hit, the first item the cache yields is added and returned at
                        // once, and Cassandra is not queried.
                        foreach (var item in Cache.GetItems(collection, selectionExpression, cursor))
                        {
                            localColl.Add(item);
                            return localColl;
                        }
                    }

                    if (!String.IsNullOrEmpty(externalIDValue))
                    {
                        // Row key is the UTF-8 bytes of the external ID and the column is "Data",
                        // the same layout SaveItems writes.
                        var getCommand = new GetCommand {ColumnFamily = _columnFamily, Key = Utf8Encoding.GetBytes(externalIDValue), ColumnName = Utf8Encoding.GetBytes("Data")};
                        try
                        {
                            using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                            {
                                connection.Execute(getCommand);
                            
                                // A missing row gives a null Output or Column, and the method then
                                // returns the empty list.
                                if (getCommand.Output != null && getCommand.Output.Column != null)
                                {
                                    var collection2Data = Utf8Encoding.GetString(getCommand.Output.Column.Value);

                                    var obj = serializer.GetObjectForData(XElement.Parse(collection2Data));
                                    // The full selection expression is re-applied to the
                                    // deserialized object, so a row found by key but failing other
                                    // conditions is dropped.
                                    if (CompareProperties(selectionExpression, obj, serializer))
                                    {
                                        localColl.Add(obj);
                                        // A matching item read from Cassandra is written back to
                                        // the cache, so the next lookup by this ID can be answered
                                        // there.
                                        if (Cache != null)
                                            Cache.SaveItems(localColl, collection, cursor.GetSerializer);
                                    }
                                }
                            }
                        }
                        catch (AquilesCommandParameterException e)
                        {
                            LoggerWrapper(MajorEnum.Error, MinorEnum.GetItems,
                                          "Error getting item with externalID={0}: {1}",
                                          new object[] {externalIDValue, e}, cursor.Logger);
                        }
                    }
                    // The key path always returns here, with zero or one item, and never falls
                    // through to the scan.
                    return localColl;
                }

                // The scan is reached only when the selection carries no external ID. When
                // FailOnLinearSearch is set and LoggerWrapper returns false, the caller gets an
                // empty list instead of a scan.
                if (cursor.FailOnLinearSearch)
                {
                    if (
                        !LoggerWrapper(MajorEnum.Error, MinorEnum.DataAccessTracing,
                                       "Failed on linear search accessing {0}", new object[] {collection},
                                       cursor.Logger))
                        return localColl;
                }

                var enc = Encoding.UTF8;
                var itemsRead = 0;
                // Each pass reads one block of rows, starting from cursor.Marker, which is empty
                // on the first call. It stops when PageSize matches are collected or the column
                // family runs out.
                while (true)
                {
                    /*
                     * This specifies the key to start on first call and the last key on repeat calls to get the next block of
                     * results
                     */
                    var startKey = String.IsNullOrEmpty(cursor.Marker) ? (new byte[0]) : enc.GetBytes(cursor.Marker);

                    // StartKey is inclusive, so each block after the first begins with the last
                    // key already handled. With PageSize 10, Count is 11: the first block gives 11
                    // new rows and later blocks give the repeated key plus 10 new ones.
                    var getKeysCommand = new GetKeyRangeSliceCommand {ColumnFamily = _columnFamily,
                                                                       KeyTokenRange = new AquilesKeyRange
                                                                                           {
                                                                                               StartKey = startKey,
                                                                                               EndKey=new Byte[0], // to the end of the range
                                                                                               Count = cursor.PageSize + 1 // we retrieve one more so we can register the last key
                                                                                           },
                                                                       Predicate = new AquilesSlicePredicate
                                                                                       {
                                                                                           Columns = new List<Byte[]>
                                                                                                         {
                                                                                                             enc.GetBytes("Data")
                                                                                                         }
                                                                                       }};
                    using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                    {
                        connection.Execute(getKeysCommand);
                        // The scan ends when nothing comes back, or when the only row is the start
                        // key itself, which means no keys remain past the marker.
                        if (getKeysCommand.Output.Count == 0 || (getKeysCommand.Output.Count == 1 &&
                                                                 enc.GetString(getKeysCommand.Output[0].Key) ==
                                                                 enc.GetString(startKey)))
                            break;

                        foreach (var keyOutput in getKeysCommand.Output)
                        {
                            if (enc.GetString(keyOutput.Key) == enc.GetString(startKey))
                                //Because we DISTINCTLY are re-getting the last item in the page, skip it. It was already done first of previous page
                                continue;
                            // The marker advances for every row read, whether or not it matches,
                            // so rows filtered out are not read again on the next call.
                            cursor.Marker = enc.GetString(keyOutput.Key);
                            foreach (var column in keyOutput.Columns)
                            {
                                var collection2Data = enc.GetString(column.Column.Value);

                                var obj = serializer.GetObjectForData(XElement.Parse(collection2Data));
                                // Rows that do not satisfy the selection expression are skipped
                                // and do not count toward PageSize.
                                if (!CompareProperties(selectionExpression, obj, serializer)) continue;
                                localColl.Add(obj);
                                if (Cache != null)
                                    Cache.SaveItems(new[] { obj }, collection, cursor.GetSerializer);

                                // itemsRead counts matches across all blocks of this call. With
                                // PageSize 10 and matches spread thinly, several blocks may be
                                // read before the tenth match returns with the marker on that
                                // row's key.
                                if (++itemsRead >= cursor.PageSize)
                                    return localColl;
                            }
                        }
                    }
                } // while for multiple chunks
                // Reached only after the break, when the column family holds no more keys past the
                // marker.
                return localColl;
            }
            finally
            {
                // Runs on every exit, including returns and exceptions, and logs how many items
                // were collected.
                LoggerWrapper(MajorEnum.Trace, MinorEnum.GetCollection, "Get {0} items from {1}",
                              new object[] {localColl.Count, collection}, cursor.Logger);
            }
        }

        /// <summary>
        /// PurgeItems implementations specific to the Data Provider type
        /// </summary>
        /// <param name="externalIDs">collection of the ExternalIDs of objects that are being removed from a collection</param>
        /// <param name="collection"></param>
        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection,
            GetSerializerDelegate getSerializer)
        {
            // The serializer is obtained here only for its Logger; deletion needs no
            // serialization.
            var serializer = getSerializer(this.SerializerKind);

            if (
                !LoggerWrapper(MajorEnum.DataProvider, MinorEnum.Open, "Started {0}",
                               new object[] {MinorEnum.PurgeItems}, serializer.Logger))
                return;

            // count grows for each ID attempted, so IDs whose delete failed are included in the
            // logged total.
            int count = 0;
            foreach (var externalID in externalIDs)
            {
                count++;
                // The key is built from externalID.ToString(), which matches the key SaveItems
                // builds from GetExternalID(item).ToString().
                var deleteCommand = new DeleteCommand { ColumnFamily = _columnFamily, Key = Utf8Encoding.GetBytes(externalID.ToString()) };
                try
                {
                    using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                    {
                        connection.Execute(deleteCommand);
                    }

                    LoggerWrapper(MajorEnum.DataProvider, MinorEnum.DeleteItem, "deleted item {0}",
                                  new object[] {externalID}, serializer.Logger);
                }
                catch (AquilesCommandParameterException e)
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.DeleteItemError, "Error deleting item with externalID={0}: {1}",
                                  new object[] {externalID, e}, serializer.Logger);
                }
            }

            // The cache is purged after the Cassandra deletes and receives the same externalIDs
            // sequence, enumerated a second time.
            if (Cache != null)
                Cache.PurgeItems(externalIDs, collection, getSerializer);

            LoggerWrapper(MajorEnum.Trace, MinorEnum.PurgeItems, "{0} items deleted from {1}",
                          new object[] {count, collection.Name}, serializer.Logger);
        }

        /// <summary>
        /// Save Items to a collection using this DataProvider's serializer
        /// </summary>
        /// <param name="items"></param>
        /// <param name="collection"></param>
        /// <param name="getSerializer"></param>
        public void SaveItems(IEnumerable<Object> items, CollectionType collection,
                              GetSerializerDelegate getSerializer)
        {
            // The serializer kind comes from the base provider's SerializerKind, so items are
            // stored in its format whatever the caller prefers.
            var serializer = getSerializer(this.SerializerKind);

            if (
                !LoggerWrapper(MajorEnum.DataProvider, MinorEnum.Open, "Started {0}",
                               new object[] {MinorEnum.SaveItems}, serializer.Logger))
                return;

            int count = 0;
            foreach (var item in items)
            {
                // a bad object has already been reported; continue with the rest
                if (!SetHeaderProperties(item, collection, serializer))
                    continue;
                // Upsert of the row keyed by the item's external ID; the whole serialized document
                // is stored as UTF-8 text in the "Data" column that GetItems reads back.
                var saveCommand = new InsertCommand
                                      {
                                          ColumnFamily = _columnFamily,
                                          Key = Utf8Encoding.GetBytes(serializer.GetExternalID(item).ToString()),
                                          Column = new AquilesColumn {ColumnName = Utf8Encoding.GetBytes("Data"), Value = Utf8Encoding.GetBytes(serializer.GetDataForObject(item).ToString())}
                                      };
                try
                {
                    using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                    {
                        connection.Execute(saveCommand);
                        // Incremented only after Execute returns, so count reflects successful
                        // inserts only.
                        count++;
                    }
                }
                catch (AquilesCommandParameterException e)
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.DataModify, "Error saving items: {0}",
                                  new object[] {e}, serializer.Logger);
                }
                catch (Exception e)
                {
                    // Any other exception for one item is also logged, so a single bad item does
                    // not stop the rest of the batch.
                    LoggerWrapper(MajorEnum.Error, MinorEnum.DataModify, "Error saving items: {0}",
                                  new object[] { e }, serializer.Logger);
                }
            }

            // The cache receives the full items sequence whatever the per-item results, with the
            // caller's serializer delegate.
            if (Cache != null)
                Cache.SaveItems(items, collection, getSerializer);

            LoggerWrapper(MajorEnum.Trace, MinorEnum.SaveItems, "{0} items saved in {1}",
                          new object[] {count, collection.Name}, serializer.Logger);
        }

        #region Terminate

        /// <summary>
        /// Holds nothing to release, because every command opens and disposes its own connection.
        /// </summary>
        public void Terminate(LoggerDelegate logger)
        {
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the keyspace definition named by _keySpace, creating it with replication factor
        /// 1 and SimpleStrategy if absent. It re-reads the keyspace list to confirm creation and
        /// returns null, after logging, on any failure or exception.
        /// </summary>
        private AquilesKeyspace MakeKeySpace(LoggerDelegate logger)
        {
            try
            {
                var retrieveKS = new RetrieveKeyspacesCommand();
                // Listing and adding keyspaces connect with the cluster name only, since the
                // keyspace may not exist yet.
                using (var connection = AquilesHelper.RetrieveConnection(ClusterName))
                {
                    connection.Execute(retrieveKS);
                }
                // The keyspace names are compared with CompareTo equal to 0 to pick out _keySpace.
                AquilesKeyspace ks = retrieveKS.Keyspaces.FirstOrDefault(keyspace => keyspace.Name.CompareTo(_keySpace) == 0);
                if (ks != null)
                    return ks;

                var addKSCommand = new AddKeyspaceCommand
                                       {
                                           KeyspaceDefinition = new AquilesKeyspace()
                                                                    {
                                                                        Name = _keySpace,
                                                                        ReplicationFactor = 1,
                                                                        ReplicationPlacementStrategy = "org.apache.cassandra.locator.SimpleStrategy"
                                                                    }
                                       };

                using (var connection = AquilesHelper.RetrieveConnection(ClusterName))
                {
                    connection.Execute(addKSCommand);
                }

                // Re-executes the same retrieve command after the add and reads its Keyspaces
                // again to confirm the new keyspace is visible.
                using (var connection = AquilesHelper.RetrieveConnection(ClusterName))
                {
                    connection.Execute(retrieveKS);
                }
                ks =  retrieveKS.Keyspaces.FirstOrDefault(keyspace => keyspace.Name.CompareTo(_keySpace) == 0);
                if (ks != null)
                {
                    LoggerWrapper(MajorEnum.DataProvider, MinorEnum.CreateKeySpace, "Created KeySpace {0}",
                                     new object[] {_keySpace}, logger);
                    return ks;
                }

                // Reached when the add did not throw but the keyspace still cannot be found; the
                // method then returns null.
                LoggerWrapper(MajorEnum.Error, MinorEnum.RetrieveKeySpace, "Unable to access KeySpace {0} after create",
                              new object[] {_keySpace}, logger);
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than thrown, so a null return is the only failure
                // signal to MakeColumnFamily.
                LoggerWrapper(MajorEnum.Error, MinorEnum.MakeKeySpace, "Exception creating KeySpace {0}: {1}",
                              new object[] {_keySpace, e}, logger);
            }

            return null;
        }

        /// <summary>
        /// Ensures the column family exists in the keyspace from MakeKeySpace. It adds the column
        /// family if missing and then re-reads the keyspace to confirm it. Every failure is logged
        /// and swallowed, which both the constructor and DeleteCollection rely on.
        /// </summary>
        private void MakeColumnFamily(LoggerDelegate logger)
        {
            try
            {
                AquilesKeyspace ks = MakeKeySpace(logger);
                // MakeKeySpace has already logged why no keyspace is available, so this returns
                // without further logging.
                if (ks == null)
                    return;

                // An existing column family is left untouched, which makes repeated calls from the
                // constructor harmless.
                if (ks.ColumnFamilies.ContainsKey(_columnFamily))
                    return;

                // A Standard column family whose column names are compared as UTF8Type, matching
                // the UTF-8 "Data" column name used for reads and writes.
                var addCFCommand = new AddColumnFamilyCommand
                                       {
                                           ColumnFamilyDefinition = new AquilesColumnFamily
                                                                        {
                                                                            Keyspace = _keySpace,
                                                                            Name = _columnFamily,
                                                                            Comparator = "UTF8Type",
                                                                            Type = AquilesColumnFamilyType.Standard
                                                                        }
                                       };

                using (var connection = AquilesHelper.RetrieveConnection(ClusterName, _keySpace))
                {
                    connection.Execute(addCFCommand);
                }

                // Keyspaces are listed again with a cluster-only connection to confirm the new
                // column family is now reported.
                var retrieveKS = new RetrieveKeyspacesCommand();
                using (var connection = AquilesHelper.RetrieveConnection(ClusterName))
                {
                    connection.Execute(retrieveKS);
                }
                ks = retrieveKS.Keyspaces.FirstOrDefault(keyspace => keyspace.Name.CompareTo(_keySpace) == 0);
                if (ks != null)
                {
                    if (ks.ColumnFamilies.ContainsKey(_columnFamily))
                        LoggerWrapper(MajorEnum.DataProvider, MinorEnum.CreateColumnFamily,
                                      "Created ColumnFmily {0} in KeySpace {1}", new object[] {_columnFamily, _keySpace},
                                      logger);
                    else
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.RetrieveColumnFamily,
                                      "Could not retrieve ColumnFamily {0} from KeySpace {1} after create",
                                      new object[] {_columnFamily, _keySpace}, logger);
                        return;
                    }
                }
                else
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.AccessKeySpace,
                                  "Cannot access KeySpace {0} after create of ColumnFamily {1}",
                                  new object[] {_keySpace, _columnFamily},
                                  logger);
                    return;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the add command, is logged with the column
                // family and keyspace names and not rethrown.
                LoggerWrapper(MajorEnum.Error, MinorEnum.MakeColumnFamily, "Exception creating ColumnFamily {0} in KeySpace {1}: {2}",
                              new object[] {_columnFamily, _keySpace, e}, logger);
            }
        }
        /// <summary>
        /// Explicit IDataProvider implementation that exposes the serializer kind chosen by the
        /// base provider.
        /// </summary>
        SerializerKindEnum IDataProvider.SerializerKind { get { return base.SerializerKind;} }
        #endregion
    }
}
