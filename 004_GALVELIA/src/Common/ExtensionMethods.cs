// Named by a using in 016 XmlSerializerBuilderType.cs; the extension methods themselves are
// JalrarioExtensionMethods in GALVELIA.Common.
namespace GALVELIA.Common.ExtensionMethods
{
}
