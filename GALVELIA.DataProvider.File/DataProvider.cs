/*
 * Persists collection items as one file per item under a base directory. Each collection gets a
 * subfolder named after it, and each item file is named by its escaped external ID plus an
 * extension set by compression and serializer kind. Every public operation locks on the collection
 * name, resolves the folder through a cached lookup that creates it on first use, and then reads,
 * writes or deletes files with the serializer it is given. An optional caching provider is checked
 * first for single-ID reads and receives the same saves, purges and deletions. Stream properties
 * named in the serializer's stream seeds are kept beside each item in extra files that share its
 * escaped ID and use the seed key as extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using GALVELIA.Common;
using GALVELIA.Simple;
using GALVELIA.Serializer;

namespace GALVELIA.DataProvider.File
{
    /// <summary>
    /// A simple implementation of the IDataProvider persisting the content of the database in serialized files
    /// </summary>
    public class DataProvider : Simple.DataProvider, GALVELIA.Simple.IDataProvider
    {
        /// <summary>
        /// Root folder for all collections; it is assigned only when the connection is a file
        /// connection.
        /// </summary>
        private readonly DirectoryInfo _providerDirectory;
        /// <summary>
        /// When true, items are written compressed to ".data" files whatever the serializer kind;
        /// GetFileExtension and ReadObject both branch on it, so files written under the other
        /// setting are neither listed nor readable.
        /// </summary>
        private readonly bool _compressData;
        /// <summary>
        /// Maps a collection's external ID string to its folder path. GetCollectionFolder fills it
        /// and DeleteCollection removes entries, so a deleted collection's folder is created again
        /// on next access.
        /// </summary>
        private readonly Dictionary<string, string> _collections;

        /// <summary>
        /// Optional second provider, which may be null; every use below checks for null first.
        /// </summary>
        private IDataProvider Cache { get; set; }

        /// <summary>
        /// Gets the connection string of the underlying storage.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GALVELIA.DataProvider.File.DataProvider"/> class.
        /// </summary>
        /// <param name="dataProviderConnection">The data provider connection.</param>
        /// <param name="cachingProvider">The caching provider.</param>
        /// <param name="logger">The logger.</param>
        public DataProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
            : base(dataProviderConnection)
        {
            // Created before the type check, so the dictionary exists even when the constructor
            // returns early.
            this._collections = new Dictionary<string, string>();
            this.Cache = cachingProvider;
            // A connection of another type is only logged: the constructor returns without
            // throwing, and ConnectionString and the root folder stay unset.
            if (!(dataProviderConnection is CIP4FileConnectionAttribute))
            {
                base.LoggerWrapper(MajorEnum.Error, MinorEnum.InvalidDataProviderConnectionType, "{0} is not an acceptable connection type", new[] { dataProviderConnection.ToString() }, logger);
                return;
            }

            base.LoggerWrapper(MajorEnum.Debug, MinorEnum.DataProviderInit, "Initalizing Provider: {0}", new object[] { dataProviderConnection }, logger);

            CIP4FileConnectionAttribute connectionAttribute = (CIP4FileConnectionAttribute)dataProviderConnection;
            this.ConnectionString = connectionAttribute.ToString();
            this._providerDirectory = new DirectoryInfo(connectionAttribute.BaseDirectoryPath);
            this._compressData = connectionAttribute.CompressData;
            // A missing root is an exception; the provider never creates the root itself, only
            // per-collection subfolders beneath it.
            if (!this._providerDirectory.Exists) throw new ArgumentException(string.Format("The directory {0} does not exist - the file DataProvider provider requires an existing directory", this._providerDirectory.FullName));
        }

        /// <summary>
        /// Deletes the collection.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="logger">The logger.</param>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            // The lock is keyed by collection name, while the folder cache below is keyed by the
            // external ID string.
            using (new CollectionLockType(collection.Name))
            {
                // As in the other operations, a false return from the logger wrapper ends the call
                // before any work is done.
                if (!base.LoggerWrapper(MajorEnum.Debug, MinorEnum.CalledInternal, "Started {0}", new object[] { MinorEnum.DeleteCollection }, logger)) return;

                // GetCollectionFolder creates the folder if it is absent, so the recursive delete
                // that follows finds a directory even for a collection that was never written.
                string path = this.GetCollectionFolder(collection);
                DirectoryInfo di = new DirectoryInfo(path);
                di.Delete(true);

                // Dropping the cached path makes the next access recreate the folder instead of
                // returning a path to a deleted directory.
                this._collections.Remove(collection.ExternalIDString());
                if (this.Cache != null)
                    this.Cache.DeleteCollection(collection, logger);                    

                base.LoggerWrapper(MajorEnum.Entry, MinorEnum.DeleteCollection, "Collection deleted {0}", new object[] { collection }, logger);
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="selectionExpression">The selection expression.</param>
        /// <param name="cursor">The cursor.</param>
        /// <returns></returns>
        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            using (new CollectionLockType(collection.Name))
            {
                List<object> results = new List<object>();
                // This early exit comes before the try, so the finally block's item count is not
                // logged for it.
                if (!base.LoggerWrapper(MajorEnum.Debug, MinorEnum.CalledInternal, "Started {0}", new object[] { MinorEnum.GetItems }, cursor.Logger)) return results;

                try
                {
                    string path = this.GetCollectionFolder(collection);
                    DirectoryInfo di = new DirectoryInfo(path);
                    // GetCollectionFolder creates the folder on a cache miss, so this branch is
                    // reached only when the directory is gone after its path was cached.
                    if (!di.Exists)
                    {
                        // no collection
                        return results;
                    }

                    ISerializerType serializer = cursor.GetSerializer(this.SerializerKind);

                    // An empty result means the expression does not pin a single item, so the
                    // cache lookup and the direct file lookup are both skipped.
                    string externalId = base.GetExternalIdValueFromSelectionExpression(selectionExpression, serializer);

                    // Get valid item from cache
                    if (this.Cache != null && !string.IsNullOrEmpty(externalId))
                    {
                        // Only the first item the cache yields is returned; on a miss the loop
                        // body never runs and the file lookup follows.
                        foreach (object item in this.Cache.GetItems(collection, selectionExpression, cursor))
                        {
                            var hit = item;
                            base.LoggerWrapper(MajorEnum.Debug, MinorEnum.ActualGetItem, "Cache hit: {0}", new object[] { hit }, cursor.Logger);
                            results.Add(hit);
                            return results;
                        }
                    }

                    // For the ID "a/b" with the JSON serializer the key is "a%2fb.json", and it is
                    // used below as the file search pattern.
                    string externalIDKey = this.GetExternalIDKey(externalId);
                    // direct resolve
                    if (!string.IsNullOrEmpty(externalId))
                    {
                        try
                        {
                            di.Refresh();
                            foreach (FileInfo file in di.GetFiles(externalIDKey))
                            {
                                var item = this.ReadObject(file, serializer);
                                // A matching file name is not enough: the item must also satisfy
                                // the whole expression, so other conditions in it can still reject
                                // the item.
                                if (DataProvider.CompareProperties(selectionExpression, item, serializer))
                                {
                                    results.Add(item);
                                    // Attaches the item's stored streams, read back from the side
                                    // files written by SaveItemsStreamResolver.
                                    this.GetItemsStreamResolver(serializer, collection, serializer.GetExternalID(item).ToString());
                                }
                                // The cache receives the current results after each file read in
                                // this loop.
                                if (this.Cache != null)
                                    this.Cache.SaveItems(results, collection, cursor.GetSerializer);
                            }
                            return results;
                        }
                        catch (FileNotFoundException)
                        {
                            // A file that disappears between listing and reading yields whatever
                            // was collected so far instead of an error.
                            return results;
                        }
                    }

                    if (cursor.FailOnLinearSearch)
                    {
                        // Linear search is logged as an error and continues only when the logger
                        // wrapper returns true.
                        if (!base.LoggerWrapper(MajorEnum.Error, MinorEnum.FailOnLinearSearch, "Failed on linear search accessing {0}", new object[] { collection }, cursor.Logger)) return results;
                    }

                    var count = 0;
                    // A null marker and the end sentinel both yield an empty page, and an empty
                    // marker starts from the first file. Any other value skips files until the one
                    // whose ID equals the marker.
                    if (cursor.Marker == null) return results;
                    if (cursor.Marker == "<the end>") return results;
                    var markerFound = cursor.Marker == string.Empty;

                    // Linear search traverse Directory
                    di.Refresh();
                    // The pattern uses the current extension, so only files in the active format
                    // are traversed, in the order the directory listing returns them.
                    foreach (FileInfo file in di.GetFiles("*." + this.GetFileExtension()))
                    {
                        // Once set, the flag stays set. The file that carries the marker is itself
                        // included, so the item that ended the previous page opens the next one.
                        markerFound = markerFound || ExternalIDFromFile(file) == cursor.Marker;
                        if (markerFound)
                        {
                            var item = this.ReadObject(file, serializer);
                            if (DataProvider.CompareProperties(selectionExpression, item, serializer))
                            {
                                string itemExternalID =  serializer.GetExternalID(item).ToString();

                                // With PageSize 2 and matches A, B, C, the page is A and B; C
                                // fails this test, so the marker becomes "C" and the call returns.
                                if (count < cursor.PageSize)
                                {
                                    results.Add(item);
                                    this.GetItemsStreamResolver(serializer, collection, serializer.GetExternalID(item).ToString());
                                    count++;
                                }
                                else
                                {
                                    // The marker records the first matching item that did not fit,
                                    // not the last one returned.
                                    cursor.Marker = itemExternalID;
                                    if (this.Cache != null)
                                        this.Cache.SaveItems(results, collection, cursor.GetSerializer);
                                    return results;
                                }
                            }
                        }
                    }
                    // All files were scanned, so the marker becomes the end sentinel and another
                    // call with this cursor returns nothing.
                    cursor.Marker = "<the end>";
                    if (this.Cache != null)
                        this.Cache.SaveItems(results, collection, cursor.GetSerializer);
                    return results;
                }
                finally
                {
                    // Runs on every return inside the try, including cache hits and missing
                    // folders, and logs the number of items returned.
                    base.LoggerWrapper(MajorEnum.Entry, MinorEnum.GetItems, "Get {0} items from {1}", new object[] { results.Count, collection }, cursor.Logger);
                }
            }
        }

        /// <summary>
        /// Purges the items.
        /// </summary>
        /// <param name="externalIDs">The external i ds.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="getSerializer">The get serializer.</param>
        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            using (new CollectionLockType(collection.Name))
            {
                // Here the serializer supplies only its logger and the stream seeds used to remove
                // side files.
                ISerializerType serializer = getSerializer(this.SerializerKind);
                if (!base.LoggerWrapper(MajorEnum.Debug, MinorEnum.CalledInternal, "Started {0}", new object[] { MinorEnum.PurgeItems }, serializer.Logger)) return;

                string path = this.GetCollectionFolder(collection);
                // count holds files actually deleted; idsProcessed counts every ID given, whether
                // or not a file existed for it.
                int count = 0, idsProcessed = 0;
                foreach (ExternalIDType id in externalIDs)
                {
                    idsProcessed++;
                    // The file name is built the same way SaveItems builds it, so with compression
                    // on the ".data" file is checked.
                    if (System.IO.File.Exists(Path.Combine(path, EscapeExternalID(id.ToString()) + "." + this.GetFileExtension())))
                    {
                        System.IO.File.Delete(Path.Combine(path, EscapeExternalID(id.ToString()) + "." + this.GetFileExtension()));
                        // Side files for every stream seed are deleted along with the item file.
                        this.RemoveItemsStreamResolver(serializer, collection, id.ToString());
                        base.LoggerWrapper(MajorEnum.Debug, MinorEnum.ActualDeleteItem, "deleted item {0}", new object[] { id }, serializer.Logger);
                        count++;
                    }
                }

                // The cache is purged with the same IDs, which enumerates externalIDs a second
                // time.
                if (this.Cache != null)
                    this.Cache.PurgeItems(externalIDs, collection, getSerializer);

                if (count == 0)
                    base.LoggerWrapper(MajorEnum.Warning, MinorEnum.NothingDeleted, "Nothing deleted from {0}", new object[] { collection.Name }, serializer.Logger);

                base.LoggerWrapper(MajorEnum.Debug, MinorEnum.ItemsActuallyDeleted, "{0} items actually deleted from {1}", new object[] { count, collection.Name }, serializer.Logger);
                // This entry reports idsProcessed, so IDs that had no file are included in the
                // number.
                base.LoggerWrapper(MajorEnum.Entry, MinorEnum.PurgeItems, "{0} items deleted from {1}", new object[] { idsProcessed, collection.Name }, serializer.Logger);
            }
        }

        /// <summary>
        /// Saves the items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="getSerializer">The get serializer.</param>
        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            using (new CollectionLockType(collection.Name))
            {
                ISerializerType serializer = getSerializer(this.SerializerKind);
                if (!base.LoggerWrapper(MajorEnum.Debug, MinorEnum.CalledInternal, "Started {0}", new object[] { MinorEnum.SaveItems }, serializer.Logger)) return;

                string path = this.GetCollectionFolder(collection);
                int count = 0;
                foreach (object o in items)
                {
                    // Items the base class rejects while setting header properties are skipped and
                    // not counted.
                    if (!base.SetHeaderProperties(o, collection, serializer)) continue;

                    // With a stored version of 5 and an incoming version of 4, an error is logged.
                    // An Abort response ends the whole call with no cache update and no summary;
                    // any other response goes on to overwrite the file.
                    if (serializer.CheckVersion)
                    {
                        FileInfo out_file = new FileInfo(Path.Combine(path, EscapeExternalID(serializer.GetExternalID(o).ToString()) + "." + this.GetFileExtension()));
                        if (out_file.Exists)
                        {
                            object existingItem = this.ReadObject(out_file, serializer);
                            if (serializer.GetVersionNumber(existingItem) > serializer.GetVersionNumber(o))
                            {
                                if (serializer.Logger(MajorEnum.Error, MinorEnum.ItemUpdateBySomeoneElse, "The Item {0} has been updated by another user", new[] { serializer.GetExternalID(o).ToString() }) == LoggerResponseEnum.Abort) return;
                            }
                        }
                    }

                    // Up to four attempts per item. After the first, second and third IOException
                    // the loop sleeps 1, 2 and 3 seconds. After the fourth, a true return from the
                    // logger wrapper skips the item and a false one ends the call.
                    int retryCount = 0;
// ReSharper disable once JoinDeclarationAndInitializer
                    bool stop;
                    // The loop is left only by break or return; stop is always true at the bottom,
                    // so a caught IOException leads to another attempt.
                    do
                    {
                        BinaryWriter bwx = null;
                        StreamWriter sw = null;
                        try
                        {
                            if (this._compressData)
                            {
                                // FileMode.Create truncates an existing file, so a shorter new
                                // payload leaves no old bytes behind.
                                FileStream myFile = new FileStream(Path.Combine(path, EscapeExternalID(serializer.GetExternalID(o).ToString()) + ".data"), System.IO.FileMode.Create, FileAccess.ReadWrite);
                                bwx = new BinaryWriter(myFile);
                                bwx.Write(SerializerBaseType.Compress(serializer.GetDataForObject(o).ToString()));
                            }
                            else
                            {
                                // A StreamWriter opened on a path overwrites any existing file.
                                sw = new StreamWriter(Path.Combine(path, EscapeExternalID(serializer.GetExternalID(o).ToString()) + "." + this.GetFileExtension()));
                                sw.Write(serializer.GetDataForObject(o));
                                sw.Close();
                            }

                            // Side files are written inside the same try, so an IOException while
                            // writing a stream also retries the whole item, including its main
                            // file.
                            this.SaveItemsStreamResolver(serializer, collection, serializer.GetExternalID(o).ToString());

                            base.LoggerWrapper(MajorEnum.Debug, MinorEnum.ItemsSaved, "Items {0} updated", new object[] { serializer.GetExternalID(o) }, serializer.Logger);
                            count++;
                            break;
                        }
                        catch (IOException)
                        {
                            retryCount++;
                            if (retryCount == 4)
                            {
                                if (base.LoggerWrapper(MajorEnum.Error, MinorEnum.IOException, "IOException handling {0}, retryCount={1}", new object[] { serializer.GetExternalID(o), retryCount }, serializer.Logger))
                                    break;
                                return;
                            }
                            Thread.Sleep(retryCount * 1000);
                        }
                        finally
                        {
                            // Writers are closed on success and on failure, so the next attempt
                            // can reopen the same file.
                            if (bwx != null) bwx.Close();
                            if (sw != null) sw.Close();
                        }
                        stop = true;
                    }
                    while (stop);
                }

                // The cache receives every item passed in, including any that were skipped, by
                // enumerating items again.
                if (this.Cache != null)
                    this.Cache.SaveItems(items, collection, getSerializer);

                base.LoggerWrapper(MajorEnum.Entry, MinorEnum.SaveItems, "{0} items saved in {1}", new object[] { count, collection.Name }, serializer.Logger);
            }
        }

        /// <summary>
        /// Terminates the specified logger.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public void Terminate(LoggerDelegate logger)
        {
        }

        private static string EscapeExternalID(string raw)
        {
            string raw2 = UnEscapeExternalId(raw);

            // Escaping unescapes first, so an ID that already holds "%xx" sequences is not
            // double-escaped and repeated calls give the same name. Each invalid file name char
            // becomes "%" plus its two-digit lowercase hex code, so '/' (0x2f) becomes "%2f" and
            // "a/b" is stored as "a%2fb"; the fixed width keeps "%02" apart from "%2f".
            return Path.GetInvalidFileNameChars().Aggregate(raw2, (current, c) => current.Replace(c.ToString(), "%" + ((int)c).ToString("x2")));
        }

        /// <summary>
        /// Reverses EscapeExternalID for each invalid file-name character, so "a%2fb" becomes
        /// "a/b"; it recovers IDs from file names and runs first inside escaping.
        /// </summary>
        private static string UnEscapeExternalId(string raw)
        {
            return Path.GetInvalidFileNameChars().Aggregate(raw, (current, c) => current.Replace("%" + ((int)c).ToString("x2"), c.ToString()));
        }

        private string GetFileExtension()
        {
            // Compression overrides the serializer: compressed files are always "data", and
            // otherwise JSON gives "json" and any other kind gives "xml".
            return this._compressData ? "data" : base.SerializerKind == SerializerKindEnum.Json ? "json" : "xml";
        }

        /// <summary>
        /// Reads one item file in the format selected by _compressData, which must match the
        /// setting used when the file was written.
        /// </summary>
        private object ReadObject(FileInfo file, ISerializerType serializer)
        {
            FileStream myFile = null;
            StreamReader sr = null;
            try
            {
                if (this._compressData)
                {
                    myFile = new FileStream(file.FullName, FileMode.Open);
                    byte[] bytInput = new byte[myFile.Length];
                    var offset = 0;
                    int numBytesToRead = bytInput.Length;
                    // Read may return fewer bytes than requested, so a 10-byte file can come back
                    // as 6 bytes and then 4. A zero return before the buffer is full throws
                    // EndOfStreamException.
                    while (numBytesToRead > 0)
                    {
                        int n = myFile.Read(bytInput, offset, numBytesToRead);
                        if (n <= 0) throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", numBytesToRead));

                        numBytesToRead -= n;
                        offset += n;
                    }
                    return serializer.GetObjectForData(SerializerBaseType.DeCompress(bytInput));
                }
                else
                {
                    sr = new StreamReader(file.FullName);
                    return serializer.GetObjectForData(sr.ReadToEnd());
                }
            }
            finally
            {
                // Both streams are closed whether deserialization succeeds or throws.
                if (myFile != null) myFile.Close();
                if (sr != null) sr.Close();
            }
        }

        private string GetExternalIDKey(string externalID)
        {
            // An empty key means no single ID is known, and GetItems then skips the direct lookup.
            if (string.IsNullOrEmpty(externalID)) return string.Empty;

            return EscapeExternalID(externalID) + "." + this.GetFileExtension();
        }

        private void RemoveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            string path = this.GetCollectionFolder(collection);
            // Each seed key serves as the extension of a side file, and deletion covers every
            // seed, even those with a null value; File.Delete does not throw when the file is
            // absent.
            foreach (KeyValuePair<string, KeyValuePair<PropertyInfo, object>> stream in serializer.StreamSeeds)
            {
                string outFile = Path.Combine(path, EscapeExternalID(externalID) + "." + stream.Key);
                System.IO.File.Delete(outFile);
            }
        }

        private void GetItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            string path = this.GetCollectionFolder(collection);
            foreach (KeyValuePair<string, KeyValuePair<PropertyInfo, object>> stream in serializer.StreamSeeds)
            {
                if (stream.Value.Value == null)
                {
                    continue; // can't read into a null stream
                }
                string outFile = Path.Combine(path, EscapeExternalID(externalID) + "." + stream.Key);
                // Opens the side file and assigns its stream, through reflection, to the property
                // on the seed's object; the stream is not closed here.
                Stream fileStream = new StreamReader(outFile).BaseStream;
                stream.Value.Key.SetValue(stream.Value.Value, fileStream, new object[] {});
            }
        }

        private void SaveItemsStreamResolver(ISerializerType serializer, CollectionType collection, string externalID)
        {
            string path = this.GetCollectionFolder(collection);
            foreach (KeyValuePair<string, KeyValuePair<PropertyInfo, object>> stream in serializer.StreamSeeds)
            {
                if (stream.Value.Value == null)
                {
                    continue; // can't write from a null stream
                }

                string outFile = Path.Combine(path, EscapeExternalID(externalID) + "." + stream.Key);

                // Copies the seed's stream, cast from the seed value, into the side file in
                // 2048-byte chunks, then closes the source.
                using (Stream fileStream = new StreamWriter(outFile).BaseStream)
                {
                    Stream dataStream = (Stream)stream.Value.Value;
                    byte[] data = new byte[2048];
                    int len;
                    while ((len = dataStream.Read(data, 0, data.Length)) > 0)
                    {
                        fileStream.Write(data, 0, len);
                    }
                    dataStream.Close();
                    fileStream.Close();
                    dataStream.Close();
                    dataStream.Dispose();
                }
            }
        }

        private static string ExternalIDFromFile(FileInfo file)
        {
            // Strips the extension and unescapes, so "a%2fb.json" gives "a/b"; this is the value
            // GetItems compares with cursor.Marker.
            return UnEscapeExternalId(Path.GetFileNameWithoutExtension(file.Name));
        }

        private string GetCollectionFolder(CollectionType collection)
        {
            // On a miss the folder is created and cached. With root "C:\data" and collection name
            // "Orders" the path is "C:\data\Orders"; it depends only on the name, even though the
            // cache key is the external ID string.
            if (!this._collections.ContainsKey(collection.ExternalIDString()))
            {
                if (!Directory.Exists(this._providerDirectory.FullName + Path.DirectorySeparatorChar + collection.Name))
                    Directory.CreateDirectory(this._providerDirectory.FullName + Path.DirectorySeparatorChar + collection.Name);
                this._collections.Add(collection.ExternalIDString(), this._providerDirectory.FullName + Path.DirectorySeparatorChar + collection.Name);
            }

            return this._collections[collection.ExternalIDString()];
        }

        #region IDataProvider Members

        /// <summary>
        /// The explicit interface member returns the base class's serializer kind, which also
        /// selects the file extension.
        /// </summary>
        SerializerKindEnum GALVELIA.Simple.IDataProvider.SerializerKind
        {
            get { return base.SerializerKind; }
        }

        #endregion
    }
}
