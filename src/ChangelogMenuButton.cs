/*
 * Each frame sets the button's CanvasRenderer alpha to 1 while the changelog window reports an
 * unseen update, otherwise to 0.
 */
using UnityEngine;

public class ChangelogMenuButton : HurtMonoBehavior
{
    private CanvasRenderer _canvasRenderer;
    private ChangeLogWindow _changeLogWindow;

    public void Start()
    {
        _canvasRenderer = GetComponent<CanvasRenderer>();
        _changeLogWindow = WindowManager.GetWindow<ChangeLogWindow>(false);
    }

    public void Update()
    {
        _canvasRenderer.SetAlpha(_changeLogWindow.NeedsCheck() ? 1 : 0);
    }
}
