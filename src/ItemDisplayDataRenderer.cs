/*
 * Shows a list of item display data through pooled child sub-renderers, one child per entry. The
 * set of children only grows; children left over from a shorter list are hidden, not removed.
 * SetData fills the children, can recenter them on their combined bounds, and stores the
 * bake-buffer key. The slow update and KeepAlive then keep reporting that key to the display data
 * manager until the object is disabled, which hides every child and clears the key. The bulk
 * setters pass a value to every child, active or not.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class ItemDisplayDataRenderer : SlowUpdater
{
	public delegate void InitializeDummyDelegate(ItemDisplayDataSubRenderer subRenderer);

	public bool HasCollider;

	public bool Center;

	/// <summary>
	/// Called on each child after its data is set, so an owner can adjust it, for example by
	/// putting it on a render layer.
	/// </summary>
	public InitializeDummyDelegate InitializeSubRenderer;

	private List<ItemDisplayDataSubRenderer> _subRenderDummies = new List<ItemDisplayDataSubRenderer>();

	private ItemDisplayDataManager.BakeBuffer _currentKey;

	private ItemDisplayDataManager _displayDataManager;

	public void Awake()
	{
		_displayDataManager = Singleton<ItemDisplayDataManager>.Instance;
	}

	public override float GetThinksPerSecond()
	{
		return 0.1f;
	}

	public override float SlowUpdate(float tickSizes)
	{
		// With no stored key nothing is reported; once SetData stores a key, each slow update
		// tells the display data manager to keep it.
		if (_currentKey == null)
		{
			return 0f;
		}
		_displayDataManager.KeepAlive(_currentKey);
		return 100f;
	}

	public void SetData(ItemDisplayDataManager.BakeBuffer key, List<ItemDisplayData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			ItemDisplayData itemDisplayData = data[i];
			// With 3 children and 5 entries, two new children are created here; with 5 children
			// and 3 entries, children 3 and 4 are hidden by the next loop.
			if (i >= _subRenderDummies.Count)
			{
				CreateNewSubDummy();
			}
			ItemDisplayDataSubRenderer itemDisplayDataSubRenderer = _subRenderDummies[i];
			itemDisplayDataSubRenderer.gameObject.SetActive(value: true);
			itemDisplayDataSubRenderer.SetData(itemDisplayData);
			if (InitializeSubRenderer != null)
			{
				InitializeSubRenderer(itemDisplayDataSubRenderer);
			}
		}
		for (int j = data.Count; j < _subRenderDummies.Count; j++)
		{
			_subRenderDummies[j].gameObject.SetActive(value: false);
		}
		if (Center)
		{
			Bounds bounds = GetBounds();
			// The bounds center becomes an offset from this object, and every child is shifted by
			// it; a combined center at (2,1,0) with this object at the origin moves each child by
			// (-2,-1,0). Active children get fresh local positions on each SetData, so the shift
			// does not build up on them.
			bounds.center -= transform.position;
			for (int k = 0; k < _subRenderDummies.Count; k++)
			{
				_subRenderDummies[k].transform.position -= bounds.center;
			}
		}
		_currentKey = key;
	}

	public void KeepAlive()
	{
		if (_currentKey != null)
		{
			Singleton<ItemDisplayDataManager>.Instance.KeepAlive(_currentKey);
		}
	}

	private void CreateNewSubDummy()
	{
		ItemDisplayDataSubRenderer subRenderer = Singleton<GameObjectPool>.Instance.GetPooledObject(Singleton<RuntimeAssetManager>.Instance.RefList.DataSubRendererPrefab.gameObject).GetComponent<ItemDisplayDataSubRenderer>();
		subRenderer.transform.SetParent(transform);
		subRenderer.transform.position = Vector3.zero;
		subRenderer.Initialize(HasCollider);
		_subRenderDummies.Add(subRenderer);
	}

	public Bounds GetBounds()
	{
		Bounds result = new Bounds(transform.position, Vector3.zero);
		for (int i = 0; i < _subRenderDummies.Count; i++)
		{
			ItemDisplayDataSubRenderer itemDisplayDataSubRenderer = _subRenderDummies[i];
			if (!itemDisplayDataSubRenderer.gameObject.activeInHierarchy)
			{
				continue;
			}
			Bounds bounds = itemDisplayDataSubRenderer.GetBounds();
			if (!(bounds.size == Vector3.one))
			{
				if (i == 0)
				{
					result = bounds;
				}
				else
				{
					result.Encapsulate(bounds);
				}
			}
		}
		return result;
	}

	public void OnDisable()
	{
		for (int i = 0; i < _subRenderDummies.Count; i++)
		{
			_subRenderDummies[i].gameObject.SetActive(value: false);
		}
		_currentKey = null;
	}

	public void OnDrawGizmosSelected()
	{
		Bounds bounds = GetBounds();
		Gizmos.DrawWireCube(bounds.center, bounds.size);
	}

	public void SetEnabled(bool val)
	{
		for (int i = 0; i < _subRenderDummies.Count; i++)
		{
			_subRenderDummies[i].SetEnabled(val);
		}
	}

	public void SetCollidersEnabled(bool val)
	{
		for (int i = 0; i < _subRenderDummies.Count; i++)
		{
			_subRenderDummies[i].SetColliderEnabled(val);
		}
	}

	public void SetMaterialOverride(Material materialOverride)
	{
		for (int i = 0; i < _subRenderDummies.Count; i++)
		{
			_subRenderDummies[i].SetMaterialOverride(materialOverride);
		}
	}

	public void ClearSubDummies()
	{
		for (int i = _subRenderDummies.Count - 1; i >= 0; i--)
		{
			if (_subRenderDummies[i] != null)
			{
				Object.Destroy(_subRenderDummies[i].gameObject);
			}
		}
		_subRenderDummies.Clear();
	}
}
