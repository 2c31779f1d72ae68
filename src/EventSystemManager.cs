/*
 * Singleton that caches the EventSystem and StandaloneInputModule on its own GameObject and lets
 * callers switch UI input on or off as a pair.
 */
using UnityEngine.EventSystems;

public class EventSystemManager : Singleton<EventSystemManager>
{
    public EventSystem EventSystem;
    private StandaloneInputModule _standaloneInputModule;

    public EventSystemManager()
    {
    }

    public override void Awake()
    {
        base.Awake();
        
        EventSystem = GetComponent<EventSystem>();
        _standaloneInputModule = GetComponent<StandaloneInputModule>();

        // A pointer must move 3 pixels before a drag begins.
        EventSystem.pixelDragThreshold = 3;
    }

    public void SetActive(bool active)
    {
        EventSystem.enabled = active;
        _standaloneInputModule.enabled = active;
    }
}
