using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

using GALVELIA.Common;

namespace GALVELIA.Simple
{
    /// <summary>
    /// The kinds of connection. A provider kind's name is also its provider's namespace and
    /// assembly name: GALVELIA.DataProvider.&lt;kind&gt; (see DataProvider.GetProvider).
    /// none is 0, the kind of no connection.
    /// </summary>
    public enum ProviderTypesEnum
    {
        none, File, XmlFile, Sql, MySql, Dictionary, Mosso, S3, Cassandra, MongoDB, MongoDBSlice,
        Migrator, MultiThread, MassTransit, Template, Slice, GenericSlice
    }

    /// <summary>
    /// Fills values with property name - value pairs of a connection and returns its kind.
    /// </summary>
    public delegate ProviderTypesEnum GetConnectionValuesDelegate(Dictionary<string, string> values);

    /// <summary>
    /// Base of every connection: where and how a type's items are stored. A type can carry one
    /// as an attribute, or a wrapper can be given one.
    /// </summary>
    public abstract class CIP4ConnectionAttribute : System.Attribute
    {
        public abstract ProviderTypesEnum ProviderKind { get; }

        public virtual SerializerKindEnum SerializerKind { get; set; }

        /// <summary>
        /// A connection used as a cache in front of this one; null when there is none.
        /// </summary>
        public CIP4ConnectionAttribute Cache { get; protected set; }

        public static CIP4ConnectionAttribute GetAttribute(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(CIP4ConnectionAttribute), true);
            return attributes.Length == 0 ? null : (CIP4ConnectionAttribute)attributes[0];
        }

        /// <summary>
        /// The delegate's connection comes first: the connection class of the kind it returns,
        /// with the settable properties it names set from their text (names it does not know
        /// are skipped). Without one, the constructor's connection, else the class's; may be null.
        /// </summary>
        public static CIP4ConnectionAttribute GetActualConnection(GetConnectionValuesDelegate getValues, CIP4ConnectionAttribute constructorConnection, CIP4ConnectionAttribute classConnection)
        {
            if (getValues != null)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                ProviderTypesEnum kind = getValues(values);
                foreach (Type connectionType in typeof(CIP4ConnectionAttribute).Assembly.GetTypes())
                {
                    if (connectionType.IsAbstract || !connectionType.IsSubclassOf(typeof(CIP4ConnectionAttribute)))
                        continue;
                    CIP4ConnectionAttribute connection = (CIP4ConnectionAttribute)Activator.CreateInstance(connectionType);
                    if (connection.ProviderKind != kind)
                        continue;
                    foreach (KeyValuePair<string, string> value in values)
                    {
                        PropertyInfo property = connectionType.GetProperty(value.Key);
                        if (property == null || !property.CanWrite)
                            continue;
                        TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                        if (converter.CanConvertFrom(typeof(string)))
                            property.SetValue(connection, converter.ConvertFromInvariantString(value.Value), null);
                    }
                    return connection;
                }
            }
            return constructorConnection ?? classConnection;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// The kind followed by each property that has a value; passwords and secret keys show
        /// as stars unless showSensitiveData.
        /// </summary>
        public string ToString(bool showSensitiveData)
        {
            StringBuilder text = new StringBuilder(ProviderKind.ToString() + ":");
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                object value = property.GetValue(this, null);
                if (value == null || property.Name == "ProviderKind" || property.Name == "TypeId")
                    continue;
                bool sensitive = property.Name.EndsWith("Password") || property.Name.EndsWith("SecretKey");
                text.AppendFormat(" {0}={1};", property.Name, sensitive && !showSensitiveData ? "********" : value);
            }
            return text.ToString();
        }
    }
}
