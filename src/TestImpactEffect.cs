/*
 * Fades a pooled impact effect's tint alpha from full to zero over DestroyTime, then returns it to
 * the pool; OnPoolInstantiate restarts the countdown, e.g. DestroyTime 0.5 gives alpha 0.5 after
 * 0.25 seconds.
 */
using System;
using UnityEngine;

public class TestImpactEffect : HurtMonoBehavior
{
	public float DestroyTime = 0.5f;

	[NonSerialized]
	public float TimeToLive;

	private Material _material;

	private Color _baseColor;

	public void Awake()
	{
		_material = GetComponent<MeshRenderer>().material;
		_baseColor = _material.GetColor("_TintColor");
	}

	public void OnPoolInstantiate()
	{
		TimeToLive = DestroyTime;
	}

	public void Update()
	{
		if (TimeToLive > 0f)
		{
			TimeToLive -= Time.deltaTime;
			_material.SetColor("_TintColor", _baseColor.WithAlpha(TimeToLive / DestroyTime));
		}
		else
		{
			DestroyPooled();
		}
	}
}
