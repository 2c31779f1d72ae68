/// <summary>
/// Something that reports how far the camera is under water to the UnderwaterEffectManager,
/// which keys its per-provider levels by this interface.
/// </summary>
public interface IWaterLevelProvider
{
}
