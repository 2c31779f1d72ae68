/// <summary>
/// Binds an entity stat to an FSM blackboard variable: value = f(stat * ValuePreMultiplier) * FinalMultiplier,
/// where f is 1/x when OneOverX is set.
/// </summary>
[System.Serializable]
public class BlackboardStatBinding
{
    public string VariableName;
    public EntityFluidEffectKey Effect;
    public float ValuePreMultiplier = 1f;
    public bool OneOverX;
    public float FinalMultiplier = 1f;
}
