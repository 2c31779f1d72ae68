/// <summary>
/// Marks a client-side visual that shows a binary (on/off) entity effect on a proxy.
/// </summary>
public interface IBinaryEffectProxy
{
}
