/// <summary>
/// Eleven ragdoll parts, numbered 0 to 10, with a left and right member for each limb joint.
/// </summary>
public enum ERagdollPart
{
    Head = 0,
    Chest = 1,
    Hips = 2,
    ShoulderLeft = 3,
    ShoulderRight = 4,
    ElbowLeft = 5,
    ElbowRight = 6,
    ThighLeft = 7,
    ThighRight = 8,
    ShinLeft = 9,
    ShinRight = 10,
}
