using System;

/// <summary>
/// Sizes the ClassInstancePool pool of a type. A lazy pool is built on first use; a non-lazy one is
/// built up front by ClassInstancePool.EagerAllocate.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public class PoolAttribute : Attribute
{
	public int InitialPool { get; private set; }

	public bool Lazy { get; private set; }

	public PoolAttribute(int initialPool, bool lazy = true)
	{
		InitialPool = initialPool;
		Lazy = lazy;
	}
}
