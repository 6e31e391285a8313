// Stand-in for the S3 service and the connection class of the old Amazon S3 sample client
// library (com.amazon.s3.AWSAuthConnection), written from its callers in GALVELIA.DataProvider.S3 (S3BucketType).
// Buckets are folders under Root (environment variable GALVELIA_S3_ROOT, else "GALVELIA.S3" in
// the temp folder); an object is a file in its bucket's folder named by the escaped key. Any
// credentials are accepted; headers and metadata are not kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace com.amazon.s3
{
    public class AWSAuthConnection
    {
        public AWSAuthConnection(string awsAccessKeyId, string awsSecretAccessKey)
        {
        }

        public static string Root
        {
            get { return Environment.GetEnvironmentVariable("GALVELIA_S3_ROOT") ?? Path.Combine(Path.GetTempPath(), "GALVELIA.S3"); }
        }

        public bool checkBucketExists(string bucket)
        {
            return Directory.Exists(Path.Combine(Root, bucket));
        }

        public Response createBucket(string bucket, string location, SortedList headers)
        {
            Directory.CreateDirectory(Path.Combine(Root, bucket));
            return new Response(HttpStatusCode.OK);
        }

        /// <summary>
        /// The keys after marker (all when it is empty) that start with prefix, in ordinal order,
        /// at most maxKeys of them.
        /// </summary>
        public ListBucketResponse listBucket(string bucket, string prefix, string marker, int maxKeys, SortedList headers)
        {
            IEnumerable<string> keys = Directory.GetFiles(BucketFolder(bucket))
                .Select(file => Uri.UnescapeDataString(Path.GetFileName(file)))
                .Where(key => string.CompareOrdinal(key, marker ?? string.Empty) > 0 && key.StartsWith(prefix ?? string.Empty, StringComparison.Ordinal))
                .OrderBy(key => key, StringComparer.Ordinal);
            return new ListBucketResponse(keys.Take(maxKeys).Select(key => new ListEntry { Key = key }).ToList());
        }

        public Response put(string bucket, string key, S3Object obj, SortedList headers)
        {
            File.WriteAllBytes(ObjectFile(bucket, key), obj.Bytes);
            return new Response(HttpStatusCode.OK);
        }

        public GetResponse get(string bucket, string key, SortedList headers)
        {
            string file = ObjectFile(bucket, key);
            if (!File.Exists(file))
                throw NotFound("NoSuchKey " + key);
            return new GetResponse(new S3Object(File.ReadAllBytes(file), null));
        }

        /// <summary>
        /// Like S3, a key that is not there is no error.
        /// </summary>
        public Response delete(string bucket, string key, SortedList headers)
        {
            File.Delete(ObjectFile(bucket, key));
            return new Response(HttpStatusCode.NoContent);
        }

        private static string BucketFolder(string bucket)
        {
            string folder = Path.Combine(Root, bucket);
            if (!Directory.Exists(folder))
                throw NotFound("NoSuchBucket " + bucket);
            return folder;
        }

        private static string ObjectFile(string bucket, string key)
        {
            return Path.Combine(BucketFolder(bucket), Uri.EscapeDataString(key));
        }

        /// <summary>
        /// The shape a 404 from S3 reaches the caller in: a WebException wrapping the web
        /// request's own.
        /// </summary>
        private static WebException NotFound(string what)
        {
            return new WebException("S3 request failed: " + what,
                new WebException("The remote server returned an error: (404) Not Found.", WebExceptionStatus.ProtocolError));
        }
    }
}
