// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): ParadoxNotion.Serialization.SerializedMethodInfo, a method reference kept as names so it survives JSON.
using System;
using System.Linq;
using System.Reflection;

namespace ParadoxNotion.Serialization
{
	[Serializable]
	public class SerializedMethodInfo
	{
		public string declaringType;
		public string methodName;
		public string[] parameterTypes;

		public SerializedMethodInfo() { }
		public SerializedMethodInfo(MethodInfo method) {
			declaringType = method.DeclaringType.AssemblyQualifiedName;
			methodName = method.Name;
			parameterTypes = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToArray();
		}

		public override string ToString() { return methodName; }
	}
}
