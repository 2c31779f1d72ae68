/// <summary>
/// Accepts an ambient level and ignores it; SetLevel has an empty body.
/// </summary>
public class StarvationAmbientEffect : HurtMonoBehavior, IAmbientEffect
{
    public void SetLevel(float level)
    {
    }
}
