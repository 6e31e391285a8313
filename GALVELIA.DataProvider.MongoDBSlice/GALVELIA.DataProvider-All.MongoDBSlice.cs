/*
 * Stores child objects inside a "basket" property of parent documents in MongoDB and reads, saves
 * and purges them as slices, each pairing one child with its parent's external id. The constructor
 * opens the server and database and records the basket name. GetItems, PurgeItems and SaveItems
 * turn a selection expression into a Mongo query through BuildQuery and LinearizeExpression, then
 * read or change the basket of the matched parents. The serializers, basket types, slice type and
 * serialized basket name are cached in fields on first use and never reset, so one instance serves
 * a single slice type and parent collection. Stream properties are kept as GridFS files under the
 * root "<collection>_filedata", named "<parent id>.<seed key>", and an optional caching provider
 * is read and kept in step after each operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALVELIA.Common;
using GALVELIA.RulesEngine;
using GALVELIA.Simple;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using MongoDB.Driver.GridFS;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
/// <summary>
/// Implements the MongoDBSlice provider.
/// </summary>
namespace GALVELIA.DataProvider.MongoDBSlice
{
    /// <summary>
    /// A MongoDB DataProvider which can provide compound slices of connected objects
    /// </summary>
    public class DataProvider : GALVELIA.Simple.DataProvider, IDataProvider
    {
        /// <summary>
        /// Server handle set only in the constructor; it stays null when the connection type is
        /// rejected or creation throws.
        /// </summary>
        private readonly MongoServer  _mongo;
        /// <summary>
        /// Database handle used for every collection and GridFS access; like the server handle it
        /// stays null if the constructor fails.
        /// </summary>
        private readonly MongoDatabase _mongoDB;
        /// <summary>
        /// Name of the property on the parent type that holds the children, used both for
        /// reflection lookups and for building document paths.
        /// </summary>
        private readonly string _basketName;
        /// <summary>
        /// Last segment of the serialized basket path, filled once by GetSerializeAsBasketName and
        /// reused for every later call whatever parent type name is passed.
        /// </summary>
        private string _serializeAsBasketName;
        /// <summary>
        /// Set by Validate(collection): true when the basket property type does not implement
        /// IList, so the basket holds one child rather than an array and update paths omit the
        /// positional "$".
        /// </summary>
        private bool _singleValuedBasket;
        /// <summary>
        /// Parent type recorded by the first successful Validate(collection); Validate(slice)
        /// compares slice parent types against it.
        /// </summary>
        private Type _collectionType;
        /// <summary>
        /// Element type of the basket property after unwrapping arrays, generics and Nullable; a
        /// slice's child must be assignable to it.
        /// </summary>
        private Type _basketType;
        /// <summary>
        /// Closed CIP4SliceType&lt;,&gt; built on the first MakeSlice call and reused for every
        /// later slice.
        /// </summary>
        private Type _sliceType;
        /// <summary>
        /// Bson serializer for the child type (the first generic argument of the slice type), built
        /// once by GetChildSerializer.
        /// </summary>
        private ISerializerType _childSerializer;
        /// <summary>
        /// Bson serializer for the parent type (the second generic argument of the slice type),
        /// built once by GetContainerSerializer.
        /// </summary>
        private ISerializerType _containerSerializer;
        /// <summary>
        /// Optional second provider consulted before reads and kept in step after writes and
        /// purges; null means no caching.
        /// </summary>
        private IDataProvider Cache { get; set; }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Connects to the server named by a CIP4MongoDBSliceConnectionAttribute; any other
        /// connection type is logged and leaves the provider without a database.
        /// </summary>
        public DataProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
            : base(dataProviderConnection)
        {
            this.Cache = cachingProvider;
            
            // The early return leaves the readonly handles and the basket name unassigned, so
            // later calls on this instance have no database to use.
            if (!(dataProviderConnection is CIP4MongoDBSliceConnectionAttribute))
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.Initialize, "{0} is not an acceptable connection type", new object[] {dataProviderConnection.ToString()}, logger);
                return;
            }
            LoggerWrapper(MajorEnum.Informational, MinorEnum.ServerInit, "Initalizing Provider: {0}", new object[] {dataProviderConnection}, logger);
            var mongoDBconnection = (CIP4MongoDBSliceConnectionAttribute) dataProviderConnection;

            try
            {
                this.ConnectionString = mongoDBconnection.ToString();
                // The URL carries only server and port; the database is chosen from the server
                // afterwards.
                this._mongo = MongoServer.Create(string.Format("mongodb://{0}:{1}",mongoDBconnection.Server,mongoDBconnection.Port));

                // Timeout is read as milliseconds and cut to whole seconds by integer division,
                // e.g. 2500 gives a 2-second connect timeout; zero or negative keeps the driver
                // default.
                if (mongoDBconnection.Timeout > 0) this._mongo.Settings.ConnectTimeout = new TimeSpan(0,0,0,mongoDBconnection.Timeout/1000);

                this._mongoDB = this._mongo[mongoDBconnection.Database];
                this._basketName = mongoDBconnection.Basket;
            }
            catch (Exception e)
            {
                // The exception is only logged, not rethrown, so the caller receives a provider
                // whose handles may be unset.
                LoggerWrapper(MajorEnum.Error, MinorEnum.ServerInit,"Error initializing MongoDB: {0}", new object[]{e},logger);
            }
        }
        /// <summary>
        /// Delete all items in a collection and its stored files
        /// </summary>
        /// <param name="collection">The collection</param>
        /// <param name="logger">the logger delegate</param>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            // A false answer from the logger at start aborts the whole operation before anything
            // is removed.
            if (!LoggerWrapper(MajorEnum.Informational, MinorEnum.Start, "Started {0}", new object[]{MinorEnum.DeleteCollection}, logger))
                return;
            if (!Validate(collection))
                return;
            // Removes every document of the collection with an empty query, then every GridFS file
            // stored under the collection's "_filedata" root.
            MongoCollection coll = this._mongoDB[collection.Name];

            coll.Remove(new QueryDocument(), RemoveFlags.None);

            var gridfs = new MongoGridFS(this._mongoDB,new MongoGridFSSettings{Root = collection.Name+"_filedata"});

            gridfs.Delete(new QueryDocument());
            
            LoggerWrapper(MajorEnum.Audit, MinorEnum.DeleteCollection, "Collection deleted {0}", new object[] { collection }, logger);
            return;
        }
        /// <summary>
        /// Retrieves a set of items from MongoDB matching the selectionExpression
        /// </summary>
        /// <param name="collection">The name of the collection containing the items</param>
        /// <param name="selectionExpression">The selection expression</param>
        /// <param name="cursor">The GALVELIA cursor object</param>
        /// <returns>An enumerable collection of items retrieved from the database</returns>
        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            // The same list is returned on every path, so an early exit yields an empty result
            // rather than null.
            var retVal = new List<object>();
            if (!LoggerWrapper(MajorEnum.Informational, MinorEnum.Start, "Started {0}",new object[]{MinorEnum.GetCollection}, cursor.Logger)) 
                return retVal;
            if (!Validate(collection))
                return retVal;
            try
            {
                

                // Both serializers come from the cursor parent's wrapper type, which must be a
                // CIP4SliceType<,>; they are cached, so the first cursor's type is used for all
                // later calls.
                var containerSerializer = GetContainerSerializer(cursor.Parent.GetWrapperType(), cursor.Logger);
                var childSerializer = GetChildSerializer(cursor.Parent.GetWrapperType(), cursor.Logger);
                // The cache is asked only when the expression pins an external id; a non-empty
                // answer is returned at once and Mongo is not queried.
                var externalID = GetExternalIdValueFromSelectionExpression(selectionExpression,containerSerializer);
                if (Cache != null && !string.IsNullOrEmpty(externalID))
                {
                    retVal.AddRange(Cache.GetItems(collection, selectionExpression,cursor));
                    if (retVal.Count > 0)
                    {
                        LoggerWrapper(MajorEnum.Informational, MinorEnum.CacheHit, "Cache hit: {0}", new object[]{retVal[0]}, cursor.Logger);
                        return retVal;
                    }
                }

                int maxId;

                int.TryParse(cursor.Marker, out maxId);

                // The logger passed to BuildQuery flips this flag when any Error is reported while
                // building the query, so a bad expression stops the read before Mongo is touched.
                var whatToDo = LoggerResponseEnum.NoAction;

                var jsonQuery = BuildQuery(selectionExpression, collection, containerSerializer,
                (MajorEnum status, MinorEnum minorStatus, string message, object[] paras) =>
                {
                    cursor.Logger(status, minorStatus, message, paras);
                    if (status == MajorEnum.Error) whatToDo = LoggerResponseEnum.Break;
                    return LoggerResponseEnum.NoAction;
                });
                // The query is logged as JSON before the error check, so even an abandoned query
                // appears in the log.
                cursor.Logger(MajorEnum.Informational, MinorEnum.MongoQuery, "Mongo query:{0}", new object[] { jsonQuery.ToJson() });

                if (whatToDo == LoggerResponseEnum.Break)
                    return retVal;

                // With FailOnLinearSearch set, a query on no serialized key is reported as an
                // error; the read still goes on if the logger answers true.
                if (cursor.FailOnLinearSearch && IsLinearSearch(jsonQuery, containerSerializer))
                {
                    if (!LoggerWrapper(MajorEnum.Error,MinorEnum.IsLinearSearch, "Failed on linear search accessing {0}", new object[]{collection}, cursor.Logger))
                        return retVal;
                }

                MongoCollection coll = this._mongoDB[collection.Name];

                // Paging applies to parent documents, not to slices: page 3 with page size 20
                // skips 40 parents and reads at most 20, each of which may yield several slices.
                var mongoCursor = coll.FindAs<BsonDocument>(jsonQuery);
                mongoCursor.SetBatchSize(cursor.PageSize);
                mongoCursor.SetLimit(cursor.PageSize);
                mongoCursor.SetSkip((int)((cursor.PageNumber - 1) * cursor.PageSize));

                var fieldsBuilder = new FieldsBuilder();
                // Only the basket path "<parent type>.<basket>" in serialized form is projected;
                // MongoDB still returns _id, which gives the parent external id and the stream
                // file names.
                fieldsBuilder.Include(containerSerializer.GetSerializeAsName(string.Format("{0}.{1}", collection.CollectionCompoundType.Name, _basketName)));
                mongoCursor.Fields = fieldsBuilder;
                
                // Children do not carry the parent id, so the external id test is stripped and the
                // rest of the expression is checked in memory against each child.
                var externalIdRemovedSelectionExpression = RemoveExternalIDFromSelectionExpression(selectionExpression);
                
                foreach (BsonDocument doc in mongoCursor)
                {
                    // Empty documents and documents whose first element is "$err" are logged and
                    // produce no slices.
                    if (doc.ElementCount == 0)
                        LoggerWrapper(MajorEnum.Error,MinorEnum.GetCollection,"Find returned an empty document from collection {0}, selection expression {1}",new object[]{collection.Name,selectionExpression},cursor.Logger);
                    else if (doc.First().Name == "$err")
                        LoggerWrapper(MajorEnum.Error, MinorEnum.GetCollection, "Find in collection {0}, selection expression {1} encountered an error", new object[] { collection.Name, selectionExpression, doc.ToString() }, cursor.Logger);
                    else
                    {
	                    // The parent's serialized subdocument is cast to BsonDocument, so a parent
	                    // stored as anything else makes the cast throw.
	                    var containerValue = doc[containerSerializer.GetSerializeAsName(collection.CollectionCompoundType.Name)];
                        // A container without a basket has no children to list.
	                    if (!((BsonDocument)containerValue).TryGetValue(GetSerializeAsBasketName(containerSerializer, collection.CollectionCompoundType.Name), out BsonValue value)) continue;
                        // An array basket is scanned entry by entry and each matching entry
                        // becomes a slice; a single-valued basket yields at most one slice per
                        // parent.
                        if (value is BsonArray)
                        {
                            foreach ( var value2 in value.AsBsonArray)
                            {
                                // Each entry is deserialized once for the comparison and again for
                                // the returned slice, so the slice holds its own object.
                                var data = childSerializer.GetObjectForData(value2);
                                if (GALVELIA.Simple.DataProvider.CompareProperties(externalIdRemovedSelectionExpression, data, containerSerializer))
                                {
                                    var child = childSerializer.GetObjectForData(value2);
                                    // Slices from an array basket carry the full selection
                                    // expression as the third constructor argument, while
                                    // single-valued slices carry null.
                                    retVal.Add(MakeSlice(child,GetExternalIDFromDocument(doc),selectionExpression,  cursor.Parent.GetWrapperType()));
                                    // Streams are looked up by the parent document's _id string,
                                    // once for each matching child.
                                    GetItemsStreamResolver(childSerializer, collection, doc["_id"].ToString());
                                }
                            }
                        }
                        else
                        {
                            var child = childSerializer.GetObjectForData(value);
                            if (GALVELIA.Simple.DataProvider.CompareProperties(externalIdRemovedSelectionExpression, child, childSerializer))
                                retVal.Add(MakeSlice(child,GetExternalIDFromDocument(doc), null, cursor.Parent.GetWrapperType()));
                            // Here stream resolution runs for every parent reaching this branch,
                            // whether or not its child matched.
                            GetItemsStreamResolver(childSerializer, collection, doc["_id"].ToString());
                        }
                    }
                }
                // Every read that reaches Mongo writes its result to the cache, even when it is
                // empty.
                if (Cache != null)
                    Cache.SaveItems(retVal, collection, cursor.GetSerializer);
            } 
            finally
            {
                // Running in finally, the audit count is logged even when the read throws or
                // returns early.
                LoggerWrapper(MajorEnum.Audit, MinorEnum.GetCollection, "Get {0} items from {1}", new object[] { retVal.Count, collection.Name }, cursor.Logger);
            }
            return retVal;
        }
        /// <summary>
        /// This method purges all objects in the collection that are associated with each ExternalID
        /// There should only be a max of one such object per external ID
        /// </summary>
        /// <param name="externalIDs">List of externalIDs</param>
        /// <param name="collection">Collection to purge the objects from</param>
        /// <param name="getSerializer">A getSerializer delegate</param>
        public override void PurgeItems( IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // The serializer here only supplies the logger and the stream seeds used for file
            // removal: the child's, whose streams are stored under the parent's id.
            var serializer = GetChildSerializer(collection.Parent.GetWrapperType(), collection.Parent.Logger);
            // A false answer from the logger at start skips all deletions and the cache purge.
            if (!LoggerWrapper(MajorEnum.Informational, MinorEnum.Start, "Started {0}", new object[]{MinorEnum.PurgeItems}, serializer.Logger))
                return;
            MongoCollection coll = this._mongoDB[collection.Name];
            int numDeleted = 0;
            int numBeingDeleted = 0;

            // Each id gets up to five attempts, retried only on MongoConnectionException; any
            // other exception leaves the loop and the method.
            foreach (var item in externalIDs)
            {
                var retryCount = 0;
                Exception retryException = null;
                while (retryCount < 5)
                {
                    try
                    {
                        // Removes at most one document whose _id equals the id's string form;
                        // SafeMode.True makes the server report how many were removed.
                        numDeleted += coll.Remove(new QueryDocument("_id", item.ToString()), RemoveFlags.Single, SafeMode.True).DocumentsAffected;
						// Stream files named "<id>.<seed key>" are removed after the document;
						// this and the counter below run even when no document had that id.
						RemoveItemsStreamResolver(serializer, collection, item.ToString());
                        LoggerWrapper(MajorEnum.Informational, MinorEnum.DeleteItem, "deleted item {0}", new object[]{item}, serializer.Logger);
                        numBeingDeleted++;
                        break;
                    }
                    catch ( MongoConnectionException e)
                    {
                        retryCount++;
                        retryException = e;
                        LoggerWrapper(MajorEnum.Warning,MinorEnum.Retry, "Error purging item {0} retrying for the {1} time, exception was: ", new object[]{item, retryCount, e}, serializer.Logger);
                        // Backoff grows tenfold per failure: 10, 100, 1000, 10000 and 100000 ms
                        // after the first to fifth failures, so an id that never succeeds costs
                        // about 111 seconds.
                        Thread.Sleep((int)(Math.Pow(10, retryCount)));
                    }
                }
                // Five failed attempts leave retryCount at 5, which is the only way to leave the
                // loop without the break.
                if(retryCount == 5)
                    LoggerWrapper(MajorEnum.Error,MinorEnum.RetryExceeded,"retry count exceeded deleting {0}: {1}",new object[]{item,retryException},serializer.Logger);
            }
            // The cache is purged after Mongo, with the same ids, whatever the outcome of the
            // deletions.
            if (Cache != null)
                Cache.PurgeItems(externalIDs, collection, getSerializer);
            if (numDeleted == 0)
                LoggerWrapper(MajorEnum.Warning, MinorEnum.NotFound, "Nothing deleted from {0}", new object[] { collection.Name }, serializer.Logger);
            
            LoggerWrapper(MajorEnum.Informational, MinorEnum.Debug, "{0} items actually deleted from {1}", new object[]{numDeleted,collection.Name}, serializer.Logger);
            // numDeleted counts the documents removed, numBeingDeleted the ids handled.
            LoggerWrapper(MajorEnum.Audit,MinorEnum.PurgeItems,"{0} items deleted from {1}",new object[]{numBeingDeleted, collection.Name}, serializer.Logger);
            
            return;
        }
        /// <summary>
        /// This method purges all objects in the collection that match a SelectionExpression
        /// </summary>
        /// <param name="selectionExpression">The expression that objects to be purged must match</param>
        /// <param name="collection">Collection to purge the objects from</param>
        /// <param name="cursor">An GALVELIA cursor object</param>
        public override void PurgeItems( IBooleanValue selectionExpression, CollectionType collection,CursorType cursor)
        {
            // Start is logged under the GetCollection label; a false answer aborts before the
            // cache or Mongo is touched.
            if (!LoggerWrapper(MajorEnum.Informational, MinorEnum.Start, "Started {0}",new object[]{MinorEnum.GetCollection}, cursor.Logger ))
                return;
            try
            {
                var containerSerializer = GetContainerSerializer(cursor.Parent.GetWrapperType(), cursor.Logger);
                // The cached child serializer, as in GetItems; the linear search check below uses it too.
                var childSerializer = GetChildSerializer(cursor.Parent.GetWrapperType(), cursor.Logger);
                // The external id is looked for with the child serializer, while the query below
                // is built with the container serializer.
                var externalID = GetExternalIdValueFromSelectionExpression(selectionExpression, childSerializer);

                // The cache is purged first, before Mongo and before the expression is validated.
                if (Cache != null)
                {
                    Cache.PurgeItems(selectionExpression,collection, cursor);
                }

                // An expression that pins an external id removes exactly that parent document by
                // _id and skips query building.
                if (!string.IsNullOrEmpty(externalID))
                {
                    try
                    {
                        MongoCollection mongoCollection = this._mongoDB[collection.Name];
                        QueryDocument query = new QueryDocument(new BsonElement("_id", externalID));
                        var result = mongoCollection.FindAndRemove(query, null);
                        // RecordCount is 1 when the server reports the command as Ok and 0
                        // otherwise; the finally block then logs it.
                        cursor.RecordCount = result.Ok ? 1 : 0;
						return;
                    }
                    catch (FileNotFoundException)
                    {
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.NotFound, "Purge query didn't find anything {0}",
                                      new object[]{ selectionExpression }, cursor.Logger);
                        return;
                    }
                }
                
                // As in GetItems, an Error logged during query building flips this flag and stops
                // the purge.
                var whatToDo = LoggerResponseEnum.NoAction;

                var jsonQuery = BuildQuery(selectionExpression, collection, containerSerializer,
                (MajorEnum status, MinorEnum minorStatus, string message, object[] paras) =>
                {
                    cursor.Logger(status, minorStatus, message, paras);
                    if (status == MajorEnum.Error)
                        whatToDo = LoggerResponseEnum.Break;
                    return LoggerResponseEnum.NoAction;
                });
                cursor.Logger(MajorEnum.Informational, MinorEnum.MongoQuery, "Mongo query:{0}", new object[] { jsonQuery.ToJson() });
                if (whatToDo == LoggerResponseEnum.Break)
                    return;

                if (cursor.FailOnLinearSearch && IsLinearSearch(jsonQuery, childSerializer))
                {
                    if (!LoggerWrapper(MajorEnum.Error,MinorEnum.IsLinearSearch, "Failed on linear search accessing {0}", new object[]{collection}, cursor.Logger))
                        return;
                }

                MongoCollection coll = this._mongoDB[collection.Name];
                // Removes whole parent documents matching the query, not single basket entries;
                // SafeMode.True makes the count available.
                var result2 = coll.Remove(jsonQuery,SafeMode.True);

                cursor.RecordCount =  result2.DocumentsAffected;
            }
            finally
            {
                // Logs RecordCount in every case, including early returns where it was not set by
                // this call.
                LoggerWrapper(MajorEnum.Audit, MinorEnum.PurgeItems, "{0} items deleted from {1}", new object[] { cursor.RecordCount, collection.Name }, cursor.Logger);
            }
            return;
        }
        /// <summary>
        /// Saves the child object of each slice into the basket of its parent document, or removes the basket entry
        /// when the slice has no child object
        /// </summary>
        /// <param name="items">List of slices to save</param>
        /// <param name="collection">Collection to save the objects to</param>
        /// <param name="getSerializer">A getSerializer delegate</param>
        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // The serializers are taken from the collection's parent wrapper type before the start
            // log, so a wrong slice type throws even when the logger would abort.
            var containerSerializer = GetContainerSerializer(collection.Parent.GetWrapperType(), collection.Parent.Logger);
            var childSerializer = GetChildSerializer(collection.Parent.GetWrapperType(), collection.Parent.Logger);

            if (!LoggerWrapper(MajorEnum.Informational, MinorEnum.Start, "Started {0}",new object[]{MinorEnum.SaveItems} ,collection.Parent.Logger))
                return;
            if (!Validate(collection))
                return;
            MongoCollection coll = this._mongoDB[collection.Name];
            int count = 0;
            // A failed validation returns at once: earlier items stay written, the cache is not
            // updated and no audit entry is logged.
            foreach (var baseItem in items)
            {
                // The cast throws InvalidCastException for any item that is not an ICIP4SliceType.
                var item = (ICIP4SliceType)baseItem;
                if (!Validate(item,collection))
                    return;
                // Three cases: a child with a selection expression or a single-valued basket is
                // written with $set, any other child is appended with $push, and a slice without a
                // child has its basket entry removed with $unset.
                if ((item.ChildObject != null))
                {

                    if (item.SelectionExpression != null || _singleValuedBasket)
                    {
                        // used when the child has been stored using an query
                        var clause = (BsonDocument)childSerializer.GetDataForValue(item.ChildObject);
                        var arrayName = clause.Names.First();
                        string basket = "." + childSerializer.GetSerializeAsName(arrayName);
                        clause = (BsonDocument)clause[0];
                        // The filter combines the parent id, when given, with the fields of the
                        // query built from the slice's expression.
                        var theQuery = item.ParentId == null ? new QueryDocument() : (QueryDocument)new QueryDocument().Add("_id", item.ParentId.ToString());
                        var extraQuery = item.SelectionExpression == null ? new QueryDocument() : BuildQuery(item.SelectionExpression, collection, containerSerializer, collection.Logger);
                        theQuery.Add(extraQuery);
                        // With neither a parent id nor an expression the filter would match every
                        // parent, so the save is refused and the method returns.
                        if (theQuery.Count() == 0)
                        {
                            collection.Logger(MajorEnum.Error,MinorEnum.Save,"You must provide either a ParentId or a selection expression with a CIP4Slice save",new object[0]);
                            return;
                        }
                        // For a list basket the positional "$" targets the first array element
                        // matched by the filter, giving paths shaped like "Parent.Basket.$.Child".
                        if (!_singleValuedBasket)
                            basket = ".$"+basket;
                        
                        var update = new UpdateDocument();
                        // The target path joins the serialized parent type name, the last segment
                        // of the serialized basket name and the basket suffix.
                        update.Set("$set", new BsonDocument(String.Format("{0}.{1}{2}", containerSerializer.GetSerializeAsName(item.ParentType.Name), GetSerializeAsBasketName(containerSerializer,collection.CollectionCompoundType.Name), basket),clause));

                        coll.Update(theQuery, update, SafeMode.True);

                    }
                    else
                    {
                        // used when the child has been stored as an embeded document
                        var clause = (BsonDocument) childSerializer.GetDataForValue(item.ChildObject);
                    
                        var theQuery = item.ParentId == null ? new QueryDocument() : (QueryDocument)new QueryDocument().Add("_id", item.ParentId.ToString());
						if (theQuery.Count() == 0)
						{
						    collection.Logger(MajorEnum.Error,MinorEnum.Save,"You must provide either a ParentId or a selection expression with a CIP4Slice save",new object[0]);
						    return;
						}

                        // Streams are stored under the parent id before the document update, so a
                        // failed update still leaves the files written; this call needs a non-null
                        // ParentId.
                        SaveItemsStreamResolver(childSerializer, collection, item.ParentId.ToString());

                        var update = new UpdateDocument();
                        // $push appends to the basket array, so saving the same child twice stores
                        // two entries.
                        update.Set("$push", new BsonDocument(containerSerializer.GetSerializeAsName(String.Format("{0}.{1}",item.ParentType.Name,_basketName)), clause));

                        coll.Update(theQuery, update, SafeMode.True);
                    }
                }
                else
                {
                    // The removed field's name is the basket element type's name: the parent type
                    // and the basket property type are each unwrapped, then the name is
                    // serialized.
                    var clause = GetActualType(GetActualType(item.ParentType).GetProperty(_basketName).PropertyType).Name;
                    var arrayName = childSerializer.GetSerializeAsName(clause);
                    string basket = "." + arrayName;
                    var theQuery = item.ParentId == null ? new QueryDocument() : (QueryDocument)new QueryDocument().Add("_id", item.ParentId.ToString());
                                        var extraQuery = item.SelectionExpression == null ? new QueryDocument() : BuildQuery(item.SelectionExpression, collection, containerSerializer, collection.Logger);
                    theQuery.Add(extraQuery);

						if (theQuery.Count() == 0)
						{
						    collection.Logger(MajorEnum.Error,MinorEnum.Save,"You must provide either a ParentId or a selection expression with a CIP4Slice save",new object[0]);
						    return;
						}

						// As in the $set branch, list baskets address the matched element through
						// the positional "$".
						if (!_singleValuedBasket)
						    basket = ".$" + basket;
						
						var update = new UpdateDocument();
						// $unset with value 1 removes the field at "<serialized
						// Parent.basket>.$.<element name>"; the element's position in the array is
						// kept.
						update.Set("$unset", new BsonDocument(String.Format("{0}{1}", containerSerializer.GetSerializeAsName(String.Format("{0}.{1}", item.ParentType.Name, _basketName)), basket), 1));
						
						coll.Update(theQuery, update, SafeMode.True);
                }
                
                // Counts slices handled in either branch, not documents changed on the server.
                count++;
                LoggerWrapper(MajorEnum.Informational, MinorEnum.UpdateItem, "Items {0} updated", new object[] { item.ToString() },collection.Parent.Logger);
            }
            // The cache receives all items only after every one has been written to Mongo.
            if (Cache != null)
                Cache.SaveItems(items, collection, getSerializer);

            LoggerWrapper(MajorEnum.Audit, MinorEnum.SaveItems, "{0} items saved in {1}", new object[] { count, collection.Name }, collection.Parent.Logger);
            return;
        }

        /// <summary>
        /// Does nothing; the server handle is not closed here.
        /// </summary>
        public void Terminate(LoggerDelegate logger)
        {
        }

        #region private methods
        /// <summary>
        /// Gets the 'SerializeAs' name of the last segment of the basket path
        /// </summary>
        private string GetSerializeAsBasketName(ISerializerType parentSerializer, string parentTypeName)
        {
            // Computed once: the serializer maps "<parent type>.<basket>" to a dotted name and
            // only the last segment is kept, e.g. a mapped "A.B" gives "B".
            if (string.IsNullOrEmpty(_serializeAsBasketName))
            {
                string temp = parentTypeName + "." +_basketName;
                temp = parentSerializer.GetSerializeAsName(temp);
                var bits = temp.Split(new[]{'.'});
                _serializeAsBasketName = bits[bits.Length-1];
            }
            return _serializeAsBasketName;
        }
        /// <summary>
        /// Validates that the collection's type has the basket property and records the collection and basket types
        /// </summary>
        private bool Validate(CollectionType collection)
        {
            // Once the basket type is known, any collection is accepted without checks, so the
            // first successful call fixes the types for the instance.
            if (_basketType != null)
                return true;

            // A parent type without the basket property is logged and rejected before any field is
            // set.
            if (collection.CollectionCompoundType.GetProperty(_basketName) == null)
            {
                collection.Logger(MajorEnum.Error, MinorEnum.Validate, "The basket property {0} is not a property of the slice parent collection's type {1}", new object[] {_basketName,collection.CollectionCompoundType.FullName});
                return false;
            }

            _collectionType = collection.CollectionCompoundType;
            _basketType = GetActualType(collection.CollectionCompoundType.GetProperty(_basketName).PropertyType);

            // Arrays and List<T> implement IList and so give a multi-valued basket; a plain object
            // property gives a single-valued one.
            _singleValuedBasket = collection.CollectionCompoundType.GetProperty(_basketName).PropertyType.GetInterface("IList") == null;

            return true;
        }
        /// <summary>
        /// Validates that the slice's parent and child types agree with the collection and its basket
        /// </summary>
        private bool Validate(ICIP4SliceType slice, CollectionType collection)
        {
            if (!Validate(collection))
                return false;
            // Parent types must be identical; a subclass of the collection type is rejected.
            if (slice.ParentType != _collectionType)
            {
                collection.Logger(MajorEnum.Error, MinorEnum.Validate, "The slice parent type {0} does not agree with the collection's type {1}", new object[]{slice.ParentType.FullName,collection.CollectionCompoundType.FullName});
                return false;
            }
            if (slice.ChildObject != null) 
            {
                // A child is rejected unless its type is the basket type or derives from it.
                if (!_basketType.IsAssignableFrom(slice.ChildObject.GetType()))
                {
                    collection.Logger(MajorEnum.Error, MinorEnum.Validate, "The slice childObject type {0} does not agree with the basket type {1}", new object[] { slice.ChildObject.GetType().FullName, collection.CollectionCompoundType.FullName});
                    return false;                    
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the a selection expression in which all the externalid test (a valuenamedtype) for eql has been removed
        /// </summary>
        private static IBooleanValue RemoveExternalIDFromSelectionExpression(IBooleanValue selectionExpression)
        {
            // Returns null when the whole expression was an external id test, so callers treat a
            // null result as "no further condition".
            if (selectionExpression == null)
                return null;
            // Anything other than a logical or boolean expression, such as an atom, is returned
            // unchanged.
            if (!(selectionExpression is LogicalExpressionType) && !(selectionExpression is BooleanExpressionType))
                return selectionExpression;

            if (selectionExpression is LogicalExpressionType) 
            {
                // Each side is reduced on its own and the side that vanishes is dropped, e.g.
                // (ExternalID eql 'x') AND (Price gtr 5) reduces to Price gtr 5.
                var lExpression = RemoveExternalIDFromSelectionExpression((IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[0]);
                var rExpression = RemoveExternalIDFromSelectionExpression((IBooleanValue) ((LogicalExpressionType)selectionExpression).Operands[1]);
                if (lExpression == null && rExpression == null)
                    return null;
                if (lExpression == null)
                    return rExpression;
                if (rExpression == null)
                    return lExpression;
                // When neither side held an external id test the original expression is kept
                // whole; when one side did, only the other side survives; when a nested side lost
                // one, the reduced sides are joined again.
                if (lExpression == ((LogicalExpressionType)selectionExpression).Operands[0] && rExpression == ((LogicalExpressionType)selectionExpression).Operands[1])
                    return selectionExpression;
                return new LogicalExpressionType(((LogicalExpressionType)selectionExpression).ExpressionOperator, new List<IBooleanValue> { lExpression, rExpression });
            }
            
            // A comparison is dropped whole when either operand is the named value "ExternalID",
            // matched case-sensitively.
            foreach (var operand in ((BooleanExpressionType) selectionExpression).Operands) 
            {
                if (operand.IsNamedValue && ((AtomType)operand).AtomName == "ExternalID")
                {
                    // Any operator other than EQL on the external id throws ArgumentException
                    // rather than being filtered.
                    if (!(((BooleanExpressionType)selectionExpression).ExpressionOperator == BooleanOperatorsEnum.EQL))
                        throw new ArgumentException("Cannot use anything other than eql with externalid in a slice provider");

                    return null;
                }
            } 
            return selectionExpression;
        }

        private static ExternalIDType GetExternalIDFromDocument(BsonDocument doc)
        {
            // The _id string is split on '_' to form the id's parts, e.g. "a_b" gives the two
            // parts "a" and "b".
            var value = doc["_id"].ToString();
            return new ExternalIDType(value.Split(new[] {'_'}));
        }

        private object MakeSlice(object child, ExternalIDType parentID, IBooleanValue childIndex, Type cip4SliceType)
        {
            // Built from the first caller's wrapper type and reused, so later calls ignore the
            // type they pass.
            if (_sliceType == null)
            {
                _sliceType = typeof(CIP4SliceType<,>).MakeGenericType(cip4SliceType.GetGenericArguments());
            }
            // The constructor arguments are matched by Activator, so a CIP4SliceType<,> must have
            // a constructor taking the child, the parent id and the expression in that order.
            return Activator.CreateInstance(_sliceType,new object[] {child, parentID, childIndex});
        }
        private ISerializerType GetChildSerializer(Type cip4SliceType, LoggerDelegate logger)
        {
            // Cached after the first call; later calls return it whatever type or logger they
            // pass.
            if (_childSerializer != null)
                return _childSerializer;

            // A non-generic type makes GetGenericTypeDefinition throw InvalidOperationException
            // before this check can report it.
            if (cip4SliceType.GetGenericTypeDefinition() != typeof(CIP4SliceType<,>))
                throw new ApplicationException(string.Format("{0} is not an acceptable slice type",cip4SliceType.FullName));
            var type = cip4SliceType.GetGenericArguments()[0];
            
            var stypes = new[] { type };
            // A StrongWrapper of the child type is created with the logger only to obtain its Bson
            // serializer.
            Type swt = typeof(StrongWrapper<>).MakeGenericType(stypes);
            object wrapper = Activator.CreateInstance(swt, new object[]{logger});

            _childSerializer = ((StrongWrapperBase) wrapper).GetSerializer(SerializerKindEnum.Bson);
            return _childSerializer;
        }

        private ISerializerType GetContainerSerializer(Type cip4SliceType, LoggerDelegate logger)
        {
            // Cached like the child serializer, but built from the second generic argument, the
            // parent type.
            if (_containerSerializer != null)
                return _containerSerializer;

            if (cip4SliceType.GetGenericTypeDefinition() != typeof(CIP4SliceType<,>))
                throw new ApplicationException(string.Format("{0} is not an acceptable slice type",cip4SliceType.FullName));
            // The second generic argument is the container type whose documents hold the basket.
            var type = cip4SliceType.GetGenericArguments()[1];
            
            var stypes = new[] { type };
           Type swt = typeof(StrongWrapper<>).MakeGenericType(stypes);
            object wrapper = Activator.CreateInstance(swt, new object[]{logger});

            _containerSerializer = ((StrongWrapperBase) wrapper).GetSerializer(SerializerKindEnum.Bson);
            return _containerSerializer;
        }
        #endregion
        #region StreamFileHandling
        /// <summary>
        /// This method decodes a hex encoded string into a byte array
        /// </summary>
        /// <param name="val">Hex encoded string</param>
        /// <returns>Decoded string in a byte array</returns>
        protected static byte[] DecodeHex(string val)
        {
            // Each pair of hex digits gives one byte, e.g. "0aff" gives 0x0a and 0xff; a pair that
            // is not valid hex is stored as 0.
            int len = val.Length;
            var data = new byte[len / 2];
            for (var i = 0; i < len; i += 2)
            {
                try
                {
                    data[i / 2] = Convert.ToByte(val.Substring(i, 2), 16);
                }
                catch
                {
                    data[i / 2] = 0;
                }
            }
            return data;
        }
        
        /// <summary>
        /// If there are any streams that need to be handled this method will attempt to delete the associated file
        /// </summary>
        /// <param name="serializer">Serializer object</param>
        /// <param name="collection">Current collection</param>
        /// <param name="externalID">ExternalID of the item we are checking</param>
        private void RemoveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            // Runs once per stream seed the serializer holds and deletes the file
            // "<externalID>.<seed key>" from the collection's "_filedata" GridFS.
            foreach (var item in serializer.StreamSeeds)
            {
                var streamFile = externalID + "." + item.Key;
                var gridfs = new MongoGridFS(this._mongoDB,new MongoGridFSSettings{Root = collection.Name+"_filedata"});
                var fileInfo = new MongoGridFSFileInfo(gridfs, streamFile);
                fileInfo.Delete();
            }
        }
        /// <summary>
        /// If there are any streams that need to be handled this method will open the associated stored file
        /// and attach it to the object's stream property
        /// </summary>
        /// <param name="serializer">Serializer object</param>
        /// <param name="collection">Current collection</param>
        /// <param name="externalID">ExternalID of the item we are checking</param>
        private void GetItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            foreach (var item in serializer.StreamSeeds)
            {
                try
                {
                    // Seeds with no target object are skipped, so only objects that have a stream
                    // property get a file attached.
                    if (item.Value.Value == null)
                    {
                        continue;
                    }
                    var streamFile = externalID + "." + item.Key;
                    var gridfs = new MongoGridFS(this._mongoDB,new MongoGridFSSettings{Root = collection.Name+"_filedata"});
                    // Path.GetFileName keeps only the final file-name part of the stream name
                    // before opening the GridFS file for reading.
                    var streamFileInfo = gridfs.OpenRead(Path.GetFileName(streamFile));
	                    
                    // reattach the stream to the object; the property must be writable
                    item.Value.Key.SetValue(item.Value.Value,streamFileInfo, new object[0]);
                    
                    
                }
                catch (IOException e)
                {
                    // A missing file (or directory) is logged; any other failure while opening the
                    // file escapes to the caller.
                    serializer.Logger(MajorEnum.Warning, MinorEnum.Unknown, "Cannot find file for property, file path is {0} - {1}", new object[] {externalID + "." + item.Key, e.Message});
                    // After a logged missing file the loop goes on with the next seed, so one
                    // missing stream does not stop the rest.
                    continue;
                }
            }
        }

        /// <summary>
        /// If there are any streams that need to be handled this method will copy each stream
        /// into a stored file
        /// </summary>
        /// <param name="serializer">Serializer object</param>
        /// <param name="collection">Current collection</param>
        /// <param name="externalID">ExternalID of the item we are checking</param>
        private void SaveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            // Each seed with a target object is copied into a new GridFS file named
            // "<externalID>.<seed key>".
            foreach (var item in serializer.StreamSeeds)
            {
                if (item.Value.Value == null)
                {
                    continue;
                }
                var streamFile = externalID + "." + item.Key;
                var gridfs = new MongoGridFS(this._mongoDB,new MongoGridFSSettings{Root = collection.Name+"_filedata"});
                // The GridFS write stream is owned by the using block, which disposes it even if
                // copying throws.
                var writeStream = gridfs.Create(Path.GetFileName(streamFile));
                using (writeStream)
                { 
	                var stream = (Stream) item.Value.Value;
	                // Copies in 2048-byte chunks until Read returns 0, e.g. a 5000-byte stream is
	                // written as 2048, 2048 and 904 bytes.
	                var buffer = new byte[2048];
	                int bytes;
	                while ((bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
	                {
	                    writeStream.Write(buffer, 0, bytes);
	                }
	                // The source stream is closed and disposed here, so the caller's stream cannot
	                // be read again after a save.
	                stream.Close();
	                writeStream.Close();
	                stream.Close();
	                stream.Dispose();
                }
            }
        }
        #endregion
        #region LinearSearchInterrogation
        /// <summary>
        /// checks to see if this jsonQuery is going to result in a linear search b/c the serializer "schema" doesnt contain the constituents fo the query
        /// </summary>
        private static bool IsLinearSearch(BsonDocument jsonQuery, ISerializerType serializer)
        {
            // Only top-level field names are checked; a clause nested in $and or $nor is not
            // looked at.
            var count = 0;
            foreach (var name in jsonQuery.Names)
            {
                // $or and $not at the top level always count as linear searches.
                if (name == "$or")
                    return true;
                if (name == "$not")
                    return true;
                // A field counts when its path ends in "." plus one of the serializer's keys, e.g.
                // "Order.Name" with key "Name".
                if (serializer.GetKeys().Any(k => name.EndsWith("." + k.Key)))
                    count++;
            }
            // The query is linear only when no top-level field matched a key.
            return count == 0;
        }
        #endregion
        #region SelectionExpressionHandling
        /// <summary>
        /// Converts a selection expression into a query document; a logical expression is flattened
        /// into operands followed by its operator, each comparison becomes a one-field document,
        /// and the operator then combines them.
        /// </summary>
        private QueryDocument BuildQuery(IBooleanValue selectionExpression, CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {
            // No expression gives an empty query, which matches every document.
            if (selectionExpression == null)
                return new QueryDocument();
            // NOT x selects the documents that x does not.
            if (selectionExpression is LogicalExpressionType && ((LogicalExpressionType)selectionExpression).ExpressionOperator == LogicalOperatorsEnum.NOT)
                return new QueryDocument("$nor", new BsonArray { BuildQuery((IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[0], collection, serializer, logger) });
            // The list is in postfix order: all clauses first, then the operator that joins them.
            var list = new List<object>();
            if (selectionExpression is LogicalExpressionType)
            {
                // A one-operand logical expression passes null as the right side.
                LinearizeExpression(((LogicalExpressionType)selectionExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)selectionExpression).Operands[0], (IBooleanValue)(((LogicalExpressionType)selectionExpression).Operands.Count>1 ? ((LogicalExpressionType)selectionExpression).Operands[1] : null), list, serializer.Logger);
                list.Add(((LogicalExpressionType)selectionExpression).ExpressionOperator);
            }
            else
                list.Add(selectionExpression);

            var expressions = new BsonArray();
            var query = new QueryDocument();

            // Because the operator is last, every clause is already in expressions when it is
            // combined.
            foreach (object item in list)
            {
                // the item is a literal representing the operator
                if (item is LogicalOperatorsEnum)
                {
                    if ((LogicalOperatorsEnum)item == LogicalOperatorsEnum.OR)
                        query.Add("$or",expressions);
                    if ((LogicalOperatorsEnum)item == LogicalOperatorsEnum.NOT)
                        query.Add("$not",expressions);
                    if ((LogicalOperatorsEnum)item == LogicalOperatorsEnum.AND)
                    {
                        // And merges clauses into one document; a field that appears twice gets
                        // both conditions: x>1 AND x<5 is {x: {$gt: 1, $lt: 5}}.
                        foreach (BsonDocument value in expressions)
                        {
                            foreach (var name in value.Names)
                            {
                                var temp = name;
                                if (query.Contains(temp) && query[temp] is BsonDocument conditions && value[temp] is BsonDocument more) conditions.AddRange(more);
                                else query.Add(temp,value[temp]);
                            }
                        }
                    }
                }
                else if (item is BooleanExpressionType) // it not one of those then its a normal expression
                    expressions.Add(BuildQuery(new BsonDocument(), (BooleanExpressionType)item,collection,serializer,logger));
                else if (item is BooleanAtomType) // it not one of those then its a normal expression
                    expressions.Add(BuildQuery(new BsonDocument(), (BooleanAtomType)item,collection,serializer,logger));
                else
                    LoggerWrapper(MajorEnum.Error, MinorEnum.BuildQuery, "Logical expression parameters must be a logical expression, a boolean expression or a boolean atom - scanning: {0}", new object[]{item.ToString()}, logger);
            }
            // unlikely but possible
            if (query.Names.Count() == 0)
            {
                // With no operator applied, as for a single comparison, its fields become the
                // query: Price gtr 5 gives {"Parent.Price": {$gt: 5}}.
                foreach (BsonDocument value in expressions)
                {
                    foreach (var name in value.Names)
                    {
                        var temp = name;
                        query.Add(temp, value[temp]);
                    }
                }
            }
            return query;
        }

        /// <summary>
        /// This recursive method linearizes an expression tree into a flat list of its operands where
        /// the operands can recursively be themselves expressions; negations are surrounded by their operators
        /// </summary>
        private static void LinearizeExpression(LogicalOperatorsEnum op, IBooleanValue lExpression, IBooleanValue rExpression, List<object> expression, LoggerDelegate logger)
        {
            // AND and OR chains are flattened into the list, e.g. (a AND b) AND c gives a, b, c;
            // the caller appends the operator.
            if (op != LogicalOperatorsEnum.NOT)
            {
                if (lExpression is LogicalExpressionType)
                {
                    // A left side with a different operator, e.g. (a OR b) AND c, is logged as an
                    // Error and linearizing stops without adding the right side.
                    if (((LogicalExpressionType)lExpression).ExpressionOperator != op)
                    {
                        logger(MajorEnum.Error, MinorEnum.Unknown, "Cannot linearize {0} {1} {2}",
                                      new object[]
                                          {rExpression.ToString(), op.ToString(), lExpression.ToString()});
                        return;
                    }
                    LinearizeExpression(((LogicalExpressionType)lExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)lExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)lExpression).Operands[1], expression, logger);
                }
                else
                {
                    expression.Add(lExpression);
                }
            }
            else
            {
                // For NOT the inner operator is added first, then its operands, then NOT, so NOT
                // surrounds its inner clauses; the left operand must be a logical expression for
                // the casts.
                if (op == LogicalOperatorsEnum.NOT)
                {
                    expression.Add(((LogicalExpressionType) lExpression).ExpressionOperator);
                    LinearizeExpression(((LogicalExpressionType) lExpression).ExpressionOperator,(IBooleanValue) ((LogicalExpressionType) lExpression).Operands[0],(IBooleanValue) ((LogicalExpressionType) lExpression).Operands[1],expression,logger);
                    expression.Add(op);
                    return;
                }
            }
            if (rExpression is LogicalExpressionType)
            {
                // A mismatched right side is logged but still flattened into the list.
                if (((LogicalExpressionType)rExpression).ExpressionOperator != op)
                {
                    logger(MajorEnum.Error, MinorEnum.Unknown, "Cannot linearize {0} {1} {2}",
                                      new object[]
                                          {rExpression.ToString(), op.ToString(), lExpression.ToString()});
                }
                LinearizeExpression(((LogicalExpressionType)rExpression).ExpressionOperator, (IBooleanValue)((LogicalExpressionType)rExpression).Operands[0], (IBooleanValue)((LogicalExpressionType)rExpression).Operands[1], expression, logger);
            }
            else
            {
                expression.Add(rExpression);
            }
        }

        /// <summary>
        /// Turns a literal atom into a value BsonValue.Create can wrap; non-literals throw
        /// ArgumentException.
        /// </summary>
        private static object GetLiteralValue(AtomType atom)
        {
            if (!(atom.IsLiteral))
                throw new ArgumentException(string.Format("The atom {0} is of an unexpected type - literal expected", atom));
            
            // SpecifyKind only labels the time as Local; the clock value is not converted.
            if (atom is DateTimeAtomType)
                return DateTime.SpecifyKind(((DateTimeAtomType)atom).AtomValue.Value, DateTimeKind.Local);
            if (atom is StringAtomType)
                    return ((StringAtomType)atom).AtomValue;
            if (atom is IntegerAtomType)
                    return ((IntegerAtomType)atom).AtomValue.Value;
            if (atom is BooleanAtomType)
                    return ((BooleanAtomType)atom).AtomValue.Value;
            if (atom is FloatAtomType)
                    return ((FloatAtomType)atom).AtomValue.Value;

            // Literal types not listed fall back to their string form.
            return atom.ToString();
        }
        private BsonDocument BuildQuery(BsonDocument jsonQuery, BooleanExpressionType selectionExpression,CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {
            // The named value and the literal are found in either operand position; operand1 is
            // the field, operand2 the value.
            AtomType operand1 = ((BooleanExpressionType) selectionExpression).Operands[0].IsNamedValue ? (AtomType)((BooleanExpressionType)selectionExpression).Operands[0] : ((BooleanExpressionType) selectionExpression).Operands[1].IsNamedValue ? (AtomType)((BooleanExpressionType) selectionExpression).Operands[1] : null;
            AtomType operand2 = ((BooleanExpressionType) selectionExpression).Operands[0].IsLiteral ? (AtomType)((BooleanExpressionType) selectionExpression).Operands[0] : ((BooleanExpressionType) selectionExpression).Operands[1].IsLiteral ? (AtomType)((BooleanExpressionType) selectionExpression).Operands[1] :null;
            
            // Two named values or two literals cannot form a clause, so it is logged and the
            // document is returned unchanged.
            if (operand1 == null || operand2 == null)
            {
                base.LoggerWrapper(MajorEnum.Error,MinorEnum.BuildQuery,"Invalid boolean expression. Each boolean clause must consist of a literal and a named value: {0}",new object[]{selectionExpression.ToString()}, logger);
                return jsonQuery;
            }
            
            // The atom name becomes a typed document path, then the serializer maps it to stored
            // names.
            string jsonPath = JsonTypedPath(operand1.AtomName,collection);
            jsonPath = serializer.GetSerializeAsName(jsonPath);
            
            switch (selectionExpression.ExpressionOperator)
            {
                case BooleanOperatorsEnum.EQL:
                    jsonQuery.Add(jsonPath, BsonValue.Create(GetLiteralValue(operand2)));
                    break;
                case BooleanOperatorsEnum.NEQ:
                    jsonQuery.Add(jsonPath, new BsonDocument("$ne", BsonValue.Create(GetLiteralValue(operand2))));
                    break;
                case BooleanOperatorsEnum.GEQ:
                    // When the field is the right operand the comparison is mirrored: 5 GEQ Price
                    // means Price <= 5 and becomes $lte.
                    if (operand1 == ((BooleanExpressionType)selectionExpression).Operands[0])
                        jsonQuery.Add(jsonPath, new BsonDocument("$gte", BsonValue.Create(GetLiteralValue(operand2))));
                    else
                        jsonQuery.Add(jsonPath, new BsonDocument("$lte", BsonValue.Create(GetLiteralValue(operand2))));
                    break;
                case BooleanOperatorsEnum.GTR:
                    if (operand1 == ((BooleanExpressionType)selectionExpression).Operands[0])
                        jsonQuery.Add(jsonPath, new BsonDocument("$gt", BsonValue.Create(GetLiteralValue(operand2))));
                    else
                        jsonQuery.Add(jsonPath, new BsonDocument("$lt", BsonValue.Create(GetLiteralValue(operand2))));
                    break;
                case BooleanOperatorsEnum.LEQ:
                    if (operand1 == ((BooleanExpressionType) selectionExpression).Operands[0])
                        jsonQuery.Add(jsonPath, new BsonDocument("$lte", BsonValue.Create(GetLiteralValue(operand2))));
                    else
                        jsonQuery.Add(jsonPath, new BsonDocument("$gte", BsonValue.Create(GetLiteralValue(operand2))));
                    break;
                case BooleanOperatorsEnum.LSS:
                    if (operand1 == ((BooleanExpressionType) selectionExpression).Operands[0])
                        jsonQuery.Add(jsonPath, new BsonDocument("$lt", BsonValue.Create(GetLiteralValue(operand2))));
                    else
                        jsonQuery.Add(jsonPath, new BsonDocument("$gt", BsonValue.Create(GetLiteralValue(operand2))));
                    break;
                // An operator not listed in this switch adds no condition for the clause.
                case BooleanOperatorsEnum.STARTSWITH:
                    // this is indexable - regexes beginning with ^ are optimized to self index
                     if (operand1 != ((BooleanExpressionType)selectionExpression).Operands[0])
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.BuildQuery, "Invalid boolean expression. startswith operator must have a named value as it's first parameter: {0}", new object[]{selectionExpression.ToString()}, logger);
                        return jsonQuery;
                    }
                    // The literal is escaped and anchored, e.g. "a.b" becomes "^a\.b", so it
                    // matches only as a prefix.
                    var startsWith = new BsonDocument("$regex", "^" + Regex.Escape(string.Format("{0}", GetLiteralValue(operand2))));
                    jsonQuery.Add(jsonPath, startsWith);
                    break;
                case BooleanOperatorsEnum.CONTAINS:
                    // this is NOT indexable
                    if (operand1 != ((BooleanExpressionType)selectionExpression).Operands[0])
                    {
                        LoggerWrapper(MajorEnum.Error, MinorEnum.BuildQuery, "Invalid boolean expression. Contains operator must have a named value as it's first parameter: {0}", new object[]{selectionExpression.ToString()},logger);
                        return jsonQuery;
                    }
                    // The escaped literal is not anchored, so it matches anywhere in the field's
                    // text.
                    var contains = new BsonDocument("$regex", Regex.Escape(GetLiteralValue(operand2).ToString()));
                    jsonQuery.Add(jsonPath, contains);
                    break;
            }
            return jsonQuery;
        }

        private BsonDocument BuildQuery(BsonDocument jsonQuery, BooleanAtomType selectionExpression, CollectionType collection, ISerializerType serializer, LoggerDelegate logger)
        {
            // A named atom requires its field to equal boolean true.
            if (((AtomType)selectionExpression).AtomSource == AtomSourceEnum.namedValue)
            {
                string jsonPath = JsonTypedPath(((AtomType)selectionExpression).AtomName,collection);
                // A property atom is compared with the boolean true.
                jsonQuery.Add(serializer.GetSerializeAsName(jsonPath), BsonBoolean.True);
            }
            else if (((AtomType)selectionExpression).AtomSource == AtomSourceEnum.literal)
            {
                // A literal true adds no condition; a literal false adds a condition on a field
                // named "false" with the string "true".
                if (selectionExpression.AtomValue.HasValue && selectionExpression.AtomValue.Value == false) 
                    jsonQuery.Add("false","true");
            }
            else
                LoggerWrapper(MajorEnum.Error, MinorEnum.BuildQuery, "Invalid clause in the selection expression- the clause {0} is not of an expected type - only literals or named values are allowed", new object[]{selectionExpression},logger);
            return jsonQuery;
        }

        #endregion
        #region Utility
        // this method creates the json/bson typed path to an element in a query by using reflection to see if the
        // type is "ValueType" (not a class) or not (which requires a .Type .. extra segment
        private static string JsonTypedPath(string path, CollectionType collection)
        {
            // "externalid" in any letter case maps to the document key _id.
            if (path.ToLower() == "externalid")
                return "_id";

            // The first segment of the atom name is dropped by the recursion and replaced by the
            // parent type name, e.g. "Customer.Address.City" becomes
            // "Customer.Address.Address.City" when Address is a class.
            return collection.CollectionCompoundType.Name + JsonTypedPath(new List<string>(path.Split(new[] { '.' })), collection.CollectionCompoundType);
        }
        /// <summary>
        /// This returns the typed JSON path from aType to a dotted path in aType by using reflection to see if the
        /// type is "ValueType" (not a class) or not (which requires a .Type .. extra segment
        /// </summary>
        private static string JsonTypedPath(List<string> path, Type aType)
        {
            // Removing the head first means each level resolves the next segment against the type
            // reached so far.
            path.RemoveAt(0);
            if (path.Count == 0)
                return string.Empty;
            var p = GetActualType(aType).GetProperty(path[0]);
            // A property whose type is not a value gains an extra segment named after its
            // unwrapped type.
            var extra = ValueType(p.PropertyType) ? string.Empty : "." + GetActualType(p.PropertyType).Name;
            return "." + path[0] + extra + JsonTypedPath(path,p.PropertyType);
        }

        /// <summary>
        /// Decides whether a path segment needs the extra type-name segment added by JsonTypedPath.
        /// </summary>
        private static bool ValueType(Type type)
        {
            var t = GetActualType(type);
            // Enums and strings count as values even though string is a class.
            if (t.IsEnum)
                return true;

            if (t.Name == "String")
                return true;
            
            // The check uses the original type, so int? counts as a value while List<int> does
            // not.
            return type.IsValueType;
        }
        /// <summary>
        /// Unwrap a type in order to get the value of the lowest level of interesting type. i.e., strip array, ilist generic and
        /// nullable
        /// </summary>
        private static Type GetActualType(Type t)
        {
            // Nullable<T> gives T, any other generic type its first argument (List<Order> gives
            // Order) and an array its element type.
            var aType = Nullable.GetUnderlyingType(t);
            aType = aType ?? t;
            if (t.IsGenericType)
                aType = t.GetGenericArguments()[0];
            if (t.IsArray)
                aType = t.GetElementType();
            return aType;
        }
#endregion
    /// <summary>
    /// Explicit interface member that forwards to the base provider's serializer kind.
    /// </summary>
    GALVELIA.Common.SerializerKindEnum IDataProvider.SerializerKind { get => base.SerializerKind; }
    }
}
