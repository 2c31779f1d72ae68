/*
 * Serializable description of one map marker: prefab, scale, colour, label, compass and range
 * settings, plus runtime-only position, rotation, expiry, networked object and authorised players.
 * The stream methods form three write/read pairs: static sends the prefab as a database GUID and
 * the compass flag, position sends x and z, and infrequent sends the rest. Each read must consume
 * fields in its write's order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[SDKScript]

public class MapMarkerData {

    public GameObject Prefab;
    public Vector3 Scale = new Vector3(1,1,1);
    public Color Color = Color.white;

    [LocalizationKey]
    public string Label;

    public bool ShowInCompass = true;
    public bool Global = false;

    public float MaxDistance = float.MaxValue;
    
    [NonSerialized]
    public float ExpireTime = -1;

    [NonSerialized]
    public Vector3 Position;

    [NonSerialized]
    public Vector3 Rotation;
    
    [NonSerialized]
    public NetworkedMapMarkerServer NetworkObject;
    
    [NonSerialized]
    public HashSet<PlayerIdentity> AuthorisedPlayers = new HashSet<PlayerIdentity>();

    public void WriteStatic(uLink.BitStream stream) {
        stream.WriteString(Singleton<RuntimeHurtDB>.Instance.GetGuid(Prefab));
        stream.WriteBoolean(ShowInCompass);
    }

    public void ReadStatic(uLink.BitStream stream) {
        var prefabGuid = stream.ReadString();
        var prefabRecord = Singleton<RuntimeHurtDB>.Instance.GetObjectByGuid(prefabGuid);
        // A missing or non-GameObject prefab is only logged, and the compass flag is still read so
        // the stream stays aligned.
        if (prefabRecord == null || prefabRecord.Object == null) {
            Debug.LogError("Failed to find prefab with guid " + prefabGuid);
        } else {
            Prefab = prefabRecord.Object as GameObject;
            if (Prefab == null) {
                Debug.LogError("Failed to cast HurtDB object to GameObject! " + prefabGuid);
            }
        }

        ShowInCompass = stream.ReadBoolean();
    }

    public void WritePosition(uLink.BitStream stream) {
        stream.WriteVector2(Position.xz());
    }

    public void ReadPosition(uLink.BitStream stream) {
        // Height is not sent, so received positions have y of 0.
        Position = stream.ReadVector2().x0z(0f);
    }

    public void WriteInfrequent(uLink.BitStream stream) {

        stream.WriteVector3(Scale);
        stream.WriteString(Label);
        stream.WriteColor(Color);
        stream.WriteSingle(ExpireTime);
        // Global is not sent itself; a global marker arrives with MaxDistance of float.MaxValue.
        stream.WriteSingle(Global ? float.MaxValue : MaxDistance);
    }

    public void ReadInfrequent(uLink.BitStream stream) {

        Scale = stream.ReadVector3();
        Label = stream.ReadString();
        Color = stream.ReadColor();
        ExpireTime = stream.ReadSingle();
        MaxDistance = stream.ReadSingle();
    }
}
