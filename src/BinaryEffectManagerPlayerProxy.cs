/*
 * Holds a remote player's binary effect set as the server sends it, replacing the set on each RPC
 * and firing Invalidated for listeners.
 */
using System.Collections.Generic;
using uLink;

using UnityEngine;
using BitStream = uLink.BitStream;
using RPC = uLink.RPC;

public class BinaryEffectManagerPlayerProxy : HurtMonoBehavior, IBinaryEffectManager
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
        _currentBinaryEffects.Clear();
        // Stream layout is an Int32 count followed by that many UInt16 indices, each resolved
        // through RuntimeHurtDB; a count of zero leaves the set empty.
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
    /// Disabling or destroying clears the set with IsDestroying true, so listeners tear down at
    /// once; OnNetInstantiate clears the flag again.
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
