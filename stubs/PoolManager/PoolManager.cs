// Stand-in for PoolManager: src imports `PathologicalGames` with `using` but takes no type from it, so it is declared
// with one empty internal placeholder (a namespace exists only where a type is declared in it).

namespace PathologicalGames { internal static class NamespaceAnchor { } }
