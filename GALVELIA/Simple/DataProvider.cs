/*
 * Base class for storage providers. GetProvider loads a concrete provider by reflection from an
 * assembly named after the connection's ProviderKind, and subclasses supply GetItems and the
 * ID-based PurgeItems. The selection-based PurgeItems pages through GetItems to gather external
 * IDs, then hands them to the abstract purge while the cursor logger is temporarily wrapped.
 * Helpers evaluate a selection expression against an item, pull an external ID value out of a
 * selection expression, and drop Status messages when the provider acts as a cache.
 * CollectionLockType serializes access to one collection across processes with a named mutex held
 * until Dispose.
 */
#region using


using GALVELIA.Common;
using GALVELIA.Simple;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Linq;

using GALVELIA.Item;
using GALVELIA.RulesEngine;

using System.Threading;

#endregion

namespace GALVELIA.Simple
{
    public abstract class DataProvider
    {
        protected CIP4ConnectionAttribute DataProviderConnection;

        /// <summary>
        /// Concrete providers must expose a public constructor with exactly these parameter types
        /// in this order; GetProvider passes its arguments in the same order.
        /// </summary>
        private static readonly System.Type[] DataProviderConstructorParameterTypes = new System.Type[] { typeof(CIP4ConnectionAttribute), typeof(IDataProvider), typeof(LoggerDelegate) };

        public GALVELIA.Common.SerializerKindEnum SerializerKind { get { return DataProviderConnection.SerializerKind; } }

        protected DataProvider(CIP4ConnectionAttribute dataProviderConnection)
        {
            DataProviderConnection = dataProviderConnection;
        }

        /// <summary>
        ///     GetProvider
        /// </summary>
        /// <param name="dataProviderConnection">    dataProviderConnection </param>
        /// <param name="logger">          logger </param>
        public static IDataProvider GetProvider(CIP4ConnectionAttribute dataProviderConnection, IDataProvider cachingProvider, LoggerDelegate logger)
        {
            // A null connection is logged with the current stack trace and yields null rather than
            // an exception.
            if (dataProviderConnection == null)
            {
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.Args, @"GetProvider called with no DataProviderConnection: {0}", new object[] { Environment.StackTrace }, logger);
                return null;
            }

            try
            {
                Assembly providerAssembly;

                // For example, ProviderKind Foo resolves the assembly GALVELIA.DataProvider.Foo
                // and then the type GALVELIA.DataProvider.Foo.DataProvider.
                providerAssembly = Globals.AssemblyResolve(
                    @"GALVELIA.DataProvider." + dataProviderConnection.ProviderKind);

                if (providerAssembly == null)
                    throw new ArgumentException(string.Format(@"Unable to find assembly for GALVELIA.DataProvider.{0} - looked in {1}", dataProviderConnection.ProviderKind, Globals.GetAssemblyPathsString()));

                // The provider type must be named DataProvider inside the namespace
                // GALVELIA.DataProvider.<ProviderKind>, in the assembly of that same name.
                Type type = providerAssembly.GetType(@"GALVELIA.DataProvider." + dataProviderConnection.ProviderKind + @".DataProvider");

                // GetConstructor matches only public constructors with exactly
                // DataProviderConstructorParameterTypes.
                var con = type.GetConstructor(DataProviderConstructorParameterTypes);

                if (con == null)
                {
                    throw new ApplicationException(
                       string.Format(
                           "There was no public {0} constructor that accepts the {1} required parameter types.",
                           type.FullName,
                           DataProviderConstructorParameterTypes.Length));
                }

                // Invoke the constructor.
                IDataProvider ConnectedProvider = (IDataProvider)con.Invoke(new Object[] { dataProviderConnection, cachingProvider, logger });

                logger(MajorEnum.Report, MinorEnum.Start, @"Loaded provider {0}", new object[] { dataProviderConnection });

                return ConnectedProvider;
            }
            catch (Exception ex)
            {
                // Every failure in the try block is logged and turned into a null result,
                // including the exceptions thrown above and any raised by the provider
                // constructor, so callers must check for null.
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.Internal, @"Error loading connection {0}: {1}", new object[] { dataProviderConnection, ex }, logger);
                return null;
            }

        }

        /// <summary>
        /// Ignores searchExpression and always returns string.Empty.
        /// </summary>
        protected static string UsesExternalIdInSearch(IBooleanValue searchExpression)
        {
            return string.Empty;
        }

        /// <summary>
        /// When true, LoggerWrapper drops Status messages.
        /// </summary>
        public bool IsACache { get; set; }

        protected bool LoggerWrapper(MajorEnum status, MinorEnum minorStatus, string message, object[] paras, LoggerDelegate logger)
        {
            // A caching provider's Status messages never reach the logger and are reported as
            // logged (true).
            if (IsACache && status == MajorEnum.Status) return true;
            return Globals.LoggerWrapper(status, minorStatus, message, paras, logger);
        }

        public static bool CompareProperties(IBooleanValue selectionExpression, object item, ISerializerType serializer)
        {
            // A null item never matches; a null selection expression matches any non-null item.
            if (item == null) return false;
            if (selectionExpression == null) return true;

            ItemDataPacketType idp = new ItemDataPacketType()
               {
                   Serializer = serializer
               };
            // The item is bound under the name "item" in a fresh data packet that carries the
            // serializer, and the expression is evaluated against that packet.
            idp.Bind(@"item", item);
            return selectionExpression.Value(idp);
        }

        protected bool SetHeaderProperties(
            object itemObject,
            CollectionType collection,
    GALVELIA.Common.ISerializerType serializer
            )
        {

            // Only checks that the serializer yields a non-null external ID; the collection
            // argument is not used.
            if (serializer.GetExternalID(itemObject) == null)
            {
                Globals.LoggerWrapper(MajorEnum.Error, MinorEnum.Validation, @"ExternalID must have a value: {0}", new object[] { serializer.GetExternalID(itemObject) }, serializer.Logger);
                return false;
            }

            return true;
        }

        /// <param name="serializer">          serializer </param>
        protected string GetExternalIdValueFromSelectionExpression(
                                    IBooleanValue selectionExpression,
                                    GALVELIA.Common.ISerializerType serializer
                                    )
        {
            // extract the externalID from the expression
            string externalIDPropertyName = serializer.GetKeys().Count(k => k.Value == 0) == 1 ? serializer.GetKeys().FirstOrDefault().Key : null;

            // A key name is used only when exactly one of the serializer's keys has the value 0.
            // ComparesTo gives the values the expression compares that name to, and the first one
            // is taken.
            string externalIdValue =
                selectionExpression != null && externalIDPropertyName != null ?
                    selectionExpression.ComparesTo(externalIDPropertyName).FirstOrDefault() : null;
            // An empty or missing result is retried with the literal name ExternalID; a null
            // selection expression gives null.
            if (string.IsNullOrEmpty(externalIdValue))
                externalIdValue = selectionExpression == null ? null : selectionExpression.ComparesTo(@"ExternalID").FirstOrDefault();
            return externalIdValue;
        }

        public virtual void PurgeItems(
            IBooleanValue selectionExpression,
            CollectionType collection,
            CursorType cursor
            )
        {
            // The original logger is kept both to forward messages to and to restore at the end.
            LoggerDelegate saveLogger = cursor.Logger;
            cursor.Logger = delegate
                (
                MajorEnum status,
                MinorEnum minorStatus,
                string message,
                object[] paras)
            {
                // Status/Empty messages are swallowed during the purge, so pages that find nothing
                // are not logged; every other message goes to the saved logger.
                if (status == MajorEnum.Status && minorStatus == MinorEnum.Empty)
                    return LoggerResponseEnum.LogSucceeded;
                return saveLogger(status, minorStatus, message, paras);
            };

            ISerializerType itemSerializer = cursor.GetSerializer(SerializerKindEnum.Xml);
            List<ExternalIDType> externalIDs = new List<ExternalIDType>();
            // All external IDs are collected before deleting, so the purge does not change the
            // collection while GetItems is still enumerating it; a full page asks for the next.
            int before;
            // With PageSize 100, pages of 100, 100 and 40 give counts 100, 200 and 240; the loop
            // stops after the 40-item page because 40 < 100. It also stops as soon as a page adds
            // nothing.
            do
            {
                before = externalIDs.Count;
                foreach (var itemObject in GetItems(collection, selectionExpression, cursor))
                {
                    // IDs always come from the cursor's Xml serializer, whatever SerializerKind
                    // is.
                    externalIDs.Add(itemSerializer.GetExternalID(itemObject));
                }
            } while (externalIDs.Count > before && externalIDs.Count - before >= cursor.PageSize);
            // With nothing matched, a zero-count success is logged through LoggerWrapper (so it is
            // dropped for caches) and the ID-based purge is not called.
            if (externalIDs.Count == 0)
                LoggerWrapper(
                    MajorEnum.Status,
                    MinorEnum.Success,
                    @"{0} items deleted from {1}",
                    new object[] { 0, collection.Name },
                    itemSerializer.Logger);
            else
                PurgeItems(externalIDs, collection, cursor.GetSerializer);
            // reset 
            cursor.Logger = saveLogger;
        }

        /// <summary>
        /// PurgeItems calls this repeatedly; a page shorter than cursor.PageSize ends the ID
        /// gathering.
        /// </summary>
        public abstract IEnumerable<Object> GetItems(
            CollectionType collection,
            IBooleanValue selectionExpression,
            CursorType cursor
            );

        /// <summary>
        /// Receives all gathered IDs in one call, together with the cursor's GetSerializer
        /// delegate.
        /// </summary>
        public abstract void PurgeItems(
            IEnumerable<ExternalIDType> externalIDs,
            CollectionType collection,
            GetSerializerDelegate getSerializer);


        protected class CollectionLockType : IDisposable
        {
            private readonly Mutex _dictionaryMutex;

            public CollectionLockType(string collectionID)
            {
                // The Global\ prefix makes the Windows mutex visible across sessions on the
                // machine; the version domain and collection ID in the name give each collection
                // its own lock.
                _dictionaryMutex = new Mutex(false, @"Global\" + CIP4Versions.CIPlVersionDomain + @"." + collectionID + @".data");
                // Waits up to 60 seconds; on timeout the constructor throws and no lock is held.
                if (!this._dictionaryMutex.WaitOne(new TimeSpan(0, 0, 60)))
                    throw new ApplicationException(string.Format("Unable to access dictionary {0}", collectionID));
            }

            public void Dispose()
            {
                // ReleaseMutex must run on the thread that acquired the mutex; Close then frees
                // the handle.
                if (_dictionaryMutex != null)
                {
                    _dictionaryMutex.ReleaseMutex();
                    _dictionaryMutex.Close();
                }
            }
        }
    }
}
