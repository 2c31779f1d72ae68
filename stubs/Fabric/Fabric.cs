// Stand-in for Fabric audio: src imports `Fabric` with `using` but takes no type from it, so it is declared with one
// empty internal placeholder (a namespace exists only where a type is declared in it).

namespace Fabric { internal static class NamespaceAnchor { } }
