/// <summary>
/// Internal hash keys for Up, Down, Left, Right and Pose.
/// </summary>
internal enum EULDRHashKeys
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
    Pose = 4,
}
