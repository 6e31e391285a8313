/*
 * Keeps one process-wide StrongWrapper per label of the form "collection:TypeName" and declares
 * the abstract members every wrapper supplies. Each GetWrapper overload works out the label under
 * a shared lock, returns the cached wrapper if one exists, and otherwise builds a new wrapper from
 * its arguments and registers it. Each ReplaceWrapper overload drops the cached entry and then
 * calls the matching GetWrapper overload, so the arguments it receives are the ones used to build
 * the fresh wrapper.
 */
using System;
using System.Collections.Generic;
using GALVELIA.Common;
using GALVELIA.Serializer;
using GALVELIA.RulesEngine;
using GALVELIA.Item;

namespace GALVELIA.Simple
{
    public abstract class StrongWrapperBase
    {
        /// <summary>
        /// Values are stored as IWeakWrapper and cast back to StrongWrapper&lt;TSomeType&gt; on
        /// lookup, so an entry under a given label must be a StrongWrapper of the type named in
        /// that label, or the cast throws InvalidCastException.
        /// </summary>
        public static Dictionary<string, IWeakWrapper> Wrappers = new Dictionary<string, IWeakWrapper>();

        /// <summary>
        /// Every GetWrapper and ReplaceWrapper body holds this lock, so one thread's ContainsKey
        /// check and the Add that follows cannot interleave with another thread doing the same, and
        /// Add never meets a duplicate label.
        /// </summary>
        private static readonly object WrappersLock = new object();

        internal static string GetWrapperLabel<TSomeType>( CIP4ItemAttribute itemAttribute )
        {
            // For example, collection "CIPlConnections" and type CIP4ConnectionItemType give
            // "CIPlConnections:CIP4ConnectionItemType". Type.Name carries no namespace, so two
            // types with the same short name in one collection get the same label.
            return string.Format ( "{0}:{1}", itemAttribute.Collection, typeof ( TSomeType ).Name );
        }

        /// <summary>
        /// Produces the same label format as the overload above, for callers that hold only a
        /// collection name rather than an item attribute.
        /// </summary>
        internal static string GetWrapperLabel<TSomeType>( string targetCollection )
        {
            return string.Format ( "{0}:{1}", targetCollection, typeof ( TSomeType ).Name );
        }

        /// <summary>
        /// The label comes from the passed attribute, not from the attribute declared on TSomeType.
        /// On a cache hit the logger argument is ignored; it only matters when a new wrapper is
        /// built.
        /// </summary>
        public static StrongWrapper<TSomeType> GetWrapper<TSomeType> ( CIP4ItemAttribute itemAttribute, LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                {
                    return ( StrongWrapper<TSomeType> ) Wrappers[GetWrapperLabel<TSomeType>( itemAttribute )];
                }
                else
                {
                    StrongWrapper<TSomeType> sw = new StrongWrapper<TSomeType> ( itemAttribute, logger );
                    Wrappers.Add ( GetWrapperLabel<TSomeType>( itemAttribute ), sw );
                    return sw;
                }
            }
        }

        public static StrongWrapper<TSomeType> GetWrapper<TSomeType> ( GetConnectionValuesDelegate getValues, LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                // The label comes from the CIP4Item attribute declared on TSomeType, so getValues
                // and logger take effect only when no wrapper is cached yet.
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute ( typeof ( TSomeType ) );
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                {
                    return ( StrongWrapper<TSomeType> ) Wrappers[GetWrapperLabel<TSomeType>( itemAttribute )];
                }
                else
                {
                    StrongWrapper<TSomeType> sw = new StrongWrapper<TSomeType> ( getValues, logger );
                    Wrappers.Add ( GetWrapperLabel<TSomeType>( itemAttribute ), sw );
                    return sw;
                }
            }
        }

        public static StrongWrapper<TSomeType> GetWrapper<TSomeType> ( CIP4ConnectionAttribute connection, LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                // As above, a cached wrapper is returned unchanged, even if it was built with a
                // different connection from the one passed here.
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute(typeof(TSomeType));
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType> ( itemAttribute ) ) )
                {
                    return ( StrongWrapper<TSomeType> ) Wrappers[GetWrapperLabel<TSomeType>( itemAttribute )];
                }
                else
                {
                    StrongWrapper<TSomeType> sw = new StrongWrapper<TSomeType> ( connection, logger );
                    Wrappers.Add ( GetWrapperLabel<TSomeType>( itemAttribute ), sw );
                    return sw;
                }
            }
        }

        /// <summary>
        /// Only the type and logger are passed, so the new wrapper's connection is whatever the
        /// StrongWrapper constructor works out from TSomeType.
        /// </summary>
        public static StrongWrapper<TSomeType> GetWrapper<TSomeType> ( LoggerDelegate logger ) where TSomeType : class
        {
            lock ( WrappersLock )
            {
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute ( typeof ( TSomeType ) );
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                {
                    return ( StrongWrapper<TSomeType> ) Wrappers[GetWrapperLabel<TSomeType>( itemAttribute )];
                }
                else
                {
                    StrongWrapper<TSomeType> sw = new StrongWrapper<TSomeType> ( logger );
                    Wrappers.Add ( GetWrapperLabel<TSomeType>( itemAttribute ), sw );
                    return sw;
                }
            }
        }

        /// <summary>
        /// The nested GetWrapper call takes WrappersLock again on the same thread. C# lock is
        /// reentrant, so this does not deadlock, and the remove and re-add happen as one step for
        /// other threads. The old wrapper is only dropped from the dictionary, not released.
        /// </summary>
        public static StrongWrapper<TSomeType> ReplaceWrapper<TSomeType>( CIP4ItemAttribute itemAttribute, LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                    Wrappers.Remove ( GetWrapperLabel<TSomeType>( itemAttribute ) );

                return GetWrapper<TSomeType> ( itemAttribute, logger );
            }
        }

        public static StrongWrapper<TSomeType> ReplaceWrapper<TSomeType>( GetConnectionValuesDelegate getValues, LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute ( typeof ( TSomeType ) );
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                    Wrappers.Remove ( GetWrapperLabel<TSomeType>( itemAttribute ) );

                return GetWrapper<TSomeType> ( getValues, logger );
            }
        }
        
        public static StrongWrapper<TSomeType> ReplaceWrapper<TSomeType> ( CIP4ConnectionAttribute connection, LoggerDelegate logger ) 
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute ( typeof ( TSomeType ) );
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                    Wrappers.Remove ( GetWrapperLabel<TSomeType>( itemAttribute ) );

                return GetWrapper<TSomeType> ( connection, logger );
            }
        }

        public static StrongWrapper<TSomeType> ReplaceWrapper<TSomeType>( LoggerDelegate logger )
            where TSomeType : class
        {
            lock ( WrappersLock )
            {
                CIP4ItemAttribute itemAttribute = CIP4ItemAttribute.GetAttribute ( typeof ( TSomeType ) );
                if ( Wrappers.ContainsKey ( GetWrapperLabel<TSomeType>( itemAttribute ) ) )
                    Wrappers.Remove ( GetWrapperLabel<TSomeType>( itemAttribute ) );

                return GetWrapper<TSomeType> ( logger );
            }
        }

        /// <summary>
        /// No default is set here, so PageSize starts at 0 unless a caller or subclass assigns it.
        /// </summary>
        public int PageSize { get; set; }

        protected StrongWrapperBase () {}

        public abstract IEnumerable<ExternalIDType> ExternalIdsForItems ( IEnumerable<object> items );

        public abstract ISerializerType GetSerializer ( SerializerKindEnum serializerKind );

        public abstract Type GetWrapperType ();

        /// <summary>
        /// The setter is protected, so only wrapper subclasses can change which item attribute they
        /// report.
        /// </summary>
        public abstract CIP4ItemAttribute ItemAttribute { get; protected set; }

        public abstract CIP4ConnectionAttribute ClassConnectionAttribute { get; }

        public abstract LoggerDelegate Logger { get; set; }
    }
}
