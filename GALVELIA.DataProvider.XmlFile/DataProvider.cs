using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GALVELIA.Simple;
using GALVELIA.Common;

namespace GALVELIA.DataProvider.XmlFile
{
/// <summary>
/// This provides a mechanism by which an XmlDocument may be loaded from a file and loaded into memory. 
/// </summary>
    public class DataProvider : GALVELIA.Simple.DataProvider, IDataProvider
    {
        #region static data
        /// <summary>
        /// a static list of all XmlDocument
        /// </summary>
        private static readonly Dictionary<string, XDocument> m_XmlDocuments = new Dictionary<string, XDocument>();

        #endregion static data

        #region Delegates
        /// <summary>
        /// The type for the SaveMethod delegate
        /// </summary>
        /// <param name="document"></param>
        public delegate void SaveDocumentDelegate(XDocument document);

        /// <summary>
        /// The type for the item validation delegate
        /// </summary>
        private delegate bool ValidateItemDelegate(object item);
        #endregion Delegates
        #region Public members
        /// <summary>
        /// The method used to save the document
        /// </summary>
        public SaveDocumentDelegate SaveDocument;
        #endregion Public members

        /// <summary>
        /// saves the time that the cached file was last changed
        /// </summary>
        public DateTime LastFileModifyTime = DateTime.Now;
        private IDataProvider Cache { get; set; }
        public bool Dirty { get; private set; }
        public string XmlFileName { get; set; }
        public string ConnectionString { get; private set; }

        /// <summary>
        /// A static list of all XmlDocuments
        /// </summary>
        public static Dictionary<string, XDocument> XmlDocuments
        {
            get
            {
                return m_XmlDocuments;
            }
        }
        /// <summary>
        /// Get the current XmlDocument
        /// </summary>
        public XDocument XmlDocument
        {
            get
            {
                // Documents are shared through a static dictionary keyed by file name, so every
                // provider instance that points at the same file works on one XDocument.
                if (XmlDocuments.ContainsKey(XmlFileName))
                    return XmlDocuments[XmlFileName];
                else
                    return null;
            }
            set
            {
                if (XmlDocuments.ContainsKey(XmlFileName))
                    XmlDocuments[XmlFileName] = value;
                else
                    XmlDocuments.Add(XmlFileName, value);
            }
        }

        public DataProvider(CIP4ConnectionAttribute DataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
            : base(DataProviderConnection)
        {
            Cache = cachingProvider;
            
            if (!(DataProviderConnection is CIP4XmlFileConnectionAttribute))
            {
                LoggerWrapper(MajorEnum.Error, MinorEnum.InvalidConnectionType, "{0} is not an acceptable connection type", new object[] { DataProviderConnection.ToString() }, logger);
                return;
            }

            LoggerWrapper(MajorEnum.Trace, MinorEnum.InitializingProvider, "Initalizing Provider: {0}", new object[] { DataProviderConnection }, logger);

            XmlFileName = ((CIP4XmlFileConnectionAttribute)DataProviderConnection).XmlFileName;
            ConnectionString = DataProviderConnection.ToString();

            SaveDocument = new SaveDocumentDelegate((document) =>
            {
                using (StreamWriter stream = new StreamWriter(XmlFileName))
                {
                    document.Save(stream);
                    stream.Close();
                }
            });
        }

        SerializerKindEnum IDataProvider.SerializerKind
        {
            get { return base.SerializerKind; }
        }

        /// <summary>
        /// Delete all Items in a given collection
        /// </summary>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            using (CollectionLockType lockMe = new CollectionLockType(collection.Name))
            {
                if (LoggerWrapper(MajorEnum.Trace, MinorEnum.Started, "Started {0}", new object[] { MinorEnum.DeleteCollection }, logger) == false) return;
                lock (XmlDocuments)
                {
                    LoadFile();
                    // GetCollectionElement creates the publish element if it is absent, so
                    // deleting a collection that does not exist adds an element and then removes
                    // it again.
                    XElement collectionElement = GetCollectionElement(collection);
                    collectionElement.Remove(); // That is it!
                    // The count is taken from the detached element, which still holds its children
                    // after Remove, so it reports the number of items deleted.
                    LoggerWrapper(MajorEnum.Trace, MinorEnum.PurgeItems, "Deleted {0} items", new object[] { collectionElement.Elements().Count() }, logger);

                    // Unlike PurgeItems and SaveItems, this saves unconditionally and does not
                    // check SaveDocument for null.
                    SaveDocument(XmlDocument);
                    LoggerWrapper(MajorEnum.Trace, MinorEnum.DeleteCollection, "All members of collection {0} deleted", new object[] { collection.Name }, logger);
                }
                LoggerWrapper(MajorEnum.Information, MinorEnum.DeleteCollection, "Collection deleted {0}", new object[] { collection }, logger);
            }
        }

        /// <summary>
        /// Retrieve a page of items from the document. Items are taken from after the cursor's Marker 
        /// (from the start if the Marker is empty) until PageSize items are found; 
        /// the Marker is set to the last item read. 
        /// </summary>
        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            List<object> itemsList = new List<object>();

            using (CollectionLockType lockMe = new CollectionLockType(collection.Name))
            {
                if (LoggerWrapper(MajorEnum.Trace, MinorEnum.Started, "Started {0}", new object[] { MinorEnum.GetItems }, cursor.Logger) == false) return itemsList;

                try
                {
#pragma warning disable 168
                    // Every provider instance takes the one static lock, so no thread reloads,
                    // changes or saves a shared document while another works on it.
                    lock (XmlDocuments)
#pragma warning restore 168
                    {
                        LoadFile();
                        ISerializerType ser = cursor.GetSerializer(SerializerKindEnum.CIP4Xml);
                        string marker = GetExternalIdValueFromSelectionExpression(selectionExpression, ser);

                        // Check the cache
                        if (Cache != null && !string.IsNullOrEmpty(marker))
                        {
                            // Only the first item the cache yields is returned, and only when the
                            // selection expression names an external ID. If the cache yields
                            // nothing, the file is searched as usual.
                            foreach (var item in Cache.GetItems(collection, selectionExpression, cursor))
                            {
                                var o = item;
                                itemsList.Add(o);
                                return itemsList;
                            }
                        }

                        if (cursor.FailOnLinearSearch)
                        {
                            if (LoggerWrapper(MajorEnum.Error, MinorEnum.FailOnLinearSearch, "Failed on linear search accessing {0}", new object[] { collection }, cursor.Logger) == false)
                                return itemsList;
                        }
                        XElement collectionElement = GetCollectionElement(collection);
                        XElement el = collectionElement.Element(XName.Get("Item", Globals.ciiNS));

                        int countItems = 0;

                        // Paging resumes only after the element whose ExternalID equals the
                        // incoming Marker; if no element matches, nothing is taken and an empty
                        // page is returned. An empty Marker starts at the first element.
                        bool takeItems = string.IsNullOrEmpty(cursor.Marker);

                        for (; el != null; el = el.NextSiblingElement())
                        {
                            if (takeItems)
                            {
                                var o = ser.GetObjectForData(el);
                                if (o != null)
                                {
                                    // The Marker moves on for every deserialized item, including
                                    // ones the selection expression rejects, so the next page
                                    // starts after the last item examined rather than the last
                                    // item returned.
                                    cursor.Marker = ser.GetExternalID(o).ToString();
                                    if (GALVELIA.Simple.DataProvider.CompareProperties(selectionExpression, o, ser))
                                    {
                                        itemsList.Add(o);
                                        ++countItems;
                                    }
                                }
                            }

                            // This test runs after the element is read, so the element that
                            // matches the Marker is itself skipped and taking begins with the next
                            // sibling. Once takeItems is true it stays true, because Marker then
                            // advances with each item read.
                            takeItems = takeItems || ExternalIDFromElement(el) == cursor.Marker;
                            // PageSize counts only matching items. With PageSize 10 and every
                            // other item matching, about 20 elements are scanned before the loop
                            // stops.
                            if (countItems >= cursor.PageSize)
                            {
                                break;
                            }
                        }

                        return itemsList;
                    }
                }
                finally
                {
                    LoggerWrapper(MajorEnum.Information, MinorEnum.GetItems, "Get {0} items from {1}", new object[] { itemsList.Count, collection }, cursor.Logger);
                }
            }
        }

        /// <summary>
        /// Delete the items with the given external IDs from this node, and purge them from the cache if one is configured.
        /// </summary>
        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            using (CollectionLockType lockMe = new CollectionLockType(collection.Name))
            {
                ISerializerType ser = getSerializer(SerializerKindEnum.CIP4Xml);
                if (LoggerWrapper(MajorEnum.Trace, MinorEnum.Started, "Started {0}", new object[] { MinorEnum.PurgeItems }, ser.Logger) == false) return;
                lock (XmlDocuments)
                {
                    LoadFile();
                    XElement collectionElement = GetCollectionElement(collection);
                    HashSet<string> dictionary = GetHashSet(externalIDs);

                    int countDeleted = 0;
                    List<XElement> removeElementList = new List<XElement>();

                    // make a copy of element list before removing elements. This is necessary as Linq queries are lazily evaluated 
                    foreach (var el in collectionElement.Elements()
                                                        .Where(e => dictionary.Contains(ExternalIDFromElement(e))))
                    {
                        removeElementList.Add(el);
                    }

                    foreach (var el in removeElementList)
                    {
                        el.Remove();
                        // The element is already detached here, but its children can still be
                        // read, so its ExternalID can be logged.
                        LoggerWrapper(MajorEnum.Trace, MinorEnum.ItemDeleted, "deleted item {0}", new object[] { el.Element(XName.Get("ExternalID", Globals.ciiNS)).Value }, ser.Logger);
                        ++countDeleted;
                    }

                    if (countDeleted == 0)
                    {
                        LoggerWrapper(MajorEnum.Warning, MinorEnum.NothingDeleted, "Nothing deleted from {0}", new object[] { collection.Name }, ser.Logger);
                    }
                    else
                        Dirty = true;

                    LoggerWrapper(MajorEnum.Trace, MinorEnum.DeletedCount, "{0} items actually deleted from {1}", new object[] { countDeleted, collection.Name }, ser.Logger);
                    // This reports how many distinct IDs were requested, not how many were
                    // removed; the preceding line logs the actual count.
                    LoggerWrapper(MajorEnum.Information, MinorEnum.PurgeItems, "{0} items deleted from {1}", new object[] { dictionary.Count, collection.Name }, ser.Logger);

                    // The save happens inside the document lock. Dirty is cleared afterwards, so
                    // each call only writes what it changed itself.
                    if (Dirty && SaveDocument != null)
                        SaveDocument(XmlDocument);

                    Dirty = false;
                }

                // The cache is purged even when nothing was removed from the file.
                if (Cache != null)
                    Cache.PurgeItems(externalIDs, collection, getSerializer);
            }
        }

        /// <summary>
        /// Save the items to this node, replacing any that already exist based on the externalID, 
        /// and save them to the cache if one is configured.
        /// </summary>
        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            List<XElement> removeList = new List<XElement>();
            ISerializerType serializer = null;

            #region Delegate definitions
            // validates the item and sets it HeaderObject. If returns false then abort the entire save.
            ValidateItemDelegate ValidateItem = (item) =>
            {
                // A false result here makes GetDictionary return an empty dictionary, so an
                // invalid item cancels the whole batch and no file item is replaced or added.
                if ((SetHeaderProperties(item, collection, serializer) == false))
                    return false;
                return true;
            };
            #endregion Delegate definitions
            
            using (CollectionLockType lockMe = new CollectionLockType(collection.Name))
            {
                serializer = getSerializer(SerializerKindEnum.CIP4Xml);
                if (LoggerWrapper(MajorEnum.Trace, MinorEnum.Started, "Started {0}", new object[] { MinorEnum.SaveItems }, serializer.Logger) == false) return;
                lock (XmlDocuments)
                {
                    LoadFile();
                    XElement collectionElement = GetCollectionElement(collection);
                    // Keys compare ignoring case under the current culture, so "A1" and "a1" count
                    // as the same item both when matching file elements and when detecting
                    // duplicates.
                    Dictionary<string, object> dictionary = GetDictionary(items, serializer, ValidateItem);
                    foreach (var el in collectionElement.Elements(XName.Get("Item", Globals.ciiNS))
                                                        .Where(r => CompareIdProperties(r, dictionary)))
                    {
                        removeList.Add(el);
                    }

                    foreach (var el in removeList)
                    {
                        var item = dictionary[ExternalIDFromElement(el)];
                        if (serializer.CheckVersion)
                        {
                            long elVersion = serializer.GetVersionNumber(serializer.GetObjectForData(el));
                            long itemVersion = serializer.GetVersionNumber(item);
                            // A version conflict only stops the save when the logger answers
                            // abort. Elements replaced before that point are dropped with the
                            // shared document, so the next load reads the file again. Otherwise
                            // the stored item is overwritten anyway.
                            if (elVersion > itemVersion)
                            {
                                if (serializer.Logger(MajorEnum.Error, MinorEnum.ItemVersionConflict, "The Item {0} has been updated by another user", new object[] { serializer.GetExternalID(item).ToString() }) == LoggerResponseEnum.abort)
                                {
                                    XmlDocuments.Remove(XmlFileName);
                                    return;
                                }
                            }
                        }
                        el.ReplaceWith(XElement.Parse(serializer.GetDataForObject(item).ToString()));
                        LoggerWrapper(MajorEnum.Trace, MinorEnum.ItemUpdated, "Items {0} updated", new object[] { serializer.GetExternalID(item) }, serializer.Logger);
                        // Removing the key leaves only new items in the dictionary, and those are
                        // appended in the loop below.
                        dictionary.Remove(serializer.GetExternalID(item).ToString());
                    }

                    foreach (var item in dictionary.Values)
                    {
                        // add the new element
                        collectionElement.Add(XElement.Parse(serializer.GetDataForObject(item).ToString()));
                        LoggerWrapper(MajorEnum.Trace, MinorEnum.ItemAdded, "Items {0} added", new object[] { serializer.GetExternalID(item) }, serializer.Logger);
                    }

                    // removeList counts replaced elements and the dictionary now holds only new
                    // items, so together they give the number of changes.
                    if (removeList.Count + dictionary.Values.Count > 0)
                        Dirty = true;
                    if (Dirty && SaveDocument != null)
                        SaveDocument(XmlDocument);
                    Dirty = false;
                }
                // The cache receives the original sequence, including any duplicates and items
                // that failed validation. items is enumerated again for the log message, so a
                // one-shot enumerable would be exhausted by this point.
                if (Cache != null)
                    Cache.SaveItems(items, collection, getSerializer);

                LoggerWrapper(MajorEnum.Information, MinorEnum.SaveItems, "{0} items saved in {1}", new object[] { items.Count(), collection.Name }, serializer.Logger);
            }
        }

        public void Terminate(LoggerDelegate logger)
        {
            return;
        }

        #region Local
        /// <summary>
        /// loads the file if it is not loaded or has been modified
        /// </summary>
        private XDocument LoadFile()
        {
            // A missing file with no cached document gets a fresh in-memory root; nothing is
            // written until a save. If the file is missing but a document is already cached, the
            // cached document is kept unchanged.
            if (!XmlDocuments.ContainsKey(XmlFileName) && !File.Exists(XmlFileName))
            {
                XmlDocument = new XDocument();
                XmlDocument.Add(new XElement(XName.Get("do", Globals.cicNS)));
            }
            else if(File.Exists(XmlFileName))
            {
                DateTime lastModifyTime = new System.IO.FileInfo(XmlFileName).LastWriteTime;

                // Reload the file if necessary
                if (XmlDocument == null || lastModifyTime != LastFileModifyTime)
                {
                    using (StreamReader stream = new StreamReader(XmlFileName))
                    {
                        XmlDocument = XDocument.Load(stream);
                        stream.Close();
                    }

                    LastFileModifyTime = lastModifyTime;
                }
            }

            return XmlDocument;
        }

        /// <summary>
        /// gets the collection element, adding it if it does not exist
        /// </summary>
        private XElement GetCollectionElement(CollectionType collection)
        {
            // Every publish element must carry a destination attribute; one that lacks it makes
            // Value throw a NullReferenceException here.
            IEnumerable<XElement> collectionList = from c in XmlDocument.Root.Elements(XName.Get("publish", Globals.cicNS))
                                                   where c.Attribute(XName.Get("destination", Globals.cicNS)).Value == collection.Name
                                                   select c;
            // Only the first publish element with the given destination is used; any later
            // duplicates are ignored.
            foreach (var c in collectionList)
                return c;

            var element = new XElement(XName.Get("publish", Globals.cicNS));
            element.Add(new XAttribute(XName.Get("destination", Globals.cicNS), collection.Name));
            XmlDocument.Root.Add(element);
            return element;
        }

        /// <summary>
        /// returns true if the Item's external ID is a key in the dictionary
        /// </summary>
        static private bool CompareIdProperties(XElement item, Dictionary<string, object> dictionary)
        {
            string itemValue = ExternalIDFromElement(item);

            if (dictionary.ContainsKey(itemValue))
                return true;

            return false;
        }

        /// <summary>
        /// Unusual little method that will return the requested property else a blank string. 
        /// </summary>
        static private string PropertyFromElement(XElement item, string propertyName)
        {
            // A missing child yields an empty string, so all items without an ExternalID share the
            // key "" and match an empty Marker or ID.
            XElement element = item.Element(XName.Get(propertyName, Globals.ciiNS));
            if (element != null)
                return element.Value;
            else
                return string.Empty;
        }

        /// <summary>
        /// Obtains the value of the ExternalID property in the element supplied. 
        /// If it does not exist then an empty string is returned
        /// </summary>
        static private string ExternalIDFromElement(XElement item)
        {
            return (PropertyFromElement(item, "ExternalID"));
        }

        /// <summary>
        /// validate items and create a dictionary keyed on the externalID. If any item fails validation an empty dictionary is returned;
        /// in the case of duplication only the last object is kept
        /// </summary>
        Dictionary<string, object> GetDictionary(IEnumerable<object> items, ISerializerType serializer, ValidateItemDelegate validateItem)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var item in items)
            {
                if (validateItem(item) == false)
                    return new Dictionary<string, object>();
                string rowKey = serializer.GetExternalID(item).ToString();
                if (dictionary.ContainsKey(rowKey))
                {
                    LoggerWrapper(MajorEnum.Warning, MinorEnum.DuplicateExternalID, "There are two or more items with the same externalID ({0}) in the list of items passed in - only the last will be used", new object[] { rowKey }, serializer.Logger);
                    // Last one wins: a later duplicate replaces the earlier item, while the key
                    // keeps the casing of the first occurrence.
                    dictionary[rowKey] = item; // overwrite first item
                }
                else
                {
                    dictionary.Add(rowKey, item);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// put the list of ids into a hashSet
        /// </summary>
        static private HashSet<string> GetHashSet(IEnumerable<ExternalIDType> externalIDs)
        {
            HashSet<string> dictionary = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var id in externalIDs)
            {
                // The Contains check only avoids a redundant Add, since HashSet.Add already
                // ignores duplicates.
                if (!dictionary.Contains(id.ToString()))
                {
                    dictionary.Add(id.ToString());
                }
            }

            return dictionary;
        }
        #endregion Local

    }
}
