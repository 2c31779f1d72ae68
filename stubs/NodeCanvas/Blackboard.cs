// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): IBlackboard and NodeCanvas.Framework.Internal.BlackboardSource, variables by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
	public interface IBlackboard
	{
		Variable GetVariable(string varName, Type ofType = null);
		Variable AddVariable(string varName, Type type);
	}

	///Binds a BBParameter field to a blackboard variable only (inspector hint).
	[AttributeUsage(AttributeTargets.Field)]
	public class BlackboardOnlyAttribute : Attribute { }
}

namespace NodeCanvas.Framework.Internal
{
	[Serializable]
	public class BlackboardSource : IBlackboard
	{
		[SerializeField] private Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();

		public Dictionary<string, Variable> variables { get { return _variables; } set { _variables = value; } }

		///A new variable of the type, replacing one of the same name.
		public Variable AddVariable(string varName, Type type) {
			var variable = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(type));
			variable.name = varName;
			_variables[varName] = variable;
			return variable;
		}

		public Variable<T> AddVariable<T>(string varName) { return (Variable<T>)AddVariable(varName, typeof(T)); }

		///The named variable if its value can be used as ofType (any type when ofType is null), else null.
		public Variable GetVariable(string varName, Type ofType = null) {
			Variable variable;
			if (varName != null && _variables.TryGetValue(varName, out variable) && variable != null) {
				if (ofType == null || ofType.IsAssignableFrom(variable.varType)) { return variable; }
			}
			return null;
		}

		public Variable<T> GetVariable<T>(string varName) { return GetVariable(varName, typeof(T)) as Variable<T>; }

		///The value of the named variable, or default(T) when missing.
		public T GetValue<T>(string varName) {
			var variable = GetVariable(varName, typeof(T));
			return variable == null ? default(T) : (T)variable.value;
		}

		///Sets the named variable, adding it (typed after the value) when missing.
		public Variable SetValue(string varName, object value) {
			Variable variable;
			if (!_variables.TryGetValue(varName, out variable) || variable == null) {
				variable = AddVariable(varName, value != null ? value.GetType() : typeof(object));
			}
			variable.value = value;
			return variable;
		}
	}
}
