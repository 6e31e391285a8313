// Stand-in for the MongoDB server's storage: each collection is one BSON file,
// <data folder>/<host>_<port>/<database>/<collection>.bson, so separate processes see the same
// databases. The data folder is the GALVELIA_MONGODB_DATA environment variable, else
// "GALVELIA.MongoDB" under the temp folder.
namespace MongoDB.Driver
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization;

    internal static class Store
    {
        public const string Setting = "GALVELIA_MONGODB_DATA";

        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(Setting);
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "GALVELIA.MongoDB") : folder;
            }
        }

        public static string Name(string name) { return Uri.EscapeDataString(name); }

        /// <summary>Runs work on the collection's documents under a lock file; writes them back when
        /// the collection existed or now holds documents (a collection exists once written).</summary>
        public static T Use<T>(string databaseFolder, string collection, bool write, Func<List<BsonDocument>, T> work)
        {
            var file = Path.Combine(databaseFolder, Name(collection) + ".bson");
            Directory.CreateDirectory(databaseFolder);
            using (Lock(file + ".lock"))
            {
                var docs = new List<BsonDocument>();
                if (File.Exists(file))
                    foreach (var d in BsonSerializer.Deserialize<BsonDocument>(File.ReadAllBytes(file))["docs"].AsBsonArray)
                        docs.Add(d.AsBsonDocument);
                var result = work(docs);
                if (write && (docs.Count > 0 || File.Exists(file)))
                {
                    File.WriteAllBytes(file + ".tmp", new BsonDocument("docs", new BsonArray(docs)).ToBson());
                    if (File.Exists(file)) File.Replace(file + ".tmp", file, null); else File.Move(file + ".tmp", file);
                }
                return result;
            }
        }

        private static FileStream Lock(string lockFile)
        {
            for (int i = 0; ; i++)
            {
                try { return new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 500) { Thread.Sleep(10); }
            }
        }
    }
}
