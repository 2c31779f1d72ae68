// Stand-in for the A* Pathfinding Project: src imports `Pathfinding.RVO.Sampled` and
// `Pathfinding.Serialization.JsonFx` with `using` but takes no type from them, so each is declared with one empty
// internal placeholder (a namespace exists only where a type is declared in it).

namespace Pathfinding.RVO.Sampled { internal static class NamespaceAnchor { } }

namespace Pathfinding.Serialization.JsonFx { internal static class NamespaceAnchor { } }
