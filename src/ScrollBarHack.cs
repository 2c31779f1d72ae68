/*
 * Each frame, clamps this object's Scrollbar value into 0..1, pulling back any value set outside
 * that range.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarHack : HurtMonoBehavior
{
    private Scrollbar _scrollbar;

    public ScrollBarHack()
    {
    }

    private void Start()
    {
        _scrollbar = GetComponent<Scrollbar>();
    }

    private void Update()
    {
        _scrollbar.value = Mathf.Clamp(_scrollbar.value, 0f, 1f);
    }
}
