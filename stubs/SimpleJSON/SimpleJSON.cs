// Stand-in for SimpleJSON: src imports `SimpleJSON` with `using` but takes no type from it, so it is declared with
// one empty internal placeholder (a namespace exists only where a type is declared in it).

namespace SimpleJSON { internal static class NamespaceAnchor { } }
