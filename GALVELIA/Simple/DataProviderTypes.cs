using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

using GALVELIA.Common;

namespace GALVELIA.Simple
{
    /// <summary>
    /// What every provider does; providers derive from DataProvider and implement this.
    /// </summary>
    public interface IDataProvider
    {
        SerializerKindEnum SerializerKind { get; }

        IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor);

        void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer);

        void PurgeItems(IBooleanValue selectionExpression, CollectionType collection, CursorType cursor);

        void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer);

        void DeleteCollection(CollectionType collection, LoggerDelegate logger);

        void Terminate(LoggerDelegate logger);
    }

    public delegate bool SetHeaderPropertiesDelegate(object item, CollectionType collection, ISerializerType serializer);

    /// <summary>
    /// The collection a wrapper's items are kept in, as handed to its provider.
    /// </summary>
    public class CollectionType
    {
        public CollectionType(StrongWrapperBase parent)
        {
            Parent = parent;
        }

        public string Name { get; set; }

        /// <summary>
        /// The type of the items stored in the collection.
        /// </summary>
        public Type CollectionCompoundType { get; set; }

        public ExternalIDType ExternalID { get; set; }

        public StrongWrapperBase Parent { get; private set; }

        public LoggerDelegate Logger { get { return Parent.Logger; } }

        public string ExternalIDString()
        {
            return ExternalID.ToString();
        }

        /// <summary>
        /// A Guid made from the external ID, so the same collection always gets the same Guid.
        /// </summary>
        public Guid ExternalIDGuid()
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(ExternalIDString())));
        }
    }

    /// <summary>
    /// One page of a request to a provider: which page, the serializers, the logger, and what
    /// the provider reports back (RecordCount, and Marker, where the next page starts).
    /// </summary>
    public class CursorType
    {
        public CursorType(GetSerializerDelegate getSerializer, StrongWrapperBase parent)
        {
            GetSerializer = getSerializer;
            Parent = parent;
            Marker = string.Empty;
        }

        public GetSerializerDelegate GetSerializer { get; private set; }

        public StrongWrapperBase Parent { get; private set; }

        /// <summary>
        /// Starts at 1.
        /// </summary>
        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public long RecordCount { get; set; }

        public string Marker { get; set; }

        /// <summary>
        /// The provider fails rather than read the whole collection when it cannot use an index.
        /// </summary>
        public bool FailOnLinearSearch { get; set; }

        public LoggerDelegate Logger { get; set; }
    }

    /// <summary>
    /// Counts and times of a wrapper's gets, saves and purges.
    /// </summary>
    public class WrapperStatsType
    {
        private readonly Stopwatch _purgeTime = new Stopwatch();
        private readonly Stopwatch _saveTime = new Stopwatch();

        public long TotalGetCount { get; private set; }

        public long TotalSaveCount { get; private set; }

        public long TotalPurgeCount { get; private set; }

        public TimeSpan TotalPurgeTime { get { return _purgeTime.Elapsed; } }

        public TimeSpan TotalSaveTime { get { return _saveTime.Elapsed; } }

        public void TotalGetCountIncrement()
        {
            TotalGetCount++;
        }

        public void TotalSaveCountIncrement()
        {
            TotalSaveCount++;
        }

        public void TotalPurgeCountIncrement(int count)
        {
            TotalPurgeCount += count;
        }

        public void TotalPurgeTimeStart()
        {
            _purgeTime.Start();
        }

        public void TotalPurgeTimeStop()
        {
            _purgeTime.Stop();
        }

        public void TotalSaveTimeStart()
        {
            _saveTime.Start();
        }

        public void TotalSaveTimeStop()
        {
            _saveTime.Stop();
        }
    }
}
