/*
 * Declares one connection attribute per provider kind. Each overrides ProviderKind with its enum
 * value and adds the settable properties its provider reads. GetActualConnection picks the class
 * whose ProviderKind matches the kind a delegate returns and sets these properties from text
 * through their type converters. ToString lists them with passwords and secret keys masked.
 * Migrator and MultiThread hold further connections, the MongoDB connection fixes the serializer
 * kind to Json, and GenericSlice reuses the slice properties under its own kind.
 */
using System;

namespace GALVELIA.Simple
{
    /// <summary>
    /// Items kept as files, one folder per collection under BaseDirectoryPath.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4FileConnectionAttribute : CIP4ConnectionAttribute
    {
        public string BaseDirectoryPath { get; set; }

        /// <summary>
        /// From text, "true" or "false" converts to this flag when values come through
        /// GetActualConnection.
        /// </summary>
        public bool CompressData { get; set; }

        /// <summary>
        /// GetActualConnection matches on this value, so the kind File yields this class.
        /// </summary>
        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.File; } }
    }

    /// <summary>
    /// Items kept as elements of one XML file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4XmlFileConnectionAttribute : CIP4ConnectionAttribute
    {
        public string XmlFileName { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.XmlFile; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4SqlConnectionAttribute : CIP4ConnectionAttribute
    {
        public string Host { get; set; }

        public string Database { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// ToString shows it as stars unless showSensitiveData, because the name ends in Password.
        /// </summary>
        public string Password { get; set; }

        public string ApplicationName { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Sql; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MySqlConnectionAttribute : CIP4ConnectionAttribute
    {
        public string Host { get; set; }

        public string Database { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.MySql; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MossoConnectionAttribute : CIP4ConnectionAttribute
    {
        public string UserName { get; set; }

        public string AccessKey { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Mosso; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4S3ConnectionAttribute : CIP4ConnectionAttribute
    {
        public string AccessKey { get; set; }

        /// <summary>
        /// Masked in ToString like passwords, since the name ends in SecretKey.
        /// </summary>
        public string SecretKey { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.S3; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4DictionaryConnectionAttribute : CIP4ConnectionAttribute
    {
        public string BaseDirectoryPath { get; set; }

        public bool Temporary { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Dictionary; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4CassandraConnectionAttribute : CIP4ConnectionAttribute
    {
        public string Keyspace { get; set; }

        public string ColumnFamily { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Cassandra; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MongoDBConnectionAttribute : CIP4ConnectionAttribute
    {
        public string Server { get; set; }

        /// <summary>
        /// Set from text such as "27017" by the Int32 converter; unset it stays 0.
        /// </summary>
        public int Port { get; set; }

        public string Database { get; set; }

        /// <summary>
        /// Connect timeout in milliseconds; 0 keeps the driver's.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Only the getter is overridden, so reading always gives Json whatever is assigned.
        /// </summary>
        public override GALVELIA.Common.SerializerKindEnum SerializerKind { get { return GALVELIA.Common.SerializerKindEnum.Json; } }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.MongoDB; } }
    }

    /// <summary>
    /// Copies the items of the Source connection to the Target connection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MigratorConnectionAttribute : CIP4ConnectionAttribute
    {
        /// <summary>
        /// Connection-typed properties have no string converter, so GetActualConnection skips them;
        /// they are set in code.
        /// </summary>
        public CIP4ConnectionAttribute Source { get; set; }

        public CIP4ConnectionAttribute Target { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Migrator; } }
    }

    /// <summary>
    /// Works on the Target connection with NumberOfThreads threads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MultiThreadConnectionAttribute : CIP4ConnectionAttribute
    {
        /// <summary>
        /// Stays 2 unless a named argument or the delegate's values set another number.
        /// </summary>
        public int NumberOfThreads { get; set; } = 2;

        public CIP4ConnectionAttribute Target { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.MultiThread; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4MassTransitConnectionAttribute : CIP4ConnectionAttribute
    {
        public string BusId { get; set; }

        public int TimeOutInMilliSecs { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.MassTransit; } }
    }

    /// <summary>
    /// A slice: the items are the children kept in the Basket property of the items of another
    /// collection (see CIP4SliceType).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4SliceConnectionAttribute : CIP4ConnectionAttribute
    {
        public string Basket { get; set; }

        public string BasketIndex { get; set; }

        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.Slice; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CIP4GenericSliceConnectionAttribute : CIP4SliceConnectionAttribute
    {
        /// <summary>
        /// Inherits Basket and BasketIndex and changes only the kind, so GetActualConnection
        /// returns this class for GenericSlice and the base class for Slice.
        /// </summary>
        public override ProviderTypesEnum ProviderKind { get { return ProviderTypesEnum.GenericSlice; } }
    }
}
