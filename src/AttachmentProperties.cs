/*
 * Runtime colour, health and deploy time of one attachment, with health sent and saved as a single
 * byte.
 */
using System;
using UnityEngine;
using uLink;

[SDKScript]
public class AttachmentProperties
{
    public Color32 Color;
    public bool IsDefault;
    public ushort Health = UInt16.MaxValue;

    public float DeployTime;

    public AttachmentProperties()
    {
        this.Color = StructureRenderer.DefaultColor;
        this.DeployTime = Time.time;
    }

    /// <summary>
    /// Deploy time is -1 on the server or while the construction build is incomplete, and the
    /// current time otherwise.
    /// </summary>
    public AttachmentProperties(uLink.BitStream stream)
    {
        this.Color = StructureRenderer.DefaultColor;
        this.DeployTime = Time.time;
        if (uLink.Network.isServer || !ConstructionManager.Instance.BuildCompleted)
        {
            this.DeployTime = -1;
        }

        this.DeSerialize(stream);
    }

    public void Serialize(uLink.BitStream stream)
    {
        // Only the high byte of Health is written. For example, 0x1234 is sent as 0x12 and reads
        // back as 0x12FF.
        stream.WriteByte((byte)(Health >> 8));
    }

    public void DeSerialize(uLink.BitStream stream)
    {
        if (GameSerializer.Instance.IsLoading)
        {
            // Older savegames hold the full 16-bit health followed by a colour and a ushort. Both
            // are read and discarded so the stream stays aligned.
            if (GameSerializer.Instance.CurrentlyLoadedSavegameVersion < new Version(0, 5, 5, 0))
            {
                Health = stream.ReadUInt16();
                //windows.color32
                stream.ReadColor();
                //currentPolygon
                stream.ReadUInt16();
            }
            else
            {
                byte healthHigh = stream.ReadByte();
                Health = (ushort)((healthHigh << 8) + 255);
            }
        }
        else
        {
            byte healthHigh = stream.ReadByte();
            Health = (ushort)((healthHigh << 8) + 255);
        }

        // Full health 65535 survives the one-byte format exactly, because 0xFF reads back as
        // 0xFFFF.
        IsDefault = (Health == UInt16.MaxValue);
    }
}
