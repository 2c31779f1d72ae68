/*
 * Base for UI windows. In Awake each window registers with WindowManager, adds its own canvas and
 * raycaster, and moves under the container its placement type picks. It then runs its one-time
 * setup and opens or hides itself. Open and Close switch visibility through a CanvasGroup's alpha
 * or by activating the object, keep WindowManager.OpenWindows in step, and call the OnOpen/OnClose
 * hooks and UnityEvents. Think runs each frame only while the window is open.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using uLink;
using UnityEngine.Events;
using UnityEngine.UI;

[SDKScript(Full = true)]
public abstract class SimpleWindow<T> : HurtMonoBehavior, ISimpleWindow where T : SimpleWindow<T>
{
	[Header("Window Properties")]
	[LocalizationKey]
	public string WindowTitleKey;

	public string WindowIdentifierKey;

	public SimpleWindowPlacementType PlacementType;

	public bool CanvasAlpha;

	public HurtUIBuilder BuilderOverride;

	public UnityEvent OnWindowOpened;

	public UnityEvent OnWindowClosed;

	protected RectTransform RectTransform;

	/// <summary>
	/// Set only by Open and Close; Awake reads it to choose between opening and hiding at start.
	/// </summary>
	public virtual bool IsOpen { [SDKIgnoreMethod] get; [SDKIgnoreMethod] private set; }

	private bool _initialised;

	private CanvasGroup _canvasGroup;




	private Canvas _canvas;

	protected virtual void Awake()
	{
		WindowManager.RegisterWindow(this);

		_canvas = gameObject.GetOrAddComponent<Canvas>();
		gameObject.GetOrAddComponent<CanvasSettings>();

		gameObject.GetOrAddComponent<GraphicRaycaster>();

		if (CanvasAlpha)
		{
			// The canvas group exists only when CanvasAlpha is set at Awake; Open and Close then
			// use its alpha for hiding instead of deactivating the object.
			_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
		}

		RectTransform = GetComponent<RectTransform>();

		// The fixed placements keep world position when reparenting and then snap to the
		// container's anchor; DynamicFloating keeps its local layout under the focus manager.
		// Other placement values leave the parent as it is.
		switch (PlacementType)
		{
			case SimpleWindowPlacementType.SidebarLeft:
			{
				RectTransform.SetParent(Singleton<UIReferenceTracker>.Instance.LeftColumnContainer);
				RectTransform.anchoredPosition = Vector3.zero;
				break;
			}
			case SimpleWindowPlacementType.SidebarRight:
			{
				RectTransform.SetParent(Singleton<UIReferenceTracker>.Instance.RightColumnContainer);
				RectTransform.anchoredPosition = Vector3.zero;
				break;
			}
			case SimpleWindowPlacementType.Floating:
			{
				RectTransform.SetParent(Singleton<UIReferenceTracker>.Instance.FloatingWindowContainer);
				RectTransform.anchoredPosition = Vector3.zero;
				break;
			}
			case SimpleWindowPlacementType.DynamicFloating:
			{
				RectTransform.SetParent(Singleton<UIFocusManager>.Instance.transform, false);
				break;
			}
		}

		Initialise();

		if (IsOpen)
		{
			Open();
		}
		else
		{
			if (CanvasAlpha)
			{
				_canvasGroup.alpha = 0;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	}

	protected virtual void Update()
	{
		Initialise();

		if (!IsOpen)
		{
			return;
		}

		Think();
	}

	[SDKIgnoreMethod]
	public virtual void Think()
	{
	}

	[SDKIgnoreMethod]
	public void Initialise()
	{
		// The flag is set before InitialiseInternal, so the setup runs once per instance from
		// whichever of Awake, Update or Open comes first, and a nested call returns at once.
		if (_initialised)
		{
			return;
		}

		_initialised = true;

		InitialiseInternal();
	}

	public virtual bool ShouldLockInput()
	{
		return false;
	}

	public virtual bool ShouldLockInput4RealThisTime()
	{
		return true;
	}

	protected virtual void InitialiseInternal()
	{
	}

	[CanBeNull]
	[SDKIgnoreMethod]
	public HurtUIBuilder GetUIBuilder()
	{
		if (BuilderOverride != null)
		{
			return BuilderOverride;
		}

		// Compared as engine objects so that a destroyed RefList counts as missing and gives null.
		if ((UnityEngine.Object)Singleton<RuntimeAssetManager>.Instance.RefList == (UnityEngine.Object)null)
		{
			return null;
		}
		return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;
	}

	[SDKIgnoreMethod]
	public virtual bool HasFocus()
	{
		return IsOpen;
	}

	[SDKIgnoreMethod]
	public string GetWindowIdentifierKey()
	{
		return WindowIdentifierKey;
	}

	[SDKIgnoreMethod]
	public GameObject GetGameObject()
	{
		return gameObject;
	}

	[SDKIgnoreMethod]
	public virtual string GetWindowTitle()
	{
		if (!string.IsNullOrEmpty(WindowTitleKey))
		{
			return LocalizationUtilities.TryTranslation(WindowTitleKey).ToUpper();
		}

		return LocalizationUtilities.TryTranslation(GetType().Name).ToUpper();
	}

	protected virtual void OnOpen()
	{
	}

	protected virtual void OnClose()
	{
	}

	public void OverrideCanvasSorting(int sortingOrder)
	{
		_canvas.overrideSorting = true;
		_canvas.sortingOrder = sortingOrder;
	}

	public void ResetCanvasSorting()
	{
		_canvas.overrideSorting = false;
	}

	public void Close()
	{
		// OnClose and OnWindowClosed run while IsOpen is still true; without a canvas group the
		// object is deactivated even when CanvasAlpha is set.
		WindowManager.OpenWindows.Remove(this);
		OnClose();

		OnWindowClosed?.Invoke();

		IsOpen = false;
		if (CanvasAlpha && _canvasGroup)
		{
			_canvasGroup.alpha = 0f;
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void Open()
	{
		gameObject.SetActive(true);
		if (CanvasAlpha)
		{
			_canvasGroup.alpha = 1f;
		}

		Initialise();
		IsOpen = true;
		WindowManager.OpenWindows.Add(this);
		OnOpen();

		OnWindowOpened?.Invoke();
	}

	public string GetPath(Transform current)
	{
		// Builds the hierarchy path root first, for example /Canvas/Window for a window under a
		// root named Canvas.
		if (current.parent == null)
		{
			return "/" + current.name;
		}
		return GetPath(current.parent) + "/" + current.name;
	}

	public virtual void OnDisable()
	{
	}
}
