/*
 * Keeps one S3 bucket handler per collection on each thread, and stores, reads and removes a
 * collection's objects as compressed XML under keys equal to their external IDs. Initialize must
 * run before the first GetBucket, because the constructor builds its connection from the static
 * keys and creates the bucket if it is absent. GetItems either fetches one key named by the
 * selection expression or reads one listing page from the cursor's marker. Each fetched object is
 * decompressed, parsed and filtered through the shared property comparison. Purging walks the
 * bucket listing and deletes each key, retrying the whole walk on server errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Serializer;
using GALVELIA.Simple;
using com.amazon.s3;

namespace GALVELIA.DataProvider.S3
{
    internal class S3BucketType
    {
        /// <summary>
        /// Listing page size used only by PurgeAllItems; GetItems takes its page size from the
        /// cursor instead.
        /// </summary>
        private const int BUCKETPAGESIZE = 100;
        /// <summary>
        /// ThreadStatic gives each thread its own dictionary that starts out null, which is why
        /// GetBucket creates it lazily. Two threads asking for the same collection therefore get
        /// separate instances and separate connections.
        /// </summary>
        [ThreadStatic] public static Dictionary<Guid, S3BucketType> Buckets;
        private readonly AWSAuthConnection _connection;

        #region private properties

        /// <summary>
        /// Static credentials shared by every instance on every thread; they are read once, when a
        /// new instance's connection is built.
        /// </summary>
        private static string AWSAccessKey { get; set; }
        private static string AWSSecretKey { get; set; }

        #endregion

        #region public static members

        public static void Initialize(string accessKey, string secretKey)
        {
            AWSAccessKey = accessKey;
            AWSSecretKey = secretKey;
        }

        /// <summary>
        /// Instances are keyed by the collection's ExternalIDGuid. Only the first call on a thread
        /// builds one, so later calls return the cached instance with the provider and loggers it
        /// was built with and ignore the arguments passed now.
        /// </summary>
        public static S3BucketType GetBucket(CollectionType collection, IDataProvider cachingProvider,
            LoggerWrapperDelegate loggerWrapper, LoggerDelegate logger)
        {
            if (Buckets == null)
                Buckets = new Dictionary<Guid, S3BucketType>();

            if (!Buckets.ContainsKey(collection.ExternalIDGuid()))
                Buckets.Add(collection.ExternalIDGuid(),
                    new S3BucketType(collection, cachingProvider, loggerWrapper, logger));

            return Buckets[collection.ExternalIDGuid()];
        }

        #endregion

        #region public instance properties

        public LoggerWrapperDelegate LoggerWrapper { get; set; }

        public CollectionType BucketCollection { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// The bucket name is the collection's ExternalIDGuid as a string, so every collection maps
        /// to its own bucket.
        /// </summary>
        private S3BucketType(CollectionType collection, IDataProvider cachingProvider,
            LoggerWrapperDelegate loggerWrapper, LoggerDelegate logger)
        {
            LoggerWrapper = loggerWrapper;

            _connection = new AWSAuthConnection(AWSAccessKey, AWSSecretKey);
            BucketCollection = collection;

            CreateBucket(BucketCollection.ExternalIDGuid().ToString(), logger);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reads at most one page per call and stores progress in the cursor, so a caller pages
        /// through the bucket by calling again with the same cursor. Items are returned only if
        /// they satisfy the selection expression.
        /// </summary>
        public List<object> GetItems(IBooleanValue selectionExpression, CursorType cursor)
        {
            var result = new List<object>();

            try
            {
                // The first value the expression compares ExternalID against picks a single key.
                // For example, a comparison of ExternalID to "abc" fetches only key "abc" and
                // skips the listing entirely.
                var onlyGetOne = selectionExpression == null
                    ? null
                    : selectionExpression.ComparesTo("ExternalID").FirstOrDefault();
                if (!string.IsNullOrEmpty(onlyGetOne))
                    GetItem(onlyGetOne, result, selectionExpression, cursor.GetSerializer(SerializerKindEnum.Xml));
                else
                    using (ListBucketResponse response = _connection.listBucket(BucketCollection.ExternalIDGuid().ToString(), null, cursor.Marker, cursor.PageSize, null))
                    {
                        foreach (ListEntry entry in response.Entries)
                        {
                            // The marker is moved before the fetch, so a key that could not be
                            // read is still passed over when the next page is listed.
                            cursor.Marker = entry.Key;

                            // A key deleted since the listing is skipped, and the rest of the page
                            // is still read.
                            try
                            {
                                GetItem(entry.Key, result, selectionExpression, cursor.GetSerializer(SerializerKindEnum.Xml));
                            }
                            catch (System.Net.WebException webEx)
                            {
                                if (!NotFound(webEx, cursor.Logger))
                                    throw;
                            }
                        }
                    }
            }
            catch (System.Net.WebException webEx)
            {
                // A web exception whose inner exception is a 404 is logged and swallowed, and the
                // items gathered so far are returned. Every other web exception is rethrown.
                if (!NotFound(webEx, cursor.Logger))
                    throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the number of puts that came back with status OK. Objects rejected by SetHeader
        /// are skipped and not counted. A failed put is logged and not retried.
        /// </summary>
        public int SaveItems(IEnumerable<object> items, CollectionType collection, ISerializerType serializer,
            SetHeaderPropertiesDelegate SetHeader)
        {
            var result = 0;
            foreach (object obj in items)
            {
                if (!SetHeader(obj, collection, serializer))
                    continue;

                // Every object is stored with a private ACL, and the compressed payload is
                // labelled as text/plain.
                var httpHeaders = new SortedList {
				    {"x-amz-acl", "private"},
				    {"Content-Type", "text/plain"}
			    };

                // Metadata records the owning collection's guid with each stored object.
                var metadata = new SortedList {
			        {"collection", BucketCollection.ExternalIDGuid().ToString()}
			    };

                // The serialized data is turned into a string and compressed before upload;
                // GetItem reverses this with DeCompress and XElement.Parse.
                var content = new S3Object(Serializer.SerializerBaseType.Compress(serializer.GetDataForObject(obj).ToString()), metadata);

                using (var response = _connection.put(BucketCollection.ExternalIDGuid().ToString(), serializer.GetExternalID(obj).ToString(), content, httpHeaders))
                {
                    if (response.Status != System.Net.HttpStatusCode.OK)
                    {
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.UnexpectedResultType,
                            "Error on S3 Put: {0}", new object[] { response.ToString() }, serializer.Logger);
                    }
                    else
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true once a listing comes back empty. A 500 error restarts the whole walk from
        /// an empty marker, for at most three attempts. Any other web exception stops at once. Both
        /// failure paths end at the same warning and return false.
        /// </summary>
        public bool PurgeAllItems(CollectionType collection, LoggerDelegate logger)
        {
            var localPurgeRetry = 0;

            while (localPurgeRetry < 3)
            {
                try
                {
                    var finished = false;
                    // The marker moves past each listed key, so a key whose delete failed is not
                    // listed again. Emptying ends when a listing comes back with no entries.
                    var marker = string.Empty;
                    while (!finished)
                    {
                        using (var listResponse = _connection.listBucket(BucketCollection.ExternalIDGuid().ToString(), null, marker, BUCKETPAGESIZE, null))
                        {
                            // Completion is judged only by an empty page, so the walk always makes
                            // one more listing after the last keys are deleted.
                            finished = listResponse.Entries.Count == 0;

                            foreach (ListEntry entry in listResponse.Entries)
                            {
                                marker = entry.Key;
                                using (var response = _connection.delete(BucketCollection.ExternalIDGuid().ToString(), entry.Key, null))
                                {
                                    if (response.Status != System.Net.HttpStatusCode.NoContent)
                                    {
                                        LoggerWrapper(MajorEnum.Warning, MinorEnum.UnexpectedResultType,
                                            "Error on delete: {0}", new object[] { response.getResponseMessage() }, logger);
                                    }
                                    else
                                    {
                                        LoggerWrapper(MajorEnum.Progress, MinorEnum.DataProvider,
                                            "Item {0} deleted ", new object[] { entry.Key }, logger);
                                    }
                                }
                            }
                        }
                    }

                    return true;
                }
                catch (System.Net.WebException webEx)
                {
                    // A 500 is recognised only by the exact message text of the inner
                    // WebException.
                    if (webEx.InnerException is System.Net.WebException &&
                        webEx.InnerException.Message == "The remote server returned an error: (500) Internal Server Error.")
                    {
                        localPurgeRetry++;
                        LoggerWrapper(MajorEnum.Recoverable, MinorEnum.UnexpectedResultType,
                            "Error purging an item - retrying after: {0}", new object[] { webEx.Message }, logger);
                    }
                    else
                    {
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.UnexpectedResultType,
                            "Error purging an item: {0}", new object[] { webEx.Message }, logger);
                        break;
                    }
                }
            }
            LoggerWrapper(MajorEnum.Warning, MinorEnum.SuspiciousCode, "Retry count exceeded in PurgeAllItems for {0}", new object[] { BucketCollection.Name }, logger);
            return false;
        }

        /// <summary>
        /// Deletes each given external ID from this bucket and counts only the deletes answered
        /// with status NoContent. Other responses are logged and left out of the count.
        /// </summary>
        public int PurgeItems(IEnumerable<ExternalIDType> externalIDs, ISerializerType serializer)
        {
            var result = 0;
            foreach (var externalID in externalIDs)
            {
                using (var response = _connection.delete(BucketCollection.ExternalIDGuid().ToString(), externalID.ToString(), null)
                )
                {
                    if (response.Status != System.Net.HttpStatusCode.NoContent)
                    {
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.UnexpectedResultType,
                            "Error on delete: {0}",
                            new object[] { response.getResponseMessage() }, serializer.Logger);
                    }
                    else
                    {
                        result++;
                        LoggerWrapper(MajorEnum.Progress, MinorEnum.DataProvider, "Item {0} was deleted", new object[] { externalID }, serializer.Logger);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Empties the bucket through PurgeAllItems and returns its result.
        /// </summary>
        public bool DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            if (PurgeAllItems(collection, logger))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns true only when the inner exception is a WebException carrying the exact 404
        /// message, and logs a warning in that case. Otherwise it returns false without logging,
        /// and the callers then rethrow.
        /// </summary>
        private bool NotFound(System.Net.WebException webEx, LoggerDelegate logger)
        {
            if (!(webEx.InnerException != null &&
                webEx.InnerException is System.Net.WebException &&
                webEx.InnerException.Message == "The remote server returned an error: (404) Not Found."))
                return false;
            LoggerWrapper(MajorEnum.Warning, MinorEnum.Unknown, "The S3 server returned an error 404 (not found)",
                new object[] { webEx.Message }, logger);
            return true;
        }

        /// <summary>
        /// Fetches one key, decompresses its bytes, parses them as XML and deserializes the object.
        /// The object is added only if it matches the selection expression. Web errors from the get
        /// reach the caller unhandled.
        /// </summary>
        private void GetItem(string externalID, List<object> result, IBooleanValue selectionExpression,
            ISerializerType serializer)
        {
            var getResponse = _connection.get(BucketCollection.ExternalIDGuid().ToString(), externalID, null);
            var unzip = Serializer.SerializerBaseType.DeCompress(getResponse.Object.Bytes);
            object obj = serializer.GetObjectForData(XElement.Parse(unzip));
            if (GALVELIA.Simple.DataProvider.CompareProperties(selectionExpression, obj, serializer))
            {
                result.Add(obj);
            }
        }

        /// <summary>
        /// Does nothing when the bucket already exists. Otherwise it creates the bucket and logs
        /// the service's response message.
        /// </summary>
        private void CreateBucket(string bucketName, LoggerDelegate logger)
        {
            if (_connection.checkBucketExists(bucketName))
                return;

            using (var response = _connection.createBucket(bucketName, null, null))
            {
                logger(MajorEnum.Progress, MinorEnum.ConnectionManagement, "Created a bucket: {0}", 
                    response.getResponseMessage());
            }
        }

        #endregion
    }
}
