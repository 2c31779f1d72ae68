/// <summary>
/// Hitbox ids: body parts 0 to 17 ending at Heart, None at 18, then four wheels and eight panels up
/// to 30.
/// </summary>
public enum EHitboxItem
{
	Spine,
	Chest,
	LeftArm,
	LeftForearm,
	LeftHand,
	RightArm,
	RightForearm,
	RightHand,
	Head,
	Stomach,
	Hips,
	LeftLeg,
	LeftCalf,
	RightLeg,
	RightCalf,
	LeftFoot,
	RightFoot,
	Heart,
	None,
	WheelFL,
	WheelFR,
	WheelRL,
	WheelRR,
	Panel1,
	Panel2,
	Panel3,
	Panel4,
	Panel5,
	Panel6,
	Panel7,
	Panel8
}
