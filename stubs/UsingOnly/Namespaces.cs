// Stand-in for real outside libraries that src imports with `using` but takes no type from (MasterAudio, Pool
// Manager, A* Pathfinding, FullSerializer, SimpleJSON, uFrame, Fabric, Rewired.Utils): each namespace is declared
// with one empty internal placeholder, since a namespace exists only where a type is declared in it (a parent namespace
// exists through its children's).

namespace DarkTonic.MasterAudio { internal static class NamespaceAnchor { } }

namespace PathologicalGames { internal static class NamespaceAnchor { } }

namespace Pathfinding.RVO.Sampled { internal static class NamespaceAnchor { } }

namespace Pathfinding.Serialization.JsonFx { internal static class NamespaceAnchor { } }

namespace FullSerializer.Internal { internal static class NamespaceAnchor { } }

namespace SimpleJSON { internal static class NamespaceAnchor { } }

namespace uFrame.IOC { internal static class NamespaceAnchor { } }

namespace Fabric { internal static class NamespaceAnchor { } }

namespace Rewired.Utils { internal static class NamespaceAnchor { } }
