/// <summary>
/// Relationship categories: food, enemy, friend, safe place, suited climate, or Uncategorised at 0.
/// </summary>
public enum ERelationshipTag
{
    Uncategorised = 0,
    Food = 1,
    Enemy = 2,
    Friend = 3,
    SafePlace = 4,
    SuitedClimate = 5,
}
