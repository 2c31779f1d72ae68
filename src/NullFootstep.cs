/// <summary>
/// Replaces HeroFootstep, so that no footstep logic is run
/// </summary>
public class NullFootstep : HurtMonoBehavior
{
    /// <summary>
    /// Keeps a Footstep receiver so callers still find the method, but it does nothing.
    /// </summary>
    public void Footstep()
    {
    }

    void Start() { }

    void Update() { }
}
