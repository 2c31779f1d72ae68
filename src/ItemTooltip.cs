/*
 * Positions and fills the shared item tooltip window with a primary drawer and an optional
 * comparison drawer. ShowToolTip hands the items to the drawers. UpdatePosition places the window
 * beside the target rect, on the side with more screen space, and clamps its height. Each drawer's
 * load-complete callback repositions the window with the last rect, since the drawers' content can
 * change the window's size.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ItemTooltip : SimpleWindow<ItemTooltip>
    {
        public ItemTooltipDrawer Primary;
        public ItemTooltipDrawer Comparison;

        /// <summary>
        /// Used for the window's vertical bounds: TopMargin and BottomMargin keep it off the screen
        /// edges, and Margin is the gap from the slot.
        /// </summary>
        public int CenterOffset = 32;

        public int TopMargin = 50;
        public int BottomMargin = 50;
        public int Margin = 4;
        public float ShowDelay = 1f;

        private Rect _lastRect;
        private RectTransform _transform;

        protected override void InitialiseInternal()
        {
            _transform = GetComponent<RectTransform>();
            // Starts far off-screen until UpdatePosition places the window.
            _transform.position = new Vector3(-2000, -2000);
            Primary.OnLoadComplete = OnLoadComplete;
            Comparison.OnLoadComplete = OnLoadComplete;
            Open();
        }

        private void OnLoadComplete()
        {
            UpdatePosition(_lastRect);
        }

        public override bool HasFocus()
        {
            // Always reports no focus.
            return false; 
        }

        public void ShowToolTip(IItemComponentObject instance, IItemComponentObject compareTo = null, bool showIcon = false)
        {
            Primary.SetItem(ShowDelay, instance, compareTo, showIcon);

            if (compareTo != null)
            {
                // The comparison drawer gets the pair reversed, so each side is compared against
                // the other.
                Comparison.SetItem(ShowDelay, compareTo, instance);
            }
            else
            {
                Comparison.Hide();
            }
        }

        public void HideToolTip()
        {
            Primary.Hide();
            Comparison.Hide();
        }

        public void UpdatePosition(Rect targetRect)
        {
            _lastRect = targetRect;

            // Re-runs setup each time, including Open() and the off-screen reset, before the
            // position is computed below.
            InitialiseInternal();

            var resolution = new Vector2(Screen.width, Screen.height);

            var size = _transform.GetWorldRect().size;

            // A target left of the screen centre puts the tooltip on its right, e.g. x 300 on a
            // 1920-wide screen.
            var showingOnRight = resolution.x/2 > targetRect.x;

            var tipY = targetRect.yMin;
            // For example, a 1080-high screen and a 400-high tooltip keep tipY between 50 and 630.
            tipY = Mathf.Clamp(tipY, BottomMargin, resolution.y - size.y - TopMargin);

            // The X sits at the target's edge plus Margin, on the chosen side.
            var tipX = targetRect.center.x + (showingOnRight ? 1 : -1) * (targetRect.width / 2 + Margin);

            _transform.position = new Vector2(tipX, tipY);

            UIDebug.Point("ItemTooltipPos", _transform.position, Color.green.WithAlpha(0.05f), 5, 4);

            if (showingOnRight)
            {
                Comparison.transform.SetAsLastSibling();
                // Bottom-left pivot grows the window to the right of tipX; the bottom-right pivot
                // below grows it to the left.
                _transform.pivot = new Vector2(0, 0);
            }
            else
            {
                Comparison.transform.SetAsFirstSibling();
                _transform.pivot = new Vector2(1, 0);
            }
        }
    }
