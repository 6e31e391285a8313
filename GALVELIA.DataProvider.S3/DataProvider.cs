/*
 * Serves collection reads, saves, purges and deletes from S3 buckets, with an optional caching
 * provider in front. The constructor initializes S3BucketType with the connection's access and
 * secret keys, and each operation then gets its bucket through GetBucket. Reads try the cache only
 * when the selection names an external ID. On a miss, they page through the bucket and write the
 * results back to the cache. Saves and purges go to the bucket first and then to the cache, while
 * DeleteCollection clears the cache before the bucket.
 */
using System.Collections.Generic;
using System.Linq;
using GALVELIA.Common;
using GALVELIA.Simple;

namespace GALVELIA.DataProvider.S3
{
    /// <summary>
    /// Keeps each collection in an S3 bucket, one object per item (see S3BucketType).
    /// </summary>
    public class DataProvider : Simple.DataProvider, IDataProvider
    {
        private IDataProvider Cache { get; set; }

        public string ConnectionString { get; private set; }

        public DataProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
            : base(dataProviderConnection)
        {
            Cache = cachingProvider;
            // On a wrong connection type the error is logged and construction returns early. The
            // cache is still set, but ConnectionString stays null and S3BucketType is never
            // initialized.
            if (!(dataProviderConnection is CIP4S3ConnectionAttribute))
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.InvalidDataProviderConnectionType, "{0} is not an acceptable connection type", new object[] { dataProviderConnection }, logger);
                return;
            }

            LoggerWrapper(MajorEnum.Trace, MinorEnum.InitializingProvider, "Initalizing Provider: {0}", new object[] { dataProviderConnection }, logger);
            CIP4S3ConnectionAttribute connection = (CIP4S3ConnectionAttribute)dataProviderConnection;
            S3BucketType.Initialize(connection.AccessKey, connection.SecretKey);
            ConnectionString = connection.ToString();
        }

        SerializerKindEnum IDataProvider.SerializerKind
        {
            // The explicit interface member passes through the base class's serializer kind.
            get { return base.SerializerKind; }
        }

        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            List<object> results = new List<object>();
            // S3BucketType stores and reads items as XML.
            string externalId = GetExternalIdValueFromSelectionExpression(selectionExpression, cursor.GetSerializer(SerializerKindEnum.Xml));
            // At most one cached item is taken. If the cache yields none, results stays empty and
            // the bucket is read instead.
            if (Cache != null && !string.IsNullOrEmpty(externalId))
                results.AddRange(Cache.GetItems(collection, selectionExpression, cursor).Take(1));
            if (results.Count == 0)
            {
                S3BucketType bucket = GetBucket(collection, cursor.Logger);
                // S3BucketType filters a page of keys after reading it, and a page shorter than
                // PageSize ends the wrapper's paging, so pages are read until PageSize items match
                // or the marker stops moving.
                string marker;
                do
                {
                    marker = cursor.Marker;
                    results.AddRange(bucket.GetItems(selectionExpression, cursor));
                } while (results.Count < cursor.PageSize && cursor.Marker != marker);
                // Bucket results are written back to the cache even when the cache was not
                // consulted, and even when the list is empty.
                if (Cache != null)
                    Cache.SaveItems(results, collection, cursor.GetSerializer);
            }

            // The logged count covers cached and bucket results alike.
            LoggerWrapper(MajorEnum.Entry, MinorEnum.S3GetItems, "Get {0} items from {1}", new object[] { results.Count, collection.Name }, cursor.Logger);
            return results;
        }

        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            ISerializerType serializer = getSerializer(SerializerKindEnum.Xml);
            // The bucket returns how many items it saved and applies SetHeaderProperties through
            // the delegate passed in.
            int count = GetBucket(collection, serializer.Logger).SaveItems(items, collection, serializer, SetHeaderProperties);
            if (Cache != null)
                Cache.SaveItems(items, collection, getSerializer);
            LoggerWrapper(MajorEnum.Entry, MinorEnum.S3SaveItems, "{0} items saved in {1}", new object[] { count, collection.Name }, serializer.Logger);
        }

        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            ISerializerType serializer = getSerializer(SerializerKindEnum.Xml);
            // The logged count is the bucket's own figure; the cache purge that follows adds
            // nothing to it.
            int count = GetBucket(collection, serializer.Logger).PurgeItems(externalIDs, serializer);
            if (Cache != null)
                Cache.PurgeItems(externalIDs, collection, getSerializer);
            LoggerWrapper(MajorEnum.Entry, MinorEnum.S3PurgeItems, "{0} items deleted from {1}", new object[] { count, collection.Name }, serializer.Logger);
        }

        /// <summary>
        /// Empties the collection's bucket; the bucket itself stays.
        /// </summary>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            if (Cache != null)
                Cache.DeleteCollection(collection, logger);
            // The success message is logged only when the bucket reports true, after the cache has
            // already been cleared.
            if (GetBucket(collection, logger).DeleteCollection(collection, logger))
                LoggerWrapper(MajorEnum.Entry, MinorEnum.DeleteCollection, "Collection deleted {0}", new object[] { collection.Name }, logger);
        }

        /// <summary>
        /// The wrapper calls this after every save, purge and delete; the buckets stay for the
        /// thread's next call.
        /// </summary>
        public void Terminate(LoggerDelegate logger)
        {
        }

        private S3BucketType GetBucket(CollectionType collection, LoggerDelegate logger)
        {
            // The cache and logger wrapper are handed to the bucket lookup, so the bucket can log
            // and use the cache itself.
            return S3BucketType.GetBucket(collection, Cache, LoggerWrapper, logger);
        }
    }
}
