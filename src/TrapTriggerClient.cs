/*
 * Client half of a trap trigger. When a collider belonging to a player or a vehicle touches the
 * trap, it plays a random clip from the OnArmedClip sound group. It then returns true, so
 * TrapTriggerCommon treats the trap as triggered.
 */
using UnityEngine;

public class TrapTriggerClient : TrapTriggerCommon
{
    private AudioSource _source;

    public ESoundGroupType OnArmedClip;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
    }

    protected override bool Trigger(Collider other)
    {
        // Players are checked before vehicles, and either match plays the same sound; any other
        // collider returns false and leaves the trap untriggered.
        var playerStatManager = other.GetComponentInParent<PlayerStatManager>();
        if (playerStatManager != null)
        {
            _source.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(OnArmedClip));
            return true;
        }

        var vehicleStatManager = other.GetComponentInParent<VehicleStatManager>();
        if (vehicleStatManager != null)
        {
            _source.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(OnArmedClip));
            return true;
        }

        return false;
    }
}
