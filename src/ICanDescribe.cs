/// <summary>
/// Single-method contract that supplies a description string.
/// </summary>
public interface ICanDescribe
{
    string GetDescription();
}
