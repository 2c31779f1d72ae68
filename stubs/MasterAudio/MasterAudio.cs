// Stand-in for Master Audio: src imports `DarkTonic.MasterAudio` with `using` but takes no type from it, so it is
// declared with one empty internal placeholder (a namespace exists only where a type is declared in it).

namespace DarkTonic.MasterAudio { internal static class NamespaceAnchor { } }
