/*
 * Carries hit data through effect nodes and across the network. The write and read methods use a
 * fixed field order that must mirror each other: packed velocity, packed normal, material byte,
 * impact byte, entity flag, then either view ID, relative position and hitbox, or an absolute
 * position.
 */
using UnityEngine;

public struct ImpulseEffectContext
{
    public Vector3 Position;
    public Vector3 Velocity;
    public Vector3 Normal;
    public EMaterialType MaterialHit;
    public HNetworkView HitEntity;
    public EHitboxItem Hitbox;
    public float ImpactPercent;
    public bool HitLocal;
    public bool SourceLocal;

    public Vector3 PositionRelative;
    /// <summary>
    /// Set only by SetFromImpact; it makes WriteToStream send the stored relative position.
    /// </summary>
    bool _populatedFromHit;

    public ImpulseEffectContext(ImpulseEffectContext copyFrom)
    {
        Position = copyFrom.Position;
        Velocity = copyFrom.Velocity;
        Normal = copyFrom.Normal;
        MaterialHit = copyFrom.MaterialHit;
        HitEntity = copyFrom.HitEntity;
        Hitbox = copyFrom.Hitbox;
        HitLocal = copyFrom.HitLocal;
        SourceLocal = copyFrom.SourceLocal;
        ImpactPercent = copyFrom.ImpactPercent;
        PositionRelative = Vector3.zero;
        // A copy drops the relative position, so writing it computes the offset from the absolute
        // Position.
        _populatedFromHit = false;
    }

    public void WriteToStream(uLink.BitStream stream)
    {
        stream.WriteUInt32(Velocity.PackVectorToUInt());
        stream.WriteUInt32(Normal.PackVectorToUInt());
        stream.WriteByte((byte)MaterialHit);

        // Pack a 0-1 value to a byte
        stream.WriteByte((byte)(ImpactPercent*255.0f));

        if(HitEntity != null)
        {
            stream.WriteBoolean(true);
            stream.WriteHNetworkViewID(HitEntity.viewID);
            // Without impact data, the offset is taken from the entity's current transform.
            if (_populatedFromHit)
            {
                stream.WriteVector3(PositionRelative);
            }
            else
            {
                stream.WriteVector3(Position - HitEntity.transform.position);
            }
            
            stream.WriteByte((byte)Hitbox);
        }
        else
        {
           
            stream.WriteBoolean(false);
            stream.WriteVector3(Position);
        }
    }

    public void ReadFromStream(uLink.BitStream stream)
    {
        // SourceLocal always reads as false. HitLocal is true only when the view is found and is
        // owned locally.
        HitLocal = false;
        SourceLocal = false;

        Velocity = stream.ReadUInt32().UnPackVectorFromUInt();
        Normal = stream.ReadUInt32().UnPackVectorFromUInt();
        MaterialHit = (EMaterialType)stream.ReadByte();

        ImpactPercent = (float)stream.ReadByte() / 255.0f;

        if (stream.ReadBoolean())
        {
            HitEntity = Singleton<HNetworkManager>.Instance.FindView(stream.ReadHNetworkViewID());
            if (HitEntity != null && HitEntity.isMine)
            {
                HitLocal = true;
            }

            // Read even when the view is unknown, so the stream stays aligned; in that case
            // Position falls back to zero.
            PositionRelative = stream.ReadVector3();
            
            Position = HitEntity == null ? Vector3.zero : HitEntity.transform.position + PositionRelative;

            Hitbox = (EHitboxItem)stream.ReadByte();
        }
        else
        {
           
            Position = stream.ReadVector3();
        }
    }

    public void SetFromImpact(ImpactDataContext context)
    {
        Position = context.HitInfo.Point;
        Velocity = context.Velocity;
        Normal = context.HitInfo.Normal;
        MaterialHit = context.Material;
        HitEntity = context.HitStats == null ? null : context.HitStats.networkView;
        PositionRelative = context.RelativePosition;
        _populatedFromHit = true;
        Hitbox = context.HitInfo.HitBox;
        ImpactPercent = context.MaxStatImpactPercentage;
    }
}
