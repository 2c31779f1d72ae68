/*
 * Keeps a networked entity's binary effect set as the server sends it, replacing the set on each
 * RPC and firing Invalidated so listeners recompute their state.
 */
using System.Collections.Generic;
using uLink;

using UnityEngine;
using BitStream = uLink.BitStream;
using RPC = uLink.RPC;

public class BinaryEffectManagerProxy : HurtMonoBehavior, IBinaryEffectManager
{
    
    public System.Action Invalidated
    {
        get { return _invalidated; }
        set { _invalidated = value; }
    }
    
    public void ResetInternal()
    {
        IsDestroying = true;
        if (_currentBinaryEffects != null)
        {
            _currentBinaryEffects.Clear();
        }
        _invalidated.SafeInvoke();
    }

    private void OnNetInstantiate()
    {
        IsDestroying = false;
    }

    public bool IsDestroying { get; private set; }

    private System.Action _invalidated;

    private HashSet<EntityBinaryEffect> _currentBinaryEffects = new HashSet<EntityBinaryEffect>();

    public HashSet<EntityBinaryEffect> GetCurrentBinaryEffects()
    {
        return _currentBinaryEffects;
    }

    [RPC]
    public void RPCSyncProxyBinaryEffects(BitStream binaryEffects)
    {
        // A null stream returns before clearing, so the previous set stays in place.
        if (binaryEffects == null)
        {
            return;
        }
        _currentBinaryEffects.Clear();
        // Layout: an Int32 count, then that many UInt16 indices resolved through RuntimeHurtDB
        // into effect assets.
        int count = binaryEffects.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            ushort index = binaryEffects.ReadUInt16();
            EntityBinaryEffect effect = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceFromIndex<EntityBinaryEffect>(index);
            _currentBinaryEffects.Add(effect);
        }
        _invalidated.SafeInvoke();
    }

    /// <summary>
    /// Both disabling and destroying reset with IsDestroying true, which makes listeners tear down
    /// at once instead of through a coroutine.
    /// </summary>
    public void OnDisable()
    {
        ResetInternal();
    }

    public void OnDestroy()
    {
        ResetInternal();
    }

}
