/// <summary>
/// Plain holder pairing a fluid amount with its fluid effect key.
/// </summary>
public class LiquidPacket
{
    public float Amount;
    public EntityFluidEffectKey Type;
}
