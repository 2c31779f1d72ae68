/*
 * Keeps the binary effect set of the locally focused player, rebuilt from its EntityStats on
 * demand, plus a periodic check of whether that player is under cover. Invalidate finds the
 * focused player's component on first use and calls ForceUpdate, which copies the current effect
 * keys and fires Invalidated for listeners. SlowUpdate casts five rays and sets the static inside
 * flag.
 */
using System.Collections.Generic;

using UnityEngine;

public class BinaryEffectManagerPlayerOwner : SlowUpdater, IBinaryEffectManager
{
    /// <summary>
    /// Cached by the first Invalidate call; stays null while GameManager has no focused player.
    /// </summary>
    public static BinaryEffectManagerPlayerOwner FocusedPlayer;

    private static bool _isInside;

    public static bool IsInside()
    {
        return _isInside;
    }

    public System.Action Invalidated
    {
        get { return _invalidated; }
        set { _invalidated = value; }
    }

    public HashSet<EntityBinaryEffect> GetCurrentBinaryEffects()
    {
        return _currentBinaryEffects;
    }

    public override void NetworkStart()
    {
        IsDestroying = false;
    }

    public void ResetInternal()
    {
        // IsDestroying is set before Invalidated fires, so listeners see it and can skip the
        // animated teardown.
        IsDestroying = true;
        if (_currentBinaryEffects != null)
        {
            _currentBinaryEffects.Clear();
        }
        _invalidated.SafeInvoke();
    }

    public bool IsDestroying { get; private set; }


    private System.Action _invalidated;

    private HashSet<EntityBinaryEffect> _currentBinaryEffects = new HashSet<EntityBinaryEffect>();

    private EntityStats _stats;

    private void Awake()
    {
        _currentBinaryEffects.Clear();
        _stats = GetComponent<EntityStats>();
    }

    public void ForceUpdate()
    {
        _currentBinaryEffects.Clear();
        Dictionary<EntityBinaryEffect, BinaryEffectInstance> binaryEffects = _stats.GetBinaryEffects();
        foreach (var keyValuePair in binaryEffects)
        {
            _currentBinaryEffects.Add(keyValuePair.Key);
        }
        _invalidated.SafeInvoke();
    }

    public static void Invalidate()
    {
        if (FocusedPlayer == null)
        {
            var focusedPlayer = GameManager.Instance.FocusedPlayer;
            if (focusedPlayer == null)
            {
                return;
            }
            FocusedPlayer = focusedPlayer.GetComponent<BinaryEffectManagerPlayerOwner>();
        }
        FocusedPlayer.ForceUpdate();
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Rays start one unit above the player and reach 50 units against terrain and
        // constructions; counting as inside needs all five to hit, since 4 hits leaves hits > 4
        // false.
        const float distance = 50;

        Vector3 position = this.transform.position + Vector3.up;
        LayerMask mask = LayerMaskManager.TerrainAndConstructions;

        Vector3[] directions = { Vector3.up, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
        
        var hits = 0;
        foreach (var direction in directions)
        {
            RaycastHit h;
            if (Physics.Raycast(new Ray(position, direction), out h, distance, mask))
            {
                hits++;
            }
        }
        
        _isInside = hits > 4;
       
        return 10;
    }
}
