/// <summary>
/// Holds vehicle settings for health, health velocity, temperature chase speed, initial weight and
/// disassembly.
/// </summary>
[SDKScript]
public class EntityStatsBuilderVehicle : HurtMonoBehavior
{
    public float Health = 3000f;

    public float HealthVelocity = 50f;

    public float BodyTemperatureChaseSpeed = 0.2f;

    public float InitialWeight = 500f;

    public int DisassemblyCost = 5;

    public float DisassemblyResetTimer = 10;
}
