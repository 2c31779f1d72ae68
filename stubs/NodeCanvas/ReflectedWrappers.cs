// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): NodeCanvas.Framework.Internal.ReflectedWrapper and the ReflectedAction /
// ReflectedFunction forms (0-6 parameters): a method reference with its arguments (and result) held in BBParameters. No task
// here binds a wrapper to an instance, so calling one fails.
using System;
using ParadoxNotion.Serialization;

namespace NodeCanvas.Framework.Internal
{
	[Serializable]
	public abstract class ReflectedWrapper
	{
		[UnityEngine.SerializeField] protected SerializedMethodInfo _targetMethod;

		///The parameters in call order (a function's result first).
		public abstract BBParameter[] GetVariables();

		/// <summary>
		/// Every Call in these wrappers throws this exception, so a function's result parameter is
		/// never written. NodeCanvas instead invokes the method the wrapper was bound to, and a
		/// function stores what it returns in result.
		/// </summary>
		protected static Exception Unbound() { return new InvalidOperationException("The reflected method is not bound to an instance"); }
	}

	[Serializable]
	public class ReflectedAction : ReflectedActionWrapper
	{
		public override void Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] {  }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public override object Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result }; }
	}

	[Serializable]
	public class ReflectedAction<T1> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public override void Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public override object Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public override void Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public override object Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public override void Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { p1, p2, p3 }; }
	}

	[Serializable]
	public class ReflectedFunction<TResult, T1, T2, T3> : ReflectedFunctionWrapper
	{
		public BBParameter<TResult> result = new BBParameter<TResult>();
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public override object Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3 }; }
	}

	[Serializable]
	public class ReflectedAction<T1, T2, T3, T4> : ReflectedActionWrapper
	{
		public BBParameter<T1> p1 = new BBParameter<T1>();
		public BBParameter<T2> p2 = new BBParameter<T2>();
		public BBParameter<T3> p3 = new BBParameter<T3>();
		public BBParameter<T4> p4 = new BBParameter<T4>();
		public override void Call() { throw Unbound(); }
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
		public override object Call() { throw Unbound(); }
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
		public override void Call() { throw Unbound(); }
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
		public override object Call() { throw Unbound(); }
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
		public override void Call() { throw Unbound(); }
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
		public override object Call() { throw Unbound(); }
		public override BBParameter[] GetVariables() { return new BBParameter[] { result, p1, p2, p3, p4, p5, p6 }; }
	}
}
