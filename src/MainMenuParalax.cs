/*
 * Moves three menu image layers with the mouse: the pointer is normalised to 0..1 across the
 * screen, followed with a frame-time based lerp, and each layer maps that point between its own
 * horizontal and vertical extremes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuParalax : MonoBehaviour
{
    public float ChaseSpeed;
    public Vector2 MouseLagPosition;
    public Vector2 BGPosExtremesY;
    public Vector2 MidPosExtremesY;
    public Vector2 FrontPosExtremesY;
    public Vector2 BGPosExtremes;
    public Vector2 MidPosExtremes;
    public Vector2 FrontPosExtremes;
    public Image BGSprite;
    public Image MidSprite;
    public Image ForeSprite;

    private void Update()
    {
        var mp = Input.mousePosition;
        var newPos = new Vector2(Mathf.Clamp01(mp.x / Screen.width), Mathf.Clamp01(mp.y / Screen.height));
        // Lerp clamps its factor, so once deltaTime*ChaseSpeed reaches 1 the lag position snaps
        // straight to the mouse.
        MouseLagPosition = Vector3.Lerp(MouseLagPosition, newPos, Time.deltaTime * ChaseSpeed);

        UpdateLayerPosition(BGPosExtremes, BGSprite, MouseLagPosition, BGPosExtremesY);
        UpdateLayerPosition(MidPosExtremes, MidSprite, MouseLagPosition, MidPosExtremesY);
        UpdateLayerPosition(FrontPosExtremes, ForeSprite, MouseLagPosition, FrontPosExtremesY);
    }

    public void UpdateLayerPosition(Vector2 extremes, Image image, Vector2 position, Vector2 yExtremes)
    {
        // With extremes (-20, 20), a centred mouse (0.5) puts the layer at 0 and the right screen
        // edge puts it at 20.
        image.rectTransform.anchoredPosition = new Vector3(Mathf.Lerp(extremes.x, extremes.y, position.x), Mathf.Lerp(yExtremes.x, yExtremes.y, position.y), 0);
    }
}
