// Named by a using in Serializer/XmlSerializerBuilderType.cs; the extension methods themselves are
// JalrarioExtensionMethods in GALVELIA.Common.
namespace GALVELIA.Common.ExtensionMethods
{
}
