/*
 * Tests parts of the Simple layer that need no running store. They cover building the actual
 * connection from a delegate's name/value pairs and GetProvider's failure path when the provider
 * cannot be loaded. They also cover the report when a slice item type is given a non-slice
 * connection.
 */
using System.Collections.Generic;
using GALVELIA.Common;
using GALVELIA.Item;
using GALVELIA.Simple;
using Xunit;

namespace GALVELIA.Tests
{
    public class SimpleTests
    {
        [Fact]
        public void ActualConnectionIsBuiltFromTheDelegatesValues()
        {
            var constructorConnection = new CIP4XmlFileConnectionAttribute { XmlFileName = "c.xml" };
            // The delegate fills a name/value dictionary and returns the provider kind. File
            // yields a file connection whose properties are parsed from the strings, such as
            // CompressData from "true". An unknown name and TypeId are added as well, and the call
            // must still succeed with the two known values set.
            var file = (CIP4FileConnectionAttribute)CIP4ConnectionAttribute.GetActualConnection(values =>
            {
                values.Add("BaseDirectoryPath", "data");
                values.Add("CompressData", "true");
                values.Add("NoSuchProperty", "x");
                values.Add("TypeId", "read-only");
                return ProviderTypesEnum.File;
            }, constructorConnection, null);
            Assert.Equal("data", file.BaseDirectoryPath);
            Assert.True(file.CompressData);

            // The string 27018 becomes the integer Port 27018; null is passed as the constructor
            // connection.
            var mongo = (CIP4MongoDBConnectionAttribute)CIP4ConnectionAttribute.GetActualConnection(values =>
            {
                values.Add("Port", "27018");
                return ProviderTypesEnum.MongoDB;
            }, null, null);
            Assert.Equal(27018, mongo.Port);

            // A delegate naming no kind leaves the constructor's connection in force.
            Assert.Same(constructorConnection, CIP4ConnectionAttribute.GetActualConnection(values => ProviderTypesEnum.none, constructorConnection, null));
        }

        [Fact]
        public void GetProviderLogsAndReturnsNullWhenTheProviderAssemblyIsAbsent()
        {
            var logged = new List<string>();
            var connection = new CIP4SqlConnectionAttribute { Host = "h", Password = "pw1" };
            // The Sql provider is expected to be unavailable here: null comes back and exactly one
            // error is logged, starting with the connection's text.
            IDataProvider provider = Simple.DataProvider.GetProvider(connection, null,
                (status, minor, message, paras) => { logged.Add(status + " " + string.Format(message, paras)); return LoggerResponseEnum.keepGoing; });
            Assert.Null(provider);
            Assert.Single(logged);
            Assert.StartsWith("Error Error loading connection Sql: Host=h;", logged[0]);
            // The logged connection hides its password.
            Assert.DoesNotContain("pw1", logged[0]);
            // ToString(true) is the form that shows Password=pw1.
            Assert.Contains("Password=pw1;", connection.ToString(true));
        }

        [Fact]
        public void ASliceTypeWithoutASliceConnectionIsReported()
        {
            var logged = new List<MinorEnum>();
            // A CIP4SliceType item given a plain File connection: GetConnection still returns that
            // connection, and exactly one InconsistentConfigurationInformation is logged.
            var wrapper = new StrongWrapper<CIP4SliceType<string, SimpleTests>>(new CIP4ItemAttribute { Collection = "c" }, new CIP4FileConnectionAttribute(),
                (status, minor, message, paras) => { logged.Add(minor); return LoggerResponseEnum.keepGoing; });
            Assert.IsType<CIP4FileConnectionAttribute>(wrapper.GetConnection());
            Assert.Equal(new[] { MinorEnum.InconsistentConfigurationInformation }, logged);
        }
    }
}
