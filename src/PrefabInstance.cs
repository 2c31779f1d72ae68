/*
 * Component that holds a prefab reference and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrefabInstance : HurtMonoBehavior
{
	public GameObject prefab;

	public PrefabInstance()
	{
	}
}
