/// <summary>
/// Six ground movement states, from Idle at 0 through MoveClose at 5.
/// </summary>
public enum EGroundMovementState
{
	Idle,
	Fleeing,
	AttackChase,
	RangeAttackSetup,
	Wandering,
	MoveClose
}
