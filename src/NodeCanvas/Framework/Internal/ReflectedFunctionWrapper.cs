/*
 * Builds a ReflectedFunction wrapper for a method. The closed generic type takes the return type
 * first and then each parameter type. The wrapper then receives the method, the blackboard
 * bindings and the default values of optional parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ParadoxNotion;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;

namespace NodeCanvas.Framework.Internal
{
	///Reflected function task wrapper holder
	public abstract class ReflectedFunctionWrapper : ReflectedWrapper
	{
		///Call the wrapped function
		public abstract object Call();

		///Create and wrap a reflected function
		public static ReflectedFunctionWrapper Create(MethodInfo method, IBlackboard bb) {
			if (method == null) { return null; }
			var genType = (Type)null;
			// The return type leads the generic arguments. A method with two parameters therefore
			// closes ReflectedFunction<,,> over three types.
			var genParams = new List<Type> { method.ReturnType };
			var par = method.GetParameters();
			if (par.Length == 0) {
				genType = typeof(ReflectedFunction<>);
			}
			if (par.Length == 1) {
				genType = typeof(ReflectedFunction<,>);
			}
			if (par.Length == 2) {
				genType = typeof(ReflectedFunction<,,>);
			}
			if (par.Length == 3) {
				genType = typeof(ReflectedFunction<,,,>);
			}
			if (par.Length == 4) {
				genType = typeof(ReflectedFunction<,,,,>);
			}
			if (par.Length == 5) {
				genType = typeof(ReflectedFunction<,,,,,>);
			}
			if (par.Length == 6) {
				genType = typeof(ReflectedFunction<,,,,,,>);
			}
			genParams.AddRange(par.Select(p => p.ParameterType));

			// The type is always made generic, because the return type is present even when the
			// method has no parameters.
			var result = (ReflectedFunctionWrapper)Activator.CreateInstance(genType.RTMakeGenericType(genParams.ToArray()));
			result._targetMethod = new SerializedMethodInfo(method);
			BBParameter.SetBBFields(result, bb);
			var variables = result.GetVariables();
			for (var i = 0; i < par.Length; i++) {
				var info = par[i];
				if (info.IsOptional) { //reflect default value as well
					// The first variable is skipped, in line with the return type leading the
					// generic arguments. Parameter i's default value goes to variable i + 1.
					variables[i + 1].value = info.DefaultValue;
				}
			}
			return result;
		}
	}
}
