/// <summary>
/// Holds a cell index, its heat and the players counted in frame.
/// </summary>
[Pool(1000, false)]
[SDKScript]
public class PlayerActivityCell
{
    public int Cell;
    public float Heat;
    public int PlayersInFrame;
}
