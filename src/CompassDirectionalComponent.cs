/*
 * Pins a compass element for a fixed world direction: each frame it projects the point at the
 * focused player's position plus Direction through the compass Window onto this element's anchored
 * position.
 */
using UnityEngine;

[SDKScript, HurtDBPublish]
public class CompassDirectionalComponent : MonoBehaviour
{
    public Vector3 Direction;
    public CompassDisplay Window;

    private RectTransform _rectTransform;
    private GameObject _focusedPlayer;

    public CompassDirectionalComponent() 
	{ }

    public void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

	private void Update()
	{
	    if (_focusedPlayer == null)
	    {
	        // The frame that first finds a player only caches it, so positioning starts on the
	        // next frame.
	        _focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
	        return;
	    }

		_rectTransform.anchoredPosition = Window.WorldToCompassPosition(_focusedPlayer.transform.position + Direction);
	}
}
