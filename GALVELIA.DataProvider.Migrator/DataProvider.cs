using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using GALVELIA.Simple;
using GALVELIA.Common;

namespace GALVELIA.DataProvider.Migrator
{
    /// <summary>
    /// Summary description for DataProvider.
    /// </summary>
    public class DataProvider : GALVELIA.Simple.DataProvider, GALVELIA.Simple.IDataProvider
    {
        #region private/internal fields

        private Simple.IDataProvider Source { get; set; }

        private Simple.IDataProvider Target { get; set; }

        private GALVELIA.Simple.StrongWrapperBase _warpperBase;

        // Target's own cursor for each cursor the caller pages with, so each store keeps its own Marker.
        private readonly ConditionalWeakTable<CursorType, CursorType> _targetCursors = new ConditionalWeakTable<CursorType, CursorType>();

        public GALVELIA.Simple.StrongWrapperBase WrapperBase
        {
            get { return _warpperBase; }
            set { _warpperBase = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor - initalize the provider with a CIP4ConnectionAttribute
        /// </summary>
        /// <param name="DataProviderConnection">A CIP4ConnectionAttribute</param>
        /// <param name="cachingProvider"></param>
        /// <param name="logger">the logger to which to deliver messages</param>
        public DataProvider(CIP4ConnectionAttribute DataProviderConnection, Simple.IDataProvider cachingProvider, LoggerDelegate logger)
            : base(DataProviderConnection)
        {
            // Caching is not supported, so the given caching provider is ignored and only a
            // warning is logged.
            if (cachingProvider != null)
                LoggerWrapper(MajorEnum.Warning, MinorEnum.Init, "Migrator DataProvider provider does not support caching", new object[] { }, logger);

            CIP4MigratorConnectionAttribute connection = DataProviderConnection as CIP4MigratorConnectionAttribute;
            // Only a CIP4MigratorConnectionAttribute names both a source and a target.
            if (connection == null)
            {
                LoggerWrapper(MajorEnum.Fatal, MinorEnum.UnexpectedConnectionType, "{0} is not an acceptable connection type", new object[] { DataProviderConnection.ToString() }, logger);
                return;
            }

            LoggerWrapper(MajorEnum.Information, MinorEnum.Init, "Initalizing Provider: {0}", new object[] { DataProviderConnection }, logger);

            if (connection.Source == null)
            {
                LoggerWrapper(MajorEnum.Fatal, MinorEnum.Init, "A Migrator connection attribute must have a Source", new object[] { }, logger);
                return;
            }

            if (connection.Target == null)
            {
                LoggerWrapper(MajorEnum.Fatal, MinorEnum.Init, "A Migrator connection attribute must have a Target", new object[] { }, logger);
                return;
            }

            // Both stores are opened without caching providers and share the caller's logger.
            Source = GALVELIA.Simple.DataProvider.GetProvider(connection.Source, (GALVELIA.Simple.IDataProvider) null, logger);
            Target = GALVELIA.Simple.DataProvider.GetProvider(connection.Target, (GALVELIA.Simple.IDataProvider) null, logger);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Delete all the items in a collection in the dataprovider.
        /// </summary>
        /// <param name="collection">The collection to delete</param>
        /// <param name="logger">the logger to which to deliver messages</param>
        public void DeleteCollection(CollectionType collection, LoggerDelegate logger)
        {
            // The source gets a wrapper that drops Deprecated messages and asks for a stop only on
            // Fatal; the target gets the caller's logger unchanged.
            LoggerDelegate sourceLogger = delegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
                                          {
                                              if (status != MajorEnum.Deprecated)
                                                  logger(status, minorStatus, message, paras);
                                              return (status == MajorEnum.Fatal) ? LoggerResponseEnum.Stop : LoggerResponseEnum.NoResponse;
                                          };
            // The target is handled before the source.
            Target.DeleteCollection(collection, logger);
            Source.DeleteCollection(collection, sourceLogger);
        }

        /// <summary>
        /// Return all the Items from the dataprovider according to the selection criteria and the cursor
        /// </summary>
        /// <param name="collection">The colletion from which to return the items</param>
        /// <param name="selectionExpression">The items that match this function will be returned for the rest of the function to operate on</param>
        /// <param name="cursor">The sorting and paging options</param>
        public override IEnumerable<object> GetItems(CollectionType collection, IBooleanValue selectionExpression, CursorType cursor)
        {
            // Source items come first, then target items. Each store pages on a cursor of its
            // own, so paging and sort order hold only within each half, not across the
            // combined list.
            List<object> ret = new List<object>();
            ret.AddRange(Source.GetItems(collection, selectionExpression, cursor));
            CursorType targetCursor = _targetCursors.GetValue(cursor, c => new CursorType(c.GetSerializer, c.Parent));
            targetCursor.PageNumber = cursor.PageNumber;
            targetCursor.PageSize = cursor.PageSize;
            targetCursor.FailOnLinearSearch = cursor.FailOnLinearSearch;
            targetCursor.Logger = cursor.Logger;
            ret.AddRange(Target.GetItems(collection, selectionExpression, targetCursor));
            return ret;
        }

        /// <summary>
        /// Purge items from the dataprovider.
        /// </summary>
        /// <param name="externalIDs">The ids of the items to be purged</param>
        /// <param name="collection">The collection in which to purge the ids</param>
        /// <param name="getSerializer">A delegate to get a serializer that can deserialize any objects we may encounter</param>
        public override void PurgeItems(IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // The same ids go to both stores, since a record may be in either store during
            // migration.
            Source.PurgeItems(externalIDs, collection, getSerializer);
            Target.PurgeItems(externalIDs, collection, getSerializer);
        }

        /// <summary>
        /// Save the items in the DataProvider
        /// </summary>
        /// <param name="items">The items to be saved.</param>
        /// <param name="collection">The type of collection that the passed objects belong in</param>
        ///<param name="getSerializer">A delegate to get the correct serializer</param>
        public void SaveItems(IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer)
        {
            // Read once: both the source purge and the target save go through the items.
            items = new List<object>(items);
            // The serializer is chosen by the source's serializer kind, because it is needed for
            // the purge on the source side.
            ISerializerType serializer = getSerializer(Source.SerializerKind);
            if (serializer == null)
                throw new ArgumentException("There is no serializer for the source collection");

            // The target save comes first: an exception from it skips the purge, so the items
            // stay in the source rather than being lost from both stores.
            Target.SaveItems(items, collection, getSerializer);

            try
            {
                // The current logger is captured before the push, so the wrapper forwards to it
                // rather than to itself.
                LoggerDelegate saveLogger = serializer.Logger;
                // Source-side messages go through this wrapper, which drops Deprecated messages,
                // forwards the rest to the serializer's current logger, and asks for a stop only
                // on Fatal.
                LoggerDelegate sourceLogger = delegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
                                            {
                                                if (status != MajorEnum.Deprecated)
                                                    saveLogger(status, minorStatus, message, paras);
                                                return (status == MajorEnum.Fatal) ? LoggerResponseEnum.Stop : LoggerResponseEnum.NoResponse;
                                            };

                serializer.PushLogger(sourceLogger);
                // Records are removed from the source after the target save, so each record
                // lives only in the target and reads that merge both stores do not return it
                // twice.
                Source.PurgeItems(_warpperBase.ExternalIdsForItems(items), collection, getSerializer);
            }
            finally
            {
                // Popping in finally restores the serializer's previous logger even when the purge
                // throws.
                serializer.PopLogger();
            }
        }

        /// <summary>
        /// Terminate the DataProvider.
        /// </summary>
        public void Terminate(LoggerDelegate logger)
        {
            // Same logger filtering as in DeleteCollection: Deprecated messages from the source
            // are dropped, and only Fatal asks for a stop.
            LoggerDelegate sourceLogger = delegate(MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
                                          {
                                              if (status != MajorEnum.Deprecated)
                                                  logger(status, minorStatus, message, paras);
                                              return (status == MajorEnum.Fatal) ? LoggerResponseEnum.Stop : LoggerResponseEnum.NoResponse;
                                          };
            // The target is shut down before the source.
            Target.Terminate(logger);
            Source.Terminate(sourceLogger);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Explicit interface implementation that returns the base class's serializer kind, not the
        /// kind of either wrapped store.
        /// </summary>
        SerializerKindEnum GALVELIA.Simple.IDataProvider.SerializerKind
        {
            get
            {
                return base.SerializerKind;
            }
        }
        #endregion

    }
}
