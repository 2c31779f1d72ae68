/// <summary>
/// Receives creature animation commands: resting state, named triggers and timed attacks.
/// </summary>
public interface ICreatureAnimationInputs
{
	void SetResting(bool isResting);

	void SetTrigger(string trigger);

	void AttackAtTime(float time);

	void ClearResting();
}
