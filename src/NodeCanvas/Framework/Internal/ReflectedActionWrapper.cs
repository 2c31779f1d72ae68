/*
 * Builds a ReflectedAction wrapper for a method. It picks the closed generic type that matches the
 * method's parameter count and types, stores the method, binds blackboard fields and copies the
 * default values of optional parameters.
 */
using System;
using System.Linq;
using System.Reflection;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;

namespace NodeCanvas.Framework.Internal
{
	///Reflected action task wrapper holder
	public abstract class ReflectedActionWrapper : ReflectedWrapper
	{
		///Call the wrapped action
		public abstract void Call();

		///Create and wrap a reflected action
		public static ReflectedActionWrapper Create(MethodInfo method, IBlackboard bb) {
			if (method == null) { return null; }
			var genType = (Type)null;
			var genParams = (Type[])null;
			var par = method.GetParameters();
			// Only zero to six parameters map to a wrapper type. Zero uses the non-generic
			// ReflectedAction, so it is not closed over any types.
			if (par.Length == 0) {
				genType = typeof(ReflectedAction);
			}
			if (par.Length == 1) {
				genType = typeof(ReflectedAction<>);
			}
			if (par.Length == 2) {
				genType = typeof(ReflectedAction<,>);
			}
			if (par.Length == 3) {
				genType = typeof(ReflectedAction<,,>);
			}
			if (par.Length == 4) {
				genType = typeof(ReflectedAction<,,,>);
			}
			if (par.Length == 5) {
				genType = typeof(ReflectedAction<,,,,>);
			}
			if (par.Length == 6) {
				genType = typeof(ReflectedAction<,,,,,>);
			}
			genParams = par.Select(p => p.ParameterType).ToArray();

			var result = (ReflectedActionWrapper)Activator.CreateInstance(genParams.Length > 0 ? genType.RTMakeGenericType(genParams) : genType);
			result._targetMethod = new SerializedMethodInfo(method);
			BBParameter.SetBBFields(result, bb);
			var variables = result.GetVariables();
			for (var i = 0; i < par.Length; i++) {
				var info = par[i];
				// Variables are assumed to match parameters by index, so parameter i's default
				// value goes to variable i.
				if (info.IsOptional) { //reflect default value as well
					variables[i].value = info.DefaultValue;
				}
			}
			return result;
		}
	}
}
