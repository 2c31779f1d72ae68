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
		[NonSerialized] private MethodInfo _method;

		public SerializedMethodInfo() { }
		public SerializedMethodInfo(MethodInfo method) {
			_method = method;
			declaringType = method.DeclaringType.AssemblyQualifiedName;
			methodName = method.Name;
			parameterTypes = method.GetParameters().Select(p => p.ParameterType.AssemblyQualifiedName).ToArray();
		}

		///The method, looked up again by name and parameter types after deserialisation.
		public MethodInfo Get() {
			if (_method == null && declaringType != null) {
				var type = Type.GetType(declaringType);
				var pars = (parameterTypes ?? new string[0]).Select(Type.GetType).ToArray();
				if (type != null && pars.All(p => p != null)) {
					_method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, pars, null);
				}
			}
			return _method;
		}

		public override string ToString() { return methodName; }
	}
}
