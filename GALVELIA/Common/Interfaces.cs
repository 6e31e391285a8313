/*
 * Declares the contracts that link rule evaluation to data and storage. Boolean expressions are
 * evaluated against a data packet, which carries an operations object, per-category operator
 * counters, named parameters, and replaceable delegates for reading and writing values.
 * Serializers turn objects into data and back, resolve paths and external IDs, and track item
 * versions. IWeakWrapper gets, purges and saves base items through a selection expression and
 * those external IDs.
 */
using GALVELIA.Item;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Reflection.Emit;

namespace GALVELIA.Common
{
    /// <summary>
    /// Maps a SerializerKindEnum value to an ISerializerType instance.
    /// </summary>
    public delegate ISerializerType GetSerializerDelegate(SerializerKindEnum serializerKind);

    public interface IBooleanValue
    {
        Boolean Value(IDataPacketType data);
        Boolean Check(IDataPacketType data);
        void XmlFor(XmlWriter xwrtr, bool writeNamespaceAttribute);
        void ResolveName(string qualifiedName);
        List<string> ComparesTo(string name);
    }

    /// <summary>
    /// Passed to ISerializerType.GetValueForSimpleValue to turn a value's string form into an
    /// object.
    /// </summary>
    public delegate Object OtherConverterDelegate(string stringFormOfTheValue);

    /// <summary>
    /// These are the types of IDataPacketType.GetValue and SetValue, which have setters, so a
    /// packet's value access can be replaced after it is created.
    /// </summary>
    public delegate void SetValueDelegate(string valueData, string value, IDataPacketType data);
    public delegate Object GetValueDelegate(string valueData, IDataPacketType data);

    public interface IDataPacketType
    {
        IRulesEngineOperationsType Operations { get; set; }
        IPacketStatsType PacketStats { get; set; }
        Dictionary<string, Object> Parameters { get; }

        GetValueDelegate GetValue { get; set; }
        SetValueDelegate SetValue { get; set; }
        LoggerDelegate Logger { get; set; }

        Object GetNamedValue(string name);
        void Bind(string rootName, Object value);
        void Reset();
    }

    public interface IPacketStatsType
    {
        Int64 ActedOnObjectCount { get; set; }
        /// <summary>
        /// Each operator category has its own counter array; the interface does not fix the array
        /// lengths.
        /// </summary>
        Int64[] ActionOperatorsCount { get; set; }
        Int64[] ArithmeticOperatorsCount { get; set; }
        Int64[] BooleanOperatorsCount { get; set; }
        Int64[] DateTimeOperatorsCount { get; set; }
        Int64[] LogicalOperatorsCount { get; set; }
        Int64[] StringOperatorsCount { get; set; }
        Int64 TestedObjectCount { get; set; }
        /// <summary>
        /// Redeclaring ToString makes it part of the contract, although every object already
        /// provides it.
        /// </summary>
        string ToString();
    }

    public interface IRulesEngineOperationsType
    {
        void ADDMESSAGE(Object messageNumber, Object organizationDomain, Object severity, Object message, Object parameter1, Object parameter2, Object parameter3);
        void ADDITEMMESSAGE(Object severity, Object message);
        void ADDPROPERTYMESSAGE(Object severity, Object message, Object propertyName);

        bool CONTAINS(Object op1, Object op2);
        bool CONTAINSHTML(Object op1);
        void CREATEITEM(Object itemType);
        bool ENDSWITH(Object op1, Object op2);
        bool EXACTMATCH(Object op1, Object op2);
        /// <summary>
        /// EXACTMATCH and LIKEMATCH each have an overload with an ignoreCase flag; all operands are
        /// typed Object, so implementations handle conversion themselves.
        /// </summary>
        bool EXACTMATCH(Object op1, Object op2, bool ignoreCase);
        bool HASAVALUE(Object op1);
        bool LIKEMATCH(Object op1, Object op2);
        bool LIKEMATCH(Object op1, Object op2, bool ignoreCase);
        bool MAXLENGTHTEST(Object op1, Object op2);
        bool MINLENGTHTEST(Object op1, Object op2);
        bool PRECISIONTEST(Object op1, Object op2);
        bool STARTSWITH(Object op1, Object op2);
        bool VALIDISBN(Object op1);
        bool VALIDUPC(Object op1);
        bool VALIDURI(Object op1);
        bool ALL(Object op1, Object op2);
        bool SOME(Object op1, Object op2);
    }

    public interface ISerializerType
    {
        Object GetDataForObject(Object forObject);
        Object GetDataForValue(Object forObject);
        Object GetObjectForData(Object data);
        /// <summary>
        /// Returns the multi-part ExternalIDType identifier for an object.
        /// </summary>
        ExternalIDType GetExternalID(Object forObject);
        Object GetValueForSimpleValue(object valueObject, string typeName, OtherConverterDelegate otherConverter);
        Object GetValueForPath(Object item, string path);


        string GetSerializeAsName(string fullName);

        IEnumerable<KeyValuePair<string, int>> GetKeys();

        /// <summary>
        /// CheckVersion, GetVersionNumber, IncrementVersionNumber and GetVersionPropertyPath
        /// together expose an item's version number and the path of the property that holds it.
        /// </summary>
        bool CheckVersion { get; }
        long GetVersionNumber(Object item);
        void IncrementVersionNumber(Object item);
        string GetVersionPropertyPath();
        
        CIP4ItemAttribute ItemAttribute { get; }

        Dictionary<string, KeyValuePair<PropertyInfo, Object>> StreamSeeds { get; set; }

        Type TargetType { get; }

        /// <summary>
        /// Logger has no setter; the interface changes the current logger only through PushLogger
        /// and PopLogger.
        /// </summary>
        LoggerDelegate Logger { get; }
        void PushLogger(LoggerDelegate logger);
        void PopLogger();

        Type SerializerType { get; }

        Object GetItemVersion(long versionTimestamp, object previousVersion, Dictionary<string, Object> values);
    }

    public interface IWeakWrapper
    {
        IEnumerable<Object> GetBaseItems(IBooleanValue selectionExpression, LoggerDelegate logger);
        /// <summary>
        /// Purging is keyed by ExternalIDType values, while GetBaseItems selects items with an
        /// IBooleanValue expression.
        /// </summary>
        void PurgeBaseItems(IEnumerable<ExternalIDType> externalIDs, LoggerDelegate logger);
        void SaveBaseItems(IEnumerable<Object> items, LoggerDelegate logger);
    }
}
