/*
 * Shows a world item as a miniature copy that appears only while the item's usable device reports
 * a touch. Initialise builds a child renderer and subscribes to the touch events. Those events
 * flip a shared flag, which Update reads each frame to show and place the miniature.
 */
using UnityEngine;

public class BlueprintWorldItemClient : WorldItemClient
{
	private BaseUsableDeviceClient _usable;
	private bool _isTouching;

	public float ScaleMultiplier = 0.2f;
	public Material MaterialOverride = null;

	public override void Initialise()
	{
		// effectively we take the item that gets passed on and display it in miniature. 
		GameObject container = new GameObject( "BlueprintContainer" );
		container.transform.SetParent( transform );
		container.transform.localPosition = Vector3.zero;
		container.transform.localRotation = Quaternion.identity;
		container.transform.localScale = Vector3.one;

		DisplayDataRenderer = container.AddComponent<ItemDisplayDataRenderer>();
		DisplayDataRenderer.InitializeSubRenderer += InitializeDummy;
		DisplayDataRenderer.HasCollider = false;
		DisplayDataRenderer.Center = true;

		_usable = GetComponent<BaseUsableDeviceClient>();
		_usable.OnStartTouch += OnStartTouch;
		_usable.OnEndTouch += OnEndTouch;
		_isTouching = false;
	}

	private void OnEndTouch()
	{
		_isTouching = false;
	}

	private void OnStartTouch()
	{
		_isTouching = true;
	}

	public void Update()
	{
		transform.localScale = Vector3.one;
		DisplayDataRenderer.SetEnabled( _isTouching );

		if( !_isTouching )
		{
			return;
		}

		Bounds bounds = DisplayDataRenderer.GetBounds();

		// Floats the miniature 0.2 units above the item, plus 1.2 times its half height; with
		// bounds extents.y of 0.5 it sits 0.8 units up.
		DisplayDataRenderer.transform.position = transform.position + Vector3.up * 0.2f + Vector3.up * bounds.extents.y * 1.2f;
		// Size is the inherited Scale times ScaleMultiplier, so at the default 0.2 the copy is a
		// fifth of Scale.
		DisplayDataRenderer.transform.localScale = Vector3.one * Scale * ScaleMultiplier;
		// Spins about the vertical axis at 10 degrees per second of game time.
		DisplayDataRenderer.transform.rotation = Quaternion.Euler( 0, Time.time * 10, 0 );
	}

	public override void OnPostSetup()
	{
		DisplayDataRenderer.SetMaterialOverride( this.MaterialOverride );
	}
}
