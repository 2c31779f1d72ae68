/// <summary>
/// Inputs a creature feeds its animation: rest state, named triggers, attack timing.
/// </summary>
public interface ICreatureAnimationInputs
{
	// Token: 0x0600033A RID: 826
	void SetResting(bool isResting);

	// Token: 0x0600033B RID: 827
	void SetTrigger(string trigger);

	// Token: 0x0600033C RID: 828
	void AttackAtTime(float time);

	// Token: 0x0600033D RID: 829
	void ClearResting();
}
