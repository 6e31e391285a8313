using System.Collections.Generic;
using GALVELIA.Common;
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

            var mongo = (CIP4MongoDBConnectionAttribute)CIP4ConnectionAttribute.GetActualConnection(values =>
            {
                values.Add("Port", "27018");
                return ProviderTypesEnum.MongoDB;
            }, null, null);
            Assert.Equal(27018, mongo.Port);

            // A delegate naming no kind leaves the constructor's connection in force.
            Assert.Same(constructorConnection, CIP4ConnectionAttribute.GetActualConnection(values => ProviderTypesEnum.none, constructorConnection, null));
        }
    }
}
