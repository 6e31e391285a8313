// Stand-in for the legacy MongoDB driver's GridFS API: files of a root are kept as documents
// (filename, data) in the database's collection "<root>.files"; saving a name again adds a
// version, reads get the newest.
namespace MongoDB.Driver.GridFS
{
    using System;
    using System.IO;
    using System.Linq;
    using MongoDB.Bson;

    public class MongoGridFSSettings
    {
        public string Root { get; set; } = "fs";
    }

    public class MongoGridFS
    {
        internal readonly MongoCollection<BsonDocument> Files;

        public MongoGridFS(MongoDatabase database, MongoGridFSSettings settings)
        {
            Files = database.GetCollection<BsonDocument>(settings.Root + ".files");
        }

        /// <summary>Deletes the files the query matches (an empty query: all of them).</summary>
        public void Delete(IMongoQuery query)
        {
            Files.Remove(query, SafeMode.True);
        }

        public Stream Create(string remoteFileName)
        {
            return new UploadStream(this, remoteFileName);
        }

        public Stream OpenRead(string remoteFileName)
        {
            var file = Newest(remoteFileName);
            if (file == null) throw new FileNotFoundException("GridFS file not found: " + remoteFileName, remoteFileName);
            return new MemoryStream(file["data"].AsByteArray, false);
        }

        internal BsonDocument Newest(string remoteFileName)
        {
            return Files.FindAs<BsonDocument>(new QueryDocument("filename", remoteFileName)).LastOrDefault();
        }

        /// <summary>Collects the bytes written and stores them as a new version when closed.</summary>
        private class UploadStream : MemoryStream
        {
            private readonly MongoGridFS _gridFS;
            private readonly string _name;
            private bool _stored;

            public UploadStream(MongoGridFS gridFS, string name) { _gridFS = gridFS; _name = name; }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !_stored)
                {
                    _stored = true;
                    var file = new BsonDocument { { "_id", ObjectId.GenerateNewId() }, { "filename", _name }, { "uploadDate", DateTime.UtcNow }, { "data", ToArray() } };
                    _gridFS.Files.Save(file, SafeMode.True);
                }
                base.Dispose(disposing);
            }
        }
    }

    public class MongoGridFSFileInfo
    {
        private readonly MongoGridFS _gridFS;
        private readonly string _name;

        public MongoGridFSFileInfo(MongoGridFS gridFS, string remoteFileName) { _gridFS = gridFS; _name = remoteFileName; }

        /// <summary>Deletes the newest version of the file, if there is one.</summary>
        public void Delete()
        {
            var file = _gridFS.Newest(_name);
            if (file != null) _gridFS.Files.Remove(new QueryDocument("_id", file["_id"]), RemoveFlags.Single, SafeMode.True);
        }
    }
}
