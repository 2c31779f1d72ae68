/// <summary>
/// Calculates a T value from a source T value.
/// </summary>
[SDKScript(Full = true, ForceSerializable = true)]
public interface IValueMutator<T>
{
	T Calculate(T sourceValue);
}
