namespace GALVELIA.DataProvider.MongoDB
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Collections;
    using System.Text.RegularExpressions;
    using System.Collections.Generic;
    using global::MongoDB.Driver;
    using global::MongoDB.Driver.GridFS;
    using global::MongoDB.Bson;
    using GALVELIA.Simple;
    using GALVELIA.Common;
    using RulesEngine;

    /// <summary>
    /// The mongo db data provider
    /// </summary>
    public class DataProvider : GALVELIA.Simple.DataProvider, GALVELIA.Simple.IDataProvider
    {
        #region fields

        /// <summary>
        /// Server handle built in the constructor from the connection's server and port; it stays
        /// null when the connection attribute has the wrong type or creation throws.
        /// </summary>
        private readonly MongoServer _mongo;
        /// <summary>
        /// Database handle used by every data method; none of them check it for null, so calls on
        /// an instance whose constructor failed throw NullReferenceException.
        /// </summary>
        private readonly MongoDatabase _mongoDB;
        /// <summary>
        /// Optional second provider; null means no caching, and every use below is guarded by a
        /// null check. GetItems reads from it only for single-id lookups, while saves and purges
        /// are forwarded to it.
        /// </summary>
        private IDataProvider Cache {get; set;}

        #endregion

        #region properties

        /// <summary>Gets the connection string.</summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; private set; }

        /// <summary>Enumerates the kind of serializer to be used</summary>
        SerializerKindEnum IDataProvider.SerializerKind { get { return SerializerKind; } }


        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataProvider"/> class.
        /// </summary>
        /// <param name="dataProviderConnection">The data provider connection.</param>
        /// <param name="cachingProvider">The caching data provider</param>
        /// <param name="logger">The logger.</param>
        public DataProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
            : base (dataProviderConnection)
        {
            // Assigned before the connection type is checked, so even a rejected connection leaves
            // the cache reference in place.
            Cache        = cachingProvider;

            // Only the MongoDB-specific attribute carries Server, Port, Database and Timeout; any
            // other type is logged as a configuration error and construction ends with both
            // handles null and ConnectionString unset.
            if (!(dataProviderConnection is CIP4MongoDBConnectionAttribute))
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.Configuration, "{0} is not an acceptable connection type", new object[] { dataProviderConnection.ToString() }, logger);
                return;
            }
            LoggerWrapper(MajorEnum.Debug, MinorEnum.Initialize, "Initalizing Provider: {0}", new object[] { dataProviderConnection }, logger);

            // The cast cannot fail here because the type test above has already returned for every
            // other attribute type.
            var conn     = (CIP4MongoDBConnectionAttribute) dataProviderConnection;

            try
            {
                ConnectionString = conn.ToString();
                // The URL names only host and port; the database is chosen separately from
                // conn.Database.
                _mongo           = MongoServer.Create(string.Format("mongodb://{0}:{1}", conn.Server, conn.Port));
                // Timeout is divided by 1000 into whole seconds with integer division, so 2500
                // becomes a 2-second connect timeout; zero or negative values keep the driver
                // default.
                if(conn.Timeout>0) _mongo.Settings.ConnectTimeout = new TimeSpan(0,0,conn.Timeout/1000);
                // The server indexer returns the database handle that all collection and GridFS
                // access goes through.
                _mongoDB         = _mongo[conn.Database];
            }
            catch (Exception x)
            {
                // Any exception is logged and swallowed, so the object is still constructed but
                // without usable handles.
                LoggerWrapper(MajorEnum.Error, MinorEnum.Initialize, "Error initializing MongoDB: {0}", new object[] { x }, logger);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Deletes the entire collection
        /// </summary>
        /// <param name="collection">the collection to delete</param>
        /// <param name="logger">LoggerDelegate available for recording progress and anomalies.</param>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            // LoggerWrapper's result gates the operation: when it returns false the method returns
            // before touching the database.
            if (!LoggerWrapper(MajorEnum.Debug, MinorEnum.Enter, "Started {0}", new object[] { MinorEnum.Unspecified }, logger)) return;
            // Removing with an empty QueryDocument deletes every document but leaves the
            // collection itself in place.
            MongoCollection<BsonDocument> mCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
            mCollection.Remove(new QueryDocument());
            // The GridFS root uses the same "<name>_filedata" convention as the stream resolvers,
            // so the empty query on the next line deletes every stored stream file for this
            // collection.
            MongoGridFS gridFS = new MongoGridFS(_mongoDB, new MongoGridFSSettings() { Root = collection.Name + "_filedata" });
            gridFS.Delete(new QueryDocument());
            LoggerWrapper(MajorEnum.Information, MinorEnum.Unspecified, "Collection deleted {0}", new object[] { collection }, logger);
        }


        /// <summary>Gets a collection of items.</summary>
        /// <param name="collection">Document collection to be searched.</param>
        /// <param name="selectionExpression">A boolean type filter expression.</param>
        /// <param name="cursor">a cursor type</param>
        /// <returns>Items matching the selection expressions effectivity dates, filtered by selection expression.</returns>
        /// <remarks>While all items returned are guaranteed to match the selection expression, some items may be dropped from the list
        /// of items returned because of paging constraints.</remarks>
        /// <seealso cref="BooleanValueType"/>
        /// <seealso cref="IDataProvider.SaveItems"/>
        /// <seealso cref="IDataProvider.PurgeItems"/>
        /// <seealso cref="CursorType"/>
        /// <seealso cref="Simple.IDataProvider"/>
        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            // The same list is returned on every path and counted by the finally block, so the
            // summary log always reflects what the caller receives.
            List<object> tmpItems = new List<object>();
            // A false response from LoggerWrapper ends the call with an empty list before any
            // lookup.
            if (!LoggerWrapper(MajorEnum.Debug, MinorEnum.Enter, "Started {0}", new object[] { MinorEnum.Get }, cursor.Logger)) return tmpItems;

            try
            {
                // Bson serialization is requested here regardless of the provider's configured
                // SerializerKind.
                var serializer = cursor.GetSerializer(SerializerKindEnum.Bson);
                // A non-empty value selects the single-document path below; a null or empty value
                // falls through to building a query.
                var externalId = GetExternalIdValueFromSelectionExpression(selectionExpression, serializer);
                // The cache is consulted only for single-id lookups; general queries always go to
                // Mongo.
                if (Cache!=null && !string.IsNullOrEmpty(externalId))
                {
                    tmpItems.AddRange(Cache.GetItems(collection, selectionExpression, cursor));
                    // An empty cache result counts as a miss and falls through to Mongo.
                    if (tmpItems.Count > 0)
                    {
                        LoggerWrapper(MajorEnum.Debug, MinorEnum.CacheHit, "Cache hit: {0}", new object[] { tmpItems[0] }, cursor.Logger);
                        // cache hit
                        return tmpItems;
                    }
                }

                if(!String.IsNullOrEmpty(externalId))
                {
                    try
                    {
                        // The id is matched as a string against "_id", the same form
                        // SaveWithStreams and PurgeItems use in their queries.
                        MongoCollection<BsonDocument> mongoCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
                        var query = new QueryDocument(new BsonElement("_id", externalId));
                        // FindOneAs returns null when no document matches, in which case the empty
                        // list is returned.
                        var result = mongoCollection.FindOneAs<BsonDocument>(query);
                        if (result != null)
                        {
                            // An empty document or one whose first element is "$err" is logged and
                            // not added, so the list stays empty.
                            if (result.ElementCount == 0)
                            {
                                LoggerWrapper(MajorEnum.Error, MinorEnum.Get, "Find returned an empty document from collection {0}, selection expression {1}", new object[] { collection.Name, selectionExpression }, cursor.Logger);
                            }
                            else if (result.First().Name == "$err")
                            {
                                LoggerWrapper(MajorEnum.Error, MinorEnum.Get, "Find in collection {0}, selection expression {1} encountered an error", new object[] { collection.Name, selectionExpression, result.ToString() }, cursor.Logger);
                            }
                            else
                            {
                                // The object is deserialized before the stream resolver runs; the
                                // resolver then opens the GridFS file for each of the serializer's
                                // stream seeds under this document's id.
                                tmpItems.Add(serializer.GetObjectForData(result));
                                GetItemsStreamResolver(serializer, collection, result["_id"].ToString());
                                // The fetched item is written to the cache, so the next lookup of
                                // the same id is served from it.
                                if (Cache!=null) Cache.SaveItems(tmpItems, collection, cursor.GetSerializer);
                            }
                        }
                        // A miss and a hit both return here, so a single-id lookup never reaches
                        // the paging code below.
                        return tmpItems;
                    }
                    catch (FileNotFoundException)
                    {
                        // no records found
                        return tmpItems;
                    }
                }

                // TryParse leaves logCount at 0 when the marker is null or not numeric.
                int logCount;
                Int32.TryParse(cursor.Marker, out logCount);
                // Captured by the lambda below: any Error-level message BuildQuery reports
                // switches it to Terminate, while the message is still forwarded and Default is
                // returned so translation continues.
                LoggerResponseEnum whatToDo = LoggerResponseEnum.Default;

                var jsonQuery = BuildQuery(selectionExpression, collection, serializer, (status, minorStatus, message, paras) => 
                    { 
                        cursor.Logger(status, minorStatus, message, paras); 
                        if (status == MajorEnum.Error) whatToDo = LoggerResponseEnum.Terminate;
                        return LoggerResponseEnum.Default;
                    });

                // The query is logged before the termination check, so a partly translated query
                // is still visible in the log.
                cursor.Logger(MajorEnum.Debug, MinorEnum.Query, "Mongo query:{0}", new object[] { jsonQuery.ToJson() });
                // A translation error abandons the search and returns the empty list.
                if (whatToDo == LoggerResponseEnum.Terminate) return tmpItems;

                // When the cursor forbids scans and IsLinearSearch judges the query unindexed, an
                // error is logged; the search goes on only if LoggerWrapper returns true for that
                // error.
                if (cursor.FailOnLinearSearch && IsLinearSearch(jsonQuery, serializer))
                {
                    if (!LoggerWrapper(MajorEnum.Error, MinorEnum.Action, "Failed on linear search accessing {0}", new object[] { collection }, cursor.Logger))
                        return tmpItems;
                }

                // Paging is done by the server: skip is (PageNumber - 1) * PageSize and limit is
                // PageSize, so page 3 with size 20 skips 40 documents and returns at most 20.
                MongoCollection<BsonDocument> mCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
                var mongoCursor = mCollection.FindAs<BsonDocument>(jsonQuery);
                // Batch size equals the limit, so a full page arrives in one batch.
                mongoCursor.SetBatchSize(cursor.PageSize);
                mongoCursor.SetLimit(cursor.PageSize);
                mongoCursor.SetSkip((int)(((cursor.PageNumber - 1)) * cursor.PageSize));

                // Enumerating the cursor is what sends the query to the server.
                foreach (BsonDocument dataObject in mongoCursor)
                {
                    // not in cache so continue as usual
                    if (dataObject.ElementCount == 0)
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.Get, "Find returned an empty document from collection {0}, selection expression {1}", new object[] { collection.Name, selectionExpression }, cursor.Logger);
                    }
                    else if (dataObject.First().Name == "$err")
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.Get, "Find in collection {0}, selection expression {1} encountered an error", new object[] { collection.Name, selectionExpression, dataObject.ToString() }, cursor.Logger);
                    }
                    else
                    {
                        // Every retrieved document is re-evaluated against the whole selection
                        // expression; documents that fail are dropped, which is why a page can
                        // hold fewer than PageSize items.
                        var itemObject = serializer.GetObjectForData(dataObject);
                        // until we find a good Where() clause equivalent for the
                        // mongodb use the compare operators on each retrieved item
                        if (CompareProperties(selectionExpression, itemObject, serializer))
                            tmpItems.Add(serializer.GetObjectForData(dataObject));
                        GetItemsStreamResolver(serializer, collection, dataObject["_id"].ToString());
                    }
                }
                // Only the items that passed CompareProperties are written to the cache.
                if (Cache!=null) Cache.SaveItems(tmpItems, collection, cursor.GetSerializer);
                return tmpItems;
            }
            finally
            {
                // Runs on every exit, including cache hits, early returns and exceptions, and
                // reports the count collected up to that point.
                LoggerWrapper(MajorEnum.Information, MinorEnum.Get, "Get {0} items from {1}", new object[] { tmpItems.Count, collection.Name }, cursor.Logger);
            }
        }

        /// <summary>
        /// Purges the items.
        /// </summary>
        /// <param name="externalIDs">The external ID's.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="getSerializer">LoggerDelegate available for recording progress and anomalies.</param>
        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // The serializer comes from the provider's SerializerKind, unlike GetItems, which asks
            // for Bson explicitly.
            var serializer = getSerializer(SerializerKind);
            // A false response from LoggerWrapper returns before any delete.
            if (!LoggerWrapper(MajorEnum.Debug, MinorEnum.Enter, "Started {0}", new object[] { MinorEnum.Delete }, serializer.Logger)) return;
            MongoCollection<BsonDocument> mCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
            // affected sums the documents Mongo reports removed, while deleted counts ids whose
            // remove call completed; an id with no stored document raises deleted but not
            // affected.
            int affected = 0, deleted = 0;
            foreach (ExternalIDType externalID in externalIDs)
            {
                // Each id gets at most five attempts; only MongoConnectionException is retried,
                // and any other exception leaves the method and skips the remaining ids.
                int i = 0;
                Exception ex = null;
                while(i<5)
                {
                    try
                    {
                        // RemoveFlags.Single removes at most one document, and SafeMode.True waits
                        // for the server's acknowledgement so DocumentsAffected holds a real
                        // count.
                        var mReult = mCollection.Remove(new QueryDocument("_id", externalID.ToString()), RemoveFlags.Single, SafeMode.True);
                        // Stream files are deleted once the document remove has returned without
                        // throwing.
                        RemoveItemsStreamResolver(serializer, collection, externalID.ToString());
                        LoggerWrapper(MajorEnum.Debug, MinorEnum.Detail, "deleted item {0}", new object[] { externalID }, serializer.Logger);
                        affected += mReult.DocumentsAffected;
                        deleted++;
                        break;
                    }
                    catch (MongoConnectionException x)
                    {
                        // After the nth failure the thread sleeps 10^n milliseconds: 10, 100,
                        // 1,000, 10,000 and then 100,000 after the fifth.
                        i++;
                        ex = x;
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.Cache, "Error purging item {0} retrying for the {1} time, exception was: ", new object[] { externalID, i, x }, serializer.Logger);
                        System.Threading.Thread.Sleep((int)Math.Pow(10, i));
                    }
                }
                // i reaches 5 only when every attempt failed; the error is logged and the loop
                // moves on to the next id instead of throwing.
                if(i==5) LoggerWrapper(MajorEnum.Error, MinorEnum.Network, "retry count exceeded deleting {0}: {1}", new object[] { externalID, ex }, serializer.Logger);
            }

            //update cache
            if(Cache!=null) Cache.PurgeItems(externalIDs, collection, getSerializer);
            
            // The warning depends on Mongo's counts, so it appears even when every remove call
            // returned without error but matched nothing.
            if (affected == 0)
                LoggerWrapper(MajorEnum.Warning, MinorEnum.Failure, "Nothing deleted from {0}", new object[] { collection.Name }, serializer.Logger);

            LoggerWrapper(MajorEnum.Debug, MinorEnum.Debug, "{0} items actually deleted from {1}", new object[] { affected, collection.Name }, serializer.Logger);
            LoggerWrapper(MajorEnum.Information, MinorEnum.Delete, "{0} items deleted from {1}", new object[] { deleted, collection.Name }, serializer.Logger);
        }

        /// <summary>
        /// Purge aspecific item from a collection based on the selection expression
        /// </summary>
        /// <param name="selectionExpression">A boolean formula used to select/deselecte items for inclusion in the returned collection.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="cursor">a cursor type</param>
        public override void PurgeItems(IBooleanValue selectionExpression, CollectionType collection, CursorType cursor)
        {
            // A false response from LoggerWrapper returns before the cache or Mongo is touched.
            if (!LoggerWrapper(MajorEnum.Debug, MinorEnum.Enter, "Started {0}", new object[] { MinorEnum.Get }, cursor.Logger)) return;
            try
            {
                // As in GetItems, a non-empty external id selects the single-document path.
                var serializer = cursor.GetSerializer(SerializerKindEnum.Bson);
                var externalId = GetExternalIdValueFromSelectionExpression(selectionExpression, serializer);

                // The cache is purged first and on both paths, before Mongo is changed.
                if(Cache != null)
                {
                    Cache.PurgeItems(selectionExpression, collection, cursor);
                }

                if (!String.IsNullOrEmpty(externalId))
                {
                    try
                    {
                        // The single-id path removes with FindAndRemove on a string "_id" match.
                        var mongoCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
                        var query = new QueryDocument(new BsonElement("_id", externalId));
                        // Retry scheme shared with the query path and the save helpers:
                        // MongoSafeModeException is logged and not retried; any other exception is
                        // retried with sleeps of 10^i milliseconds (10 up to 100,000), and the
                        // sixth failure throws ApplicationException whose inner exception is the
                        // first failure recorded.
                        int i=0;
                        Exception ex = null;
                        while (true)
                        {
                            try
                            {
                                var result = mongoCollection.FindAndRemove(query, null);
                                // RecordCount follows the command's Ok flag: 1 when the server
                                // reports success, 0 otherwise.
                                cursor.RecordCount = result.Ok ? 1 : 0;
                                break;
                            }
                            catch (MongoSafeModeException mx)
                            {
                                LoggerWrapper(MajorEnum.Error, MinorEnum.Verbose, "Error deleting item {0}: {1}", new object[] { externalId, mx.Message }, serializer.Logger);
                                break;
                            }
                            catch (Exception x)
                            {
                                if(i++>4) throw new ApplicationException("retrycount exceeded - innerexception is the original exception", ex);
                                LoggerWrapper(MajorEnum.Warning, MinorEnum.Cache, "Error purging item {0} retrying for the {1} time, exception was: ", new object[] { externalId, i, x }, serializer.Logger);
                                if (ex == null) ex = x;
                                System.Threading.Thread.Sleep((int)Math.Pow(10, i));
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // The id path returns just after this, and the finally block still logs
                        // RecordCount.
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.Failure, "Purge query didn't find anything {0}", new object[] { selectionExpression }, cursor.Logger);
                    }
                    return;
                }

                // Captured by the lambda so that an Error-level message raised while translating
                // aborts the purge, just as in GetItems.
                LoggerResponseEnum whatToDo = LoggerResponseEnum.Default;

                var jsonQuery = BuildQuery(selectionExpression, collection, serializer, (status, minorStatus, message, paras) =>
                { 
                    cursor.Logger(status, minorStatus, message, paras); 
                    if (status == MajorEnum.Error) whatToDo = LoggerResponseEnum.Terminate;
                    return LoggerResponseEnum.Default;
                });

                cursor.Logger(MajorEnum.Debug, MinorEnum.Query, "Mongo query:{0}", new object[] { jsonQuery.ToJson() });
                // A translation error returns before anything is removed.
                if (whatToDo == LoggerResponseEnum.Terminate) return;

                // The same scan guard as GetItems applies: the delete proceeds only if
                // LoggerWrapper returns true for the error.
                if (cursor.FailOnLinearSearch && IsLinearSearch(jsonQuery, serializer))
                    if (!LoggerWrapper(MajorEnum.Error, MinorEnum.Action, "Failed on linear search accessing {0}", new object[] { collection }, cursor.Logger))
                        return;

                // retryCount and exRecord follow the same retry scheme as the single-id branch.
                int retryCount = 0;
                Exception exRecord = null;
                while (true)
                {
                    try
                    {
                        var mongoCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
                        // Without RemoveFlags.Single every document matching the query is removed,
                        // and RecordCount takes the acknowledged count.
                        var result = mongoCollection.Remove(jsonQuery, SafeMode.True);
                        cursor.RecordCount = result.DocumentsAffected;
                        break;
                    }
                    catch (MongoSafeModeException mx)
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.Cache, "Error deleting {0}: {1}", new object[] { selectionExpression, mx.Message }, serializer.Logger);
                        break;
                    }
                    catch (Exception x)
                    {
                        if(retryCount++>4) throw new ApplicationException("retrycount exceeded - innerexception is the original exception", exRecord);
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.Cache, "Error purging items {0} retrying for the {1} time, exception was: ", new object[] { selectionExpression, retryCount, x }, serializer.Logger);
                        if (exRecord == null) exRecord = x;
                        System.Threading.Thread.Sleep((int)Math.Pow(10, retryCount));
                    }
                }
            }
            finally
            {
                // The finally block logs the cursor's RecordCount on every exit; when no remove
                // completed, that is whatever value the cursor already held.
                LoggerWrapper(MajorEnum.Debug, MinorEnum.Debug, "{0} items deleted from {1}", new object[] { cursor.RecordCount, collection.Name }, cursor.Logger);
                LoggerWrapper(MajorEnum.Information, MinorEnum.Delete, "{0} items deleted from {1}", new object[] { cursor.RecordCount, collection.Name }, cursor.Logger); 
            }


        }
        /// <summary>
        /// Saves the items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="getSerializer">LoggerDelegate available for recording progress and anomalies.</param>
        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // The serializer comes from the provider's SerializerKind, as in the id-based
            // PurgeItems.
            var serializer = getSerializer(SerializerKind);
            if (!LoggerWrapper(MajorEnum.Debug, MinorEnum.Enter, "Started {0}", new object[] { MinorEnum.Create }, serializer.Logger)) return;
            MongoCollection<BsonDocument> mCollection = _mongoDB.GetCollection<BsonDocument>(collection.Name);
            int recordsAffected = 0;
            // Collects documents that need no stream or version handling, so they can be sent with
            // a single InsertBatch call.
            var batch = new List<BsonDocument>();
            foreach (var itemObject in items)
            {
                // The version number decides the route, checked case by case: -1 always goes to
                // SaveNewNoVersion; other values of 0 or less go there too when stream seeds
                // exist; any value above 0 goes to SaveWithStreams; only values of 0 or less
                // (other than -1) with no stream seeds reach the batch.
                var versionNumber = serializer.GetVersionNumber(itemObject);

                // streams cannot be batched - save directly; a versioned item with streams is
                // saved below, with its version checked

                if ((serializer.StreamSeeds.Count > 0 && versionNumber <= 0) || versionNumber == -1)
                {
                    // Save inserts or replaces by _id without any version check.
                    recordsAffected += SaveNewNoVersion(serializer, collection, itemObject, mCollection);
                    continue;
                }
                else if (serializer.StreamSeeds.Count > 0 || versionNumber > 0)
                {
                    // The version number is passed so the update can match on the stored version.
                    recordsAffected += SaveWithStreams(serializer, collection, itemObject, versionNumber, mCollection);
                    continue;
                }

                // the batches max at 2048 inserts - be conservative and do 100
                var dataObject = (BsonDocument)serializer.GetDataForObject(itemObject);
                // The seeds checked above were the previous item's; this item's streams are
                // known only now that it is serialized.
                SaveItemsStreamResolver(serializer, collection, dataObject["_id"].ToString());
                // The document's streams have already been written to GridFS, so only the document
                // itself waits in the batch.
                batch.Add(dataObject);
                
                // range to keep it sane
                if (batch.Count > 100)
                {
                    // The size test runs after each add, so a batch is flushed at 101 documents;
                    // 250 plain items are inserted as 101, 101 and then 48.
                    recordsAffected += InsertBatch(serializer, mCollection, batch);
                    // InsertBatch receives the list itself, so it is cleared only after that call
                    // has returned.
                    batch.Clear();
                }
            }
            // insert any remainders
            if (batch.Count > 0) recordsAffected += InsertBatch(serializer, mCollection, batch);

            // The whole items sequence is enumerated a second time and sent to the cache,
            // including any item Mongo rejected.
            if (Cache != null) Cache.SaveItems(items, collection, getSerializer);

            // recordsAffected is the sum of what the three helpers returned.
            LoggerWrapper(MajorEnum.Information, MinorEnum.Create, "{0} items saved in {1}", new object[] { recordsAffected, collection.Name }, serializer.Logger);
        }

        /// <summary>
        /// Serializes the item, writes its streams to GridFS, then replaces the stored document
        /// with one whose _id and, when a version path exists and versionNumber is above 0, stored
        /// version both match; zero matched documents is reported as a conflict. Returns 1 for an
        /// applied update and 0 otherwise, with the shared retry scheme for transient errors.
        /// </summary>
        private int SaveWithStreams(ISerializerType serializer, CollectionType collection, object itemObject, long versionNumber, MongoCollection<BsonDocument> mongoCollection)
        {
            int retryCount = 0;
            Exception retryEx = null;
            int recordsAffected = 0;
            while (true)
            {
                try
                {
                    // Serialization happens inside the loop, so each retry serializes again and
                    // rewrites the streams.
                    var dataObject = (BsonDocument)serializer.GetDataForObject(itemObject);
                    SaveItemsStreamResolver(serializer, collection, dataObject["_id"].ToString());
                    var query = new QueryDocument();
                    // The id is compared as a string, matching the form used by the _id lookups in
                    // GetItems and PurgeItems.
                    query.Add("_id", BsonValue.Create(serializer.GetExternalID(itemObject).ToString()));
                    // With a version path "V" and versionNumber 7 the query becomes {_id: "A1", V:
                    // 7}, which matches only while the stored document still has version 7.
                    if (!String.IsNullOrEmpty(serializer.GetVersionPropertyPath()) && versionNumber > 0)
                        query.Add(serializer.GetVersionPropertyPath(), versionNumber);
                    // Wrapping the full document in an UpdateDocument with no $ operators makes
                    // the update replace the whole stored document.
                    var update = new UpdateDocument(dataObject);
                    // No upsert flag is given, so an id with no stored document also matches
                    // nothing and is logged as a conflict.
                    var res = mongoCollection.Update(query, update, SafeMode.True);
                    if (res.DocumentsAffected == 0)
                    {
                        serializer.Logger(MajorEnum.Error, MinorEnum.Conflict, "The Item {0} has been updated by another user", new object[] { serializer.GetExternalID(itemObject).ToString() });
                    }
                    else
                    {
                        recordsAffected++;
                        LoggerWrapper(MajorEnum.Debug, MinorEnum.Verbose, "Item {0} updated", new object[] { dataObject["_id"] }, serializer.Logger);
                    }
                }
                catch (MongoSafeModeException mx)
                {
                    // Safe-mode errors are logged and not retried; the method then returns 0.
                    LoggerWrapper(MajorEnum.Error, MinorEnum.Verbose, "Error inserting item {0}", new object[] { mx.Message }, serializer.Logger);
                }
                catch (Exception x)
                {
                    // The sixth transient failure throws, carrying the first exception seen;
                    // earlier failures sleep 10, 100, 1,000, 10,000 and 100,000 milliseconds.
                    if(retryCount++>4) throw new ApplicationException("retrycount exceeded - innerexception is the original exception", retryEx);
                    if (retryEx == null) retryEx = x;
                    System.Threading.Thread.Sleep((int)Math.Pow(10, retryCount));
                    continue;
                }
                break;
            }
            return recordsAffected;
        }

        /// <summary>
        /// Writes the item with Save, which inserts a new document or replaces one with the same
        /// _id, after storing its streams; it uses the same retry and safe-mode handling as
        /// SaveWithStreams.
        /// </summary>
        private int SaveNewNoVersion(ISerializerType serializer, CollectionType collection, object itemObject, MongoCollection<BsonDocument> mongoCollection)
        {
            int recordsAffected = 0;
            int retryCount = 0;
            Exception retryEx = null;
            while (true)
            {
                try
                {
                    // Serializing inside the loop means a retry rebuilds the document and rewrites
                    // its streams.
                    var dataObject = (BsonDocument)serializer.GetDataForObject(itemObject);
                    SaveItemsStreamResolver(serializer, collection, dataObject["_id"].ToString());
                    // SafeMode.True makes the driver wait for acknowledgement, so
                    // DocumentsAffected reflects the server's answer.
                    var result = mongoCollection.Save(dataObject, SafeMode.True);
                    if (result.DocumentsAffected == 0)
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.LogicalError, "Item {0} was not saved", new object[] { dataObject["_id"] }, serializer.Logger);
                    }
                    recordsAffected++;
                    LoggerWrapper(MajorEnum.Debug, MinorEnum.Verbose, "Item {0} saved", new object[] { dataObject["_id"] }, serializer.Logger);
                }
                catch (MongoSafeModeException mx)
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.Verbose, "Error inserting item {0}", new object[] { mx.Message }, serializer.Logger);
                }
                catch (Exception x)
                {
                    if(retryCount++>4) throw new ApplicationException("retrycount exceeded - innerexception is the original exception", retryEx);
                    if (retryEx == null) retryEx = x;
                    System.Threading.Thread.Sleep((int)Math.Pow(10, retryCount));
                    continue;
                }
                break;
            }
            return recordsAffected;
        }

        /// <summary>
        /// Sends the whole list in one InsertBatch call and returns the list length after that call
        /// returns; on a safe-mode error it returns 0, and transient errors resend the whole list
        /// under the shared retry scheme.
        /// </summary>
        private int InsertBatch(ISerializerType serializer, MongoCollection<BsonDocument> mongoCollection, List<BsonDocument> insertThese)
        {
            int retryCount = 0;
            Exception retryEx = null;
            int recordsAffected = 0;
            while (true)
            {
                try
                {
                    // With SafeMode.True the driver returns one SafeModeResult per message it
                    // sent, and each is checked for an error message.
                    IEnumerable<SafeModeResult> result = mongoCollection.InsertBatch(insertThese, SafeMode.True);
                    foreach (var r in result)
                    {
                        if (r.HasLastErrorMessage)
                        {
                            LoggerWrapper(MajorEnum.Error, MinorEnum.Verbose, "Error inserting item {0}", new object[] { r.ToBsonDocument().ToJson() }, serializer.Logger);
                        }
                    }
                    // The count is taken from the list, not from the results above.
                    recordsAffected = insertThese.Count;
                }
                catch (MongoSafeModeException mx)
                {
                    LoggerWrapper(MajorEnum.Error, MinorEnum.Verbose, "Error inserting item {0}", new object[] { mx.Message }, serializer.Logger);
                }
                catch (Exception x)
                {
                    if(retryCount++>4) throw new ApplicationException("retrycount exceeded - innerexception is the original exception", retryEx);
                    if (retryEx == null) retryEx = x;
                    System.Threading.Thread.Sleep((int)Math.Pow(10, retryCount));
                    continue;
                }
                break;
            }
            return recordsAffected;
        }

        /// <summary>
        /// Decodes the hex.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
        protected static byte[] DecodeHex(string val)
        {
            // Two hex characters become one byte: "0AFF" gives {0x0A, 0xFF}; a pair that is not
            // valid hex becomes 0, so "0Azz" gives {0x0A, 0x00}.
            int NumberChars = val.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                try
                {
                    bytes[i / 2] = Convert.ToByte(val.Substring(i, 2), 16);
                }
                catch
                {
                    bytes[i / 2] = 0;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Terminates the provider; there is nothing to release.
        /// </summary>
        public void Terminate(LoggerDelegate logger)
        {
        }

        /// <summary>
        /// Deletes the GridFS file "&lt;externalID&gt;.&lt;key&gt;" for every stream seed, without
        /// checking whether a value was set for it.
        /// </summary>
        private void RemoveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            foreach (var streamSeed in serializer.StreamSeeds)
            {
                var path = externalID + "." + streamSeed.Key;
                // The root matches DeleteCollection and the other resolvers, so the same file name
                // is found.
                MongoGridFS gridFS = new MongoGridFS(_mongoDB, new MongoGridFSSettings() { Root=collection.Name + "_filedata" });
                var gridFile = new MongoGridFSFileInfo(gridFS, path);
                gridFile.Delete();
            }
        }

        /// <summary>
        /// Opens the stored file for each stream seed that has a target and attaches the open
        /// stream to it; a missing file is logged as a warning and the remaining seeds are still
        /// processed.
        /// </summary>
        private void GetItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            foreach (var streamSeed in serializer.StreamSeeds)
            {
                try
                {
                    // Seeds with no target object are skipped.
                    if (streamSeed.Value.Value == null) continue;
                    var path = externalID + "." + streamSeed.Key;
                    MongoGridFS gridFS = new MongoGridFS(_mongoDB, new MongoGridFSSettings() { Root = collection.Name + "_filedata" });
                    // The name passes through Path.GetFileName, the same transformation
                    // SaveItemsStreamResolver applies when it creates the file.
                    Stream s = gridFS.OpenRead(System.IO.Path.GetFileName(path));
                    // The open GridFS stream is handed to the target through Value.Key.SetValue
                    // with an empty index array and is not closed here.
                    streamSeed.Value.Key.SetValue(streamSeed.Value.Value, s, new object[] { });
                }
                catch (IOException x)
                {
                    // IOException also covers FileNotFoundException, so a missing file produces
                    // this warning rather than an exception.
                    serializer.Logger(MajorEnum.Warning, MinorEnum.NoAction, "Cannot find file for property, file path is {0} - {1}", new object[] { externalID + "." + streamSeed.Key, x.Message });
                }
            }
        }

        /// <summary>
        /// For each seed with a non-null value, copies that stream in 2048-byte chunks into a new
        /// GridFS file named "&lt;externalID&gt;.&lt;key&gt;", then closes and disposes the source
        /// stream, so it cannot be read again after saving.
        /// </summary>
        private void SaveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            foreach (var streamSeed in serializer.StreamSeeds)
            {
                if (streamSeed.Value.Value == null) continue;
                var path = externalID + "." + streamSeed.Key;
                MongoGridFS gridFS = new MongoGridFS(_mongoDB, new MongoGridFSSettings() { Root = collection.Name + "_filedata" });
                using (var gfs = gridFS.Create(Path.GetFileName(path)))
                {
                    var s = (Stream)streamSeed.Value.Value;
                    var buffer = new byte[2048];
                    int bytesRead;
                    // Read returns 0 only at the end of the source, which ends the copy.
                    while ((bytesRead = s.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        gfs.Write(buffer, 0, bytesRead);
                    }
                    s.Close();
                    gfs.Close();
                    s.Close();
                    s.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true when the top level of the query holds "$or" or "$not", or when no top-level
        /// field name ends with "." plus a serializer key name; with a key "Id", {"Order.Id": ...}
        /// counts as indexed, while a query on other fields alone counts as linear.
        /// </summary>
        private static bool IsLinearSearch(BsonDocument jsonQuery, ISerializerType serializer)
        {
            int i = 0;
            foreach (var name in jsonQuery.Names)
            {
                if (name == "$or") return true;
                if (name == "$not") return true;
                var name1 = name;
                // name1 is a per-iteration copy used inside the lambda.
                if (serializer.GetKeys().Any(k => name1.EndsWith("." + k.Key))) i++;
            }
            return i == 0;
        }

        /// <summary>
        /// Turns a selection expression into a Mongo query document: null yields an empty document,
        /// which matches everything; a top-level NOT wraps the translated operand in $nor; a
        /// logical expression is flattened into operands followed by its operator; any other value
        /// is treated as a single clause.
        /// </summary>
        private QueryDocument BuildQuery(IBooleanValue selectionExpression, CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {
            if (selectionExpression == null) return new QueryDocument();
            // NOT x selects the documents that x does not.
            if (selectionExpression is LogicalExpressionType && ((LogicalExpressionType)selectionExpression).ExpressionOperator == LogicalOperatorsEnum.NOT)
                return new QueryDocument("$nor", new BsonArray { BuildQuery((IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[0], collection, serializer, logger) });

            // Holds the flattened form: for (a AND b) AND c it becomes [a, b, c, AND], with the
            // operator last so that every operand has been translated before the operator is
            // applied.
            List<object> expression = new List<object>();

            if (selectionExpression is LogicalExpressionType)
            {
                    LinearizeExpression(((LogicalExpressionType)selectionExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[0],
                    ((LogicalExpressionType)selectionExpression).Operands.Count>1?(IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[1]:null, expression, serializer.Logger);
                expression.Add(((LogicalExpressionType)selectionExpression).ExpressionOperator);
            }
            else expression.Add(selectionExpression);

            // operands receives one translated document per clause, in the order the clauses
            // appear in the flattened list.
            var operands = new BsonArray();
            var jsonQuery = new QueryDocument();
            foreach (var op in expression)
            {
                if (op is LogicalOperatorsEnum) // capture operators
                {
                    // An OR stores the operand array under "$or", giving {$or: [qa, qb, qc]}.
                    if ((LogicalOperatorsEnum)op == LogicalOperatorsEnum.OR) jsonQuery.Add("$or", operands);
                    if ((LogicalOperatorsEnum)op == LogicalOperatorsEnum.NOT) jsonQuery.Add("$not", operands);
                    // Operand fields are merged into one document; a field that appears twice in
                    // an AND gets both conditions: x>1 AND x<5 is {x: {$gt: 1, $lt: 5}}.
                    if ((LogicalOperatorsEnum)op == LogicalOperatorsEnum.AND) // we don't need $and operators as these are the default when using a query document.
                    {
                        foreach (var operand in operands)
                        {
                            var operandBsonDocument = (BsonDocument)operand;
                            foreach (var name in operandBsonDocument.Names)
                            {
                                var val = name;
                                if (jsonQuery.Contains(val) && jsonQuery[val] is BsonDocument conditions && operandBsonDocument[val] is BsonDocument more) conditions.AddRange(more);
                                else jsonQuery.Add(val, operandBsonDocument[val]);
                            }
                        }
                    }
                }
                else if (op is BooleanExpressionType) operands.Add(BuildQuery(new BsonDocument(), (BooleanExpressionType)op, collection, serializer, logger));
                else if (op is BooleanAtomType) operands.Add(BuildQuery(new BsonDocument(), (BooleanAtomType)op, collection, serializer, logger));
                else LoggerWrapper(MajorEnum.Error,
                    MinorEnum.Parameter,
                    "Logical expression parameters must be a logical expression, a boolean expression or a boolean atom - scanning: {0}",
                    new object[] { op.ToString() }, logger);
            }

            // When no operator consumed the operands, as for a single clause, their fields are
            // copied straight into the query.
            if (jsonQuery.Names.Count() == 0)
            {
                foreach (var operand in operands)
                {
                    var operandBsonDocument = (BsonDocument)operand;
                    foreach (var name in operandBsonDocument.Names)
                    {
                        var val = name;
                        jsonQuery.Add(val, operandBsonDocument[val]);
                    }
                }
            }

            return jsonQuery;
        }

        /// <summary>
        /// Flattens a chain that uses a single operator into expression, in left-to-right order, by
        /// recursing into left and right operands that carry the same operator; a left operand with
        /// a different operator is logged and ends the flattening, while a right operand with a
        /// different operator is logged and still flattened.
        /// </summary>
        private static void LinearizeExpression(LogicalOperatorsEnum op, IBooleanValue lExpression, IBooleanValue rExpression, List<object> expression, LoggerDelegate logger)
        {
            if (op == LogicalOperatorsEnum.OR)
            {
                if (lExpression is LogicalExpressionType)
                {
                    if (((LogicalExpressionType)lExpression).ExpressionOperator == op)
                    {
                        LinearizeExpression(((LogicalExpressionType)lExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)lExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)lExpression).Operands[1], expression, logger);
                    }
                    else
                    {
                        // 'incorrect' nesting at this point.
                        logger(MajorEnum.Error, MinorEnum.NoAction, "Cannot linearize {0} {1} {2}", new object[] { rExpression.ToString(), op.ToString(), lExpression.ToString() });
                        // Returning here leaves expression holding only what was added so far;
                        // BuildQuery still appends the operator afterwards.
                        return;
                    }
                }
                else
                {
                    // (a or b) or c
                    expression.Add(lExpression);
                }
            }
            else if (op == LogicalOperatorsEnum.NOT)
            { 
                // not is unary so the rh operand is null
                expression.Add(((LogicalExpressionType)lExpression).ExpressionOperator);
                LinearizeExpression(((LogicalExpressionType)lExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)lExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)lExpression).Operands[1], expression, logger);
                expression.Add(op);
                return;
            }
            else if (op == LogicalOperatorsEnum.AND)
            {
                if (lExpression is LogicalExpressionType)
                {
                    if (((LogicalExpressionType)lExpression).ExpressionOperator == op)
                    {
                        LinearizeExpression(((LogicalExpressionType)lExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)lExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)lExpression).Operands[1], expression, logger);
                    }
                    else
                    {
                        // 'incorrect' nesting at this point.
                        logger(MajorEnum.Error, MinorEnum.NoAction, "Cannot linearize {0} {1} {2}", new object[] { rExpression.ToString(), op.ToString(), lExpression.ToString() });
                        // As with OR, the partial list is kept and the right operand is not added.
                        return;
                    }
                }
                else
                {
                    // (a and b) and c
                    expression.Add(lExpression);
                }
            }

            // rExpression operands
            if (rExpression is LogicalExpressionType)
            {
                    if (((LogicalExpressionType)rExpression).ExpressionOperator != op)
                    {
                        // 'incorrect' nesting at this point.
                        logger(MajorEnum.Error, MinorEnum.NoAction, "Cannot linearize {0} {1} {2}", new object[] { rExpression.ToString(), op.ToString(), lExpression.ToString() });
                    }
                    // The right operand is flattened with its own operator, so its clauses join
                    // the same list.
                    LinearizeExpression(((LogicalExpressionType)rExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)rExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)rExpression).Operands[1], expression, logger);
            }
            else
            {
                // (a or/and b) or/and c
                expression.Add(rExpression);
            }

            return;
        }

        /// <summary>
        /// Converts a literal atom into a CLR value that BsonValue.Create can take; a non-literal
        /// atom throws ArgumentException.
        /// </summary>
        private static Object GetLiteralValue(AtomType atom)
        {
            if (!atom.IsLiteral) throw new ArgumentException(string.Format("The atom {0} is of an unexpected type - literal expected", atom));

            // Dates are marked Local before conversion; the date, integer, boolean and float atoms
            // read .Value on a nullable AtomValue, so an atom without a value throws
            // InvalidOperationException; other literal atoms fall back to their ToString text.
            if (atom is DateTimeAtomType)
                return DateTime.SpecifyKind(((DateTimeAtomType)atom).AtomValue.Value, DateTimeKind.Local);
            else if (atom is StringAtomType)
                return ((StringAtomType)atom).AtomValue;
            else if (atom is IntegerAtomType)
                return ((IntegerAtomType)atom).AtomValue.Value;
            else if (atom is BooleanAtomType)
                return ((BooleanAtomType)atom).AtomValue.Value;
            else if (atom is FloatAtomType)
                return ((FloatAtomType)atom).AtomValue.Value;
            else
                return atom.ToString();
        }

        /// <summary>
        /// Rewrites SOME(set, clause) as a copy of the inner clause whose named operands are
        /// resolved against the set atom's name; any other operator is returned unchanged.
        /// </summary>
        private static BooleanExpressionType TransformSOME(BooleanExpressionType selectionExpression)
        {
            if (selectionExpression.ExpressionOperator != BooleanOperatorsEnum.SOME) return selectionExpression;
            var setAtom = (SetAtomType)selectionExpression.Operands[0];
            var expr = ((BooleanExpressionType)selectionExpression.Operands[1]);
            var newExpr = new BooleanExpressionType();
            newExpr.ExpressionOperator = expr.ExpressionOperator;
            // Only the first two operands are cloned, so the original clause is left unmodified by
            // ResolveName.
            newExpr.Operands.Add(expr.Operands[0].Clone());
            newExpr.Operands.Add(expr.Operands[1].Clone());
            if (expr.Operands[0].IsNamedValue) newExpr.Operands[0].ResolveName(setAtom.AtomName);
            if (expr.Operands[1].IsNamedValue) newExpr.Operands[1].ResolveName(setAtom.AtomName);
            return newExpr;
        }

        /// <summary>
        /// Translates the boolean expressions to a mongodb compatible json query.
        /// </summary>
        /// <param name="selectionExpressionIn">The selection expression.</param>
        /// <returns></returns>
        private BsonDocument BuildQuery(BsonDocument jsonQuery, BooleanExpressionType selectionExpressionIn, CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {
            // ALL adds no field, so the clause places no restriction on the query.
            if (selectionExpressionIn.ExpressionOperator == BooleanOperatorsEnum.ALL) return jsonQuery; // get all - need to pick up no expression as well

            var selectionExpression = TransformSOME(selectionExpressionIn);

            // Whichever operand is a named value is chosen, the first taking precedence; when both
            // operands are named, no literal is found and the clause is rejected below.
            AtomType named = (selectionExpression.Operands[0].IsNamedValue ? (AtomType)selectionExpression.Operands[0] :
                selectionExpression.Operands[1].IsNamedValue ? (AtomType)selectionExpression.Operands[1] :
                null);

            AtomType literal = (selectionExpression.Operands[0].IsLiteral ? (AtomType)selectionExpression.Operands[0] :
                selectionExpression.Operands[1].IsLiteral ? (AtomType)selectionExpression.Operands[1] :
                null);

            // A rejected clause is logged at Error level, which makes GetItems and the query-based
            // PurgeItems abandon the operation.
            if (named == null || literal == null)
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.Parameter, "Invalid boolean expression. Each boolean clause must consist of a literal and a named value: {0}", new object[] { selectionExpression.ToString() }, logger);
                return jsonQuery;
            }

            // The path is type-qualified by JsonTypedPath and then mapped to the stored field name
            // by the serializer.
            string path = JsonTypedPath(named.AtomName, collection);
            path = serializer.GetSerializeAsName(path);
         
            // Operators without a case leave jsonQuery unchanged, so such a clause places no
            // restriction.
            switch (selectionExpression.ExpressionOperator)
            {
                case BooleanOperatorsEnum.EQL:
                    // Equality is stored as a plain value: {path: literal}.
                    jsonQuery.Add(path, BsonValue.Create(GetLiteralValue(literal)));
                    break;
                case BooleanOperatorsEnum.NEQ:
                    jsonQuery.Add(path, new BsonDocument("$ne", BsonValue.Create(GetLiteralValue(literal))));
                    break;
                // The comparisons are stated from the first operand's viewpoint. With the name
                // first, "name GEQ 5" becomes $gte 5, and swapping the operands flips it
                // to $lte.
                case BooleanOperatorsEnum.GEQ:
                    if (named == selectionExpression.Operands[0])
                        jsonQuery.Add(path, new BsonDocument("$gte", BsonValue.Create(GetLiteralValue(literal))));
                    else
                        jsonQuery.Add(path, new BsonDocument("$lte", BsonValue.Create(GetLiteralValue(literal))));
                    break;
                case BooleanOperatorsEnum.GTR:
                    // With the literal first, "5 GTR Price" becomes Price $lt 5.
                    if (named == selectionExpression.Operands[0])
                        jsonQuery.Add(path, new BsonDocument("$gt", BsonValue.Create(GetLiteralValue(literal))));
                    else
                        jsonQuery.Add(path, new BsonDocument("$lt", BsonValue.Create(GetLiteralValue(literal))));
                    break;
                case BooleanOperatorsEnum.LEQ:
                    if (named == selectionExpression.Operands[0])
                        jsonQuery.Add(path, new BsonDocument("$lte", BsonValue.Create(GetLiteralValue(literal))));
                    else
                        jsonQuery.Add(path, new BsonDocument("$gte", BsonValue.Create(GetLiteralValue(literal))));
                    break;
                case BooleanOperatorsEnum.LSS:
                    // Likewise, "5 LSS Price" becomes Price $gt 5.
                    if (named == selectionExpression.Operands[0])
                        jsonQuery.Add(path, new BsonDocument("$lt", BsonValue.Create(GetLiteralValue(literal))));
                    else
                        jsonQuery.Add(path, new BsonDocument("$gt", BsonValue.Create(GetLiteralValue(literal))));
                    break;
                case BooleanOperatorsEnum.STARTSWITH:
                    // StartsWith requires the named value as the first operand; any other order is
                    // logged and adds nothing.
                    if (named != selectionExpression.Operands[0])
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.Parameter, "Invalid boolean expression. startswith operator must have a named value as it's first parameter: {0}", new object[] { selectionExpression.ToString() }, logger);
                        return jsonQuery;
                    }
                    // ^ in a string indicates beginning.
                    // "thisstring".StartsWith("Match this:") => "thisstring".Regex("^Match this:")
                    var bson=new BsonDocument("$regex", "^" + Regex.Escape(string.Format("{0}", GetLiteralValue(literal))));
                    // Regex.Escape makes special characters match themselves, so the literal "a.b"
                    // becomes the pattern ^a\.b.
                    jsonQuery.Add(path, bson);
                    break;
                case BooleanOperatorsEnum.CONTAINS:
                    if (named != selectionExpression.Operands[0])
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.Parameter, "Invalid boolean expression. Contains operator must have a named value as it's first parameter: {0}", new object[] { selectionExpression.ToString() }, logger);
                        return jsonQuery;
                    }
                    // Unanchored and without options, the pattern matches the escaped literal
                    // anywhere in the field, case-sensitively.
                    var bsonContains = new BsonDocument("$regex", Regex.Escape(GetLiteralValue(literal).ToString()));
                    jsonQuery.Add(path, bsonContains);
                    break;
            }

            return jsonQuery;
        }

        /// <summary>
        /// Translates a bare boolean atom: a named value becomes a test of that field against true,
        /// a literal false adds a clause on a field named "false", and a literal true adds nothing.
        /// </summary>
        private BsonDocument BuildQuery(BsonDocument jsonQuery, BooleanAtomType selectionExpression, CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {

            if (selectionExpression.AtomSource == AtomSourceEnum.namedValue) // boolean property has no expression
            {
                string path = JsonTypedPath(selectionExpression.AtomName, collection);
                // The boolean property is compared with the BSON boolean true.
                jsonQuery.Add(serializer.GetSerializeAsName(path), BsonBoolean.True);
            }
            else if (selectionExpression.AtomSource == AtomSourceEnum.literal)
            {
                // A literal with no value is treated like true and adds nothing.
                if (selectionExpression.AtomValue.HasValue && selectionExpression.AtomValue.Value == false)
                    jsonQuery.Add("false", "true"); // constant :)
            }
            else
                LoggerWrapper(MajorEnum.Error, MinorEnum.Parameter, "Invalid clause in the selection expression- the clause {0} is not of an expected type - only literals or named values are allowed", new object[] { selectionExpression }, logger);

            return jsonQuery;
        }

        /// <summary>
        /// Maps an atom name to a stored field path: "externalid" in any letter case becomes "_id";
        /// otherwise the first segment is replaced by the collection type's name and each later
        /// segment is followed by the type name of a non-leaf property, so "item.Customer.Name" on
        /// an Order collection gives "Order.Customer.Customer.Name".
        /// </summary>
        private static string JsonTypedPath(string path, CollectionType collection)
        {
            if (path.ToLower() == "externalid") return "_id";
            // return both the class names and property names in order to taverse down
            // generic types and to enable GetItems to filter out false matches.
            return collection.CollectionCompoundType.Name + JsonTypedPath(new List<string>(path.Split(new char[] { '.' })), collection.CollectionCompoundType);
        }

        private static string JsonTypedPath(List<string> path, Type aType)
        {
            // The first segment is dropped on every call: at the top level it is the segment
            // replaced by the type name, and deeper down it is the property that has just been
            // emitted.
            path.RemoveAt(0);
            if (path.Count == 0) return string.Empty;
            // Each remaining segment must name a public property of the current type; GetProperty
            // returns null for an unknown name, and reading PropertyType then throws
            // NullReferenceException.
            var nextProp = GetActualType(aType).GetProperty(path[0]);

            // Enums, strings and value types are leaves and get no type name appended; any other
            // property type adds ".TypeName".
            var rhs = ValueType(nextProp.PropertyType) ? string.Empty : "." + GetActualType(nextProp.PropertyType).Name;
            return "." + path[0] + rhs + JsonTypedPath(path, nextProp.PropertyType);
        }

        /// <summary>
        /// An enum or string is tested on the unwrapped type; everything else uses IsValueType of
        /// the type as given.
        /// </summary>
        private static bool ValueType(Type type)
        {
            var attype = GetActualType(type);
            if (attype.IsEnum) return true;
            if (attype.Name == "String") return true;
            return type.IsValueType;
        }

        /// <summary>
        /// Unwraps the element type for type paths: Nullable&lt;int&gt; gives int, any other
        /// generic type gives its first type argument (List&lt;Order&gt; gives Order), and an array
        /// gives its element type.
        /// </summary>
        private static Type GetActualType(Type t)
        {
            var returnType = Nullable.GetUnderlyingType(t) ?? t;
            if (t.IsGenericType) returnType = t.GetGenericArguments()[0];
            if (t.IsArray) returnType = t.GetElementType();
            return returnType;
        }

        #endregion
    }
}
