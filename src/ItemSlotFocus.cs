/*
 * A slot component with a canvas group and target alpha field whose invalidation handler does
 * nothing.
 */
using UnityEngine;
using System.Linq; using UnityEngine.UI; using System.Collections.Generic;

public class ItemSlotFocus : ItemSlotComponent
    {
        private CanvasGroup _canvasGroup;

        private float _targetAlpha;

        protected override void OnInvalidated()
        {

        }
    }
