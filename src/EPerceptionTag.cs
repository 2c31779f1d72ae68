/// <summary>
/// Perception tags for carnivores, herbivores, each diet's food, players, creatures and structures.
/// </summary>
public enum EPerceptionTag
{
    Carnivore = 0,
    Herbivore = 1,
    Player = 2,
    CarnivoreFood = 3,
    HerbivoreFood = 4,
    Creature = 5,
    Structure = 6,
}
