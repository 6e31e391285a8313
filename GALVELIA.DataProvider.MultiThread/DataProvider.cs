/*
 * Wraps another data provider and spreads bulk save and purge work across several threads,
 * optionally repeating the results on a cache provider. The constructor builds the wrapped Target
 * provider from a multi-thread connection attribute and takes the thread count from it. SaveItems
 * and PurgeItems deal their input round-robin into per-thread lists and start one thread per list,
 * each running ItemSaver or ItemPurger against Target. They then join all threads, rethrow the
 * first worker error, and finally pass the full input to Cache. Workers share one serializer,
 * created on first request, whose logger is swapped so that per-batch count messages are summed
 * into one total logged at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using GALVELIA.Common;
using GALVELIA.Simple;

namespace GALVELIA.DataProvider.MultiThread
{
    public class DataProvider : GALVELIA.Simple.DataProvider, IDataProvider
    {
        /// <summary>
        /// Defaults to 2 and takes the attribute's NumberOfThreads only when the attribute has a
        /// Target. It is the modulus used to deal items to lists, so it caps how many worker
        /// threads one call starts.
        /// </summary>
        private readonly int _numberOfThreads;

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Optional second provider; when it is not null, GetItems, SaveItems and PurgeItems repeat
        /// their results or operation on it after Target has finished.
        /// </summary>
        private IDataProvider Cache { get; set; }

        /// <summary>
        /// Provider that serves every read, write, delete and terminate; GetProvider builds it from
        /// the attribute's Target.
        /// </summary>
        private GALVELIA.Simple.IDataProvider Target { get; set; }

        public DataProvider( CIP4ConnectionAttribute DataProviderConnection, GALVELIA.Simple.IDataProvider cachingProvider, LoggerDelegate logger )
            : base( DataProviderConnection )
        {
          _numberOfThreads = 2;
          // Only a CIP4MultiThreadConnectionAttribute is accepted. For any other kind the error is
          // logged, and ConnectionString and Cache are left unassigned.
          if (!(DataProviderConnection is CIP4MultiThreadConnectionAttribute))
            {
              LoggerWrapper( MajorEnum.Error, MinorEnum.Initializing, "{0} is not an acceptable connection type", new object[] { DataProviderConnection.ToString() }, logger );
            }
            else
            {
              LoggerWrapper( MajorEnum.Status, MinorEnum.Configuration, "Initalizing Provider: {0}", new object[] { DataProviderConnection }, logger );
            CIP4MultiThreadConnectionAttribute attribute = (CIP4MultiThreadConnectionAttribute) DataProviderConnection;
                if (attribute.Target == null)
                {
                    LoggerWrapper( MajorEnum.Error, MinorEnum.Configuration, "A MultiThread connection attribute must have a Target", new object[0], logger );
                }
                else
                {
                    _numberOfThreads = attribute.NumberOfThreads;
                  Target = GALVELIA.Simple.DataProvider.GetProvider( attribute.Target, null, logger );

                }
                ConnectionString = DataProviderConnection.ToString();
                Cache = cachingProvider;
            }
        }

        public void DeleteCollection( CollectionType collection, LoggerDelegate logger )
        {
            // When LoggerWrapper returns false for the start message, the call returns without
            // touching Target.
            if (!LoggerWrapper(MajorEnum.Status, MinorEnum.Terminate, "Started {0}", new object[] {MinorEnum.DeleteCollection}, logger))
            {
                return;
            }
            // Errors from Target are logged here rather than thrown, unlike SaveItems and
            // PurgeItems, which rethrow worker errors.
            try
            {
                Target.DeleteCollection( collection, logger );
            }
            catch( Exception e )
            {
            LoggerWrapper( MajorEnum.Error, MinorEnum.Save, "Error deleting collection: {0}", new object[] { e }, logger );
            }
        }

        public override IEnumerable<object> GetItems( CollectionType collection, IBooleanValue selectionExpression, CursorType cursor )
        {
          IList<object> items = new List<object>();
            // If LoggerWrapper returns false for the start message, an empty list is returned and
            // Target is not queried.
            if (!LoggerWrapper(MajorEnum.Status, MinorEnum.Terminate, "Started {0}", new object[] { MinorEnum.GetItems }, cursor.Logger))
            {
                return items;
            }
            // Copying into a list enumerates Target's result once, so the caller and Cache receive
            // the same items.
            items = new List<object>( Target.GetItems( collection, selectionExpression, cursor ) );
            if( Cache != null )
                Cache.SaveItems( items, collection, cursor.GetSerializer );
            return items;
        }

        public override void PurgeItems( IEnumerable<ExternalIDType> externalIDs, CollectionType collection, GetSerializerDelegate getSerializer )
        {
          LoggerDelegate originalLogger = null;
            ISerializerType serializer = null;
            int deletedCount = 0;
            // Each inner list holds the ids one worker thread purges. threadIds is also the lock
            // object that guards deletedCount and the shared serializer.
            List<List<ExternalIDType>> threadIds = new List<List<ExternalIDType>>();
            List<Thread> threads = new List<Thread>();
            List<Exception> errors = new List<Exception>();
            int i = 0;
            // parse through the ids and group them into threadIds
            try
            {
                // Interposed logger: a message with minor status PurgeItems is read as a per-batch
                // count. Its first parameter is added to deletedCount under lock and the message
                // is not forwarded; every other message goes to the serializer's original logger.
                LoggerDelegate localLogger = new LoggerDelegate(delegate (MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
                {
                    if (minorStatus == MinorEnum.PurgeItems)
                    {
                        lock (threadIds)
                        {
                            deletedCount += (int)paras[0];
                        }
                        return LoggerResponseEnum.OK;
                    }
                    else
                    {
                        return originalLogger(status, minorStatus, message, paras);
                    }
                });

                // Workers get this delegate instead of getSerializer. Only the first call creates
                // a serializer and installs localLogger on it, and later calls from any thread
                // return that same instance without consulting their serializerKind.
                GetSerializerDelegate newGetSerializer = delegate(SerializerKindEnum serializerKind)
                {
                    lock (threadIds)
                    {
                        if (serializer == null)
                        {
                            serializer = getSerializer(serializerKind);
                            originalLogger = serializer.Logger;
                            serializer.PushLogger(localLogger);
                        }
                    }
                    return serializer;
                };

                // Round-robin dealing: with 2 threads and ids A to E, indexes 0, 2 and 4 go to
                // list 0 (A, C, E) and indexes 1 and 3 go to list 1 (B, D). Lists are added only
                // as needed, so fewer ids than threads yields fewer lists, and no ids yields no
                // threads.
                foreach (ExternalIDType id in externalIDs)
                {
                    if (threadIds.Count <= i % _numberOfThreads)
                        threadIds.Add(new List<ExternalIDType>());
                    threadIds[i % _numberOfThreads].Add(id);
                    i++;
                }
                // Make until the number of threads
                foreach (List<ExternalIDType> ids in threadIds)
                {
                    ParameterizedThreadStart updateDelegate = ItemPurger;
                    // One thread per list; all of them share the errors list, which ItemPurger
                    // locks before adding to it.
                    Thread oThread = new Thread(updateDelegate);
                    oThread.Start(new ItemPurgerParametersType { Ids = ids, Collection = collection, GetSerializer = newGetSerializer, Errors = errors });
                    threads.Add(oThread);
                }
                // now wait for all the threads to finish
                for (int j = 0; j < threads.Count; j++)
                {
                    // Join is skipped for threads that have already finished. After the loop every
                    // worker has stopped, so deletedCount and errors are complete.
                    if (threads[j].IsAlive)
                        threads[j].Join();
                }
                // A worker's exception is thrown again here, on the caller's thread.
                if (errors.Count > 0)
                    ExceptionDispatchInfo.Capture(errors[0]).Throw();
                // Reached only when no worker failed, so the cache is purged only after Target
                // succeeded. It receives the whole id sequence and the caller's original
                // getSerializer.
                if( Cache != null )
                    Cache.PurgeItems( externalIDs, collection, getSerializer );
            }
            finally
            {
                // serializer stays null when no worker asked for one, for example on empty input,
                // and then nothing is popped or logged.
                if (serializer != null)
                {
                    // Popping first restores the original logger, so the total below reaches it;
                    // localLogger would otherwise take this PurgeItems-status message as a count
                    // and swallow it.
                    serializer.PopLogger();
                    LoggerWrapper(MajorEnum.Informational, MinorEnum.PurgeItems, "{0} items deleted from {1}", new object[] {deletedCount, collection.Name}, serializer.Logger);
                }
            }
        }

        /// <summary>
        /// Follows the same scheme as PurgeItems. Items are dealt round-robin to threads and
        /// ItemSaver calls Target.SaveItems for each batch. SaveItems-status messages are summed
        /// into savedCount, the first error is rethrown, and Cache receives all items afterwards.
        /// </summary>
        public void SaveItems( IEnumerable<object> items, CollectionType collection, GetSerializerDelegate getSerializer )
        {
            LoggerDelegate originalLogger = null;
            ISerializerType serializer = null;
            int savedCount = 0;
            List<List<object>> threadItems = new List<List<object>>();
            List<Thread> threads = new List<Thread>();
            List<Exception> errors = new List<Exception>();
            int i = 0;
            // parse through the items and group them into threadItems
            try
            {
                LoggerDelegate localLogger = new LoggerDelegate(delegate (MajorEnum status, MinorEnum minorStatus, string message, object[] paras)
                {
                    if (minorStatus == MinorEnum.SaveItems)
                    {
                        lock (threadItems)
                        {
                            savedCount += (int)paras[0];
                        }
                        return LoggerResponseEnum.OK;
                    }
                    else
                    {
                        return originalLogger(status, minorStatus, message, paras);
                    }
                });

                GetSerializerDelegate newGetSerializer = delegate(SerializerKindEnum serializerKind)
                {
                    lock (threadItems)
                    {
                        if (serializer == null)
                        {
                            serializer = getSerializer(serializerKind);
                            originalLogger = serializer.Logger;
                            serializer.PushLogger(localLogger);
                        }
                    }
                    return serializer;
                };

                foreach (object item in items)
                {
                    if (threadItems.Count <= i % _numberOfThreads)
                        threadItems.Add(new List<object>());
                    threadItems[i % _numberOfThreads].Add(item);
                    i++;
                }
                // Make until the number of threads
                foreach (List<object> ids in threadItems)
                {
                    ParameterizedThreadStart updateDelegate = ItemSaver;
                    Thread oThread = new Thread(updateDelegate);
                    oThread.Start(new ItemSaverParametersType { Items = ids, Collection = collection, GetSerializer = newGetSerializer, Errors = errors });
                    threads.Add(oThread);
                }
                // now wait for all the threads to finish
                for (int j = 0; j < threads.Count; j++)
                {
                    if (threads[j].IsAlive)
                        threads[j].Join();
                }
                if (errors.Count > 0)
                    ExceptionDispatchInfo.Capture(errors[0]).Throw();
                if( Cache != null )
                    Cache.SaveItems( items, collection, getSerializer );
            }
            finally
            {
                if (serializer != null)
                {
                    serializer.PopLogger();
                    // As in PurgeItems, the pop comes first so that this SaveItems-status total
                    // reaches the original logger instead of being counted.
                    LoggerWrapper(MajorEnum.Informational, MinorEnum.SaveItems, "{0} items saved in {1}", new object[]{savedCount, collection.Name}, serializer.Logger);
                }
            }
        }

        public void Terminate( LoggerDelegate logger )
        {
            // Only Target receives the terminate call; Cache is not terminated here.
            Target.Terminate( logger );
        }

        /// <summary>
        /// Runs on a worker thread. An exception thrown here is kept in Errors for the caller.
        /// </summary>
        private void ItemSaver(Object paramtersObject)
        {
            ItemSaverParametersType parameters = (ItemSaverParametersType)paramtersObject;
            try
            {
                Target.SaveItems(parameters.Items, parameters.Collection, parameters.GetSerializer);
            }
            catch (Exception ex)
            {
                lock (parameters.Errors) parameters.Errors.Add(ex);
            }
        }
        
        /// <summary>
        /// Purge counterpart of ItemSaver: a failure is added under lock to the shared errors list,
        /// so PurgeItems can rethrow the first one after all threads have joined.
        /// </summary>
        private void ItemPurger(Object paramtersObject)
        {
            ItemPurgerParametersType parameters = (ItemPurgerParametersType)paramtersObject;
            try
            {
                Target.PurgeItems(parameters.Ids, parameters.Collection, parameters.GetSerializer);
            }
            catch (Exception ex)
            {
                lock (parameters.Errors) parameters.Errors.Add(ex);
            }
        }

        #region IDataProvider Members

        /// <summary>
        /// Explicit interface implementation that exposes the base class SerializerKind.
        /// </summary>
        SerializerKindEnum IDataProvider.SerializerKind
        {
            get { return SerializerKind; }
        }

        #endregion IDataProvider Members

        /// <summary>
        /// Argument bundle for ItemSaver, because a ParameterizedThreadStart takes a single object.
        /// Errors is the one list shared by all workers of a call.
        /// </summary>
        private class ItemSaverParametersType
        {
            public IEnumerable<object> Items;
            public CollectionType Collection;
            public GetSerializerDelegate GetSerializer;
            public List<Exception> Errors;
        }

        /// <summary>
        /// Argument bundle for ItemPurger, mirroring ItemSaverParametersType with ids in place of
        /// items.
        /// </summary>
        private class ItemPurgerParametersType
        {
            public IEnumerable<ExternalIDType> Ids;
            public CollectionType Collection;
            public GetSerializerDelegate GetSerializer;
            public List<Exception> Errors;
        }

    }
}
