// Stand-in for the response and entry types of the old Amazon S3 sample client library
// (com.amazon.s3), written from their callers in GALVELIA.DataProvider.S3 (S3BucketType): only the members it uses.
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace com.amazon.s3
{
    public class Response : System.IDisposable
    {
        public Response(HttpStatusCode status)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; private set; }

        public string getResponseMessage()
        {
            return (int)Status + " " + Status;
        }

        public override string ToString()
        {
            return getResponseMessage();
        }

        public void Dispose()
        {
        }
    }

    public class GetResponse : Response
    {
        public GetResponse(S3Object obj) : base(HttpStatusCode.OK)
        {
            Object = obj;
        }

        public S3Object Object { get; private set; }
    }

    public class ListBucketResponse : Response
    {
        public ListBucketResponse(List<ListEntry> entries) : base(HttpStatusCode.OK)
        {
            Entries = entries;
        }

        public List<ListEntry> Entries { get; private set; }
    }

    public class ListEntry
    {
        public string Key { get; set; }
    }

    public class S3Object
    {
        public S3Object(byte[] bytes, SortedList metadata)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; private set; }
    }
}
