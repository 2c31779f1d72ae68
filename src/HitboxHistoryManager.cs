/*
 * Records the world position and rotation of every HitboxIdentifier under the entity into a
 * 200-slot history per hitbox, keyed by entity time, and reports where a hitbox was for hit
 * validation. Awake builds the containers once, and NetworkStart clears their history.
 * WriteHistory and ReadyForWrite fill slots from the live transforms. PrepareRewind returns either
 * the live pose or a recorded slot, depending on UseCurrentTimeForValidation.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute]
public class HitboxHistoryRow
{
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;
}

[SDKScriptAttribute]
public class HitboxHistoryContainer
{
    public HistoryBufferSeq<HitboxHistoryRow> History;
    public Transform Transform;
    public GameObject ServerColliderConfig;
    public EHitboxItem HitBox;
    public HitboxIdentifier Component;
}

[SDKScriptAttribute]
public class HitboxHistoryManager : NetworkEntityComponentBase
{
    public EHitboxItem DefaultHitbox = EHitboxItem.Chest;

    /// <summary>
    /// Both collections share the same container objects; if two hitboxes report the same Item, the
    /// lookup keeps the last one, but the list, and therefore the history writes, keeps both.
    /// </summary>
    private Dictionary<EHitboxItem, HitboxHistoryContainer> _hitBoxLookup;
    private List<HitboxHistoryContainer> _hitBoxes;
    private bool _waitingForWrite = false;
    private int _writeTime = 0;
    /// <summary>
    /// When true, PrepareRewind ignores entityTime and returns the current transform.
    /// </summary>
    public bool UseCurrentTimeForValidation = true;

    public void Awake()
    {
        _hitBoxLookup = new Dictionary<EHitboxItem, HitboxHistoryContainer>(new EHitboxItemComparer());
        _hitBoxes = new List<HitboxHistoryContainer>();
        // get all hitboxes
        HitboxIdentifier[] hitboxes = GetComponentsInChildren<HitboxIdentifier>();
        for (int i = 0; i < hitboxes.Length; ++i)
        {
            var newContainer = new HitboxHistoryContainer
                {
                    Transform = hitboxes[i].transform,
                    History = new HistoryBufferSeq<HitboxHistoryRow>(200),
                    HitBox = hitboxes[i].Item,
                    ServerColliderConfig = hitboxes[i].ServerColliderConfig,
                    Component = hitboxes[i]
                };
            _hitBoxLookup[hitboxes[i].Item] = newContainer;
            _hitBoxes.Add(newContainer);
        }
    }

    protected override void NetworkStart()
    {
        _writeTime = 0;
        _waitingForWrite = false;
        // clear all history
        for (int i = 0; i < _hitBoxes.Count; ++i)
        {
            _hitBoxes[i].History.Clear();
        }
    }

    public Transform GetHitboxTransform(EHitboxItem item)
    {
        // Throws KeyNotFoundException for a hitbox this entity lacks, so call HasHitbox first when
        // unsure.
        var hitboxContainer = _hitBoxLookup[item];
        return hitboxContainer.Transform;
    }

    // this call should happen at the very end of frame processing
    // use this frame's final data to write to the time slot in the history that matches t
    public void WriteHistory(int entityTime)
    {
        // The live pose is stored under the time from the previous call, and entityTime is then
        // kept for the next call. With calls for 10 and then 11, the second call's pose lands in
        // slot 10. The first write after NetworkStart goes to time 0.
        for (int i = 0; i < _hitBoxes.Count; ++i)
        {
            var container = _hitBoxes[i];
            var data = container.History.GetForSave(_writeTime);
            data.Data.Position = container.Transform.position;
            data.Data.Rotation = container.Transform.rotation;
        }
        _waitingForWrite = true;
        _writeTime = entityTime;
    }

    public void PrepareRewind(EHitboxItem eHitboxItem, int entityTime, out Vector3 position, out Quaternion rotation, out GameObject serverCollider, out Transform serverTransform, out HitboxIdentifier hitbox)
    {
        // A missing hitbox logs an error and returns zero position, identity rotation and null for
        // every reference output.
        if (!_hitBoxLookup.ContainsKey(eHitboxItem))
        {
            Debug.LogError("Missing hitbox data on entity " + gameObject.name + " for hitbox " + eHitboxItem);
            position = Vector3.zero;
            serverTransform = null;
            rotation = Quaternion.identity;
            serverCollider = null;
            hitbox = null;
            return;
        }
        var hitboxInfo = _hitBoxLookup[eHitboxItem];
        hitbox = hitboxInfo.Component;

        if (UseCurrentTimeForValidation)
        {
            position = hitboxInfo.Transform.position;
            rotation = hitboxInfo.Transform.rotation;
            serverCollider = hitboxInfo.ServerColliderConfig;
            serverTransform = hitboxInfo.Transform;
            return;
        }
        
        // Only this path uses entityTime; a null result still sets serverTransform and hitbox but
        // leaves serverCollider null.
        var histPos = hitboxInfo.History.GetTime(entityTime, true);
        serverTransform = hitboxInfo.Transform;
        if (histPos == null)
        {
            Debug.LogError("Missing hitbox data on entity " + gameObject.name + " for hitbox " + eHitboxItem);
            position = Vector3.zero;
            rotation = Quaternion.identity;
            serverCollider = null;
            return;
        }
        serverCollider = hitboxInfo.ServerColliderConfig;
        position = histPos.Position;
        rotation = histPos.Rotation;
    }


    public void ReadyForWrite()
    {
        // Overwrites the slot of the time last given to WriteHistory with the current pose without
        // advancing the time, and does nothing until a WriteHistory call follows NetworkStart.
        if (_waitingForWrite)
        {
            for (int i = 0; i < _hitBoxes.Count; ++i)
            {
                var container = _hitBoxes[i];
                var data = container.History.GetForSave(_writeTime);
                data.Data.Position = container.Transform.position;
                data.Data.Rotation = container.Transform.rotation;
            }
        }
    }

    public bool HasHitbox(EHitboxItem hitbox)
    {
        return _hitBoxLookup.ContainsKey(hitbox);
    }

    [ContextMenu("log hitbox lookup dictionary")]
    public void DumpHitboxLookup()
    {
        string message = "HitboxLookup contents:";
        foreach (var kp in _hitBoxLookup)
        {
            message += "\n" + kp.Key + ", " + kp.Value.Transform.name;
        }

        message += "\nend of hitbox lookup";
        Debug.Log(message);
    }

}
