// Stand-in for the UnityEngine.Networking, UnityEngine.Assertions and UnityEngine.SocialPlatforms namespaces (Unity engine API): src imports them but uses none of their types.
namespace UnityEngine.Networking { internal static class NetworkingNamespaceAnchor { } }
namespace UnityEngine.Assertions { internal static class AssertionsNamespaceAnchor { } }
namespace UnityEngine.SocialPlatforms { internal static class SocialPlatformsNamespaceAnchor { } }
