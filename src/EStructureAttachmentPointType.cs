/// <summary>
/// Thirty structure attachment point kinds, numbered 0 to 29 with no gaps, covering walls, floors,
/// foundations, trusses, ramps, roofs, trims, doors, windows, pillars, pipes for items, liquid and
/// wire, wallpaper, removal points and a Disabled kind.
/// </summary>
public enum EStructureAttachmentPointType
{
    Wall = 0,
    AdjacentFoundation = 1,
    AdjacentFloor = 2,
    LargeRamp = 3,
    AdjacentTruss = 4,
    Disabled = 5,
    DoorwayMedium = 6,
    DoorMedium = 7,
    RemovalPoint = 8,
    DoorLarge = 9,
    ItemPipe = 10,
    LiquidPipe = 11,
    WirePipe = 12,
    DiagonalWall = 13,
    Window = 14,
    Pillar = 15,
    StraightRoof = 16,
    BottomTrim = 17,
    FoundationRampEdge = 18,
    RoofEdge = 19,
    SmallRamp = 20,
    SeedItemHandle = 21,
    DiagonalRoof = 22,
    DoorSmall = 23,
    TopTrim = 24,
    PillboxDoor = 25,
    Wallpaper = 26,
    AdjacentSmallTruss = 27,
    AdjacentSmallFoundation = 28,
    AdjacentSmallFloor = 29,
}
