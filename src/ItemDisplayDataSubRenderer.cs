/*
 * Shows one item display data entry on its own game object. It applies the entry's local
 * transform, and on a client also its mesh, materials and a lookup texture, which ProcessBlock
 * puts into a material property block under _ColorTex. The mesh and renderer references are set
 * only when Initialize runs on a client, and collider builders are taken from the data only when
 * Initialize asked for colliders, so Initialize must run before SetData. Bounds, enabling and
 * disabling act on whichever of these parts are present.
 */
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;
using UnityEngine.Rendering;

[SDKScript]
public class ItemDisplayDataSubRenderer : MonoBehaviour, IOnChildRenderReceiver
{
	private Texture2D _currentLookupTexture;

	private MeshFilter _filter;

	private MeshRenderer _renderer;

	private List<ColliderBuilder> _colliderBuilders;

	private bool _initialized;

	private bool _generateCollider;

	[ContextMenu("Dump Lookup")]
	public void DumpLookup()
	{
	}

	public void Initialize(bool generateCollider)
	{
		// Runs once per object; later calls are ignored, even with a different collider flag, so a
		// reused pooled object keeps its first settings.
		if (!_initialized)
		{
			_initialized = true;
			if (uLink.Network.isClient)
			{
				_filter = base.gameObject.GetOrAddComponent<MeshFilter>();
				_renderer = base.gameObject.GetOrAddComponent<MeshRenderer>();
				_renderer.lightProbeUsage = LightProbeUsage.Off;
				if (Singleton<OptionsManager>.HasInstance())
				{
					_renderer.shadowCastingMode = ((Singleton<OptionsManager>.Instance.CurrentOptions.ShadowQuality != OptionsConfiguration.EShadowQuality.Off) ? ShadowCastingMode.Off : ShadowCastingMode.On);
				}
				else
				{
					_renderer.shadowCastingMode = ShadowCastingMode.Off;
				}
				base.gameObject.AddComponent<ChildOnRender>();
			}
			_generateCollider = generateCollider;
		}
	}

	public void SetData(ItemDisplayData data)
	{
		// A zero scale is logged but still applied below.
		if (data.Scale == Vector3.zero)
		{
			Debug.LogError("Scale was zero for mesh " + data.RenderMesh.name);
		}
		base.transform.localPosition = data.Position;
		base.transform.localRotation = data.Rotation;
		base.transform.localScale = data.Scale;
		if (uLink.Network.isClient)
		{
			_filter.sharedMesh = data.RenderMesh;
			_renderer.enabled = true;
			_renderer.sharedMaterials = data.Materials;
			_currentLookupTexture = data.Lookup;
		}
		if (_generateCollider)
		{
			_colliderBuilders = data.ColliderBuilders;
			for (int i = 0; i < _colliderBuilders.Count; i++)
			{
				_colliderBuilders[i].Setup(base.gameObject, data);
			}
		}
	}

	public void ProcessBlock(MaterialPropertyBlock block)
	{
		if (_currentLookupTexture != null)
		{
			block.SetTexture("_ColorTex", _currentLookupTexture);
		}
	}

	public Bounds GetBounds()
	{
		Bounds result = new Bounds(base.transform.position, Vector3.one * 0.25f);
		// Bounds come first from the collider builders, merging those with a non-zero size, then
		// from the renderer. With neither, the result is a 0.25 cube at the object's position,
		// which is what a non-client without builders gets.
		if (!_colliderBuilders.IsNullOrEmpty())
		{
			for (int i = 0; i < _colliderBuilders.Count; i++)
			{
				ColliderBuilder colliderBuilder = _colliderBuilders[i];
				Bounds builderBounds = colliderBuilder.GetBounds(base.gameObject);
				if (!(builderBounds.size == Vector3.zero))
				{
					if (i == 0)
					{
						result = builderBounds;
					}
					else
					{
						result.Encapsulate(builderBounds);
					}
				}
			}
			return result;
		}
		if ((bool)_renderer)
		{
			return _renderer.bounds;
		}
		return result;
	}

	public void OnDisable()
	{
		// Each builder is asked to tear down on this object whenever it is disabled, for example
		// when the parent hides a surplus child.
		if (_colliderBuilders != null)
		{
			for (int i = 0; i < _colliderBuilders.Count; i++)
			{
				_colliderBuilders[i].Teardown(base.gameObject);
			}
		}
	}

	public void SetEnabled(bool val)
	{
		if ((bool)_renderer)
		{
			_renderer.enabled = val;
		}
		if (_colliderBuilders != null)
		{
			for (int i = 0; i < _colliderBuilders.Count; i++)
			{
				_colliderBuilders[i].SetEnabled(base.gameObject, val);
			}
		}
	}

	public void SetColliderEnabled(bool val)
	{
		if (_colliderBuilders != null)
		{
			for (int i = 0; i < _colliderBuilders.Count; i++)
			{
				_colliderBuilders[i].SetEnabled(base.gameObject, val);
			}
		}
	}

	public void SetMaterialOverride(Material materialOverride)
	{
		Material[] materials = new Material[_renderer.sharedMaterials.Length];
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i] = materialOverride;
		}
		_renderer.sharedMaterials = materials;
	}
}
