// Stand-in for UnityEngine.EventSystems (Unity engine API): event data, handler interfaces (markers: with no pointer input, no event is
// sent to a handler), UIBehaviour and an EventSystem whose raycasts find nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { }
	public interface IPointerExitHandler : IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { }
	public interface IPointerUpHandler : IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { }
	public interface IDragHandler : IEventSystemHandler { }
	public interface IEndDragHandler : IEventSystemHandler { }
	public interface IDropHandler : IEventSystemHandler { }
	public interface IScrollHandler : IEventSystemHandler { }

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public GameObject pointerDrag { get; set; }
		public Vector2 scrollDelta { get; set; }
	}

	public class StandaloneInputModule : UIBehaviour { }

	/// <summary>The UI event hub; with no pointer devices here, raycasts find nothing.</summary>
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> _systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { for (int i = _systems.Count - 1; i >= 0; i--) if (_systems[i] != null) return _systems[i]; return null; }
			set { if (value != null) { _systems.Remove(value); _systems.Add(value); } }
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public int pixelDragThreshold { get; set; } = 10;

		protected override void OnEnable() { base.OnEnable(); if (!_systems.Contains(this)) _systems.Add(this); }
		protected override void OnDisable() { _systems.Remove(this); base.OnDisable(); }

		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
		/// <summary>Screen-point form that src calls (not in stock Unity UI); finds nothing, like the other.</summary>
		public void RaycastAll(Vector2 screenPosition, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
	}

	/// <summary>Receives the pointer events of its object; no pointer input exists here, so it stays idle.</summary>
	public class EventTrigger : MonoBehaviour { }
}
