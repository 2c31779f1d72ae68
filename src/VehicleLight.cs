/*
 * Controls a vehicle light's emission. SetPowered switches the child Light components, and the
 * renderer too when DisableRenderer is set. SetBraking records braking only on brake lights, and
 * ProcessBlock turns that state into emission values on a property block.
 */
using System;
using UnityEngine;

[SDKScript(InheritOveride = "UnityEngine.MonoBehaviour")]
public class VehicleLight : HurtMonoBehavior, IOnChildRenderReceiver
{
	public Color EmissionColor;

	public bool IsBrakeLight;

	public bool DisableRenderer;

	[Range(0f, 1f)]
	public float EmissionLevel = 0.25f;

	private Light[] _lights;

	private Renderer _renderer;

	private bool _powered;

	private bool _braking;

	private static MaterialPropertyBlock _materialPropertyBlock;

	private void Awake()
	{
		_renderer = GetComponent<Renderer>();
		if (_materialPropertyBlock == null)
		{
			_materialPropertyBlock = new MaterialPropertyBlock();
		}
		_lights = GetComponentsInChildren<Light>();
	}

	public void SetPowered(bool powered)
	{
		// Fetches the renderer again in case this runs before Awake.
		if (_renderer == null)
		{
			_renderer = GetComponent<Renderer>();
		}
		_powered = powered;
		if (DisableRenderer && _renderer != null)
		{
			_renderer.enabled = _powered;
		}
		for (int i = 0; i < _lights.Length; i++)
		{
			_lights[i].enabled = _powered;
		}
	}

	public void SetBraking(bool braking)
	{
		if (IsBrakeLight)
		{
			_braking = braking;
		}
	}

	public void ProcessBlock(MaterialPropertyBlock block)
	{
		// Gain stays 0 unless the light is powered and either braking or not a brake light. A
		// powered brake light that isn't braking gets EmissionColor at gain 0, and an unpowered
		// light gets black.
		float gain = 0f;
		Color color;
		if (_powered)
		{
			color = EmissionColor;
			if (_braking || !IsBrakeLight)
			{
				gain = EmissionLevel;
			}
		}
		else
		{
			color = Color.black;
		}
		block.SetFloat("_EmissionGain", gain);
		block.SetVector("_EmissionColor", color);
	}
}
