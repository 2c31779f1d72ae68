// Stand-in for uFrame: src imports `uFrame.IOC` with `using` but takes no type from it, so it is declared with one
// empty internal placeholder (a namespace exists only where a type is declared in it).

namespace uFrame.IOC { internal static class NamespaceAnchor { } }
