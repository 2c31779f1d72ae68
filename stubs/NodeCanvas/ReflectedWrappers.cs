// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.Internal.ReflectedWrapper and the ReflectedAction /
// ReflectedFunction forms (0-6 parameters): a method bound to an instance, its arguments (and result) held in BBParameters.
using System;
using System.Reflection;
using ParadoxNotion.Serialization;

namespace NodeCanvas.Framework.Internal
{
	[Serializable]
	public abstract class ReflectedWrapper
	{
		[UnityEngine.SerializeField] protected SerializedMethodInfo _targetMethod;

		public MethodInfo GetMethod() { return _targetMethod != null ? _targetMethod.Get() : null; }
		///The parameters in call order (a function's result first).
		public abstract BBParameter[] GetVariables();
		///Binds the method to instance (null for a static method).
		public abstract void Init(object instance);

		protected T MakeDelegate<T>(object instance) where T : class {
			var method = GetMethod();
			return method == null ? null : (T)(object)Delegate.CreateDelegate(typeof(T), method.IsStatic ? null : instance, method);
		}
	}

	[Serializable]
	public class ReflectedAction : ReflectedActionWrapper
	{
		[NonSerialized] private Action _call;
		public override void Init(object instance) { _call = MakeDelegate<Action>(instance); }
		public override void Call() { _call(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] {  }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		[NonSerialized] private Func<TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<TResult>>(instance); }
		public override object Call() { return result.value = _call(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result }; }
	}

	[Serializable]
	public class ReflectedAction<T1> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		[NonSerialized] private Action<T1> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1>>(instance); }
		public override void Call() { _call(p1.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		[NonSerialized] private Func<T1, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		[NonSerialized] private Action<T1, T2> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1, T2>>(instance); }
		public override void Call() { _call(p1.value, p2.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		[NonSerialized] private Func<T1, T2, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, T2, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value, p2.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		[NonSerialized] private Action<T1, T2, T3> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1, T2, T3>>(instance); }
		public override void Call() { _call(p1.value, p2.value, p3.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2, p3 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2, T3> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		[NonSerialized] private Func<T1, T2, T3, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, T2, T3, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value, p2.value, p3.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3, T4> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		[NonSerialized] private Action<T1, T2, T3, T4> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1, T2, T3, T4>>(instance); }
		public override void Call() { _call(p1.value, p2.value, p3.value, p4.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2, p3, p4 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2, T3, T4> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		[NonSerialized] private Func<T1, T2, T3, T4, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, T2, T3, T4, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value, p2.value, p3.value, p4.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3, p4 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3, T4, T5> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		public BBParameter<T5> p5 = new BBParameter<T5>();
		[NonSerialized] private Action<T1, T2, T3, T4, T5> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1, T2, T3, T4, T5>>(instance); }
		public override void Call() { _call(p1.value, p2.value, p3.value, p4.value, p5.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2, p3, p4, p5 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2, T3, T4, T5> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		public BBParameter<T5> p5 = new BBParameter<T5>();
		[NonSerialized] private Func<T1, T2, T3, T4, T5, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, T2, T3, T4, T5, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value, p2.value, p3.value, p4.value, p5.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3, p4, p5 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3, T4, T5, T6> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		public BBParameter<T5> p5 = new BBParameter<T5>();
		public BBParameter<T6> p6 = new BBParameter<T6>();
		[NonSerialized] private Action<T1, T2, T3, T4, T5, T6> _call;
		public override void Init(object instance) { _call = MakeDelegate<Action<T1, T2, T3, T4, T5, T6>>(instance); }
		public override void Call() { _call(p1.value, p2.value, p3.value, p4.value, p5.value, p6.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2, p3, p4, p5, p6 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2, T3, T4, T5, T6> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		public BBParameter<T5> p5 = new BBParameter<T5>();
		public BBParameter<T6> p6 = new BBParameter<T6>();
		[NonSerialized] private Func<T1, T2, T3, T4, T5, T6, TResult> _call;
		public override void Init(object instance) { _call = MakeDelegate<Func<T1, T2, T3, T4, T5, T6, TResult>>(instance); }
		public override object Call() { return result.value = _call(p1.value, p2.value, p3.value, p4.value, p5.value, p6.value); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3, p4, p5, p6 }; }
	}
}
