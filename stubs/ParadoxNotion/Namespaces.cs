// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): namespaces src imports without using a type from them.
namespace ParadoxNotion.Services { internal static class ServicesNamespace { } }
namespace ParadoxNotion.Serialization.FullSerializer { internal static class FullSerializerNamespace { } }
