/// <summary>
/// Single-method contract that returns a float priority.
/// </summary>
[SDKScript]
public interface IAIPriorityCalculator
{
    float GetPriority();
}
