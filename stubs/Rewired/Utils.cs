// Stand-in for Rewired: src imports `Rewired.Utils` with `using` but takes no type from it, so it is declared with
// one empty internal placeholder (a namespace exists only where a type is declared in it).

namespace Rewired.Utils { internal static class NamespaceAnchor { } }
