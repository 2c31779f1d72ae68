// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.BBParameter / BBParameter<T>, a task field that holds
// a local value, or reads and writes the blackboard variable of its name when a name is set.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
	[Serializable]
	public abstract class BBParameter
	{
		[SerializeField] private string _name;
		[NonSerialized] private IBlackboard _bb;

		///Name of the blackboard variable; empty for a local value.
		public string name { get { return _name; } set { _name = value; } }
		public IBlackboard bb { get { return _bb; } set { _bb = value; } }
		public bool useBlackboard { get { return !string.IsNullOrEmpty(_name); } }
		public abstract Type varType { get; }
		///The variable this parameter reads through (null for a local value or a missing variable).
		public Variable varRef { get { return useBlackboard && _bb != null ? _bb.GetVariable(_name, varType) : null; } }

		public object value { get { return GetValueBoxed(); } set { SetValueBoxed(value); } }
		protected abstract object GetValueBoxed();
		protected abstract void SetValueBoxed(object newValue);

		///Binds every BBParameter field (also in lists/arrays) of o to bb, creating null ones.
		public static void SetBBFields(object o, IBlackboard bb) {
			if (o == null) { return; }
			for (var t = o.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (typeof(BBParameter).IsAssignableFrom(field.FieldType)) {
						var p = (BBParameter)field.GetValue(o);
						if (p == null && !field.FieldType.IsAbstract && !field.IsInitOnly) {
							p = (BBParameter)Activator.CreateInstance(field.FieldType);
							field.SetValue(o, p);
						}
						if (p != null) { p.bb = bb; }
					} else if (typeof(IList).IsAssignableFrom(field.FieldType) && field.GetValue(o) is IList list) {
						foreach (var item in list) {
							if (item is BBParameter p) { p.bb = bb; }
						}
					}
				}
			}
		}

		public override string ToString() { return useBlackboard ? "$" + _name : (value != null ? value.ToString() : "NULL"); }
	}

	[Serializable]
	public class BBParameter<T> : BBParameter
	{
		[SerializeField] private T _value;

		public BBParameter() { }

		public override Type varType { get { return typeof(T); } }

		///Named: the blackboard variable's value (default when missing); else the local value.
		new public T value {
			get {
				if (!useBlackboard) { return _value; }
				var variable = varRef;
				return variable != null ? (T)variable.value : default(T);
			}
			set {
				if (!useBlackboard) { _value = value; return; }
				var variable = varRef;
				if (variable == null && bb != null) { variable = bb.AddVariable(name, typeof(T)); }
				if (variable != null) { variable.value = value; }
			}
		}

		protected override object GetValueBoxed() { return value; }
		protected override void SetValueBoxed(object newValue) { value = (T)Variable.ConvertTo(newValue, typeof(T)); }

		public static implicit operator BBParameter<T>(T value) { return new BBParameter<T> { value = value }; }
	}
}
