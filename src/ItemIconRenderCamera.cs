/*
 * Drives an offscreen camera for item icon renders. Awake turns the camera off for manual
 * rendering with a transparent colour clear, and LateUpdate snapshots the scene's render state
 * every frame. WarmUp clears Canvas's private static willRenderCanvases value through reflection,
 * applies RenderConfig, and restores the pose's lighting onto the camera and its light list.
 * TearDown reapplies the snapshot, restores the value saved in Awake, resets the aspect and
 * deactivates the lights, so every WarmUp must be paired with a TearDown.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ItemIconRenderCamera : MonoBehaviour
{
	private Camera __camera;

	private RenderState _renderStateCache = new RenderState();

	public RenderState RenderConfig;

	private ItemPoseLightingSnapshot _defaultLightingData;

	private List<Light> _lights = new List<Light>();

	private FieldInfo _willRenderCanvasesField;

	private object _savedWillRenderCanvases;

	private SENaturalBloomAndDirtyLens _bloomComponent;

	public Camera Camera => __camera ?? (__camera = GetComponent<Camera>());

	public void Awake()
	{
		Camera.enabled = false;
		Camera.allowHDR = true;
		Camera.clearFlags = CameraClearFlags.Color;
		Camera.backgroundColor = Camera.backgroundColor.WithAlpha(0f);
		Camera.eventMask = 0;
		_willRenderCanvasesField = typeof(Canvas).GetField("willRenderCanvases", BindingFlags.Static | BindingFlags.NonPublic);
		_savedWillRenderCanvases = _willRenderCanvasesField.GetValue(null);
		_bloomComponent = GetComponent<SENaturalBloomAndDirtyLens>();
		Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
	}

	public void LateUpdate()
	{
		_renderStateCache.SnapshotScene();
	}

	public void OnOptionsInvalidated(OptionsConfiguration config)
	{
		_bloomComponent.enabled = config.BloomOn;
	}

	public void WarmUp(ItemPoseData poseData)
	{
		_willRenderCanvasesField.SetValue(null, null);
		RenderConfig.Apply();
		ItemPoseLightingSnapshot itemPoseLightingSnapshot = poseData.LightingSnapshotOverride ?? Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.DefaultIconLightingData;
		itemPoseLightingSnapshot.RestoreSnapshot(Camera, _lights);
	}

	public void TearDown()
	{
		_renderStateCache.Apply();
		_willRenderCanvasesField.SetValue(null, _savedWillRenderCanvases);
		Camera.ResetAspect();
		for (int i = 0; i < _lights.Count; i++)
		{
			_lights[i].gameObject.SetActive(value: false);
		}
	}
}
