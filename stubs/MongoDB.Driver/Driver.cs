// Stand-in for the legacy (1.x) MongoDB C# driver API and the server behind it: MongoServer,
// MongoDatabase, MongoCollection, MongoCursor, QueryDocument, UpdateDocument, SafeMode and their
// results. The documents live in files (see Store.cs); queries, updates and projections run here.
namespace MongoDB.Driver
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization;
    using MongoDB.Bson.Serialization.Attributes;
    using MongoDB.Bson.Serialization.Serializers;

    public interface IMongoQuery { }
    public interface IMongoUpdate { }
    public interface IMongoFields { }
    public interface IMongoSortBy { }

    /// <summary>Writes a BsonDocument subclass as the document it is (for ToJson in logs).</summary>
    public class DocumentSerializer<T> : SerializerBase<T> where T : BsonDocument, new()
    {
        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, T value)
        {
            BsonDocumentSerializer.Instance.Serialize(context, args, new BsonDocument().AddRange(value));
        }

        public override T Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            var doc = new T();
            doc.AddRange(BsonDocumentSerializer.Instance.Deserialize(context, args));
            return doc;
        }
    }

    [BsonSerializer(typeof(DocumentSerializer<QueryDocument>))]
    public class QueryDocument : BsonDocument, IMongoQuery
    {
        public QueryDocument() { }
        public QueryDocument(BsonElement element) : base(element) { }
        public QueryDocument(string name, BsonValue value) : base(name, value) { }
    }

    [BsonSerializer(typeof(DocumentSerializer<UpdateDocument>))]
    public class UpdateDocument : BsonDocument, IMongoUpdate
    {
        public UpdateDocument() { }
        public UpdateDocument(IEnumerable<BsonElement> elements) : base(elements) { }
    }

    public sealed class SafeMode
    {
        public static readonly SafeMode True = new SafeMode();
    }

    [Flags]
    public enum RemoveFlags { None = 0, Single = 1 }

    public class SafeModeResult : IConvertibleToBsonDocument
    {
        public int DocumentsAffected { get; internal set; }
        /// <summary>
        /// This stub always returns false, so a caller never sees an error message here. The legacy
        /// driver returns true when the server's getLastError reply carries an error.
        /// </summary>
        public bool HasLastErrorMessage { get { return false; } }
        public BsonDocument ToBsonDocument() { return new BsonDocument { { "n", DocumentsAffected }, { "ok", 1 } }; }
    }

    public class FindAndModifyResult
    {
        public bool Ok { get; internal set; }
    }

    public class MongoConnectionException : Exception
    {
        public MongoConnectionException(string message) : base(message) { }
    }

    public class MongoSafeModeException : Exception
    {
        public MongoSafeModeException(string message) : base(message) { }
    }

    public class MongoServerSettings
    {
        public TimeSpan ConnectTimeout { get; set; }
    }

    public class MongoServer
    {
        private readonly string _folder;

        private MongoServer(string folder) { _folder = folder; }

        public MongoServerSettings Settings { get; } = new MongoServerSettings();

        /// <summary>Takes "mongodb://host:port"; each host and port is its own folder of databases.</summary>
        public static MongoServer Create(string connectionString)
        {
            var url = new Uri(connectionString);
            if (url.Scheme != "mongodb") throw new ArgumentException("Not a mongodb:// connection string: " + connectionString);
            return new MongoServer(Path.Combine(Store.DataFolder, Store.Name(url.Host + "_" + (url.Port < 0 ? 27017 : url.Port))));
        }

        public MongoDatabase this[string databaseName]
        {
            get { return new MongoDatabase(Path.Combine(_folder, Store.Name(databaseName))); }
        }

        /// <summary>A database exists once it holds a collection.</summary>
        public bool DatabaseExists(string databaseName)
        {
            var folder = Path.Combine(_folder, Store.Name(databaseName));
            return Directory.Exists(folder) && Directory.GetFiles(folder, "*.bson").Length > 0;
        }
    }

    public class MongoDatabase
    {
        internal readonly string Folder;

        internal MongoDatabase(string folder) { Folder = folder; }

        public MongoCollection<BsonDocument> this[string collectionName]
        {
            get { return GetCollection<BsonDocument>(collectionName); }
        }

        public MongoCollection<T> GetCollection<T>(string collectionName)
        {
            return new MongoCollection<T>(this, collectionName);
        }
    }

    public abstract class MongoCollection
    {
        internal readonly MongoDatabase Database;
        internal readonly string Name;

        internal MongoCollection(MongoDatabase database, string name) { Database = database; Name = name; }

        internal TResult Use<TResult>(bool write, Func<List<BsonDocument>, TResult> work)
        {
            return Store.Use(Database.Folder, Name, write, work);
        }

        public SafeModeResult Remove(IMongoQuery query) { return Remove(query, RemoveFlags.None, SafeMode.True); }
        public SafeModeResult Remove(IMongoQuery query, RemoveFlags flags) { return Remove(query, flags, SafeMode.True); }
        public SafeModeResult Remove(IMongoQuery query, SafeMode safeMode) { return Remove(query, RemoveFlags.None, safeMode); }

        public SafeModeResult Remove(IMongoQuery query, RemoveFlags flags, SafeMode safeMode)
        {
            return Use(true, docs =>
            {
                var hits = docs.Where(d => Matcher.Matches(d, (BsonDocument)query)).ToList();
                if ((flags & RemoveFlags.Single) != 0) hits = hits.Take(1).ToList();
                foreach (var hit in hits) docs.Remove(hit);
                return new SafeModeResult { DocumentsAffected = hits.Count };
            });
        }

        public MongoCursor<TDocument> FindAs<TDocument>(IMongoQuery query)
        {
            return new MongoCursor<TDocument>(this, (BsonDocument)query);
        }

        public TDocument FindOneAs<TDocument>(IMongoQuery query)
        {
            var cursor = FindAs<TDocument>(query);
            cursor.SetLimit(1);
            return cursor.FirstOrDefault();
        }

        public FindAndModifyResult FindAndRemove(IMongoQuery query, IMongoSortBy sortBy)
        {
            // The sort order is ignored: this stub removes the first match in insertion order, and
            // the result holds no removed document. The legacy driver removes the first document
            // in the given sort order and returns it in the result.
            Remove(query, RemoveFlags.Single, SafeMode.True);
            return new FindAndModifyResult { Ok = true };
        }

        /// <summary>Updates the first match: a document without operators replaces it (keeping
        /// _id); otherwise $set, $push and $unset apply, with "$" for the matched array element.</summary>
        public SafeModeResult Update(IMongoQuery query, IMongoUpdate update, SafeMode safeMode)
        {
            return Use(true, docs =>
            {
                var q = (BsonDocument)query;
                int i = docs.FindIndex(d => Matcher.Matches(d, q));
                if (i < 0) return new SafeModeResult();
                docs[i] = Matcher.Update(docs[i], q, (BsonDocument)update);
                return new SafeModeResult { DocumentsAffected = 1 };
            });
        }
    }

    public class MongoCollection<TDefault> : MongoCollection
    {
        internal MongoCollection(MongoDatabase database, string name) : base(database, name) { }

        /// <summary>Inserts, or replaces the document with the same _id.</summary>
        public SafeModeResult Save(TDefault document, SafeMode safeMode)
        {
            var doc = WithId(document);
            return Use(true, docs =>
            {
                int i = docs.FindIndex(d => d["_id"].Equals(doc["_id"]));
                if (i < 0) docs.Add(doc); else docs[i] = doc;
                return new SafeModeResult { DocumentsAffected = 1 };
            });
        }

        /// <summary>Inserts in order; a duplicate _id stops the batch with MongoSafeModeException.</summary>
        public IEnumerable<SafeModeResult> InsertBatch(IEnumerable<TDefault> documents, SafeMode safeMode)
        {
            var batch = documents.Select(WithId).ToList();
            // If a duplicate _id throws, Store.Use never writes the list back, so the documents
            // before the duplicate are not kept either. A MongoDB server doing an ordered insert
            // keeps those earlier documents.
            return Use(true, docs =>
            {
                foreach (var doc in batch)
                {
                    if (docs.Any(d => d["_id"].Equals(doc["_id"])))
                        throw new MongoSafeModeException("E11000 duplicate key error: _id " + doc["_id"]);
                    docs.Add(doc);
                }
                return new List<SafeModeResult> { new SafeModeResult { DocumentsAffected = batch.Count } };
            });
        }

        private static BsonDocument WithId(TDefault document)
        {
            // The _id is generated on a deep copy, so the caller's document stays without one. The
            // legacy driver assigns the generated _id to the document that was passed in.
            var doc = (BsonDocument)document.ToBsonDocument().DeepClone();
            if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return doc;
        }
    }

    /// <summary>Runs the query when enumerated: matches in insertion order, then skip, limit and
    /// the Fields projection.</summary>
    public class MongoCursor<TDocument> : IEnumerable<TDocument>
    {
        private readonly MongoCollection _collection;
        private readonly BsonDocument _query;
        private int _skip, _limit;

        internal MongoCursor(MongoCollection collection, BsonDocument query) { _collection = collection; _query = query; }

        public IMongoFields Fields { get; set; }

        public MongoCursor<TDocument> SetBatchSize(int batchSize) { return this; }
        public MongoCursor<TDocument> SetLimit(int limit) { _limit = limit; return this; }
        public MongoCursor<TDocument> SetSkip(int skip) { _skip = Math.Max(0, skip); return this; }

        public IEnumerator<TDocument> GetEnumerator()
        {
            var found = _collection.Use(false, docs => docs.Where(d => Matcher.Matches(d, _query)).ToList());
            IEnumerable<BsonDocument> page = found.Skip(_skip);
            if (_limit > 0) page = page.Take(_limit);
            var fields = Fields as Builders.FieldsBuilder;
            // Documents are cast rather than deserialized, so FindAs with any TDocument other than
            // BsonDocument or object throws InvalidCastException when enumerated. The legacy
            // driver deserializes each document into TDocument. A Fields value of any IMongoFields
            // type other than FieldsBuilder is ignored here, but the driver would apply it.
            return page.Select(d => fields == null ? d : Matcher.Project(d, fields.Included))
                .Select(d => (TDocument)(object)d).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace MongoDB.Driver.Builders
{
    using System.Collections.Generic;

    /// <summary>Stand-in for the legacy driver's FieldsBuilder: the paths a projection keeps.</summary>
    public class FieldsBuilder : IMongoFields
    {
        internal readonly List<string> Included = new List<string>();

        public FieldsBuilder Include(params string[] names)
        {
            Included.AddRange(names);
            return this;
        }
    }
}
