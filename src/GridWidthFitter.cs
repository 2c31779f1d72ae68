/*
 * Each frame, sets a LayoutElement's minimum width to fit as many whole grid cells as the parent
 * is wide, plus spacing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridWidthFitter : HurtMonoBehavior
{
    private LayoutElement _layout;
    private GridLayoutGroup _gridLayoutGroup;
    private RectTransform _parentTransform;

    public GridWidthFitter()
    {
    }

    private void Awake()
    {
        // Adds a new LayoutElement rather than reusing an existing one.
        _layout = gameObject.AddComponent<LayoutElement>();
        _gridLayoutGroup = GetComponent<GridLayoutGroup>();
        _parentTransform = transform.parent.GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        float cellSize = _gridLayoutGroup.cellSize.x;

        int cellCount = Mathf.FloorToInt(_parentTransform.rect.width / cellSize);

        // Example: parent width 500, cell width 100 and spacing 10 give 5 cells, so 5*100 + 10*7 =
        // 570.
        _layout.minWidth = cellCount * cellSize + _gridLayoutGroup.spacing.x * (cellCount + 2);
    }
}
