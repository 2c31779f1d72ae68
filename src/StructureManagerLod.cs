/*
 * Shows or hides all render chunk renderers of a structure by the distance between it and the
 * camera, using the xz() components. Chunk create and dispose events keep the renderer list
 * current and force a refresh. Each slow update toggles renderers only when the in-range state
 * changes or a refresh is pending, reporting the renderer count as work done. NetworkStart must
 * set the camera transform before SlowUpdate runs.
 */
using UnityEngine;
using uLink;
using System.Collections.Generic;
using UnityEngine.UI;

public class StructureManagerLod : SlowUpdater
{

	private List<Renderer> _renderers;
	public float LodDistance = 600.0f;
	private Transform _mainCameraTransform;

	private bool _forceUpdate = false;
	private bool _lastValue = true;

	public void Awake()
	{
		_renderers = new List<Renderer>();
		StructureRenderer renderer = GetComponent<StructureRenderer>();
		renderer.OnRenderChunkCreated += OnRenderChunkCreated;
		renderer.OnRenderChunkDisposed += OnRenderChunkDisposed;
	}
	
	private void OnRenderChunkDisposed( OriginalRenderChunk originalRenderChunk )
	{
		Renderer r = originalRenderChunk.MeshFilter.GetComponent<Renderer>();
		_renderers.Remove(r);
		_forceUpdate = true;	//Forces a re-init of the cull status on next cyle
	}
	
	private void OnRenderChunkCreated( OriginalRenderChunk originalRenderChunk )
	{
		Renderer r = originalRenderChunk.MeshFilter.GetComponent<Renderer>();
		if (r != null)
		{
			_renderers.Add(r);
		}

		_forceUpdate = true;	//Forces a re-init of the cull status on next cyle
	}
	
	public override void NetworkStart()
	{
		base.NetworkStart();
		_mainCameraTransform = Singleton<CameraManager>.Instance.transform;
		if (!_mainCameraTransform)
		{
			Debug.LogError("No main camera found in scene!");
			return;
		}
	}
	
	public override float SlowUpdate( float tickSizes )
	{
		float workProcessed = 0.0f;

		// With LodDistance 600, a camera 700 away in xz gives 490000 > 360000 and hides the
		// renderers.
		float sqrCamDistance =  (transform.position.xz() - _mainCameraTransform.position.xz()).sqrMagnitude;
		if (sqrCamDistance > (LodDistance * LodDistance))
		{
			if (_lastValue != false || _forceUpdate)
			{
				SetRenderers(false);
				workProcessed += _renderers.Count;
			}
		}
		else if (sqrCamDistance <= (LodDistance * LodDistance))
		{
			if (_lastValue != true || _forceUpdate)
			{
				SetRenderers(true);
				workProcessed += _renderers.Count;
			}
		}
		return workProcessed;
	}

	void SetRenderers(bool value)
	{
		_lastValue = value;
		_forceUpdate = false;
		
		for (int i = 0; i < _renderers.Count; i++)
		{
			_renderers[i].enabled = value;
		}
	}
	
	/// <summary>
	/// Shows renderers immediately; the next slow update hides them again if the camera is out of
	/// range.
	/// </summary>
	public void ForceOn()
	{
		SetRenderers(true);
	}
}
