/*
 * Shows a networked world item as a rendered icon texture. On network instantiation, the item id
 * from the initial data starts a coroutine. The coroutine waits for the item, chooses the object
 * to render and requests a render. The render callback stores the texture, and ProcessBlock
 * applies it to the material block. OnDisable clears both texture and source, so no earlier icon
 * is applied.
 */
using System.Collections;
using UnityEngine;

[SDKScript( Full = true )]
public class IconWorldItemClient : HurtMonoBehavior, IOnChildRenderReceiver, IItemRenderConsumer, IPreBuildStep
{
	public Coord RenderSize = new Coord( 64, 64 );

	public bool Scale = false;
	public int CurrentItemId = 0;

	private Texture _currentTexture;
	protected Coroutine LoadItemAsyncRoutine;
	private IItemComponentObject _currentObject;

	protected void Awake()
	{
		// Kinematic, so forces and gravity do not move the body.
		Rigidbody rigidbody = gameObject.GetOrAddComponent<Rigidbody>();
		rigidbody.isKinematic = true;
		gameObject.GetOrAddComponent<NetMovementRigidBodyProxy>();
		gameObject.GetOrAddComponent<BaseUsableDeviceClient>();
	}

	protected void OnNetInstantiate()
	{

		_currentTexture = null;
		int itemID = (int)networkView.InitialData;
		CurrentItemId = itemID;
		this.transform.localScale = Vector3.one;
		// Stops any earlier load so it cannot finish for a previous item id after this one starts.
		if( LoadItemAsyncRoutine != null )
		{
			StopCoroutine( LoadItemAsyncRoutine );
		}

		LoadItemAsyncRoutine = StartCoroutine( LoadItemAsync( itemID ) );
	}

	private IEnumerator LoadItemAsync( int itemID )
	{
		ItemObject item;
		// Polls once per frame until the item exists and is deserialized.
		while( ( item = Singleton<GlobalItemManager>.Instance.GetItemWithoutDummy( itemID, false ) ) == null || !item.IsDeserialized() )
		{
			yield return null;
		}

		// We have got the item, put our active mesh on it.
		_currentObject = item;
		// Items without a unique appearance are rendered from their generator instead.
		if( !item.HasUniqueAppearance() )
		{
			_currentObject = item.Generator;
		}

		Singleton<ItemRenderManager>.Instance.RequestItemRender( this, OnRender );

		if( Scale )
		{
			transform.localScale = Vector3.one * WorldItemServer.GetWorldItemScaleMultiplier( item );
		}
		else
		{
			transform.localScale = Vector3.one;
		}
	}

	public void OnDisable()
	{
		_currentTexture = null;
		_currentObject = null;
	}

	private void OnRender( ItemRenderManager.ItemRenderInfo info )
	{
		_currentTexture = info.Texture ?? info.Fallback;
	}

	public void ProcessBlock( MaterialPropertyBlock block )
	{
		if( _currentTexture != null )
		{
			block.SetTexture( "_MainTex", _currentTexture );
		}
	}

	public IItemComponentObject GetComponentSource()
	{
		return _currentObject;
	}

	public int GetItemRenderWidth()
	{
		return RenderSize.X;
	}

	public int GetItemRenderHeight()
	{
		return RenderSize.Y;
	}

	public void OnPrebuild()
	{
	}

	public void OnPostPrebuild()
	{
	}
}
