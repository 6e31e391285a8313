// Namespaces the checked-in serializers of GALVELIA.Browser.ViewType.JsonSerializer and .XmlSerializer import but never use; declared empty so
// their using directives resolve.
namespace GALVELIA.Core.Diagnostics { }
namespace GALVELIA.Core.Exceptions { }
namespace GALVELIA.Core.Utils { }
namespace GALVELIA.Common.Components { }
namespace GALVELIA.Enums { }
namespace GALVELIA.Simple.Interfaces { }
