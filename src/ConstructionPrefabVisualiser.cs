/*
 * Draws the placement ghost for the current attachment mesh. Awake builds a "Scaler" child holding
 * a "Renderer" child. SetAttachment derives the mesh centre and a shrink factor. Update re-applies
 * mesh, materials and transforms every frame, picking valid or invalid materials from the flag
 * SetValid stores.
 */
using UnityEngine;

public class ConstructionPrefabVisualiser : HurtMonoBehavior, IConstructionPrefabVisualiser
{
	public static readonly float DefaultGlobalScaleOffset = 0.01f;
	
	public Material[] ValidMaterials;
	
	public Material[] InvalidMaterials;
	
	public MeshTransform Mesh;
	
	public int CurrentMode;
	
	protected bool LastValid;
	
	private Vector3 _centerOffset;

	private Vector3 _meshScaleAmount;

	private MeshRenderer _renderer;

	private MeshFilter _meshFilter;

	private Transform _rendererTransform;

	private Transform _scaleTransform;

	/// <summary>
	/// NaN means no override, so GetScaleOffset falls back to DefaultGlobalScaleOffset; OnEnable
	/// resets it each time the visualiser is enabled.
	/// </summary>
	private float _scaleOffsetOverride = float.NaN;


	private float GetScaleOffset()
	{
		if (!float.IsNaN(this._scaleOffsetOverride))
		{
			return this._scaleOffsetOverride;
		}
		return ConstructionPrefabVisualiser.DefaultGlobalScaleOffset;
	}
	
	public void Awake()
	{
		this._scaleTransform = new GameObject("Scaler").transform;
		this._scaleTransform.SetParent(base.transform);
		GameObject rendererObject = new GameObject("Renderer");
		this._renderer = rendererObject.AddComponent<MeshRenderer>();
		this._meshFilter = rendererObject.AddComponent<MeshFilter>();
		this._rendererTransform = rendererObject.transform;
		this._rendererTransform.SetParent(this._scaleTransform);
	}

	public void OnEnable()
	{
		this._scaleOffsetOverride = float.NaN;
	}

	/// <summary>
	/// The override is read only in SetAttachment, so it must be set before the attachment to take
	/// effect.
	/// </summary>
	public void SetOffsetScaleOverride(float value)
	{
		this._scaleOffsetOverride = value;
	}

	public virtual void SetValid(bool valid)
	{
		this.LastValid = valid;
	}
	
	private void Update()
	{
		if (this.Mesh.Mesh == null)
		{
			// With no mesh the renderer is hidden and nothing else is updated.
			this._renderer.enabled = false;
			return;
		}
		this._renderer.enabled = true;
		if (this.Mesh.Scale == Vector3.zero)
		{
			Debug.LogWarning("Scale was zero on ConstructionPrefabMesh! You probably didn't mean to do this.", this);
		}
		Vector3 localScale = base.transform.localScale;
		localScale.Scale(this._meshScaleAmount);
		this._renderer.sharedMaterials = ((!this.LastValid) ? this.InvalidMaterials : this.ValidMaterials);
		this._meshFilter.sharedMesh = this.Mesh.Mesh;
		// The renderer is offset by minus the bounds centre while the scaler sits at centre plus
		// offset. Scaling the scaler therefore shrinks the mesh about its centre, not its pivot.
		this._rendererTransform.localPosition = -this._centerOffset;
		this._rendererTransform.localScale = this.Mesh.Scale;
		this._rendererTransform.localRotation = Quaternion.Euler(this.Mesh.Rotation);
		this._scaleTransform.localPosition = this._centerOffset + this.Mesh.Offset;
		// The scaler uses this object's scale times the shrink; with the default 0.01 the ghost is
		// drawn at 0.99 of size.
		this._scaleTransform.localScale = localScale;
	}
	
	public void SetAttachment(MeshTransform constructionAttachment)
	{
		this.Mesh = constructionAttachment;
		if (this.Mesh.Mesh == null)
		{
			Debug.LogError("ConstructionMesh was null on ConstructionPrefab " + base.name, this);
			return;
		}
		this.Mesh.Mesh.RecalculateBounds();
		this._centerOffset = this.Mesh.Mesh.bounds.center;
		float scaleOffset = this.GetScaleOffset();
		// Each axis shrinks by the same factor, so a flat mesh's zero size needs no division.
		this._meshScaleAmount = Vector3.one * (1f - scaleOffset);
	}
	
	public void ResetInternal()
	{
		this.Mesh = default(MeshTransform);
		this.CurrentMode = 0;
	}
}
