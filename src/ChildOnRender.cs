/*
 * Before its renderer draws, lets every IOnChildRenderReceiver found in its ancestors write into
 * one shared MaterialPropertyBlock, then applies that block to the renderer. Receivers are
 * collected when the component is enabled. The block is cleared and refilled on each render
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;

[StripComponentOnServer]
[DisallowMultipleComponent]
[SDKScript]
public class ChildOnRender : HurtMonoBehavior
{
    /// <summary>
    /// One block is shared by all instances so that no object allocates its own, and its contents
    /// hold only for the current callback.
    /// </summary>
    public static MaterialPropertyBlock Block;
    private List<IOnChildRenderReceiver> _receivers;
    private Renderer _renderer;

    private void OnEnable()
    {
        // The list is rebuilt on each enable, so receivers added to ancestors later are picked up
        // only after the component is enabled again.
        var components = transform.GetComponentsByInterfaceInAncestors<IOnChildRenderReceiver>(true);

        _receivers = new List<IOnChildRenderReceiver>();
        if (components != null)
        {
            _receivers.AddRange(components);
        }

        if (_receivers.Count == 0)
        {
            Debug.LogWarning(string.Format("No receivers found on ChildOnRender {0}!", name), this);
        }
    }

    private void OnWillRenderObject()
    {
        if (!_renderer)
        {
            // The renderer is looked up on the first render and then cached; with no Renderer,
            // nothing is done.
            _renderer = GetComponent<Renderer>();
            if (!_renderer)
            {
                return;
            }
        }

        if (Block == null)
        {
            Block = new MaterialPropertyBlock();
        }
        else
        {
            // The block is shared, so clearing it drops the values left by the previous object's
            // receivers.
            Block.Clear();
        }

        var len = _receivers.Count;
        for (int i = 0; i < len; i++)
        {
            // Receivers run in list order, so a later one can overwrite a property that an earlier
            // one set.
            _receivers[i].ProcessBlock(Block);
        }

        _renderer.SetPropertyBlock(Block);
    }

    /// <summary>
    /// Helpful dump of list
    /// </summary>
    [ContextMenu("Dump Receivers")]
    public void DumpReceivers()
    {
        string output = string.Format("{0}.ChildOnRender has {1} receivers", name, _receivers.Count);
        var len = _receivers.Count;
        for (int i = 0; i < len; i++)
        {
            output += string.Format("\n{0} {1}", ((MonoBehaviour)_receivers[i]).name, _receivers[i].GetType());
        }
        Debug.Log(output);
    }
}
