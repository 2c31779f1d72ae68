/// <summary>
/// Twelve surface material types, numbered 0 to 11 with no gaps.
/// </summary>
public enum EMaterialType
{
    Wood = 0,
    Dirt = 1,
    Stone = 2,
    Flesh = 3,
    Snow = 4,
    Grass = 5,
    Sand = 6,
    Water = 7,
    Metal = 8,
    Brick = 9,
    Glass = 10,
    Road = 11,
}
