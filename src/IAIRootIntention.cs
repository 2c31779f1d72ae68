/// <summary>
/// Root intention combining the priority and intention contracts, plus gaining and losing focus.
/// </summary>
[SDKScript]
public interface IAIRootIntention : IAIPriorityCalculator, IAIIntention
{
	void GainFocus();
	void LoseFocus();
}
