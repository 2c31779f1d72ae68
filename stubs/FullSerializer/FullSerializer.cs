// Stand-in for FullSerializer: src imports `FullSerializer.Internal` with `using` but takes no type from it, so it is
// declared with one empty internal placeholder (a namespace exists only where a type is declared in it).

namespace FullSerializer.Internal { internal static class NamespaceAnchor { } }
