/*
 * Base component whose draw-back and launch hooks do nothing until a subclass overrides them.
 */
using uLink;
using UnityEngine;

public class DrawBackAdapter : HurtMonoBehavior
{
	public virtual void SetDrawback(bool drawing)
	{
	}

	public virtual void Launch()
	{
	}
}
