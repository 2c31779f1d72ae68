// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.Variable / Variable<T>, a named value held by a blackboard.
using System;
using UnityEngine;

namespace NodeCanvas.Framework
{
	[Serializable]
	public abstract class Variable
	{
		[SerializeField] private string _name;
		public string name { get { return _name; } set { _name = value; } }
		public abstract Type varType { get; }
		///The value boxed; setting converts numbers between primitive types.
		public object value { get { return GetValueBoxed(); } set { SetValueBoxed(value); } }
		protected abstract object GetValueBoxed();
		protected abstract void SetValueBoxed(object newValue);
		public override string ToString() { return name; }

		internal static object ConvertTo(object value, Type type) {
			if (value == null) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
			if (type.IsInstanceOfType(value)) { return value; }
			if (type.IsEnum) { return Enum.ToObject(type, value); }
			if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type == typeof(string))) { return Convert.ChangeType(value, type); }
			throw new InvalidCastException("Can't assign " + value.GetType().Name + " to a variable of type " + type.Name);
		}
	}

	[Serializable]
	public class Variable<T> : Variable
	{
		[SerializeField] private T _value;

		public override Type varType { get { return typeof(T); } }
		new public T value { get { return _value; } set { _value = value; } }
		public T GetValue() { return _value; }
		public void SetValue(T newValue) { _value = newValue; }
		protected override object GetValueBoxed() { return _value; }
		protected override void SetValueBoxed(object newValue) { _value = (T)ConvertTo(newValue, typeof(T)); }
	}
}

///Customised helper: the value of a blackboard variable, or the fallback when the variable is missing (null).
public static class NodeCanvasVariableExtensions
{
	public static T GetOrDefault<T>(this NodeCanvas.Framework.Variable<T> variable, T defaultValue) {
		return variable != null ? variable.value : defaultValue;
	}
}
