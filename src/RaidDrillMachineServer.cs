/*
 * Runs the raid drill on the server. Each Think checks fuel and drill bit, creates a no-build zone
 * once, and while powered burns fuel, wears the bit, alerts perceivers within hearing range,
 * strikes the structure at fixed intervals and rolls for jams. It then steers the RPM and heat
 * stats and recasts the attachment rays, despawning the drill when its support is gone. Clients
 * control it through three RPCs that check authority. Attachments the drill touches are locked and
 * stay locked until OnNetDestroy unlocks them.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaidDrillMachineServer : BaseMachine<RaidDrillMachineServer>
{
    public RaidDrillConfiguration Configuration;

    /// <summary>
    /// Seconds of burn left from the last fuel unit taken; any positive value means fuel is already
    /// paid for.
    /// </summary>
    private float _nextFuelConsumption;
    /// <summary>
    /// Fuel units per second; its reciprocal is how long one unit lasts.
    /// </summary>
    private float _fuelPerSecond = 0.2f;

    private bool  _jammed;
    private float _timeTilNextImpact;
    private float _lastJamTime;
    private float _currentJamChance;

    /// <summary>
    /// Extra heat that builds while jammed and decays otherwise; it never drops below zero and is
    /// added to the base heat.
    /// </summary>
    private float _currentJamHeat;
    private float _currentBaseHeat;
    private float _targetBaseHeat;

    private float _targetRPM;

    private IEntityEffect _rpmThrustEffector;
    private IEntityEffect _heatEffector;

    private IEntityFluidEffect _temperatureEffect;
    private IEntityFluidEffect _rpmEffect;
    private IEntityFluidEffect _structureDamageEffect;

    private List<AttachmentData> _lockedAttachmentDatas;

    private float _timeAlive;

    /// <summary>
    /// Starts true so Think does not push updates before NetworkStart, and it also guards against a
    /// second Despawn.
    /// </summary>
    private bool _despawned = true;

    private NoBuildZoneSphere _nobuildZone;

    protected override void Awake()
    {
        base.Awake();
        _lockedAttachmentDatas = new List<AttachmentData>();

        // Configuration must be assigned before Awake, since the stat handles are looked up by its
        // keys here.
        _temperatureEffect = Stats.GetFluidEffect(Configuration.HeatKey);
        _rpmEffect = Stats.GetFluidEffect(Configuration.RPMKey);
        _structureDamageEffect = Stats.GetFluidEffect(Configuration.StructureDamageKey);

        // These effectors are later applied each tick with an explicit amount.
        _rpmThrustEffector = new EntityEffectFluid(Configuration.RPMKey,
                                                   EEntityEffectFluidModifierType.Continuous,
                                                   1,
                                                   0);

        _heatEffector = new EntityEffectFluid(Configuration.FrictionHeatKey,
                                              EEntityEffectFluidModifierType.Continuous,
                                              1,
                                              0);
    }

    /// <summary>
    /// Fuel counts as present if burn time remains or slot 0 holds any stack.
    /// </summary>
    public bool HasFuel()
    {
        if (_nextFuelConsumption > 0)
        {
            return true;
        }

        ItemObject fuelSlot = Storage.GetSlot(0);

        if (fuelSlot != null && fuelSlot.StackSize > 0)
        {
            return true;
        }

        return false;

    }

    /// <summary>
    /// Slot 1 holds the bit. A broken bit still counts here, but TickDrillbit powers off when it
    /// finds one.
    /// </summary>
    public bool HasDrillbit()
    {
        ItemObject bitSlot = Storage.GetSlot(1);

        if (bitSlot != null && bitSlot.StackSize > 0)
        {
            return true;
        }

        return false;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        Powered = false;
        // Starts the target at the middle of RPMRange; for example, 10 to 100 gives 55.
        _targetRPM = Configuration.RPMRange.x + (Configuration.RPMRange.y - Configuration.RPMRange.x) / 2;
        _despawned = false;
        _lockedAttachmentDatas.Clear();
        _timeAlive = 0;
        // Checks the attachment at once, so a drill placed with no support can despawn during
        // start-up.
        CheckAttachmentIntegrity();
    }

    public void Despawn()
    {
        if (_despawned)
        {
            Debug.LogWarning("Raid drill received multiple despawns? ignoring");
            return;
        }
        _despawned = true;
        Storage.DropAll(null,
                        false,
                        -1);
        HNetworkManager.Instance.NetDestroy(networkView);

        Vector3 pos = transform.position;

        var rot = transform.rotation;
        // This drop point is only drawn as a debug cube; the drill item spawns at a fixed local
        // offset below.
        Vector3 drop = pos + rot * Configuration.BaseDropOffset;

        DebugHelper.DrawCube(drop, Vector3.one * 0.1f, Quaternion.identity, Color.red, 60.0f);

        var drillPos = transform.TransformPoint(0, 0.1080017f, -1.187012f);

        GlobalItemManager.SpawnWorldItem(GlobalItemManager.Instance.CreateItem(Configuration.DrillItem, 1),
                                         drillPos,
                                         Vector3.zero,
                                         rot,
                                         true);
    }

    protected override float Think(float tickSizes)
    {
        // Power is cut before anything else in the tick if fuel or drill bit is missing.
        if(!HasFuel() || !HasDrillbit())
        {
            Powered = false;
        }

        // The no-build zone is created the first time Think runs with a fixed radius of 5. It is
        // created again if the reference becomes null.
        if (!_nobuildZone)
        {
            var prefab = Singleton<RuntimeAssetManager>.Instance.RefList.NoBuildZonePrefab;
            var go = HNetworkManager.Instance.NetInstantiate(prefab.GetComponent<NetworkInstantiateConfig>(),
                                                             transform.position,
                                                             Quaternion.identity,
                                                             GameManager.GetSceneTime());

            _nobuildZone = go.GetComponent<NoBuildZoneSphere>();
            if (_nobuildZone != null)
            {
                _nobuildZone.SetRadius(5);
            }
        }

        // Cost adds 1 for the powered or unpowered branch, 10 for each structure impact and the
        // value returned by the integrity check.
        float cost = 0;
        if (Powered)
        {
            cost += 1;
            _timeAlive += tickSizes;
            TickFuel(tickSizes);
            TickDrillbit(tickSizes);
            var things = Singleton<EntityTracker>.Instance.GetNearestNeighbours(transform.position, Configuration.AudibleRange);
            for (var i = 0; i < things.Count; i++)
            {
                var pair = things[i];
                // pair.Key is divided by AudibleRange, so the falloff curve is sampled on 0..1 for
                // entries in range; for example, Key 5 with range 20 samples 0.25.
                float audibleScale = Configuration.AudibleFalloff.Evaluate(pair.Key / Configuration.AudibleRange);

                var perception = pair.Value.ReferenceCache.Perception;
                if (perception != null)
                {
                    perception.AttemptPerception(MemoryObject, audibleScale);
                }
            }

            if (!_jammed)
            {
                _timeTilNextImpact -= tickSizes;
                // One structure strike happens every TimePerImpact seconds of powered, unjammed
                // time.
                if (_timeTilNextImpact <= 0)
                {
                    _timeTilNextImpact = Configuration.TimePerImpact;
                    DoStructureDamage();
                    cost += 10;
                }

                // Jams are only rolled after 30 seconds of powered time and at least MinimumJamGap
                // seconds since the last jam. The chance per tick is max(JamChanceMinimum, curve
                // at RPM fill) × JamChanceMultiplier × tick. For example, a curve value of 0.2
                // with the defaults and a 0.5 s tick gives 0.3 × 0.1 × 0.5 = 0.015.
                if (_timeAlive > 30 && _lastJamTime + Configuration.MinimumJamGap < Time.time)
                {
                    _currentJamChance = Configuration.JamChance.Evaluate(_rpmEffect.GetPercentFull());
                    float jammed = Mathf.Max(Configuration.JamChanceMinimum, _currentJamChance) * Configuration.JamChanceMultiplier * tickSizes;
                    if (Random.value < jammed)
                    {
                        _lastJamTime = Time.time;
                        _jammed = true;
                    }
                }

                _currentJamHeat -= Configuration.JammedHeatChaseSpeed.y * tickSizes;
            }
            else
            {
                _currentJamHeat += Configuration.JammedHeatChaseSpeed.x * tickSizes;
            }
        }
        else
        {
            _currentJamHeat -= Configuration.JammedHeatChaseSpeed.y * tickSizes;
            cost += 1;
            //We need to push stats to 0 when we're unpowered, or the drill will spin forever
            _rpmThrustEffector.Apply(Stats, EHitboxItem.None, 0);
        }

        _currentJamHeat = Mathf.Max(_currentJamHeat, 0);

        // Target heat comes from how full the RPM stat is; for example, a curve value of 0.5 times
        // the default multiplier of 500 gives 250.
        _targetBaseHeat = Configuration.RPMHeatCurve.Evaluate(_rpmEffect.GetPercentFull())
                          * Configuration.RPMHeatMultiplier;

        // Base heat moves toward its target by at most BaseHeatChaseSpeed per second; for example,
        // 5 × 0.1 s = 0.5 per tick.
        _currentBaseHeat = Mathf.MoveTowards(_currentBaseHeat, _targetBaseHeat, Configuration.BaseHeatChaseSpeed * tickSizes);

        _currentBaseHeat = Mathf.Max(_currentBaseHeat, 0);

        _heatEffector.Apply(Stats, EHitboxItem.None, _currentBaseHeat + _currentJamHeat);

        TickThrust(tickSizes);
        // The integrity check can despawn the drill during this tick; the _despawned check below
        // then skips the update.
        cost += CheckAttachmentIntegrity();


        if (!_despawned)
        {
            InvalidateServer();
        }

        return cost;
    }

    private void TickThrust(float tickSizes)
    {
        float currentRpm = _rpmEffect.GetValue(true);

        // When unpowered, the target is zero, so the drill winds down.
        float targetRpm = Powered ? _targetRPM : 0;

        float difference = targetRpm - currentRpm;
        float toApply;
        if (currentRpm <= targetRpm)
        {
            // Spin-up is capped at RPMChaseSpeed.x per second. For example, current 20, target 55,
            // x 1 and a 0.5 s tick give min(35, 0.5) = 0.5.
            toApply = Mathf.Min(difference, Configuration.RPMChaseSpeed.x * tickSizes);
        }
        else
        {
            toApply = Mathf.Max(difference, Configuration.RPMChaseSpeed.y * tickSizes);
        }

        _rpmThrustEffector.Apply(Stats, EHitboxItem.None, toApply);
    }

    /// <summary>
    /// Only when the burn timer runs out is one unit taken from slot 0, which buys 1 /
    /// _fuelPerSecond seconds. For example, BurnSpeed 0.002 × 100 gives 0.2 per second, or 5 s per
    /// unit. An empty slot cuts power.
    /// </summary>
    private void TickFuel(float tickSizes)
    {
        _nextFuelConsumption -= tickSizes;

        if (_nextFuelConsumption < 0)
        {
            _nextFuelConsumption = 0;

            ItemObject firstSlot = Storage.GetSlot(0);

            if (firstSlot != null && firstSlot.StackSize > 0)
            {
                // Any item in the fuel slot is expected to carry a fuel component.
                ItemComponentFuel fuelSamp = firstSlot.GetComponent<ItemComponentFuel>();
                _fuelPerSecond = fuelSamp.BurnSpeed * Configuration.FuelBurnMultiplier;

                _nextFuelConsumption += (1.0f / _fuelPerSecond);
                firstSlot.ReduceStackSize(1);
            }
            else
            {
                Powered = false;
            }
        }
    }

    /// <summary>
    /// Cuts power if the bit is missing or broken; otherwise wears the bit by the tick's length.
    /// </summary>
    private void TickDrillbit(float tickSizes)
    {
        ItemObject drillBit = Storage.GetSlot(1);

        if (drillBit == null)
        {
            Powered = false;
            return;
        }

        var blade = drillBit.GetComponent<ItemComponentDurabilityStorage>();

        if (blade.IsBroken())
        {
            Powered = false;
            return;
        }

        blade.TriggerWear(drillBit, tickSizes);
    }

    /// <summary>
    /// Casts a ray from each configured local point along IntegrityCastVector. Each hit locks the
    /// attachment it found and adds 1. The first miss despawns the drill and returns at once with
    /// 10 added to the hits so far. While a game is loading, the check is skipped and returns 0.
    /// </summary>
    [ContextMenu("Run Integrity Check")]
    private float CheckAttachmentIntegrity()
    {
        if (Singleton<GameSerializer>.Instance.IsLoading)
        {
            return 0;
        }

        float ret = 0;
        Vector3 pos = transform.position;

        var rot = transform.rotation;

        for (int i = 0; i < Configuration.IntegrityCasts.Count; i++)
        {
            Vector3 localPos = Configuration.IntegrityCasts[i];
            Vector3 raycastPos = pos + rot * localPos;
            Vector3 drillDir = rot * Configuration.IntegrityCastVector;

            RaycastHit hit;
            if (!Physics.Raycast(raycastPos,
                                 drillDir,
                                 out hit,
                                 Configuration.IntegrityCastDistance,
                                 RaidDrillConfiguration.CastMask))
            {
                Despawn();
                ret += 10;
                Debug.Log("Checked attachment integrity and despawned");
                return ret;
            }
            else
            {
                AttachmentData data = StructureManager.GetAttachment(new HitInfo(hit));
                TryLockAttachment(data);

                ret++;
            }
        }

        return ret;
    }

    /// <summary>
    /// The list stops the same attachment from being locked twice, and null is ignored.
    /// </summary>
    void TryLockAttachment(AttachmentData data)
    {
        if (data == null)
        {
            return;
        }

        if (!_lockedAttachmentDatas.Contains(data))
        {
            _lockedAttachmentDatas.Add(data);
            Singleton<ConstructionManager>.Instance.LockAttachment(data);
        }
    }

    private Vector3 GetCastPos()
    {
        // insideUnitCircle is 2D, so the random offset lies in the local XY plane, within Radius
        // of DrillPoint, before it is rotated into world space.
        return transform.position + transform.rotation * (Configuration.DrillPoint + (Vector3)(UnityEngine.Random.insideUnitCircle * Configuration.Radius));
    }

    private void DoStructureDamage()
    {
        Vector3 pos = GetCastPos();

        RaycastHit hit;
        // The damage ray goes along transform.forward for CastDistance.
        if (Physics.Raycast(pos,
                            transform.forward,
                            out hit,
                            RaidDrillConfiguration.CastDistance,
                            RaidDrillConfiguration.CastMask))
        {
            Debug.DrawLine(pos, hit.point, Color.green, 1.0f);

            var data = StructureManager.GetAttachment(new HitInfo(hit));

            // Hits that resolve to no attachment, or to one already at zero health, deal no
            // damage.
            if (data == null || data.Properties.Health <= 0)
                return;

            TryLockAttachment(data);

            var percent = _structureDamageEffect.GetPercentFull();

            // For example, a structure-damage fill of 0.5 with the default range of 0.1 to 5 gives
            // a rate of 2.55, which is then multiplied by the DamageOutput curve at 0.5.
            var damageRate = Mathf.Lerp(Configuration.DamageRange.x, Configuration.DamageRange.y, percent);

            var damage = damageRate * Configuration.DamageOutput.Evaluate(percent);

            data.DoDamage(damage, Configuration.ArmorMultiplier);

            var structMgr = (StructureManagerServer)data.Structure;
            // Colliders are only rebuilt when the structure reports that the attachment update
            // needs it.
            if (structMgr.UpdateAttachmentServer(data))
            {
                structMgr.ForceColliderUpdate();
            }
        }
        else
        {
            Debug.DrawLine(pos,
                           pos + transform.forward * RaidDrillConfiguration.CastDistance,
                           Color.red,
                           1.0f);
        }
    }

    [uLink.RPC]
    public void RaidDrillTogglePower(bool value, uLink.NetworkMessageInfo info)
    {
        // Each RPC first rejects senders without authority over this machine.
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 28");
            return;
        }

        // Turning on needs fuel, turning off does not, and while jammed both are silently ignored.
        if (value && !HasFuel())
        {
            AlertManager.Instance.GenericTextNotificationServer("Alerts/Insufficient Fuel", info.sender);
            return;
        }

        if (_jammed)
        {
            return;
        }

        Powered = value;
        InvalidateServer();
    }

    [uLink.RPC]
    public void RaidDrillSetRPM(float rpm, uLink.NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 28");
            return;
        }

        // Out-of-range requests are clamped; for example, 150 becomes 100 with the default range.
        _targetRPM = Mathf.Clamp(rpm, Configuration.RPMRange.x, Configuration.RPMRange.y);

        InvalidateServer();
    }

    [uLink.RPC]
    public void AttemptUnjam(uLink.NetworkMessageInfo info)
    {
        if (!HasAuthority(info.sender))
        {
            Debug.Log("Client trying to do something its not allowed. 30");
            return;
        }

        if (!_jammed)
        {
            return;
        }

        _jammed = false;
        // A zero-length tick reapplies power checks, heat and thrust, and rechecks integrity,
        // without advancing any timers.
        Think(0);
        InvalidateServer();
    }

    public override void SerializeServerToClient(uLink.BitStream stream)
    {
        base.SerializeServerToClient(stream);
        // Drill bit presence is written after the base machine data.
        stream.WriteBoolean(HasDrillbit());
    }

    /// <summary>
    /// Save order: jammed, burn timer, fuel rate, temperature, RPM, target RPM, structure percent,
    /// jam band.
    /// </summary>
    public override void SerializeForSave(uLink.BitStream stream)
    {
        base.SerializeForSave(stream);

        stream.WriteBoolean(_jammed);
        stream.WriteSingle(_nextFuelConsumption);
        stream.WriteSingle(_fuelPerSecond);
        stream.WriteSingle(_temperatureEffect.GetValue(true));
        stream.WriteSingle(_rpmEffect.GetValue(true));
        stream.WriteSingle(_targetRPM);
        stream.WriteSingle(_structureDamageEffect.GetPercentFull());
        stream.WriteByte((byte) GetJamChance());
    }

    public override void DeSerializeForSave(uLink.BitStream stream)
    {
        base.DeSerializeForSave(stream);

        _jammed = stream.ReadBoolean();
        _nextFuelConsumption = stream.ReadSingle();
        _fuelPerSecond = stream.ReadSingle();
        _temperatureEffect.SetValue(stream.ReadSingle());
        _rpmEffect.SetValue(stream.ReadSingle());
        _targetRPM = stream.ReadSingle();
        // The last two values are read only to keep the stream position; they are not restored.
        stream.ReadSingle(); // percent structure
        stream.ReadByte(); // jaminess
    }

    public ERaidDrillJamChance GetJamChance()
    {
        // Bands the last rolled jam chance; for example, 0.5 is Medium. The value only changes
        // when a jam roll runs.
        return _currentJamChance < 0.33f ? ERaidDrillJamChance.Low :
               _currentJamChance < 0.66f ? ERaidDrillJamChance.Medium :
               ERaidDrillJamChance.High;
    }

    /// <summary>
    /// Draws the damage disc, the integrity rays and the drop point in the editor.
    /// </summary>
    public virtual void OnDrawGizmos()
    {
        var pos = transform.position;
        var rot = transform.rotation;

        Vector3 castPos = pos + rot * Configuration.DrillPoint;

        Vector3 endPos = castPos + rot * Configuration.DrillDir * 0.5f;

        Gizmos.DrawLine(castPos, endPos);
        Gizmos.DrawWireSphere(castPos, Configuration.Radius);
        Gizmos.DrawWireSphere(endPos, Configuration.Radius);
        for (int i = 0; i < Configuration.IntegrityCasts.Count; i++)
        {
            Vector3 localPos = Configuration.IntegrityCasts[i];
            Vector3 raycastPos = pos + rot * localPos;
            Vector3 drillDir = rot * Configuration.IntegrityCastVector;

            Gizmos.DrawLine(raycastPos, raycastPos + drillDir * Configuration.IntegrityCastDistance);
        }

        Gizmos.DrawWireCube(transform.position + transform.rotation * Configuration.BaseDropOffset, Vector3.one * 0.1f);
    }

    protected override void OnNetDestroy()
    {
        base.OnNetDestroy();

        // Releases every attachment this drill locked.
        for (var i = 0; i < _lockedAttachmentDatas.Count; i++)
        {
            var attachment = _lockedAttachmentDatas[i];

            if (attachment == null)
            {
                continue;
            }

            Singleton<ConstructionManager>.Instance.UnlockAttachment(attachment);
        }

        if (_nobuildZone)
        {
            // The no-build zone outlives the drill by a 30-unit delay.
            _nobuildZone.DelayedDestroy(30);
            _nobuildZone = null;
        }
    }

    protected override bool CanBePower(bool value)
    {
        // Turning on needs both fuel and a drill bit; turning off is refused while jammed.
        return value ? HasFuel() && HasDrillbit() : !_jammed;
    }
}
