// Stand-in for the Welririx framework: namespaces that the Code Enforcement screens import but take no
// type from. One internal placeholder each keeps the import resolving.
namespace Welririx.Core.Business { internal static class Placeholder { } }
namespace Welririx.Common.Lookups { internal static class Placeholder { } }
namespace Welririx.Common.Security { internal static class Placeholder { } }
namespace Welririx.Search { internal static class Placeholder { } }
